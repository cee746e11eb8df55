/*
 * Serves two stock report endpoints on an ASP.NET Web API controller, and both validate the
 * request before doing any work. GetJXCLSForDJ passes the validated request to its service and
 * wraps the result. GetSPKCHZTJ builds its SQL in two stages on the same request. First it loads
 * settings that sum quantity per warehouse and item, and turns the query into a subquery string
 * aliased A. It then loads the outer settings, which join item attributes onto that subquery,
 * pages the result, and fills picture and extra values row by row.
 */
using System;
using System.Linq;
using System.Web.Http;
using System.Net.Http;
using Bralalia.Core;
using Bralalia.Utils;

using API.Web.Models;
namespace API.Web.Controllers
{
    public partial class ReportApiController : ApiController {
		/// <summary>
		/// The check returns a tuple: Item1 is the pass flag and Item2 the error message, which is
		/// returned with empty data.
		/// </summary>
		public object GetJXCLSForDJ(RequestWrapper request) {
            var checkArgument = CheckArgumentForGetJXCLSForDJ(request);
            if (!checkArgument.Item1)
                return GenRet.Error(checkArgument.Item2, "");
            dynamic result = new JXCLSTJService().GetJXCLSForDJ(request);
            return GenRet.Success("按单据级", result);
        }

        public object GetSPKCHZTJ(RequestWrapper request) {
            var checkArgument = CheckArgumentForGetSPKCHZTJ(request);
            if (!checkArgument.Item1)
                return GenRet.Error(checkArgument.Item2, "");

            // Inner stage settings: empty request fields are skipped (defaultIgnoreEmpty), and
            // A.qrrq uses lessequal, so quantities are summed over all rows up to the given date.
            var otherSetting = @"<settings defaultOrderBy='A.SPDM'>
                            <select>
                                 A.CKDM,CANGKU.CKMC,A.SPDM,SUM(A.SL) AS SL
                            </select>
                            <from>
                                 VW_CKJXCMX A WITH (NOLOCK) 
                                 INNER JOIN CANGKU on A.CKDM = CANGKU.CKDM
                                 INNER JOIN ShangPin ON ShangPin.SPDM = A.SPDM 
                                 LEFT JOIN FJSX1 ON FJSX1.SXDM = SHANGPIN.FJSX1
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='CANGKU.qddm' cp='equal'></field>
                                <field name='A.ckdm' cp='equal'></field>
                                <field name='A.qrrq' cp='lessequal'></field>
                                <field name='A.qr' cp='equal'></field>
                                <field name='A.spdm' cp='equal'></field>
                                <field name='A.ys' cp='equal'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(otherSetting);
            var pqj = request.ToParamQuery();

            // The restriction is applied only when the flag is exactly "0"; a missing flag or any
            // other value leaves all breeds visible. The user code goes through EscapeSqlLiteral
            // because it is formatted straight into the SQL text.
            if (!ValidateHelper.IsNull(request["allbreeds"]) && request["allbreeds"] == "0")
            {
                pqj.AndWhere("", "", cp => string.Format(
                    "Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", EscapeSqlLiteral(request["usercode"])));
            }

            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                pqj.AndWhere("", "", data => string.Format(@"Exists(select top 1 1 from UserChannels where UserChannels.vUserCode='{0}' and UserChannels.QDDM=CANGKU.QDDM)",
                    EscapeSqlLiteral(request["usercode"])));
            }
          
            if (!ValidateHelper.IsNull(request["stocksbrowseanalyse"]) && request["stocksbrowseanalyse"] == "0")
            {
                pqj.AndWhere("", "", data => string.Format(@"Exists(select top 1 1 from UserStocksBrowseAnalyse where UserStocksBrowseAnalyse.vUserCode='{0}' and UserStocksBrowseAnalyse.CKDM=A.CKDM)",
                    EscapeSqlLiteral(request["usercode"])));
            }

            // The grouping columns match the non-aggregated columns of the inner select, and
            // GetData().GroupBy is read into the subquery on the next statement.
            pqj.GroupBy("A.CKDM,CANGKU.CKMC,A.SPDM");

            // The subquery exposes only CKDM, CKMC, SPDM and SL under alias A, so the outer select
            // may reference A only through these columns.
            var innerfrom = string.Format("(select {0} from {1} where {2} group by {3}) as A",
                pqj.GetData().Select, pqj.GetData().From, pqj.GetData().WhereSql, pqj.GetData().GroupBy);

            otherSetting = @"<settings defaultOrderBy='A.SPDM'>
                            <select>
                                 A.CKDM,A.CKMC,SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.PIC,SHANGPIN.ZJF,GongHuoShang.GHSMC AS GHSMC ,SHANGPIN.dtDefine2,
                                 FJSX1.SXMC AS SXMC1, FJSX2.SXMC AS SXMC2,FJSX3.SXMC AS SXMC3,FJSX4.SXMC AS SXMC4, FJSX5.SXMC AS SXMC5,FJSX6.SXMC AS SXMC6,
                                 A.SL
                            </select>
                            <from>
                                 TempTable
                                 INNER JOIN SHANGPIN WITH (NOLOCK) ON A.SPDM=SHANGPIN.SPDM 
                                 INNER JOIN dbo.FJSX1 ON FJSX1.SXDM=SHANGPIN.FJSX1 
                                 INNER JOIN dbo.FJSX2 ON FJSX2.SXDM=SHANGPIN.FJSX2 
                                 INNER JOIN dbo.FJSX3 ON FJSX3.SXDM=SHANGPIN.FJSX3 
                                 INNER JOIN dbo.FJSX4 ON FJSX4.SXDM=SHANGPIN.FJSX4 
                                 INNER JOIN dbo.FJSX5 ON FJSX5.SXDM=SHANGPIN.FJSX5 
                                 INNER JOIN dbo.FJSX6 ON FJSX6.SXDM=SHANGPIN.FJSX6
                                 LEFT JOIN dbo.GongHuoShang ON GongHuoShang.GHSDM=SHANGPIN.vDefine5
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                    <field name='SHANGPIN.fjsx1' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx2' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx3' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx4' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx5' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx6' cp='equal'></field>
                                    <field name='SHANGPIN.vDefine5' cp='equal'></field>
                                    <field name='SHANGPIN.dtDefine2' cp='daterange'></field>
                                    <field name='SHANGPIN.SPMC' cp='like' ></field>
                            </where>
                        </settings>";
            // Loading the second settings reconfigures the request, but the inner query is already
            // frozen as text in innerfrom, so this order must be kept.
            request.LoadSettingXmlString(otherSetting);
            var p = request.ToParamQuery();

            // The outer from starts with the placeholder TempTable, and its joins rely on A.SPDM.
            // Replacing the placeholder splices the aggregated subquery in its place.
            p.GetData().From = p.GetData().From.Replace("TempTable", innerfrom);


            // With zerokcflag "1", rows whose summed quantity is 0 are dropped. For example, 5
            // received and 5 shipped gives SL 0, so the row is excluded.
            if (!ValidateHelper.IsNull(request["zerokcflag"]) && request["zerokcflag"] == "1")
            {
                p.AndWhere("", "", cp => "SL<>0");
            }

            // Adds a total of SL over the filtered rows, and isnull turns an empty set into 0.
            p.Summary("isnull(sum(SL),0) SL");
            var service = new SPKCHZTJService();

            var result = service.GetDynamicListWithPaging(p);
            // Each row on the current page triggers extra service calls, so cost grows with page
            // size.
            foreach (var row in result.rows)
            {
                var shangpinService = new ShangPinService();
                // The picture from the multi-image source comes first. Only when it is an empty
                // string is PICDATA loaded from the fallback source.
                row.PIC = shangpinService.GetGoodsPicFromMulImages(row.SPDM);
                if (row.PIC.Length == 0)
                {
                    row.PICDATA = shangpinService.GetGoodsPicFrom3000(row.SPDM);
                }

                // LJJHS is computed per item and warehouse pair, using the full request.
                row.LJJHS = service.GetLJFHS(request, row.SPDM, row.CKDM);
            }

            return GenRet.Success("商品库存汇总统计", result);
        }

        /// <summary>
        /// Doubles single quotes so a value stays inside a SQL string literal, for example a'b
        /// becomes a''b. Null becomes an empty string.
        /// </summary>
        private static string EscapeSqlLiteral(string value)
        {
            return (value ?? "").Replace("'", "''");
        }
    }
}
