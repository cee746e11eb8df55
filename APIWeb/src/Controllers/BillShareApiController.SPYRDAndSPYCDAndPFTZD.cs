/*
 * Builds a header-plus-detail response for three kinds of bill lookup. Each method fills two XML
 * query settings, one for the bill header and one for its lines. It loads the header setting into
 * the request and reads one row, then loads the line setting, adds GROUP BY and ORDER BY lists
 * picked by the request's "level" value, and reads a list. The request object is shared state:
 * each LoadSettingXmlString replaces the setting used by the next ToParamQuery, so the header
 * query must be built before the line setting is loaded. Two methods take the table name from the
 * request's "table" value after passing it through SanitizeTableName.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Formatting;
using System.Net.Http.Headers;
using System.Web;
using System.Web.Http;
using API.Web.Models;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;

namespace API.Web.Controllers
{
    public partial class BillShareApiController
    {
        #region 通用

        /// <summary>
        /// Reads the fixed SPYCD and SPYCDMX tables and returns quantities and amounts with their
        /// stored sign. Both queries filter on A.djbh equality, taken from the same request.
        /// </summary>
        private object GetBillInfoForSPYRD(RequestWrapper request)
        {
            // DM1 is joined to CANGKU as CKDM/CKMC and DM2 to CANGKU again, exposed as KHDM/KHMC.
            // Both are inner joins, so a bill whose codes have no CANGKU row yields no header. The
            // employee left join keeps the row with a null YGMC.
            var masterSetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM1 AS CKDM, YCCK.CKMC as CKMC, A.DM2 AS KHDM, YRCK.CKMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ
                                </select>
                                <from>
                                    SPYCD A 
                                    INNER JOIN CANGKU as YRCK on A.DM2 = YRCK.CKDM 
                                    INNER JOIN CANGKU as YCCK on A.DM1 = YCCK.CKDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // SL and JE are summed per group. IMG is the NAME of the lowest-ID SPTPK row for the
            // item plus ".jpg", or null when the item has no picture. The spec columns here must
            // match the Replace literals below character for character, or the Replace silently
            // does nothing.
            var detailSetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL) AS SL, SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    SPYCDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";

            var mainDataAccess = new SPYCDService();

            // Level "0" groups per line number and item, "1" adds the first spec code, and "2"
            // adds both spec codes. Any other value, or none, is handled like "2".
            string orderByLevel = request["level"];

            string groupFields = "";
            string orderFields = "";

            // Level "0" groups per line number and item, "1" adds the first spec code, and "2"
            // adds both spec codes. Any other value, or no level at all, is handled like "2" and
            // keeps the full select grouped by both spec codes.
            if (orderByLevel == "0")
            {
                // Dropping the spec columns keeps every non-aggregated select column inside
                // groupFields, which a grouped SQL query requires. For example, two lines with the
                // same HH and SPDM but different spec codes and SL 3 and 2 become one row with SL
                // 5.
                detailSetting = detailSetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,",
                    "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM";
            }
            else if (orderByLevel == "1")
            {
                detailSetting = detailSetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            // The header query has to be built now, because loading detailSetting below replaces
            // the setting held by the request.
            request.LoadSettingXmlString(masterSetting);
            var pq31 = request.ToParamQuery();
            var mainData = mainDataAccess.GetDynamic(pq31);

            request.LoadSettingXmlString(detailSetting);
            var pq = request.ToParamQuery();
            // The ORDER BY list uses only columns that are also in the GROUP BY list at the same
            // level.
            pq.GroupBy(groupFields);
            pq.OrderBy(orderFields);

            var data = mainDataAccess.GetDynamicList(pq);

            object ret = new {
                header = mainData,
                detail = data
            };

            return GenRet.Success("移仓单详细信息", ret);
        }

        /// <summary>
        /// Same flow as the SPYRD lookup, except for two things. The table comes from the request,
        /// and SL and JE are negated in both header and detail, so a stored -5 is returned as 5.
        /// The detail also returns A.SPDM.
        /// </summary>
        private object GetBillInfoForSPYCD(RequestWrapper request)
        {
            var masterSetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM1 AS CKDM, YCCK.CKMC as CKMC, A.DM2 AS KHDM, YRCK.CKMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, -A.SL AS SL, -A.JE AS JE, A.BZ
                                </select>
                                <from>
                                    {0} A 
                                    INNER JOIN CANGKU as YRCK on A.DM2 = YRCK.CKDM 
                                    INNER JOIN CANGKU as YCCK on A.DM1 = YCCK.CKDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            var detailSetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, -SUM(A.SL) AS SL, -SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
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

            // The templates go through string.Format, so they must hold no braces other than {0}.
            // The detail template appends "MX": a "table" value of "spycd" reads SPYCD for the
            // header and SPYCDMX for the lines.
            masterSetting = string.Format(masterSetting, SanitizeTableName(request["table"]));

            detailSetting = string.Format(detailSetting, SanitizeTableName(request["table"]));

            // One service instance serves both the header and the detail queries.
            var mainDataAccess = new SPYCDService();

            string orderByLevel = request["level"];

            string groupFields = "";
            string orderFields = "";

            if (orderByLevel == "0")
            {
                detailSetting = detailSetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM";
            }
            else if (orderByLevel == "1")
            {
                detailSetting = detailSetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                orderFields = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            request.LoadSettingXmlString(masterSetting);
            var pq31 = request.ToParamQuery();
            var mainData = mainDataAccess.GetDynamic(pq31);

            request.LoadSettingXmlString(detailSetting);
            var pq = request.ToParamQuery();
            pq.GroupBy(groupFields);
            pq.OrderBy(orderFields);

            var data = mainDataAccess.GetDynamicList(pq);

            object ret = new
            {
                header = mainData,
                detail = data
            };

            return GenRet.Success("移仓单详细信息", ret);
        }

        /// <summary>
        /// Unlike the two transfer lookups, the warehouse comes from DM2 and the customer from DM1
        /// through KEHU. The header also carries SCQKJE taken from JE_2, plus LJQKJE and SSJE as
        /// constant 0.00 placeholders that are filled or used after the query.
        /// </summary>
        private object GetBillInfoForPFTZD(RequestWrapper request)
        {
            var masterSetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ,A.JE_2 AS SCQKJE, 0.00 AS LJQKJE, 0.00 AS SSJE
                                </select>
                                <from>
                                    dbo.{0} A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            var detailSetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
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

            // The header table is qualified with dbo, while the detail table name is used without
            // a schema.
            masterSetting = string.Format(masterSetting, SanitizeTableName(request["table"]));

            detailSetting = string.Format(detailSetting, SanitizeTableName(request["table"]));

            // Unlike the other two methods, this one runs both queries through FSENDService.
            var mainDataAccess = new FSENDService();

            string orderByLevel = request["level"];

            string groupFields = "";
            string orderFields = "";

            if (orderByLevel == "0")
            {
                detailSetting = detailSetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ";
                orderFields = "A.HH,A.SPDM";
            }
            else if (orderByLevel == "1")
            {
                detailSetting = detailSetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderFields = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                groupFields = "A.DJBH,A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderFields = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            request.LoadSettingXmlString(masterSetting);
            var pq31 = request.ToParamQuery();
            // mainData is dynamic so that YSJE and LJQKJE can be assigned on it after the query.
            dynamic mainData = mainDataAccess.GetDynamic(pq31);

            request.LoadSettingXmlString(detailSetting);
            var pq = request.ToParamQuery();
            pq.GroupBy(groupFields);
            pq.OrderBy(orderFields);

            var data = mainDataAccess.GetDynamicList(pq);

            // YSJE copies JE. LJQKJE is SCQKJE plus YSJE minus SSJE. Because the query returns
            // SSJE as 0.00, this works out to SCQKJE + JE: with JE_2 = 100 and JE = 250, LJQKJE is
            // 350.
            mainData.YSJE = GConvert.ToDecimal(mainData.JE);
            mainData.LJQKJE = GConvert.ToDecimal(mainData.SCQKJE) + (GConvert.ToDecimal(mainData.YSJE) - GConvert.ToDecimal(mainData.SSJE));

            object ret = new {
                header = mainData,
                detail = data
            };

            return GenRet.Success("通知单信息", ret);
        }

        /// <summary>
        /// Uppercases the name, then keeps only characters for which char.IsLetterOrDigit is true,
        /// plus '_'. That test also accepts non-Latin letters. Every other character is dropped
        /// rather than rejected, so "spycd; x" becomes "SPYCDX", and input made only of such
        /// characters yields an empty name. A null table throws at ToUpper.
        /// </summary>
        private static string SanitizeTableName(string table)
        {
            return new string(table.ToUpper().Where(c => char.IsLetterOrDigit(c) || c == '_').ToArray());
        }
        #endregion
    }

    
}
