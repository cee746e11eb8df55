/*
 * Builds the detail response for one store return bill by running a master query and a detail
 * query, both filtered by the bill number, against the same request object. The request's "level"
 * value decides how finely detail lines are split, by trimming specification columns from the
 * select text and setting matching group and order columns. Each ToParamQuery call must follow its
 * own LoadSettingXmlString, because the request holds only the most recently loaded settings.
 * After both queries, the master's payment methods, receivable and cumulative arrears are filled
 * or recalculated in code.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

using Newtonsoft.Json;

using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using API.Web.Models;

namespace API.Web.Controllers
{
    public partial class BillShareApiController : ApiController
    {
        /// <summary>
        /// 获取商店退货单最终的状态
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Object GetBillInfoForSDTHD(RequestWrapper request)
        {
            #region sql

            // SL and JE are negated so return amounts come out positive, and LJQKJE and SKFS are
            // selected as zero and empty text only to be overwritten further down.
            string masterSetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, -A.SL AS SL, -A.JE AS JE, A.BZ,
                                    A.FYJE, A.ZRJE, A.YSJE, A.BYZD8 AS SSJE,A.HXJE,
                                    A.JE_2 AS SCQKJE, 0.00 AS LJQKJE, '' AS SKFS
                                </select>
                                <from>
                                    dbo.SDTHD A WITH (NOLOCK) 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // SL and JE are summed here, so the query only works with the GROUP BY set below; IMG
            // takes the image name with the lowest ID for each product and appends ".jpg".
            string detailSetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, -SUM(A.SL) AS SL, -SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    SDTHDMX A WITH (NOLOCK) 
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";

            #endregion
            SDTHDService service = new SDTHDService();

            // Any level other than "0" or "1" is handled as level "2". The detail query is then
            // grouped by every non-aggregated column.
            string strLevel = request["level"];
            string groupFields = "";
            string orderFields = "";
            if (strLevel == "0")
            {
                // The removed text must match the select text character for character, or the
                // specification columns stay in the select while missing from groupFields.
                detailSetting = detailSetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                // Every column that is not summed is grouped, plus A.HH, so lines with different
                // row numbers are never merged together.
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM";
            }
            else if (strLevel == "1")
            {
                detailSetting = detailSetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                // Level "2", or any other value, keeps both specifications, so no select text is removed.
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            //主单
            request.LoadSettingXmlString(masterSetting);
            ParamQuery param = request.ToParamQuery();

            // Runs the master query with the master settings, before the detail settings replace
            // them on the same request.
            dynamic master = service.GetDynamic(param);

            //明细
            request.LoadSettingXmlString(detailSetting);
            param = request.ToParamQuery();

            // These group and order columns come from the level branch above and must match the
            // columns left in detailSetting.
            param.GroupBy(groupFields);
            param.OrderBy(orderFields);

            List<dynamic> list = service.GetDynamicList(param);

            //收款方式
            master.SKFS = GetSKInfo(request);

            //应收金额=金额-费用金额+转入金额-核销金额  累计欠款金额=上次欠款金额+(应收金额-实收金额)

            master.YSJE = GConvert.ToDecimal(master.JE) - GConvert.ToDecimal(master.FYJE) + GConvert.ToDecimal(master.ZRJE) - GConvert.ToDecimal(master.HXJE);
            // YSJE from the query is replaced by the formula above; for example JE 500, FYJE 20,
            // ZRJE 0 and HXJE 30 give YSJE 450, and with SCQKJE 100 and SSJE 400 LJQKJE is 100 +
            // (450 - 400) = 150.
            master.LJQKJE = GConvert.ToDecimal(master.SCQKJE) + (GConvert.ToDecimal(master.YSJE) - GConvert.ToDecimal(master.SSJE));

            // The client receives the single master object and the grouped detail rows under
            // Master and List.
            object data = new { Master = master, List = list };
            return GenRet.Success("商店退货单详细信息", data);
        }
    }
}
