/*
 * Builds one bill's head record and its line rows as a single success payload. Each method fills
 * two XML query settings with a cleaned table name. It then runs the head query through
 * JORDERService.GetDynamic and the line query through GetDynamicList, grouping the lines at the
 * depth set by the request's "level" value. Both settings are loaded into the same request one
 * after the other, so each ToParamQuery call must directly follow its own LoadSettingXmlString.
 * The second method also takes the counterparty from the warehouse table and computes payment and
 * balance fields on the head.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using Bralalia.Core;
using API.Web.Models;
using Bralalia.Utils;
using Bralalia.Data;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;

namespace API.Web.Controllers
{
    public partial class BillShareApiController:ApiController
    {
        /// <summary>
        /// 获取进货单单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetBillInfoForJHDD(RequestWrapper request)
        {
            // The head query reads dbo.{table} and inner joins warehouse and supplier, so a head
            // whose DM2 or DM1 has no match returns no row. The staff join is a left join, so a
            // head with a missing or unmatched YGDM is still returned.
            string masterSetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, GONGHUOSHANG.GHSMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ
                                </select>
                                <from>
                                    dbo.{0} A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join GONGHUOSHANG on A.DM1 = GONGHUOSHANG.GHSDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            // The line query reads {table}MX and sums SL and JE per group, so rows that differ
            // only in columns left out of the group-by at a lower level merge into one. IMG is the
            // product's first SPTPK NAME, ordered by ID, with ".jpg" appended.
            string detailSetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                                <select>
                                    A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL) AS SL, SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    {0}MX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";

            // Removes every character that is not a letter, digit or underscore, then uppercases
            // the rest. For example, "jhdd-1" becomes "JHDD1", so the head reads dbo.JHDD1 and the
            // lines read JHDD1MX. A null table value makes Regex.Replace throw
            // ArgumentNullException.
            string table = Regex.Replace(request["table"], @"[^A-Za-z0-9_]", "").ToUpper();
            masterSetting = string.Format(masterSetting, table);
            detailSetting = string.Format(detailSetting, table);
            var BillService = new JORDERService();
            string level = request["level"];
            string detailGroupByFields = "";
            string detailOrderByFields = "";
            //层级查询
            if (level == "0")
            {
                // Level "0" drops both size columns from the select. Replace needs the exact text,
                // spaces included, so if the select line is edited without updating this string,
                // the columns stay in the select but are missing from the group-by.
                detailSetting = detailSetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                detailGroupByFields = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ";
                detailOrderByFields = "A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                // Level "1" keeps the first size column and drops the second, and the group-by
                // adds the GG1 fields to match.
                detailSetting = detailSetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                detailGroupByFields = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                detailOrderByFields = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                // Any other level value, null included, keeps both size columns and groups by
                // them.
                detailGroupByFields = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                detailOrderByFields = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }
            // The head settings must be loaded and turned into a query before the detail settings
            // replace them on the same request.
            request.LoadSettingXmlString(masterSetting);
            ParamQuery q = request.ToParamQuery();
            var master = BillService.GetDynamic(q);

            request.LoadSettingXmlString(detailSetting);
            q = request.ToParamQuery();
            // The grouping and ordering set here depend on level and are used in place of the
            // defaultOrderBy in the detail settings.
            q.GroupBy(detailGroupByFields);
            q.OrderBy(detailOrderByFields);
            var details = BillService.GetDynamicList(q);
            // YSJE is the head's JE converted to decimal.
            master.YSJE = GConvert.ToDecimal(master.JE);

            var result = new { master = master, details = details };
            return GenRet.Success("商品进货订单信息", result);
        }

          /// <summary>
        /// 获取批发订单(Bd)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetBillInfoForQDDBD(RequestWrapper request)
        {
            // Here KHMC comes from CANGKU joined a second time as B on DM1. SCQKJE is read from
            // JE_2 and SSJE from BYZD8. LJQKJE and SKFS are selected as constants and overwritten
            // at the end of the method.
            string masterSetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, B.CKMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ, A.JE_2 AS SCQKJE, 0.00 AS LJQKJE, '' AS SKFS,A.BYZD8 AS SSJE
                                </select>
                                <from>
                                    dbo.{0} A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join CANGKU B on A.DM1 = B.CKDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            string detailSetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                                <select>
                                    A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL) AS SL, SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    {0}MX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";

            // Cleans the table name the same way as the purchase bill method, keeping only
            // letters, digits and underscore and uppercasing the result.
            string table = Regex.Replace(request["table"], @"[^A-Za-z0-9_]", "").ToUpper();
            masterSetting = string.Format(masterSetting, table);
            detailSetting = string.Format(detailSetting, table);
            var BillService = new JORDERService();
            string level = request["level"];
            string detailGroupByFields = "";
            string detailOrderByFields = "";
            //层级查询
            if (level == "0")
            {
                detailSetting = detailSetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                detailGroupByFields = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ";
                detailOrderByFields = "A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                detailSetting = detailSetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                detailGroupByFields = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                detailOrderByFields = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                detailGroupByFields = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                detailOrderByFields = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }
            // The head query is again built and run before the detail settings are loaded onto the
            // same request.
            request.LoadSettingXmlString(masterSetting);
            ParamQuery q = request.ToParamQuery();
            var master = BillService.GetDynamic(q);

            request.LoadSettingXmlString(detailSetting);
            q = request.ToParamQuery();
            q.GroupBy(detailGroupByFields);
            q.OrderBy(detailOrderByFields);
            var details = BillService.GetDynamicList(q);
            master.YSJE = GConvert.ToDecimal(master.JE);
            // The payment method text comes from GetSKInfo. It is called after both queries, with
            // the request that last loaded the detail settings.
            master.SKFS = GetSKInfo(request);
            // The running balance is the previous balance plus the amount due minus the amount
            // received. For example, SCQKJE 100, JE 500 (so YSJE 500) and SSJE 300 give 100 + (500
            // - 300) = 300.
            master.LJQKJE = GConvert.ToDecimal(master.SCQKJE) + (GConvert.ToDecimal(master.YSJE) - GConvert.ToDecimal(master.SSJE));
            var result = new { master = master, details = details };
            return GenRet.Success("商品进货订单信息", result);
        }
    }
}
