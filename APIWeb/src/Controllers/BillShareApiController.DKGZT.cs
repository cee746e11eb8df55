/*
 * Builds the detail view of one DKGZT bill: a header row read through DKGZTService.GetDynamic and
 * a line list read through GetDynamicList, both driven by XML query settings loaded into the same
 * RequestWrapper. The line list joins DKGZT_FH rows with DKGZT_TH rows whose SL and JE are
 * negated, so TH quantities and amounts show as negative, and the request's level decides how many
 * GG columns each line keeps. Two header fields that the SQL only stubs out are filled in code
 * before the result is wrapped by GenRet.Success.
 */
using Bralalia.Core;
using Bralalia.Utils;
using System;
using System.Linq;
using System.Web;
using System.Web.Http;

namespace API.Web.Controllers
{
    public partial class BillShareApiController : ApiController
    {
        /// <summary>
        /// Reads request["djbh"] and request["level"] and returns the success wrapper holding the
        /// header as obj and the lines as list.
        /// </summary>
        private Object GetBillInfoForDKGZT(RequestWrapper request)
        {
            // Header query on A.djbh. LJQKJE and SKFS are selected only as placeholders (0.00 and
            // '') and are set after the query, while SSJE comes from YKJE and ZRJE from BYZD20.
            string masterSetting = @"<settings>
                                            <select>
                                                A.DJBH, A.RQ, A.DM2 AS CKDM, C.CKMC, A.DM1 AS KHDM, B.KHMC, A.YGDM, D.YGMC,
                                                A.SL, A.JE, A.FYJE, A.BYZD20 AS ZRJE, A.HXJE, A.YSJE, A.YKJE AS SSJE,
                                                A.SCQKJE, 0.00 AS LJQKJE, '' AS SKFS,
                                                A.BZ
                                            </select>
                                            <from>
                                                DKGZT A WITH (NOLOCK)
                                                inner join KEHU B on A.DM1 = B.KHDM 
                                                inner join CANGKU C on A.DM2 = C.CKDM 
                                                left join YUANGONG D  on A.YGDM = D.YGDM 
                                            </from>
                                            <where defaultIgnoreEmpty='false'>
                                                <field name='A.djbh' cp='equal'></field>
                                            </where>
                                        </settings>";
            // {0} is the escaped bill number and {1} is the inner GROUP BY list, so any literal
            // brace added here would break string.Format. The TH branch multiplies SUM(SL) and
            // SUM(JE) by -1, and IMG takes the first SPTPK name by ID with .jpg appended.
            string detailSetting = @"<settings>
                                           <select>
                                                *
                                           </select>
                                            <from>
                                                (   SELECT  A.HH,A.DJBH, A.SPDM, D.SPMC,A.GG1DM, B.GGMC AS GG1MC, A.GG2DM, C.GGMC AS GG2MC,
                                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL) AS SL, SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                                                    FROM DKGZT_FH A
                                                    INNER JOIN dbo.GuiGe1 B ON A.GG1DM = B.GGDM 
                                                    INNER JOIN dbo.GuiGe2 C ON A.GG2DM = C.GGDM 
                                                    INNER JOIN ShangPin D ON A.SPDM=D.SPDM
                                                    WHERE A.DJBH='{0}'
                                                    GROUP BY {1}
                                                 UNION ALL
                                                   SELECT  A.HH,A.DJBH, A.SPDM,D.SPMC,A.GG1DM, B.GGMC AS GG1MC, A.GG2DM, C.GGMC AS GG2MC,
                                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL)*-1 AS SL, SUM(A.JE)*-1 AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                                                    FROM DKGZT_TH A
                                                    INNER JOIN dbo.GuiGe1 B ON A.GG1DM = B.GGDM 
                                                    INNER JOIN dbo.GuiGe2 C ON A.GG2DM = C.GGDM 
                                                    INNER JOIN ShangPin D ON A.SPDM=D.SPDM
                                                    WHERE A.DJBH='{0}'
                                                    GROUP BY {1}
                                                ) AS A
                                            </from>
                                            <where>
                                            </where>
                                    </settings>";

            var level = request["level"];
            var service = new API.Web.Models.DKGZTService();
            // The master settings are loaded and turned into a query before the detail settings
            // are loaded into the same request, so this order must hold.
            request.LoadSettingXmlString(masterSetting);
            var query = request.ToParamQuery();
            var obj = service.GetDynamic(query);

            string GroupBy = "";
            string FieldInfo = "";
            string OrderBy = "";

            if (level == "0")
            {
                // Level 0 strips both GG column pairs from both UNION branches. The text must
                // match the template exactly, spacing included, or nothing is removed and the
                // select lists no longer fit FieldInfo.
                detailSetting = detailSetting.Replace("A.GG1DM, B.GGMC AS GG1MC, A.GG2DM, C.GGMC AS GG2MC,", "");

                FieldInfo = "A.HH,A.SPDM,D.SPMC,A.DJBH,A.CKJ, A.ZK, A.DJ, A.BZ";
                GroupBy = "A.HH,A.SPDM,A.SL,A.JE,A.SPMC,A.DJBH,A.CKJ, A.ZK, A.DJ, A.BZ,A.IMG";
                OrderBy = "HH,SPDM";
            }
            else if (level == "1")
            {
                // Level 1 removes only the GG2 pair, and the leading space is part of the match.
                detailSetting = detailSetting.Replace(" A.GG2DM, C.GGMC AS GG2MC,", "");

                FieldInfo = "A.HH, A.SPDM,D.SPMC,A.GG1DM, B.GGMC,A.DJBH,A.CKJ, A.ZK, A.DJ, A.BZ";
                GroupBy = "A.HH, A.SPDM,A.SL,A.JE,A.SPMC,A.GG1DM, A.GG1MC,A.DJBH,A.CKJ, A.ZK, A.DJ, A.BZ,A.IMG";
                OrderBy = "HH,SPDM,GG1DM";
            }
            else
            {
                // Any other level, null included, keeps both the GG1 and GG2 columns.
                FieldInfo = "A.HH,A.SPDM, D.SPMC,A.GG1DM, B.GGMC, A.GG2DM, C.GGMC,A.DJBH,A.CKJ, A.ZK, A.DJ, A.BZ";
                GroupBy = "A.HH,A.SPDM,A.SL,A.JE, A.SPMC,A.GG1DM, A.GG1MC, A.GG2DM, A.GG2MC,A.DJBH,A.CKJ, A.ZK, A.DJ, A.BZ,A.IMG";
                OrderBy = "HH,SPDM,GG1DM,GG2DM";
            }

            // Single quotes are doubled because the value is spliced into the '{0}' literals, so
            // O'1 becomes O''1. A missing djbh becomes an empty string.
            string djbh = (request["djbh"] ?? "").Replace("'", "''");
            detailSetting = string.Format(detailSetting, djbh, FieldInfo);
            request.LoadSettingXmlString(detailSetting);
            query = request.ToParamQuery();
            // GroupBy and OrderBy apply to the derived table A, so they name its output columns,
            // such as SPMC and IMG, rather than the joined tables.
            query.GroupBy(GroupBy);
            query.OrderBy(OrderBy);
            var list = service.GetDynamicList(query);

            obj.SKFS = GetSKInfo(request);
            // Running arrears are SCQKJE plus YSJE minus SSJE, so 100 + (500 - 300) gives 300.
            obj.LJQKJE = GConvert.ToDecimal(obj.SCQKJE) + (GConvert.ToDecimal(obj.YSJE) - GConvert.ToDecimal(obj.SSJE));

            return GenRet.Success("档口工作台销货详情", new
            {
                obj = obj,
                list = list,
            });
        }
    }

}
