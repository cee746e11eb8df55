using System.Collections.Generic;
using System.Linq;
using Bralalia.Core;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace APIWeb.Tests.Framework
{
    /// <summary>The data layer and the service base (issues 4 and 6), through the SQL Server stand-in.</summary>
    public class DataAndServiceTests
    {
        [Fact]
        public void A_bill_edit_inserts_updates_and_deletes_rows_in_one_transaction()
        {
            using (var app = new TestApp().Start())
            using (var db = Db.Context("Bus"))
            {
                var reply = app.PostJson("api/DSENDApi/Edit", @"{form:{BillType:0,DJBH:'',BZ:'new'},
                    list:{inserted:[{MXBH:1,SPDM:'S1',SL:2},{MXBH:2,SPDM:'S2',SL:3}]}}").Json;
                Assert.Equal("success", (string)reply["flag"]);
                var djbh = (string)reply["data"]["id"];
                Assert.Equal(2, db.Sql("select count(1) from DSENDMX where DJBH = @0", djbh).QuerySingle<int>());

                reply = app.PostJson("api/DSENDApi/Edit", "{form:{BillType:0,DJBH:'" + djbh + "',BZ:'changed'}," +
                    "list:{updated:[{DJBH:'" + djbh + "',MXBH:1,SL:5}],deleted:[{DJBH:'" + djbh + "',MXBH:2}]}}").Json;
                Assert.Equal("success", (string)reply["flag"]);
                Assert.Equal("changed", db.Sql("select BZ from DSEND where DJBH = @0", djbh).QuerySingle<string>());
                Assert.Equal(new[] { 5 }, db.Sql("select SL from DSENDMX where DJBH = @0", djbh).QueryMany<int>());

                // A failing detail step rolls the master change back too.
                reply = app.PostJson("api/DSENDApi/Edit", "{form:{BillType:0,DJBH:'" + djbh + "',BZ:'lost'}," +
                    "list:{updated:[{DJBH:'" + djbh + "',MXBH:1,NOSUCHCOLUMN:1}]}}").Json;
                Assert.Equal("error", (string)reply["flag"]);
                Assert.Equal("changed", db.Sql("select BZ from DSEND where DJBH = @0", djbh).QuerySingle<string>());
            }
        }
    }
}
