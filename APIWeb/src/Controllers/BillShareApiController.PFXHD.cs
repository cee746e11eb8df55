/*
 * Loads one bill, looked up by its DJBH, as a header row plus its line items, and returns both in
 * one success response. The same request is loaded first with the header query settings and then
 * with the line-item settings, so each parameter query has to be built before the next load. The
 * "level" parameter decides how finely line items are grouped. Amount fields on the header are
 * recomputed in code after the queries run.
 */
using System.Collections.Concurrent;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Bralalia.Core;
using Bralalia.Data;
using System.Data.SqlClient;
using System.Data;
using Bralalia.Utils;
using API.Web.Models;

namespace API.Web.Controllers
{
    public partial class BillShareApiController : ApiController
    {
        /// <summary>
        /// 获取批发销货开单列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetBillInfoForPFXHD(RequestWrapper request) {
            // CANGKU and KEHU are inner joined, so a bill whose DM2 or DM1 has no match yields no
            // header row. YUANGONG is left joined, so a missing employee only leaves YGMC empty.
            // LJQKJE and SKFS are selected as fixed values and filled in afterwards.
            string masterSetting = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC,
                                    A.SL, A.JE, A.FYJE, A.ZRJE, A.YSJE, A.BYZD11 AS SSJE,A.HXJE,
                                    A.JE_2 AS SCQKJE, 0.00 AS LJQKJE, '' AS SKFS,
                                    A.BZ
                                </select>
                                <from>
                                    dbo.PFXHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            // SL and JE are summed, so every other selected column must be in the group list. Each
            // level therefore trims this select list and supplies a matching groupFields. IMG
            // takes the first SPTPK name by ID with ".jpg" appended, or NULL if the item has none.
            string detailSetting = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL) AS SL, SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    PFXHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            string level = request["level"];
            PFXHDService service = new PFXHDService();
            string groupFields = "";
            string orderFields = "";
            // Levels "0" and "1" narrow the grouping; any other value groups as level "2".
            if (level == "0")
            {
                // The removed text must match the select list in detailSetting character for character;
                // if it drifts, Replace does nothing and the size columns stay selected without
                // being grouped.
                detailSetting = detailSetting.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                // Grouping on HH and SPDM without sizes merges every size row of an item on a bill
                // line into one summed row.
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ";
                orderFields = "A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                // Level "1" keeps GG1 but drops GG2, so rows are summed across GG2 values; the
                // removed text must match exactly, as with level "0".
                detailSetting = detailSetting.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderFields = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderFields = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }
            request.LoadSettingXmlString(masterSetting);
            var param = request.ToParamQuery();
            var master = service.GetDynamic(param);
            request.LoadSettingXmlString(detailSetting);
            param = request.ToParamQuery();
            // Grouping and ordering are added to the query built from detailSetting; orderFields
            // sets the order explicitly for each level.
            param.GroupBy(groupFields);
            param.OrderBy(orderFields);
            var data = service.GetDynamicList(param);
            master.SKFS = GetSKInfo(request);
            // YSJE is replaced rather than read as stored, e.g. JE 1000 + FYJE 50 - ZRJE 100 =
            // 950.
            master.YSJE = GConvert.ToDecimal(master.JE) + GConvert.ToDecimal(master.FYJE) - GConvert.ToDecimal(master.ZRJE);
            // Uses the YSJE just recomputed, e.g. SCQKJE 200 + (950 - SSJE 700 - HXJE 50) = 400.
            master.LJQKJE = GConvert.ToDecimal(master.SCQKJE) + (GConvert.ToDecimal(master.YSJE) - GConvert.ToDecimal(master.SSJE) - GConvert.ToDecimal(master.HXJE));
            return GenRet.Success("批发销货单详情", new { Master = master, Items = data });
        }
    }
}
