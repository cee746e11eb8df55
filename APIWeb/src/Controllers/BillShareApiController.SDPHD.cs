/*
 * Builds the detail view of one bill of type SDPHD for an API call. The header row and its detail
 * rows are fetched through query settings written as XML and loaded into the same request one
 * after the other. The `level` request value decides how many spec columns the detail rows keep
 * and which columns they are grouped and ordered by. The header amounts are then recomputed, and
 * both parts are returned in a success wrapper.
 */
using System;
using System.Linq;
using System.Web.Http;
using Bralalia.Core;
using Bralalia.Utils;
using API.Web.Models;

namespace API.Web.Controllers
{
    public partial class BillShareApiController : ApiController
    {
        private object GetBillInfoForSDPHD(RequestWrapper request)
        {
            // LJQKJE and SKFS are only placeholders here, and YSJE is recomputed further down, so
            // all three are overwritten before the result is returned.
            var settingMain = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ,
                                    A.FYJE, A.ZRJE, A.YSJE, A.BYZD8 AS SSJE,A.HXJE,
                                    A.JE_2 AS SCQKJE, 0.00 AS LJQKJE, '' AS SKFS
                                </select>
                                <from>
                                    dbo.SDPHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";
            // The Replace calls below match the spec-column text in this select exactly. If the
            // spacing changes, nothing gets removed, and the ungrouped columns left in the select
            // would no longer match the GROUP BY list.
            var settingDetail = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, SUM(A.SL) AS SL, SUM(A.JE) AS JE, A.BZ,(SELECT TOP 1 (NAME + '.jpg')  FROM dbo.SPTPK WHERE SPDM = A.SPDM ORDER BY ID) as IMG
                               </select>
                                <from>
                                    SDPHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";

            var sdphdService = new Models.SDPHDService();
            // 查询样式类型
            var level = request["level"];
            // 通过查询样式类型，动态修改对应Sql语句，查询对应结果
            var mxSelectGroupBy = "";
            var mxOrderBy = "";
            // A level other than "0" or "1" groups and orders as level "2".
            if (level == "0")
            {
                settingDetail = settingDetail
                    .Replace("A.GG1DM, GuiGe1.GGMC AS GG1MC, A.GG2DM, GuiGe2.GGMC AS GG2MC,","");
                // Every non-aggregated column left in the select must be listed here. Rows that
                // differ only in the dropped specs are merged, with their SL and JE summed.
                mxSelectGroupBy = "A.HH,A.SPDM,SHANGPIN.SPMC,A.CKJ, A.ZK, A.DJ, A.BZ,A.DJBH";
                mxOrderBy = "A.HH,A.SPDM";
            }
            else if (level == "1")
            {
                settingDetail = settingDetail
                    .Replace("A.GG2DM, GuiGe2.GGMC AS GG2MC,","");
                mxSelectGroupBy = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                mxOrderBy = "A.HH,A.SPDM,A.GG1DM";
            }
            else
            {
                mxSelectGroupBy = "A.HH,A.SPDM,SHANGPIN.SPMC,A.GG1DM,GuiGe1.GGMC,A.GG2DM,GuiGe2.GGMC,A.CKJ,A.ZK,A.DJ,A.BZ,A.DJBH";
                mxOrderBy = "A.HH,A.SPDM,A.GG1DM,A.GG2DM";
            }

            // The request keeps only the most recently loaded settings, so the header query has to
            // be built before the detail settings replace them.
            request.LoadSettingXmlString(settingMain);
            var query = request.ToParamQuery();
            // 查询配货单数据结果
            dynamic billInfo = sdphdService.GetDynamic(query);

            request.LoadSettingXmlString(settingDetail);
            query = request.ToParamQuery();
            // The grouping and ordering chosen by level are added to the query built from the
            // detail settings.
            query.GroupBy(mxSelectGroupBy);
            query.OrderBy(mxOrderBy);
            // 查询配货单数据结果-明细
            var billInfoDetail = sdphdService.GetDynamicList(query);

            billInfo.SKFS = GetSKInfo(request);
            // YSJE must be computed before LJQKJE, which reads it. For example, JE 1000, FYJE 50
            // and ZRJE 30 give YSJE 1020. With SCQKJE 200, SSJE 900 and HXJE 20, LJQKJE is 200 +
            // (1020 − 900 − 20) = 300.
            billInfo.YSJE = GConvert.ToDecimal(billInfo.JE) + GConvert.ToDecimal(billInfo.FYJE) - GConvert.ToDecimal(billInfo.ZRJE);
            billInfo.LJQKJE = GConvert.ToDecimal(billInfo.SCQKJE) + (GConvert.ToDecimal(billInfo.YSJE) - GConvert.ToDecimal(billInfo.SSJE) - GConvert.ToDecimal(billInfo.HXJE));

            // The response holds the single header row as `main` and the list of detail rows as
            // `mx`.
            var result = new { main = billInfo, mx = billInfoDetail };
            return GenRet.Success("商店配货单详细信息", result);
        }
    }
}
