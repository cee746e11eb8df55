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
        public void Transactions_scalars_and_dynamic_rows_behave_as_the_jobs_read_them()
        {
            using (new TestApp())
            using (var db = Db.Context("Bus"))
            {
                db.UseTransaction(true);
                db.Insert("DSEND").Column("DJBH", "T1").Column("BZ", "x").Execute();
                Assert.Equal(1, db.Sql("select count(1) from DSEND where DJBH = @0", "T1").QuerySingle<int>());
                db.Rollback();
                // A rolled-back insert leaves nothing, and QuerySingle<int> on no row is 0.
                Assert.Equal(0, db.Sql("select top 1 1 from DSEND where DJBH = @0", "T1").QuerySingle<int>());

                db.Sql("insert into DSEND(DJBH, BZ, JE) values(@0, @1, @2)", "T2", "备注", 12.5m).Execute();
                dynamic row = db.Sql("select DJBH, BZ, JE from DSEND where DJBH = @0", "T2").QuerySingle<object>();
                Assert.Equal("备注", (string)row.bz);
                row.Extra = 1;
                Assert.Equal(new[] { "DJBH", "BZ", "JE", "Extra" }, ((IDictionary<string, object>)row).Keys);
                Assert.Equal(12.5m, db.Sql("select JE from DSEND where DJBH = @0", "T2").QuerySingle<decimal>());
            }
        }

        [Fact]
        public void GenRet_replies_flag_msg_data()
        {
            var holder = new MsgHolder();
            Assert.Equal("success", holder.code);
            Assert.Equal(JObject.Parse("{flag:'success',msg:'ok',data:[1]}"), JObject.FromObject(GenRet.Success("ok", new[] { 1 })));
            Assert.Equal(JObject.Parse("{flag:'error',msg:'bad',data:null}"), JObject.FromObject(GenRet.Error("bad")));
            holder.Set(MsgType.Warning, "refused");
            Assert.Equal(JObject.Parse("{flag:'error',msg:'refused',data:'D1'}"), JObject.FromObject(GenRet.Msg(holder, "D1")));
            holder.Set(0, APP.MSG_SAVE_SUCCESS);
            Assert.Equal("success", holder.code);
        }

        [Fact]
        public void A_new_store_takes_the_next_code_and_a_duplicate_name_is_refused()
        {
            using (var app = new TestApp().Start())
            {
                var reply = app.PostJson("api/StoreApi/Edit", "{form:{StoreCode:0,StoreName:'南门店'}}").Json;
                Assert.Equal("success", (string)reply["flag"]);
                reply = app.PostJson("api/StoreApi/Edit", "{form:{StoreCode:0,StoreName:'南门店'}}").Json;
                Assert.Equal("error", (string)reply["flag"]);
                using (var db = Db.Context("Bus"))
                    Assert.Equal(new[] { "1", "2" }, db.Sql("select StoreCode from WangPu_Store order by StoreCode").QueryMany<string>());
            }
        }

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
