/*
 * Builds the response for one SPTHD bill by running two configured queries on the same request: a
 * header row, then detail lines grouped to the requested level. The request's "level" decides the
 * detail grain: "0" drops both GG columns, "1" drops GG2, any other value keeps both. The setting
 * XML on the request is swapped between the queries, so the header must be read first. Header
 * amount fields are then recomputed before both parts are returned.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using API.Web.Models;

namespace API.Web.Controllers
{
    public partial class BillShareApiController : ApiController
    {
        private object GetBillInfoForSPTHD(RequestWrapper request)
        {
            // SL and JE are negated, so stored values come back with the opposite sign; LJQKJE and
            // SKFS are literal placeholders that are overwritten further down.
            string masterSetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, GONGHUOSHANG.GHSMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, -A.SL AS SL, -A.JE AS JE, A.BZ,
                                    A.FYJE, A.ZRJE, A.YSJE, A.BYZD8 AS SSJE,A.HXJE,
                                    A.JE_2 AS SCQKJE, 0.00 AS LJQKJE, '' AS SKFS
                                </select>
                                <from>
                                    dbo.SPTHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join GONGHUOSHANG on A.DM1 = GONGHUOSHANG.GHSDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // Column fragments here must match the Replace calls below character for character;
            // any change in spacing stops the removal without error. IMG takes the lowest-ID SPTPK
            // row for the SPDM and appends ".jpg".
            string detailSetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, -SUM(A.SL) AS SL, -SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    SPTHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";

            SPTHDService billservice = new SPTHDService();

            string level = request["level"];
            string groupfield = "";
            string orderfield = "";
            if (level == "0")
            {
                // Once columns are removed, groupfield must still list every non-aggregated
                // selected column, or the grouped query cannot run.
                detailSetting = detailSetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupfield = "A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ,A.DJBH";
                orderfield = "A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                detailSetting = detailSetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupfield = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderfield = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                // Level "2", or any other level, keeps both GG columns.
                groupfield = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderfield = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            // Each ToParamQuery reads the setting most recently loaded, so this load and query
            // must come before the detail setting replaces it.
            request.LoadSettingXmlString(masterSetting);
            ParamQuery query = request.ToParamQuery();
            dynamic bill = billservice.GetDynamic(query);
            request.LoadSettingXmlString(detailSetting);
            query = request.ToParamQuery();
            query.GroupBy(groupfield);
            query.OrderBy(orderfield);

            List<dynamic> mindex = billservice.GetDynamicList(query);
            bill.SKFS = GetSKInfo(request);
            // Replaces the YSJE read from SQL. Example: JE -500, FYJE 20, ZRJE 0, HXJE 30 gives
            // -500 - 20 + 0 - 30 = -550.
            bill.YSJE = GConvert.ToDecimal(bill.JE) - GConvert.ToDecimal(bill.FYJE) + GConvert.ToDecimal(bill.ZRJE) - GConvert.ToDecimal(bill.HXJE);
            // Uses the YSJE just computed: SCQKJE 100, YSJE -550, SSJE -500 gives 100 + (-550 +
            // 500) = 50.
            bill.LJQKJE = GConvert.ToDecimal(bill.SCQKJE) + (GConvert.ToDecimal(bill.YSJE) - GConvert.ToDecimal(bill.SSJE));
            var getobj = new { HEAD = bill, MINDEX = mindex };
            return GenRet.Success("商品退货单信息", getobj);
        }

    }
}
