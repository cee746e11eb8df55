/*
 * Drives the channel transfer, order, notice and warehouse transfer endpoints through an
 * in-process TestApp and checks each reply against the rows it leaves in the database. Each test
 * starts the app, then calls Seed. Seed fills the "Bus" database with master data and stock, and
 * registers numbering rules in "Sys" so that the first bill of each prefix is numbered
 * predictably, such as DB001. Edit is the shared path for creating, editing, querying and printing
 * a bill, and Delete removes one. The tests then read SPKCB, YSYF and the voucher tables directly
 * to confirm stock and receivable postings.
 */
using System.Linq;
using Bralalia.Data;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>The channel transfers through the app: transfer/return bills QDDBD/QDTHD (settled with stock and receivable
    /// postings), transfer orders/return requests DBJRD/DTSQD, transfer/return notices DSEND/DTSND, and the list, print and
    /// delete actions of the warehouse transfer documents SPYCD/YCJRD/YSEND. Warehouses CK1 (SP1 10, SP2 5) and CK2 (1 of
    /// each), customer KH1 for the receivable; receipts post at once (MAIN2 0 BFLT5 2).</summary>
    public class TransferTests
    {
        /// <summary>
        /// The date range covers the bill date set in Head, and page 0 of size 10 leaves room for
        /// the single bill each test makes.
        /// </summary>
        private const string Rq = "rq=2026-12-01~2026-12-31&usercode=admin&allchannels=1&allcustomers=1&stocksbrowse=1&onlyeditselfbill=0&pageindex=0&pagesize=10";
        /// <summary>
        /// BYZD9 starts at 0, so the later EditPrint with count 2 can be checked as a stored 2.
        /// </summary>
        private const string Head = "RQ:'2026-12-01',QDDM:'QD1',DM1:'CK2',DM2:'CK1',DM3:'KH1',DM4:'01',FPLX:'0',ZDR:'admin',BYZD9:0";
        /// <summary>
        /// Two lines totalling quantity 7 and amount 100 (SP1 4 × 10 = 40, SP2 3 × 20 = 60),
        /// matching the SL and JE that Edit sends in the header.
        /// </summary>
        private const string Lines = "inserted:[{MXBH:1,HH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:4,CKJ:10,ZK:1,DJ:10,JE:40},"
                                   + "{MXBH:2,HH:2,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:3,CKJ:20,ZK:1,DJ:20,JE:60}]";

        /// <summary>
        /// Inserts the channel, the two warehouses, customer KH1, the lookup rows, the goods, the
        /// stock rows and the MAIN2 settings in one batch. It returns the "Bus" context so tests
        /// can inspect tables after calling the app.
        /// </summary>
        private static IDbContext Seed()
        {
            var db = Db.Context("Bus");
            db.Sql(@"insert into QUDAO(QDDM,QDMC) values('QD1','渠道');
                     insert into CANGKU(CKDM,CKMC,QDDM) values('CK1','总仓','QD1');
                     insert into CANGKU(CKDM,CKMC,QDDM) values('CK2','分店','QD1');
                     insert into KEHU(KHDM,KHMC,JSXZ,XYJE,SFZ) values('KH1','客户','0',1000,1);
                     insert into FHLX(LXDM,LXMC) values('01','发货');
                     insert into DDLX(DDDM,DDMC) values('01','订货');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM) values('SP1','衬衫','CS','B1');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM) values('SP2','裤子','KZ','B2');
                     insert into GuiGe1(GGDM,GGMC) values('01','红');
                     insert into GuiGe2(GGDM,GGMC,GGWZ2) values('01','M',1);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP1','01','01',10,0,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP2','01','01',5,0,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK2','SP1','01','01',1,0,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK2','SP2','01','01',1,0,0);
                     insert into MAIN2(ID,BFLT5) values('0',2);
                     insert into MAIN2(ID,FLAG7) values('2',1)").Execute();
            // Numbering rules: transfer, return, order, return request, notice, return notice; rounding, fee, receipt.
            foreach (var rule in new[] { "003,804,80402003,DB", "003,804,80403003,DT", "003,804,80402001,DD", "003,804,80403001,DS", "003,804,80402002,DF",
                                         "003,804,80403002,DN", "011,81103,81103001,TZ", "011,81103,81103002,FY", "011,81103,81103004,SK" })
            {
                // Each rule string holds list ID, module ID, function ID and prefix, in the order
                // the insert takes them.
                var v = rule.Split(',');
                // Serial length 3 with serial 0 makes the first number of each prefix end in 001,
                // which is why tests expect DB001, DT001, DD001 and so on.
                Db.Context("Sys").Sql("insert into SM_BillCodingRule(vListID,vModuleID,vFuncID,vPrefix,vDateFormat,iSerialLen,iSerialNo,vSerialDate) values(@0,@1,@2,@3,'',3,0,'')",
                    v[0], v[1], v[2], v[3]).Execute();
            }
            return db;
        }

        /// <summary>
        /// Ordered by SPDM, so each warehouse yields [SP1, SP2]. Concatenating CK1 then CK2 gives
        /// the four values the tests compare.
        /// </summary>
        private static decimal[] Stock(IDbContext db, string ckdm)
        {
            return db.Sql("select SL from SPKCB where CKDM=@0 order by SPDM", ckdm).QueryMany<decimal>().ToArray();
        }

        /// <summary>
        /// The reply text is the failure message, so a failed assertion shows what the server
        /// answered.
        /// </summary>
        private static void Ok(TestApp.Reply r) { Assert.True("success" == (string)r.Json["flag"], r.ToString()); }

        private static string Edit(TestApp app, string api, int bt, string djbh)
        {
            // An empty DJBH asks the app to assign a number from the registered rule.
            var r = app.PostJson("api/" + api + "/Edit", "{form:{BillType:" + bt + ",DJBH:''," + Head + ",SL:7,JE:100},list:{" + Lines + "}," +
                "receipt:[{MXBH:1,KMDM:'01',JE:50,BZ:''}],cost:[{MXBH:1,KMDM:'01',JE:5,BZ:''}]}");
            Ok(r);
            var d = r.Json["data"];
            // Different APIs return the new number under different keys, so the first non-null of
            // DJBH, formID and id is compared.
            Assert.Equal(djbh, (string)(d["DJBH"] ?? d["formID"] ?? d["id"]));
            // Updated and deleted rows carry their own DJBH; inserted ones get the bill's.
            Ok(app.PostJson("api/" + api + "/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "',BZ:'改'},list:{updated:[{DJBH:'" + djbh + "',MXBH:1,SL:2,JE:20}]," +
                "deleted:[{DJBH:'" + djbh + "',MXBH:2}],inserted:[{MXBH:3,HH:3,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:1,CKJ:20,ZK:1,DJ:20,JE:20,BZ:'行'}]}}"));
            r = app.Get("api/" + api + "/GetDetails?billtype=" + bt + "&djbh=" + djbh + "&dm1=KH1");
            Assert.Equal(new[] { 2m, 1m }, r.Json["data"]["DetailsOfGoods"].Select(g => (decimal)g["SL"]));
            // 10 is CK1's seeded SP1 quantity, still untouched because the bill is not settled
            // yet.
            Assert.Equal(10m, (decimal)r.Json["data"]["DetailsOfGoods"][0]["Details"][0]["AvailableSL"]);  // free stock of DM2
            // Every filter here matches only values written by the edit (goods SP2 on the new
            // line, line note, header note), so a single hit shows that each filter sees the
            // edited data.
            r = app.Get("api/" + api + "/Get?billtype=" + bt + "&billstatus=0&spdm=SP2&mxzy=行&bz=改&dm1=CK2&" + Rq);
            Assert.Equal(djbh, (string)r.Json["data"]["rows"].Single()["DJBH"]);
            r = app.Get("api/" + api + "/Get?billtype=" + bt + "&billstatus=0&ZJF=KZ&" + Rq);  // SP2's mnemonic
            Assert.Equal(djbh, (string)r.Json["data"]["rows"].Single()["DJBH"]);
            // Count 2 is what callers later read back as BYZD9 = 2.
            Ok(app.PostJson("api/" + api + "/EditPrint", "{djbh:'" + djbh + "',billtype:" + bt + ",count:2}"));
            return djbh;
        }

        /// <summary>
        /// First checks that a delete without djbh is refused with the missing-parameter message.
        /// It then deletes and requires the master table and its "MX" detail table to be empty
        /// together.
        /// </summary>
        private static void Delete(TestApp app, IDbContext db, string api, int bt, string djbh, string table)
        {
            Assert.Equal("对不起,缺少参数djbh", (string)app.PostJson("api/" + api + "/EditDelete", "{billtype:" + bt + "}").Json["msg"]);
            Ok(app.PostJson("api/" + api + "/EditDelete", "{djbh:'" + djbh + "',billtype:" + bt + "}"));
            // The two counts are summed, so the assertion holds only when both tables are empty.
            Assert.Equal(0, db.Sql("select count(*) from " + table + "MX").QuerySingle<int>() + db.Sql("select count(*) from " + table).QuerySingle<int>());
        }

        /// <summary>
        /// Case 0 is the transfer bill and case 1 the return bill. settle carries the field each
        /// case sets to settle (YS for the transfer, SH for the return), and debt is the expected
        /// signed balance.
        /// </summary>
        [Theory]
        [InlineData(0, "QDDBD", "DB001", "YS:1,SH:0,YSR:'admin'", 10)]
        [InlineData(1, "QDTHD", "DT001", "YS:0,SH:1,SHR:'admin'", -10)]
        public void Channel_transfer_or_return_is_saved_settled_received_printed_and_deleted(int bt, string table, string djbh, string settle, int debt)
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                Edit(app, "QDDBDApi", bt, djbh);
                var r = app.Get("api/QDDBDApi/GetDetails?billtype=" + bt + "&djbh=" + djbh + "&dm1=KH1");
                // The cost voucher of 5 from the first save is still present after the line edit.
                Assert.Equal(5m, (decimal)r.Json["data"]["DetailsOfCost"].Single()["JE"]);
                Assert.Equal(2m, db.Sql("select BYZD9 from " + table).QuerySingle<decimal>());
                // The list without rq is refused before any query runs.
                Assert.Equal("对不起,缺少参数rq", (string)app.Get("api/QDDBDApi/Get?billtype=" + bt + "&billstatus=0&usercode=admin&allchannels=1&stocksbrowse=1&onlyeditselfbill=0").Json["msg"]);

                // Settling takes the goods out (QDDBD from DM2, QDTHD from DM1) and posts 40 - rounding 1 + fee 5 as
                // receivable (negated for the return) with a receipt of 30 + the vouchers settled against it.
                r = app.PostJson("api/QDDBDApi/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "'," + Head + "," + settle + ",LL:1,ZSR:'01',SL:3,JE:40,ZRJE:1,FYJE:5,SSJE:30,SKBZ:'收'}}");
                Ok(r);
                // The balance is read from TheDebtMoney when present, else from YSL.
                Assert.Equal(debt, (decimal)(r.Json["data"]["TheDebtMoney"] ?? r.Json["data"]["YSL"]));
                // Settlement moves the edited quantities (SP1 2, SP2 1). For case 0, CK1 goes from
                // 10 and 5 to 8 and 4, and CK2 stays 1 and 1. For case 1, CK2 goes from 1 and 1 to
                // -1 and 0, and CK1 is untouched.
                Assert.Equal(bt == 0 ? new[] { 8m, 4m, 1m, 1m } : new[] { 10m, 5m, -1m, 0m }, Stock(db, "CK1").Concat(Stock(db, "CK2")));
                // For debt 10, JE is 44 (40 - 1 + 5) and JE1 is 34, and their difference is the
                // balance of 10. For the return, both are negated to -44 and -34.
                Assert.Equal(new[] { 4.4m * debt, 3.4m * debt }, new[] { "JE", "JE1" }.Select(c => db.Sql("select " + c + " from YSYF where DM='KH1'").QuerySingle<decimal>()));
                // The receipt SK001 points back to the settled bill through BYZD3.
                Assert.Equal(djbh, db.Sql("select BYZD3 from XHSKD where DJBH='SK001'").QuerySingle<string>());
                Assert.Equal(new[] { "KH1", "KH1" }, new[] { "YSTZD", "XHFYD" }.Select(t => db.Sql("select DM2 from " + t).QuerySingle<string>()));  // the customer, DM3
                // The ledger balance equals the one returned by the settle call.
                Assert.Equal(debt, (decimal)app.Get("api/QDDBDApi/GetLedger?khdm=KH1").Json["data"]["DebtMoney"]);
                // Settling an already settled bill is refused.
                Assert.Equal("error", (string)app.PostJson("api/QDDBDApi/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "'," + Head + "," + settle + "}}").Json["flag"]);

                // Receiving puts the goods into the other warehouse, once.
                string receive = "{form:{BillType:" + bt + ",DJBH:'" + djbh + "'," + Head + ",YS:1,SH:1,YSR:'admin',SHR:'admin'}}";
                // Receiving adds the same quantities to the other side. For case 0, CK2 goes from
                // 1 and 1 to 3 and 2. For case 1, CK1 goes from 10 and 5 to 12 and 6.
                Ok(app.PostJson("api/QDDBDApi/Edit", receive));
                Assert.Equal(bt == 0 ? new[] { 8m, 4m, 3m, 2m } : new[] { 12m, 6m, -1m, 0m }, Stock(db, "CK1").Concat(Stock(db, "CK2")));
                // A second receive fails, so stock is only posted in once.
                Assert.Equal("error", (string)app.PostJson("api/QDDBDApi/Edit", receive).Json["flag"]);
                r = app.Get("api/QDDBDApi/Get?billtype=" + bt + "&billstatus=3&" + Rq);
                // Status 3 lists the received bill, whose quantity is 3 (2 + 1 from the edited
                // lines).
                Assert.Equal(3m, (decimal)r.Json["data"]["summary"]["SL"]);
                Delete(app, db, "QDDBDApi", bt, djbh, table);
            }
        }

        /// <summary>
        /// Settles a transfer out of CK1 only, then reads the goods pop-up queries with CK2 passed
        /// as khdm.
        /// </summary>
        [Fact]
        public void Goods_pop_up_of_a_channel_transfer_shows_the_last_accepted_price_and_stock()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                Edit(app, "QDDBDApi", 0, "DB001");
                Ok(app.PostJson("api/QDDBDApi/Edit", "{form:{BillType:0,DJBH:'DB001'," + Head + ",YS:1,SH:0,YSR:'admin'}}"));
                // The last accepted price 10 is the DJ of the settled SP1 line.
                var r = app.Get("api/QDDBDApi/GetInfo?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1");
                Assert.Equal(10m, (decimal)r.Json["data"]["lastestprice"]);
                // 10 seeded - 2 moved out = 8.
                Assert.Equal(8m, (decimal)app.Get("api/QDDBDApi/GetInventory?ckdm=CK1&spdm=SP1").Json["data"]["inventory"][0]["SL"]);
                r = app.Get("api/QDDBDApi/GetHistorySale?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1");
                Assert.Equal(2m, (decimal)r.Json["data"]["lastestsale"]["SL"]);
                Assert.Equal("DB001", (string)app.Get("api/QDDBDApi/GetMoreHistorySale?qddm=QD1&khdm=CK2&spdm=SP1&pageindex=0&pagesize=10").Json["data"]["rows"].Single()["DJBH"]);
                // A received return of 1 is counted apart, as a negative quantity.
                Ok(app.PostJson("api/QDDBDApi/Edit", "{form:{BillType:1,DJBH:''," + Head + ",SL:1,JE:10},list:{inserted:[{MXBH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:1,CKJ:10,ZK:1,DJ:10,JE:10}]}}"));
                Ok(app.PostJson("api/QDDBDApi/Edit", "{form:{BillType:1,DJBH:'DT001'," + Head + ",YS:0,SH:1,SHR:'admin'}}"));
                Ok(app.PostJson("api/QDDBDApi/Edit", "{form:{BillType:1,DJBH:'DT001'," + Head + ",YS:1,SH:1,YSR:'admin',SHR:'admin'}}"));
                r = app.Get("api/QDDBDApi/GetHistorySale?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1");
                // The transfer of 2 and the received return of 1 are reported as sale 2 and count
                // -1.
                Assert.Equal(new[] { 2m, -1m }, new[] { "sale", "count" }.Select(k => (decimal)r.Json["data"]["totalsale"][k]));
                // GetInventory without spdm is refused.
                Assert.Equal("对不起,缺少参数spdm", (string)app.Get("api/QDDBDApi/GetInventory?ckdm=CK1").Json["msg"]);
            }
        }

        /// <summary>
        /// Runs the same save, audit, print and delete path over order and notice APIs. audit is
        /// the field each API takes to audit: JZ for orders, YSR for notices.
        /// </summary>
        [Theory]
        [InlineData("DBJRDApi", 0, "DBJRD", "DD001", "JZ:1")]
        [InlineData("DBJRDApi", 1, "DTSQD", "DS001", "JZ:1")]
        [InlineData("DSENDApi", 0, "DSEND", "DF001", "YSR:'admin'")]
        [InlineData("DSENDApi", 1, "DTSND", "DN001", "YSR:'admin'")]
        public void Transfer_order_or_notice_is_saved_audited_printed_and_deleted(string api, int bt, string table, string djbh, string audit)
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                Edit(app, api, bt, djbh);
                // The print in Edit stored its count 2.
                Assert.Equal(2m, db.Sql("select BYZD9 from " + table).QuerySingle<decimal>());
                // The audit post carries only the audit field and no lines.
                Ok(app.PostJson("api/" + api + "/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "'," + audit + "}}"));
                // Status 2 lists exactly the audited bill.
                Assert.Equal(djbh, (string)app.Get("api/" + api + "/Get?billtype=" + bt + "&billstatus=2&" + Rq).Json["data"]["rows"].Single()["DJBH"]);
                // Any further edit of an audited bill is refused with this message.
                Assert.Equal("对不起,该单据已审核不能重复操作", (string)app.PostJson("api/" + api + "/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "',BZ:'x'}}").Json["msg"]);
                Delete(app, db, api, bt, djbh, table);
            }
        }

        /// <summary>
        /// list is the list action name, passed exactly as given, including the upper-case GET for
        /// YSEND.
        /// </summary>
        [Theory]
        [InlineData("SPYCDAPi", "SPYCD", "Get")]
        [InlineData("YCJRDApi", "YCJRD", "Get")]
        [InlineData("YSENDApi", "YSEND", "GET")]
        public void Warehouse_transfer_documents_are_listed_printed_and_deleted(string api, string table, string list)
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // No BillType is sent. DM1 is CK1 and DM2 is CK2, and the number comes back in the
                // reply rather than from the seeded prefixes.
                var r = app.PostJson("api/" + api + "/Edit", "{form:{DJBH:'',RQ:'2026-12-01',QDDM:'QD1',DM1:'CK1',DM2:'CK2',DM4:'01',FPLX:'0',ZDR:'admin',BYZD9:0,SL:7,JE:100},list:{" + Lines + "}}");
                string djbh = (string)r.Json["data"]["DJBH"];
                // zdr 'adm' is only part of the maker name admin, yet the bill is listed, with
                // totals 7 and 100 from Lines.
                r = app.Get("api/" + api + "/" + list + "?billstatus=0&spdm=SP2&dm1=CK1&dm2=CK2&zdr=adm&" + Rq);
                Assert.Equal(new[] { 7m, 100m }, new[] { "SL", "JE" }.Select(c => (decimal)r.Json["data"]["summary"][c]));
                Ok(app.PostJson("api/" + api + "/EditPrint", "{djbh:'" + djbh + "',count:2}"));
                Assert.Equal(2m, db.Sql("select BYZD9 from " + table).QuerySingle<decimal>());
                Ok(app.PostJson("api/" + api + "/EditDelete", "{djbh:'" + djbh + "'}"));
                // Only the detail table is checked here, and it is empty after the delete.
                Assert.Equal(0, db.Sql("select count(*) from " + table + "MX").QuerySingle<int>());
                // Deleting the same number again fails.
                Assert.Equal("error", (string)app.PostJson("api/" + api + "/EditDelete", "{djbh:'" + djbh + "'}").Json["flag"]);
            }
        }

        /// <summary>
        /// Uses its own "Bus" context without Seed, so it relies on nothing but the posted JSON.
        /// </summary>
        [Fact]
        public void A_transfer_notice_edit_inserts_updates_and_deletes_lines_in_one_transaction()
        {
            using (var app = new TestApp().Start())
            using (var db = Db.Context("Bus"))
            {
                // Goods S1 and S2 are not seeded. For this API, the number comes back under
                // data.id.
                var reply = app.PostJson("api/DSENDApi/Edit", @"{form:{BillType:0,DJBH:'',BZ:'new'},
                    list:{inserted:[{MXBH:1,SPDM:'S1',SL:2},{MXBH:2,SPDM:'S2',SL:3}]}}").Json;
                Assert.Equal("success", (string)reply["flag"]);
                var djbh = (string)reply["data"]["id"];
                // Both inserted lines are saved under the assigned number.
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
                // The header still reads "changed", so the header change from the failed call was
                // not kept.
                Assert.Equal("changed", db.Sql("select BZ from DSEND where DJBH = @0", djbh).QuerySingle<string>());
            }
        }
    }
}
