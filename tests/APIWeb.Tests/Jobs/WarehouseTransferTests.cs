/*
 * Tests the warehouse transfer bill, its request and its notice through TestApp against a "Bus"
 * database seeded with one channel, two warehouses and SP1 priced BZSJ 10 and SJ1 8. Only CK1
 * starts with stock (10). Unlike the other test classes, no numbering rules are registered, so
 * each test reads the bill number from the save reply. Form and Line build the JSON every save
 * sends, and Stock reads SP1's quantity in one warehouse to follow the move out of CK1 and into
 * CK2.
 */
using Bralalia.Data;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>The warehouse transfer bill (SPYCD), its request (YCJRD) and its notice (YSEND) through the app:
    /// goods SP1 moved from warehouse CK1 (10 in stock) to CK2.</summary>
    public class WarehouseTransferTests
    {
        /// <summary>
        /// One SP1 line of 2 at 10, amount and standard amount 20, matching the SL, JE and BZJE in
        /// Form.
        /// </summary>
        private const string Line = "{MXBH:1,HH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',CKJ:10,ZK:1,DJ:10,SL:2,JE:20,BZJE:20,SPMC:'衬衫'}";

        /// <summary>
        /// more is appended inside the header object, so it must begin with a comma; an empty
        /// string leaves the base header.
        /// </summary>
        private static string Form(string more)
        {
            return "{DJBH:'',RQ:'2026-12-01',QDDM:'QD1',DM1:'CK1',DM2:'CK2',DM4:'01',FPLX:'0',ZDR:'admin',SL:2,JE:20,BZJE:20" + more + "}";
        }

        /// <summary>
        /// CK2 gets no stock row here; its SP1 row appears only once a transfer is received into
        /// it.
        /// </summary>
        private static IDbContext Seed()
        {
            var db = Db.Context("Bus");
            db.Sql(@"insert into QUDAO(QDDM,QDMC) values('QD1','渠道');
                     insert into CANGKU(CKDM,CKMC,QDDM) values('CK1','一仓','QD1');
                     insert into CANGKU(CKDM,CKMC,QDDM) values('CK2','二仓','QD1');
                     insert into FHLX(LXDM,LXMC) values('01','发货');
                     insert into DDLX(DDDM,DDMC) values('01','订货');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,BZSJ,SJ1) values('SP1','衬衫','CS','B1',10,8);
                     insert into GuiGe1(GGDM,GGMC) values('01','红');
                     insert into GuiGe2(GGDM,GGMC,GGWZ2) values('01','M',1);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP1','01','01',10,0,0)").Execute();
            return db;
        }

        /// <summary>
        /// QuerySingle expects one row, so CK2 is read only after receiving has posted into it.
        /// </summary>
        private static decimal Stock(IDbContext db, string ckdm)
        {
            return db.Sql("select SL from SPKCB where CKDM=@0 and SPDM='SP1'", ckdm).QuerySingle<decimal>();
        }

        [Fact]
        public void Transfer_bill_moves_stock_out_then_in_once()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // Saving with YS 1 already takes the goods out of CK1: 10 - 2 = 8.
                var r = app.PostJson("api/SPYCDAPi/Edit", "{form:" + Form(",YS:1,SH:0,YSR:'admin'") + ",list:{inserted:[" + Line + "]}}");
                Assert.Equal("success", (string)r.Json["flag"]);
                string djbh = (string)r.Json["data"]["DJBH"];
                Assert.Equal(8m, Stock(db, "CK1"));

                r = app.Get("api/SPYCDAPi/GetDetails?djbh=" + djbh);
                Assert.Equal(2m, (decimal)r.Json["data"][0]["SL"]);
                // Available quantity is CK1's 8 after the move out.
                Assert.Equal(8m, (decimal)r.Json["data"][0]["Details"][0]["AvailableSL"]);
                // The list is served at the API root without an action name. Status 1 finds the
                // bill saved with YS 1.
                r = app.Get("api/SPYCDAPi?rq=2026-12-01~2026-12-31&allchannels=1&stocksbrowse=1&usercode=admin&pageindex=0&pagesize=10&billstatus=1");
                Assert.Equal(djbh, (string)r.Json["data"]["rows"][0]["DJBH"]);
                // The same list without usercode is refused.
                Assert.Equal("对不起,缺少参数usercode", (string)app.Get("api/SPYCDAPi?rq=2026-12-01~2026-12-31&allchannels=1&stocksbrowse=1&billstatus=1").Json["msg"]);
                r = app.Get("api/SPYCDAPi/GetHistorySale?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1");
                // Latest price 10 is the line's DJ, and the count of 2 is its quantity.
                Assert.Equal(10m, (decimal)r.Json["data"]["LatestSale"]["DJ"]);
                Assert.Equal(2m, (decimal)r.Json["data"]["LatestSaleCount"]["sale"]);

                // Receiving posts into DM2; a received bill refuses any further save.
                r = app.PostJson("api/SPYCDAPi/Edit", "{form:{DJBH:'" + djbh + "',YS:1,SH:1,SHR:'admin'}}");
                Assert.Equal("success", (string)r.Json["flag"]);
                // The identical receive a second time is refused.
                r = app.PostJson("api/SPYCDAPi/Edit", "{form:{DJBH:'" + djbh + "',YS:1,SH:1,SHR:'admin'}}");
                Assert.Equal("error", (string)r.Json["flag"]);
                // CK1 keeps 8 and CK2 holds 2, so the refused second call posted nothing.
                Assert.Equal(8m, Stock(db, "CK1"));
                Assert.Equal(2m, Stock(db, "CK2"));
            }
        }

        [Fact]
        public void Transfer_request_is_saved_and_approved_once()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                // JZ 0 saves the request unapproved.
                var r = app.PostJson("api/YCJRDApi/Edit", "{form:" + Form(",JZ:0") + ",list:{inserted:[" + Line + "]}}");
                Assert.Equal("success", (string)r.Json["flag"]);
                string djbh = (string)r.Json["data"]["DJBH"];

                r = app.PostJson("api/YCJRDApi/Edit", "{form:{DJBH:'" + djbh + "',JZ:1,JZR:'admin'},list:{updated:[{DJBH:'" + djbh + "',MXBH:1,SL:3}]}}");
                Assert.Equal("success", (string)r.Json["flag"]);
                r = app.Get("api/YCJRDApi/GetDetails?djbh=" + djbh);
                Assert.Equal(3m, (decimal)r.Json["data"][0]["SL"]);
                // After approval, even a note change is refused.
                r = app.PostJson("api/YCJRDApi/Edit", "{form:{DJBH:'" + djbh + "',BZ:'x'}}");
                Assert.Equal("error", (string)r.Json["flag"]);
            }
        }

        [Fact]
        public void Transfer_notice_is_built_from_counter_tickets_and_audited()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // Counter ticket GT1 carries 5 of SP1 sold and 1 returned, so the notice built
                // from it holds 4.
                db.Sql(@"insert into DKGZT_FH(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL) values('GT1','1','SP1','01','01',5);
                         insert into DKGZT_TH(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL) values('GT1','1','SP1','01','01',1)").Execute();
                // BillType 1 = notice; BYZD1 5 prices the lines at SJ1 (8): 4 × 8 = 32.
                var r = app.PostJson("api/SPYCDAPi/EditAutoCreate", "{form:" + Form(",BillType:1,BYZD1:5,YSR:'admin'") + ",condition:{djbh:'GT1'}}");
                Assert.Equal("success", (string)r.Json["flag"]);
                string djbh = (string)r.Json["data"]["DJBH"];
                // The notice is stored already audited, with YS "1".
                Assert.Equal("1", db.Sql("select YS from YSEND where DJBH=@0", djbh).QuerySingle<string>());
                Assert.Equal(32m, db.Sql("select JE from YSEND where DJBH=@0", djbh).QuerySingle<decimal>());

                r = app.Get("api/YSENDApi/GetDetails?djbh=" + djbh);
                // 5 sold - 1 returned = 4.
                Assert.Equal(4m, (decimal)r.Json["data"][0]["SL"]);
                // The audited notice refuses further edits through its own API.
                r = app.PostJson("api/YSENDApi/Edit", "{form:{DJBH:'" + djbh + "',BZ:'x'}}");
                Assert.Equal("error", (string)r.Json["flag"]);
            }
        }
    }
}
