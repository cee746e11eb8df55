/*
 * Builds one SPJHD bill for the share API as a header record plus its grouped detail lines. Two
 * XML query settings drive the same request object in turn. The header comes from SPJHD joined to
 * warehouse, supplier and staff tables. The details come from SPJHDMX, summed at the granularity
 * the "level" parameter picks. The header amounts are then recomputed before both parts are
 * returned together.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json;
using API.Web.Models;

namespace API.Web.Controllers
{
    public partial class BillShareApiController : ApiController
    {

        /// <summary>
        /// 获取商品进货单信息
        /// </summary>
        private dynamic GetBillInfoForSPJHD(RequestWrapper request)
        {
            // LJQKJE and SKFS are selected as constants only so the header has those fields; they
            // are overwritten after the query. The inner joins mean a bill whose warehouse or
            // supplier code has no match returns no header.
            var SettingOfBill = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, GONGHUOSHANG.GHSMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ,
                                    A.FYJE, A.ZRJE, A.YSJE, A.BYZD8 AS SSJE,A.HXJE,
                                    A.JE_2 AS SCQKJE, 0.00 AS LJQKJE, '' AS SKFS
                                </select>
                                <from>
                                    dbo.SPJHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join GONGHUOSHANG on A.DM1 = GONGHUOSHANG.GHSDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // The select text must keep exactly the spacing the Replace calls below search for, or
            // a level 0 or 1 request keeps spec columns that are missing from the GROUP BY. IMG
            // takes the product's lowest-ID picture name.
            var SettingOfDetail = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL) AS SL, SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    SPJHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";

            var service = new SPJHDService();

            string level = request["level"];
            string groupFields = "";
            string orderFields = "";

            // Any level other than 0 or 1 is handled as level 2: the full size/colour select,
            // grouped by both specifications.
            if (level == "0")
            {
                // Level 0 drops both spec columns, so SL and JE are summed over all specs of a
                // product line. For example, three sizes with SL 2 each give one row with SL 6.
                SettingOfDetail = SettingOfDetail.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                // Level 1 keeps the first spec and drops only the second, so quantities are summed
                // across second-spec values within each first-spec value.
                SettingOfDetail = SettingOfDetail.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            // The request is reused, so each query is built right after its own settings are
            // loaded; grouping and ordering apply only to the detail query.
            request.LoadSettingXmlString(SettingOfBill);
            var query = request.ToParamQuery();
            dynamic SPJHD = service.GetDynamic(query);
            request.LoadSettingXmlString(SettingOfDetail);
            query = request.ToParamQuery();
            query.GroupBy(groupFields);
            query.OrderBy(orderFields);
            List<dynamic> items = service.GetDynamicList(query);

            // YSJE is recomputed as JE + FYJE - ZRJE before LJQKJE uses it, so this order matters.
            // For example, JE 1000, FYJE 50 and ZRJE 30 give YSJE 1020; with SCQKJE 200, SSJE 800
            // and HXJE 100, LJQKJE is 200 + (1020 - 800 - 100) = 320.
            SPJHD.SKFS = GetSKInfo(request);
            SPJHD.YSJE = GConvert.ToDecimal(SPJHD.JE) + GConvert.ToDecimal(SPJHD.FYJE) - GConvert.ToDecimal(SPJHD.ZRJE);
            SPJHD.LJQKJE = GConvert.ToDecimal(SPJHD.SCQKJE) + (GConvert.ToDecimal(SPJHD.YSJE) - GConvert.ToDecimal(SPJHD.SSJE) - GConvert.ToDecimal(SPJHD.HXJE));

            var data = new
            {
                SPJHD,
                SPJHDMX = items
            };
            // The header and detail list are wrapped under the names SPJHD and SPJHDMX.
            return GenRet.Success("商品进货单信息", data);
        }
    }

}
