using System;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using Xunit;
using Xunit.Abstractions;

namespace APIWeb.Tests.Jobs
{
    /// <summary>The warehouse transfer bill (SPYCD), its request (YCJRD) and its notice (YSEND) through the app.</summary>
    public class WarehouseTransferTests
    {
        private readonly ITestOutputHelper output;
        public WarehouseTransferTests(ITestOutputHelper output) { this.output = output; }

        private static IDbContext Seed()
        {
            var db = Db.Context("Bus");
            // SCRATCH: columns the stand-in schema still lacks.
            foreach (var t in new[] { "SPYCD", "YCJRD", "YSEND" })
                Try(db, "ALTER TABLE " + t + " ADD BYZD9 numeric(18,6)");
            foreach (var c in new[] { "MXBH varchar(20)", "BZJE numeric(18,6)" })
                Try(db, "ALTER TABLE SPYCDMX ADD " + c);
            foreach (var t in new[] { "YCJRDMX", "YSENDMX" })
                foreach (var c in new[] { "MXBH varchar(20)", "HH numeric(18,6)", "GG1DM varchar(20)", "GG2DM varchar(20)", "CKJ numeric(18,6)", "ZK numeric(18,6)", "DJ numeric(18,6)", "SL numeric(18,6)", "SL_1 numeric(18,6)", "SL_2 numeric(18,6)", "SL_3 numeric(18,6)", "JE numeric(18,6)", "BZJE numeric(18,6)", "BZ varchar(100)" })
                    Try(db, "ALTER TABLE " + t + " ADD " + c);

            db.Sql("insert into QUDAO(QDDM,QDMC) values('QD1','渠道')").Execute();
            db.Sql("insert into CANGKU(CKDM,CKMC,QDDM) values('CK1','一仓','QD1')").Execute();
            db.Sql("insert into CANGKU(CKDM,CKMC,QDDM) values('CK2','二仓','QD1')").Execute();
            db.Sql("insert into FHLX(LXDM,LXMC) values('01','发货')").Execute();
            db.Sql("insert into DDLX(DDDM,DDMC) values('01','订货')").Execute();
            db.Sql("insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,BZSJ,SJ1) values('SP1','衬衫','CS','B1',10,8)").Execute();
            db.Sql("insert into GuiGe1(GGDM,GGMC) values('01','红')").Execute();
            db.Sql("insert into GuiGe2(GGDM,GGMC,GGWZ2) values('01','M',1)").Execute();
            db.Sql("insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP1','01','01',10,0,0)").Execute();
            return db;
        }

        private static void Try(IDbContext db, string sql) { try { db.Sql(sql).Execute(); } catch (Exception) { } }

        private static decimal Stock(IDbContext db, string ckdm)
        {
            return db.Sql("select SL from SPKCB where CKDM=@0 and SPDM='SP1'", ckdm).QuerySingle<decimal>();
        }

        private const string Line = "{MXBH:1,HH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',CKJ:10,ZK:1,DJ:10,SL:2,JE:20,BZJE:20,SPMC:'衬衫'}";

        private static string Form(string more)
        {
            return "{DJBH:'',RQ:'2026-12-01',QDDM:'QD1',DM1:'CK1',DM2:'CK2',DM4:'01',FPLX:'0',ZDR:'admin',SL:2,JE:20,BZJE:20,BillType:0" + more + "}";
        }

        [Fact]
        public void Transfer_bill_moves_stock_out_then_in_and_is_final_once_received()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                var r = app.PostJson("api/SPYCDAPi/Edit", "{form:" + Form(",YS:1,SH:0,YSR:'admin'") + ",list:{inserted:[" + Line + "]}}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                string djbh = (string)r.Json["data"]["DJBH"];
                Assert.False(string.IsNullOrEmpty(djbh));
                Assert.Equal(8m, Stock(db, "CK1"));

                r = app.Get("api/SPYCDAPi/GetDetails?djbh=" + djbh);
                output.WriteLine(r.ToString());
                Assert.Equal(2m, (decimal)r.Json["data"][0]["SL"]);
                Assert.Equal(8m, (decimal)r.Json["data"][0]["Details"][0]["AvailableSL"]);

                r = app.Get("api/SPYCDAPi?usercode=admin&pageindex=0&pagesize=10&billstatus=1");
                output.WriteLine(r.ToString());
                Assert.Equal(1, (int)r.Json["data"]["total"]);

                r = app.PostJson("api/SPYCDAPi/Edit", "{form:{DJBH:'" + djbh + "',YS:1,SH:1,SHR:'admin'}}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                Assert.Equal(8m, Stock(db, "CK1"));
                Assert.Equal(2m, Stock(db, "CK2"));

                r = app.PostJson("api/SPYCDAPi/Edit", "{form:{DJBH:'" + djbh + "',YS:1,SH:1,SHR:'admin'}}");
                output.WriteLine(r.ToString());
                Assert.Equal("error", (string)r.Json["flag"]);
                Assert.Equal(2m, Stock(db, "CK2"));

                // history
                r = app.Get("api/SPYCDAPi/GetHistorySale?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1");
                output.WriteLine(r.ToString());
                r = app.Get("api/SPYCDAPi/GetInfo?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1");
                output.WriteLine(r.ToString());

                db.Sql("update SPYCD set BYZD9=0").Execute();
                r = app.PostJson("api/SPYCDAPi/EditPrint", "{djbh:'" + djbh + "',count:2}");
                output.WriteLine(r.ToString());
                Assert.Equal(2m, db.Sql("select BYZD9 from SPYCD where DJBH=@0", djbh).QuerySingle<decimal>());
                r = app.PostJson("api/SPYCDAPi/EditDelete", "{djbh:'" + djbh + "'}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                Assert.Equal(0, db.Sql("select count(1) from SPYCDMX").QuerySingle<int>());
            }
        }

        [Fact]
        public void Transfer_request_is_saved_and_approved_once()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                var r = app.PostJson("api/YCJRDApi/Edit", "{form:" + Form(",JZ:0") + ",list:{inserted:[" + Line + "]}}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                string djbh = (string)r.Json["data"]["DJBH"];

                r = app.Get("api/YCJRDApi/GetDetails?djbh=" + djbh);
                output.WriteLine(r.ToString());
                Assert.Equal(2m, (decimal)r.Json["data"][0]["SL"]);

                r = app.Get("api/YCJRDApi?usercode=admin&pageindex=0&pagesize=10&billstatus=1");
                output.WriteLine(r.ToString());
                Assert.Equal(1, (int)r.Json["data"]["total"]);

                r = app.PostJson("api/YCJRDApi/Edit", "{form:{DJBH:'" + djbh + "',JZ:1,JZR:'admin'},list:{updated:[{MXBH:1,SL:3}]}}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                r = app.PostJson("api/YCJRDApi/Edit", "{form:{DJBH:'" + djbh + "',BZ:'x'}}");
                output.WriteLine(r.ToString());
                Assert.Equal("error", (string)r.Json["flag"]);

                db.Sql("update YCJRD set BYZD9=0").Execute();
                r = app.PostJson("api/YCJRDApi/EditPrint", "{djbh:'" + djbh + "',count:1}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                r = app.PostJson("api/YCJRDApi/EditDelete", "{djbh:'" + djbh + "'}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
            }
        }

        [Fact]
        public void Transfer_notice_is_built_from_counter_tickets_and_audited()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                db.Sql("insert into DKGZT_FH(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL) values('GT1','1','SP1','01','01',5)").Execute();
                db.Sql("insert into DKGZT_TH(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL) values('GT1','1','SP1','01','01',1)").Execute();
                var r = app.PostJson("api/SPYCDAPi/EditAutoCreate", "{form:" + Form(",BillType:1,BYZD1:5,YSR:'admin'").Replace("BillType:0,", "") + ",condition:{djbh:'GT1'}}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                string djbh = (string)r.Json["data"]["DJBH"];
                Assert.Equal("1", db.Sql("select YS from YSEND where DJBH=@0", djbh).QuerySingle<string>());
                Assert.Equal(32m, db.Sql("select JE from YSEND where DJBH=@0", djbh).QuerySingle<decimal>());

                r = app.Get("api/YSENDApi/GetDetails?djbh=" + djbh);
                output.WriteLine(r.ToString());
                Assert.Equal(4m, (decimal)r.Json["data"][0]["SL"]);
                r = app.Get("api/YSENDApi?usercode=admin&pageindex=0&pagesize=10");
                output.WriteLine(r.ToString());

                r = app.PostJson("api/YSENDApi/Edit", "{form:{DJBH:'" + djbh + "',BZ:'x'}}");
                output.WriteLine(r.ToString());
                Assert.Equal("error", (string)r.Json["flag"]);

                r = app.PostJson("api/SPYCDAPi/EditAutoCreate", "{form:" + Form(",BillType:2,YS:1").Replace("BillType:0,", "") + ",condition:{djbh:'GT1'}}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                r = app.PostJson("api/SPYCDAPi/EditAutoCreate", "{form:" + Form("") + ",condition:{djbh:'GT1'}}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);

                r = app.PostJson("api/YSENDApi/EditDelete", "{djbh:'" + djbh + "'}");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
            }
        }
    }
}
