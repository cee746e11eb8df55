using System.Collections.Generic;
using System.Linq;
using API.Web.Models;
using Bralalia.Core;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace APIWeb.Tests.Framework
{
    /// <summary>The rules the list queries and the edits rest on: settings XML + request values to SQL.</summary>
    public class QueryTests
    {
        private const string Fields =
            "<field name='A.dm1' cp='equal'></field><field name='A.djbh' cp='like'></field><field name='A.mxbh' cp='numberequal'></field>" +
            "<field name='cast(LastChanged as bigint)' cp='greaterequal' variable='ts'></field><field name='A.sl' cp='greaterofnumber'></field>" +
            "<field name='A.qrrq' cp='lessequal'></field><field name='A.djbh' cp='in' variable='djbhs'></field>" +
            "<field name='goods' cp='mullike' extend='S.SPDM,S.SPMC'></field><field name='customers' cp='extendmullike' extend='K.KHDM,K.KHMC'></field>";

        private static string Where(string whereAttributes, object values)
        {
            return RequestWrapper.Instance()
                .LoadSettingXmlString("<settings><select>A.DJBH</select><from>A</from><where " + whereAttributes + ">" + Fields + "</where></settings>")
                .SetRequestData(JObject.FromObject(values)).ToParamQuery().GetData().WhereSql;
        }

        [Fact]
        public void Each_cp_renders_its_condition_and_an_empty_value_adds_none_only_when_ignored()
        {
            Assert.Equal("(A.dm1 = 'K''1') and (A.djbh like '%PF%') and (A.mxbh = 3) and (cast(LastChanged as bigint) >= 100) and (A.sl > 0)" +
                " and (A.qrrq <= '2018-01-31') and (A.djbh in ('a','b')) and ((S.SPDM like '%x y%' or S.SPMC like '%x y%'))" +
                " and ((K.KHDM like '%x%' or K.KHMC like '%x%') and (K.KHDM like '%y%' or K.KHMC like '%y%'))",
                Where("defaultIgnoreEmpty='true'", new { dm1 = "K'1", djbh = "PF", mxbh = 3, ts = "100", sl = "0", qrrq = "2018-01-31", djbhs = "a,b", goods = "x y", customers = "x y" }));

            var empty = new { dm1 = "", djbh = (string)null, mxbh = "", ts = "", sl = " ", qrrq = "", djbhs = "", goods = "", customers = "" };
            Assert.Equal("1=1", Where("defaultIgnoreEmpty='true'", empty));
            // defaultIgnoreEmpty='false' (and a bare <where>) keeps the condition: an empty key matches no row.
            Assert.StartsWith("(A.dm1 = '') and (A.djbh like '%%') and (A.mxbh = NULL)", Where("defaultIgnoreEmpty='false'", empty));
            Assert.StartsWith("(A.dm1 = '')", Where("", new { }));
            // A value that is not a number matches nothing instead of reaching the SQL text.
            Assert.Contains("(A.mxbh = NULL)", Where("defaultIgnoreEmpty='true'", new { mxbh = "1;drop table A" }));

            // Programmatic conditions are never dropped: raw lambdas, ints, and the extra value read back as Extend[0].
            var q = ParamQuery.Instance().AndWhere("", "", cp => "SL<>0").AndWhere("bWorkMan", 1)
                .AndWhere("RQ", "2018-01-01", cp => string.Format("({0} between '{1}' and '{2}')", cp.Column, cp.Value, ((object[])cp.Extend)[0]), "2018-01-07");
            Assert.Equal("(SL<>0) and (bWorkMan = '1') and ((RQ between '2018-01-01' and '2018-01-07'))", q.GetData().WhereSql);
        }

        [Fact]
        public void Date_ranges_take_both_bounds_by_whole_days_with_any_separator()
        {
            string Range(string value) { return Cp.DateRange(new WhereData { Column = "A.RQ", Value = value }); }
            const string Both = "datediff(day,'2018-01-01',A.RQ)>=0 and datediff(day,'2018-01-31',A.RQ)<=0";
            Assert.Equal(Both, Range("2018-01-01到2018-01-31"));
            Assert.Equal(Both, Range("2018-01-01~2018-01-31"));
            Assert.Equal(Both.Replace("'2018-01-01'", "'2018-01-01 00:00:00'").Replace("'2018-01-31'", "'2018-01-31 23:59:59'"),
                Range("2018-01-01 00:00:00,2018-01-31 23:59:59"));
            Assert.Equal("datediff(day,'2018-01-05',A.RQ)>=0 and datediff(day,'2018-01-05',A.RQ)<=0", Range("2018-01-05"));
            Assert.Equal("datediff(day,'2018-01-05',A.RQ)>=0", Range("2018-01-05到"));
            Assert.Equal("datediff(day,'2018-01-05',A.RQ)<=0", Range("到2018-01-05"));
            Assert.Equal("1=1", ParamQuery.Instance().AndWhere("A.RQ", null, Cp.DateRange).GetData().WhereSql);
        }

        [Fact]
        public void Paging_sorting_count_and_summary_render_from_the_request()
        {
            var request = RequestWrapper.Instance().LoadSettingXmlString(
                "<settings defaultOrderBy='A.RQ DESC'><select>A.DM1, K.KHMC AS MC, SUM(A.SL) AS SL</select><from>PFJRD A</from>" +
                "<where defaultIgnoreEmpty='true'><field name='A.dm1' cp='equal'></field></where></settings>")
                .SetRequestData(JObject.Parse("{pagesize:'10',pageindex:'2',sortname:'SL',sortorder:'desc',dm1:''}"));
            var q = request.ToParamQuery().GroupBy("A.DM1,K.KHMC").Summary("isnull(sum(SL),0) as SL");

            // The row number stays inside: the outer list names the query's own columns; the alias sorts by its expression.
            Assert.Equal("SELECT [DM1],[MC],[SL] FROM (SELECT A.DM1, K.KHMC AS MC, SUM(A.SL) AS SL,ROW_NUMBER() OVER (ORDER BY SUM(A.SL) desc) AS __rn" +
                " FROM PFJRD A WHERE 1=1 GROUP BY A.DM1,K.KHMC) __t WHERE __rn > 20 AND __rn <= 30 ORDER BY __rn", q.ToSelectSql("X", true));
            Assert.Equal("SELECT COUNT(1) FROM (SELECT 1 AS __c FROM PFJRD A WHERE 1=1 GROUP BY A.DM1,K.KHMC) __t", q.ToCountSql("X"));
            Assert.Equal("SELECT isnull(sum(SL),0) as SL FROM (SELECT A.DM1, K.KHMC AS MC, SUM(A.SL) AS SL FROM PFJRD A WHERE 1=1 GROUP BY A.DM1,K.KHMC) __t",
                q.ToSummarySql("X"));

            // OrderBy replaces the request's sort; without pagesize there is no paging; an injected sortname is ignored.
            Assert.EndsWith("GROUP BY A.DM1,K.KHMC ORDER BY K.KHMC",
                request.SetRequestData("pagesize", "").ToParamQuery().GroupBy("A.DM1,K.KHMC").OrderBy("MC").ToSelectSql("X", true));
            Assert.EndsWith("ORDER BY A.RQ DESC", request.SetRequestData("sortname", "1;delete from A").ToParamQuery().ToSelectSql("X", true));
            Assert.Equal("SELECT COUNT(1) FROM T WHERE 1=1", ParamQuery.Instance().ToCountSql("T"));
        }

        [Fact]
        public void A_service_pages_counts_and_sums_filtered_and_grouped_rows()
        {
            using (new TestApp())
            {
                var db = Db.Context("Bus");
                for (int i = 1; i <= 7; i++)
                    db.Sql("insert into PFJRD (DJBH, RQ, DM1, SL) values (@0, @1, @2, @3)", "PF0" + i, "2018-01-0" + i + " 10:30:00", i % 2 == 0 ? "K2" : "K1", i).Execute();
                var request = RequestWrapper.Instance().LoadSettingXmlString(
                    "<settings defaultOrderBy='A.RQ DESC'><select>A.DJBH, A.DM1, A.SL</select><from>PFJRD A WITH (NOLOCK)</from>" +
                    "<where defaultIgnoreEmpty='true'><field name='A.rq' cp='daterange'></field><field name='A.dm1' cp='equal'></field></where></settings>")
                    .SetRequestData(JObject.Parse("{rq:'2018-01-02到2018-01-06',pagesize:'2',pageindex:'1',dm1:''}"));

                // Days 2..6 (the end day whole), newest first, 0-based page 1 of 2 rows; the total and the sum cover all five.
                var result = new PFJRDService().GetDynamicListWithPaging(request.ToParamQuery().Summary("isnull(sum(SL),0) as SL"));
                var rows = ((IEnumerable<dynamic>)result.rows).Select(r => (IDictionary<string, object>)r).ToList();
                Assert.Equal(new[] { "PF04", "PF03" }, rows.Select(r => (string)r["DJBH"]));
                Assert.Equal(new[] { "DJBH", "DM1", "SL" }, rows[0].Keys);
                Assert.Equal(5, (int)result.total);
                Assert.Equal(20m, System.Convert.ToDecimal(result.summary.SL));

                // Grouped: the total counts groups, the summary adds up the grouped rows.
                request.LoadSettingXmlString(
                    "<settings defaultOrderBy='A.DM1'><select>A.DM1, SUM(A.SL) AS SL</select><from>PFJRD A</from>" +
                    "<where defaultIgnoreEmpty='true'><field name='A.rq' cp='daterange'></field></where></settings>").SetRequestData("pageindex", "0");
                result = new PFJRDService().GetDynamicListWithPaging(request.ToParamQuery().GroupBy("A.DM1").Summary("isnull(sum(SL),0) as SL"));
                Assert.Equal(2, (int)result.total);
                Assert.Equal(new[] { "K1", "K2" }, ((IEnumerable<dynamic>)result.rows).Select(r => (string)r.DM1));
                Assert.Equal(20m, System.Convert.ToDecimal(result.summary.SL));
            }
        }

        [Fact]
        public void Actions_get_the_query_string_and_a_json_or_form_body()
        {
            using (var app = new TestApp())
            {
                // RequestWrapper: query values, any case (rq and billtype pass the check, billstatus is missing).
                Assert.Equal("对不起,缺少参数billstatus", (string)app.Get("api/PFJRDApi?RQ=2018-01-01&billtype=0").Json["msg"]);
                // [JsonParam]: the body as a JObject, from JSON or a form.
                const string TooOld = "对不起,App版本过低,请升级!";
                Assert.Equal(TooOld, (string)app.PostJson("api/LoginApi/VerifyLogin", "{\"version\":\"V1.0.0\"}").Json["msg"]);
                Assert.Equal(TooOld, (string)app.PostForm("api/LoginApi/VerifyLogin", "version", "V1.0.0").Json["msg"]);
            }
        }

        [Fact]
        public void An_edit_wrapper_builds_insert_update_delete_and_lookup()
        {
            var wrapper = RequestWrapper.Instance().LoadSettingXmlString(
                "<settings><select>top 1 1</select><table>PFJRDMX</table><columns ignore='ZJF,SPMC'></columns>" +
                "<where><field name='DJBH' cp='equal'></field><field name='MXBH' cp='numberequal'></field></where></settings>")
                .SetRequestData(JObject.Parse("{DJBH:'PF1',MXBH:2,SPDM:\"S'1\",SPMC:'x',SL:3.5,BZ:null,YS:true,RQ:'2018-02-01T08:00:00'}"));

            var insert = wrapper.ToParamInsert();
            Assert.Equal("PFJRDMX", insert.Table);
            Assert.Equal(new[] { "DJBH=PF1", "MXBH=2", "SPDM=S'1", "SL=3.5", "BZ=", "YS=1", "RQ=2018-02-01 08:00:00" },
                insert.Columns.Select(c => c.Key + "=" + c.Value));
            Assert.Null(insert.Columns.Single(c => c.Key == "BZ").Value);

            var update = wrapper.ToParamUpdate();
            Assert.Equal(new[] { "SPDM", "SL", "BZ", "YS", "RQ" }, update.Columns.Select(c => c.Key));
            Assert.Equal("(DJBH = 'PF1') and (MXBH = 2)", update.WhereSql);
            Assert.Equal("(DJBH = 'PF1') and (MXBH = 2)", wrapper.ToParamDelete().WhereSql);
            Assert.Equal("SELECT top 1 1 FROM PFJRDMX WHERE (DJBH = 'PF1') and (MXBH = 2)", wrapper.ToParamQuery().ToSelectSql("X", false));

            // Other settings replace these; the values stay ("table.col" reads "col", any case).
            wrapper.LoadSettingXmlString("<settings><table>PFJRD</table><where><field name='A.djbh' cp='equal'></field></where></settings>");
            Assert.Equal("PF1", wrapper["pfjrd.djbh"]);
            Assert.Null(wrapper["nothing"]);
            Assert.Equal("(A.djbh = 'PF1')", wrapper.ToParamDelete().WhereSql);
            Assert.Equal("PFJRD", wrapper.ToParamDelete().Table);
        }
    }
}
