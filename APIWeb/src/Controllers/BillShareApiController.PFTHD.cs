/*
 * Returns one PFTHD document as a header record plus its PFTHDMX lines, grouped to the level the
 * caller asks for. The same request object is loaded first with the header query settings and then
 * with the detail settings, so each ParamQuery must be built before the next load. The detail
 * grouping and ordering are chosen to match the columns left in the select. Header totals are then
 * recomputed in code and wrapped in a success result.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using Bralalia.Core;
using API.Web.Models;
using Bralalia.Utils;
using Bralalia.Data;

namespace API.Web.Controllers
{
    public partial class BillShareApiController:ApiController
    {
        #region    批发退货

        private object GetBillInfoForPFTHD(RequestWrapper request)
        {
            // The header filter sets defaultIgnoreEmpty to false, so the djbh condition is not
            // turned off by default. LJQKJE and SKFS are placeholders that are filled in after the
            // query.
            var headerXml = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC,
                                    A.SL AS SL, A.JE AS JE, A.FYJE, A.ZRJE, A.YSJE, A.BYZD8 AS SSJE,A.HXJE,
                                    A.JE_2 AS SCQKJE, 0.00 AS LJQKJE, '' AS SKFS,
                                    A.BZ
                                </select>
                                <from>
                                    dbo.PFTHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            // The detail lines flip the sign of the summed SL and JE. IMG takes the first SPTPK
            // name by ID for the SPDM, which is valid because SPDM is grouped.
            var detailXml = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, -SUM(A.SL) AS SL, -SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    PFTHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            var level = request["level"];
            var service = new PFTHDService();
            var groupFields = "";
            var orderFields = "";
            // Level "0" drops both GG columns and level "1" drops GG2. Any other value, including
            // a missing one, keeps both.
            if (level == "0")
            {
                // This text must match the select exactly. If it does not, the GG columns stay in
                // the select while missing from GROUP BY.
                detailXml = detailXml.Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ";
                orderFields = "A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                detailXml = detailXml.Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,", "");
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderFields = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                // Every non-aggregated select column must appear here, or the grouped query is
                // invalid.
                groupFields = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ";
                orderFields = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            request.LoadSettingXmlString(headerXml);
            var headerParamQuery = request.ToParamQuery();
            dynamic headerModel = service.GetDynamic(headerParamQuery);
            // This overwrites the header settings, which is why headerParamQuery was built first.
            request.LoadSettingXmlString(detailXml);
            var detailParamQuery = request.ToParamQuery();
            detailParamQuery.GroupBy(groupFields);
            detailParamQuery.OrderBy(orderFields);
            var detailModelList = service.GetDynamicList(detailParamQuery);
            headerModel.SKFS = GetSKInfo(request);
            // For example, JE 1000, FYJE 50, ZRJE 20 and HXJE 100 give 870. This replaces the YSJE
            // value that was read from the table.
            headerModel.YSJE = GConvert.ToDecimal(headerModel.JE) - GConvert.ToDecimal(headerModel.FYJE) + GConvert.ToDecimal(headerModel.ZRJE) - GConvert.ToDecimal(headerModel.HXJE);
            // Continuing the example, SCQKJE 200 and SSJE 500 give 200 + (870 − 500) = 570.
            headerModel.LJQKJE = GConvert.ToDecimal(headerModel.SCQKJE) + (GConvert.ToDecimal(headerModel.YSJE) - GConvert.ToDecimal(headerModel.SSJE));
            var data = new { Header = headerModel, Detail = detailModelList };
            return GenRet.Success("批发退货单详情", data);
        }
        #endregion
    }
}
