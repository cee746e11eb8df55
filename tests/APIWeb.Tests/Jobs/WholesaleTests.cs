/*
 * Tests the wholesale bill chain through TestApp: counter tickets, sales and return bills, orders
 * and return requests, and delivery and return notices. Each test starts the app, then Seed fills
 * "Bus" with customer KH1, warehouse CK1 (SP1 10, SP2 5) and the settings rows, and registers
 * "Sys" numbering rules with prefixes DK, XS, XT, DD and FH. The tests follow data from a ticket
 * or order into the bills generated from it. They check stock through Stock, the customer's
 * receivable row through Receivable, and the linked notice, order and voucher rows with direct
 * queries. Later steps depend on earlier ones, such as settling only after an edit, or executing a
 * notice only after auditing it.
 */
using System.Linq;
using Bralalia.Data;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>The wholesale bills through the app: counter ticket DKGZT, sales/return bills PFXHD/PFTHD, orders/return
    /// requests PFJRD/FTSQD and delivery/return notices FSEND/FTSND. Customer KH1, warehouse CK1 with SP1 10 and SP2 5 in
    /// stock; sales and returns post automatically (AutoJZForPF 1) and receipts settle (ZXMAIN 7 FLAG28 1).</summary>
    public class WholesaleTests
    {
        /// <summary>
        /// Unlike the transfer tests, this list query already carries billstatus=0, so tests that
        /// need another status prepend their own.
        /// </summary>
        private const string Rq = "rq=2026-12-01~2026-12-31&billstatus=0&usercode=admin&allchannels=1&allcustomers=1&stocksbrowse=1&onlyeditselfbill=0&pageindex=0&pagesize=10";
        /// <summary>
        /// DM1 is the customer and DM2 the warehouse, the reverse of the channel transfer header.
        /// </summary>
        private const string Head = "RQ:'2026-12-01',QDDM:'QD1',DM1:'KH1',DM2:'CK1',DM4:'01',FPLX:'0',ZDR:'admin'";
        /// <summary>
        /// Counter tickets carry payment method SFKFS 01 and no invoice type.
        /// </summary>
        private const string DkHead = "RQ:'2026-12-01',QDDM:'QD1',DM1:'KH1',DM2:'CK1',DM4:'01',ZDR:'admin',SFKFS:'01'";
        /// <summary>
        /// SP2's 8 exceeds its stock of 5. The negative-stock tests use this as is, and the others
        /// replace it with 1 at 20.
        /// </summary>
        private const string Lines = "inserted:[{MXBH:1,HH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:4,CKJ:10,ZK:1,DJ:10,JE:40},"
                                   + "{MXBH:2,HH:2,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:8,CKJ:20,ZK:1,DJ:20,JE:160}]";

        /// <summary>
        /// Inserts lookups, goods, stock and the ZXMAIN, MAIN and MAIN2 rows, and sets AutoJZForPF
        /// in WangPu_ParamSetting in one batch. It then registers one numbering rule per prefix.
        /// </summary>
        private static IDbContext Seed()
        {
            var db = Db.Context("Bus");
            db.Sql(@"insert into QUDAO(QDDM,QDMC) values('QD1','渠道');
                     insert into CANGKU(CKDM,CKMC,QDDM,BYZD8) values('CK1','一仓','QD1','1');
                     insert into KEHU(KHDM,KHMC,JSXZ,XYJE,SFZ) values('KH1','客户','0',1000,1);
                     insert into FHLX(LXDM,LXMC) values('01','发货');
                     insert into DDLX(DDDM,DDMC,BYZD1) values('01','订货','01');
                     insert into FPLX(FPDM,FPMC) values('0','普通');
                     insert into SFKFS(FSDM,FSMC) values('01','现金');
                     insert into DANWEI(DWDM,DWMC) values('01','件');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,DWMC) values('SP1','衬衫','CS','B1','01');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,DWMC) values('SP2','裤子','KZ','B2','01');
                     insert into GuiGe1(GGDM,GGMC) values('01','红');
                     insert into GuiGe2(GGDM,GGMC,GGWZ2) values('01','M',1);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP1','01','01',10,0,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP2','01','01',5,0,0);
                     insert into ZXMAIN(ID,FLAG16,BINT4,BINT5,FLAG18) values(5,1,1,1,1);
                     insert into ZXMAIN(ID,FLAG28) values(7,1);
                     insert into MAIN(ID,BYZD10) values('0','0');
                     insert into MAIN2(ID,BFLT5) values('0',0);
                     insert into MAIN2(ID,FLAG7) values('2',1);
                     update WangPu_ParamSetting set AutoJZForPF=1 where ID=1").Execute();
            // Numbering rules with a prefix per bill kind: counter ticket, sales, return, order, notice.
            foreach (var rule in new[] { "009,810,81006006,DK", "004,805,80502003,XS", "004,805,80503003,XT", "004,805,80502001,DD", "004,805,80502002,FH" })
            {
                // Fields are list ID, module ID, function ID and prefix.
                var v = rule.Split(',');
                // Serial length 3 from 0 gives first numbers DK001, XS001, XT001, DD001 and FH001.
                Db.Context("Sys").Sql("insert into SM_BillCodingRule(vListID,vModuleID,vFuncID,vPrefix,vDateFormat,iSerialLen,iSerialNo,vSerialDate) values(@0,@1,@2,@3,'',3,0,'')",
                    v[0], v[1], v[2], v[3]).Execute();
            }
            return db;
        }

        /// <summary>
        /// Reads CK1's quantity for one goods code.
        /// </summary>
        private static decimal Stock(IDbContext db, string spdm)
        {
            return db.Sql("select SL from SPKCB where CKDM='CK1' and SPDM=@0", spdm).QuerySingle<decimal>();
        }

        /// <summary>
        /// Reads the JE and JE1 columns of KH1's receivable row with SFLX '1' as a dynamic row and
        /// returns them in that order.
        /// </summary>
        private static decimal[] Receivable(IDbContext db)
        {
            dynamic r = db.Sql("select JE, JE1 from YSYF where DM='KH1' and SFLX='1'").QuerySingle<object>();
            return new[] { (decimal)r.JE, (decimal)r.JE1 };
        }

        /// <summary>
        /// Uses the reply text as the failure message.
        /// </summary>
        private static void Ok(TestApp.Reply r) { Assert.True("success" == (string)r.Json["flag"], r.ToString()); }

        [Fact]
        public void Counter_ticket_is_saved_edited_printed_settled_and_deleted()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // The Replace calls turn the second line into 1 of SP2 at 20, so sales are SP1 4
                // and SP2 1, plus a return of 1 of SP1.
                var r = app.PostJson("api/DKGZTApi/Edit", "{form:{DJBH:''," + DkHead + ",YS:0,SL:11,JE:190,FHJE:200,THJE:10}," +
                    "sales:{" + Lines.Replace("SL:8", "SL:1").Replace("JE:160", "JE:20") + "},returns:{inserted:[{MXBH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:1,CKJ:10,ZK:1,DJ:10,JE:10}]}," +
                    "receipt:[{MXBH:1,KMDM:'01',JE:50,BZ:''}],cost:[{MXBH:1,KMDM:'01',JE:5,BZ:''}]}");
                Ok(r);
                // The ticket number comes back under data.form.
                string djbh = (string)r.Json["data"]["form"];
                Assert.Equal("DK001", djbh);

                // Updated and deleted rows carry their own DJBH, inserted ones get the ticket's.
                r = app.PostJson("api/DKGZTApi/Edit", "{form:{DJBH:'DK001',BZ:'改'},sales:{updated:[{DJBH:'DK001',MXBH:1,SL:3,JE:30}],deleted:[{DJBH:'DK001',MXBH:2}]," +
                    "inserted:[{MXBH:3,HH:3,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:2,CKJ:20,ZK:1,DJ:20,JE:40}]}}");
                Ok(r);
                r = app.Get("api/DKGZTApi/GetDetails?djbh=DK001&dm1=KH1");
                var goods = r.Json["data"]["DetailsOfGoods"];
                Assert.Equal(new[] { 2m, 2m }, goods.Select(g => (decimal)g["SL"]));  // SP1 3 sold - 1 returned; SP2 2
                // The cost voucher of 5 survives the line edit.
                Assert.Equal(5m, (decimal)r.Json["data"]["DetailsOfCost"][0]["JE"]);
                // Printing once is what the list later shows as PrintCount 1.
                Ok(app.PostJson("api/DKGZTApi/EditPrint", "{djbh:'DK001',count:1}"));

                // Settling makes the sales bill and the return bill, posts stock and the receivable (sales 70 - return 10
                // + rounding 1 + fee 5), and a receipt of 50 that is settled against it.
                r = app.PostJson("api/DKGZTApi/Edit", "{form:{DJBH:'DK001'," + DkHead + ",YS:1,YSR:'admin',SL:4,JE:60,FHJE:70,THJE:10,YSJE:60,YKJE:50,BYZD20:-1,FYJE:5,SKBZ:'收'}}");
                Ok(r);
                // 16 is the receivable 66 (70 - 10 + 1 + 5) minus the 50 received, matching the
                // YSYF row checked below.
                Assert.Equal(16m, (decimal)r.Json["data"]["DebtMoney"]);
                // The ticket records the sales bill XS001 and the return bill XT001 it generated.
                Assert.Equal(new[] { "XS001", "XT001" }, new[] { "FHDJBH", "THDJBH" }.Select(c => db.Sql("select " + c + " from DKGZT").QuerySingle<string>()));
                Assert.Equal(70m, db.Sql("select JE from PFXHD where YDJH='DK001' and YS='1'").QuerySingle<decimal>());
                // SP1: 10 - 3 sold + 1 returned = 8. SP2: 5 - 2 = 3.
                Assert.Equal(new[] { 8m, 3m }, new[] { Stock(db, "SP1"), Stock(db, "SP2") });
                Assert.Equal(new[] { 66m, 50m }, Receivable(db));
                Assert.Equal(16m, (decimal)app.Get("api/DKGZTApi/GetLedger?khdm=KH1").Json["data"]["DebtMoney"]);
                Assert.Equal(70m, (decimal)app.Get("api/DKGZTApi/GetBillInfo?djlx=33&djbh=XS001").Json["data"]["order"]["JE"]);
                // The inventory query agrees with SPKCB: 8 of SP1.
                Assert.Equal(8m, (decimal)app.Get("api/DKGZTApi/GetInventory?ckdm=CK1&spdm=SP1").Json["data"]["inventories"][0]["SL"]);

                r = app.Get("api/DKGZTApi/Get?billstatus=2&" + Rq);
                // Status 2 lists the settled ticket, the only one.
                Assert.Equal(1, (int)r.Json["data"]["total"]);
                Assert.Equal(1, (int)r.Json["data"]["rows"][0]["PrintCount"]);
                // A settled ticket refuses edits, yet its delete succeeds and leaves the list
                // empty.
                Assert.Equal("error", (string)app.PostJson("api/DKGZTApi/Edit", "{form:{DJBH:'DK001',BZ:'x'}}").Json["flag"]);
                Ok(app.PostJson("api/DKGZTApi/EditDelete", "{djbh:'DK001'}"));
                Assert.Equal(0, (int)app.Get("api/DKGZTApi/Get?" + Rq).Json["data"]["total"]);
            }
        }

        [Fact]
        public void Counter_ticket_checks_stock_and_the_ticket_number()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // The save is refused because SP2's 8 exceeds its stock of 5, and the reply data
                // names SP2.
                var r = app.PostJson("api/DKGZTApi/Edit", "{form:{DJBH:''," + DkHead + ",YS:0},sales:{" + Lines + "}}");
                Assert.Equal("存在负库存,不能保存", (string)r.Json["msg"]);
                Assert.Equal("SP2", (string)r.Json["data"].Single()["spdm"]);
                // Nothing is written for the refused ticket.
                Assert.Equal(0, db.Sql("select count(*) from DKGZT").QuerySingle<int>());
                // A delete with no djbh fails.
                Assert.Equal("error", (string)app.PostJson("api/DKGZTApi/EditDelete", "{}").Json["flag"]);
            }
        }

        /// <summary>
        /// sp1 and sp2 are the expected stock after settling 3 of SP1 and 2 of SP2. The sales bill
        /// gives 10 - 3 = 7 and 5 - 2 = 3, and the return gives 13 and 7. je is 70 - 1 + 5 = 74,
        /// negated for the return.
        /// </summary>
        [Theory]
        [InlineData(0, "PFXHD", 7, 3, 74, 54)]
        [InlineData(1, "PFTHD", 13, 7, -74, -54)]
        public void Sales_or_return_bill_posts_stock_receivable_and_vouchers(int billType, string table, int sp1, int sp2, int je, int je1)
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // After the Replace, the bill has SP1 4 and SP2 1. The next edit sets SP1 to 3,
                // deletes the SP2 line and adds 2 of SP2.
                var r = app.PostJson("api/PFXHDApi/Edit", "{form:{BillType:" + billType + ",DJBH:''," + Head + ",YS:0,SL:12,JE:200,BYZD8:0,BYZD9:0}," +
                    "list:{" + Lines.Replace("SL:8", "SL:1").Replace("JE:160", "JE:20") + "},receipt:[{MXBH:1,KMDM:'01',JE:50,BZ:''}],cost:[{MXBH:1,KMDM:'01',JE:5,BZ:''}]}");
                Ok(r);
                string djbh = (string)r.Json["data"]["DJBH"];
                // Sales and returns number from their own prefixes, so each starts at 001.
                Assert.Equal(billType == 0 ? "XS001" : "XT001", djbh);
                Ok(app.PostJson("api/PFXHDApi/Edit", "{form:{BillType:" + billType + ",DJBH:'" + djbh + "',DM1:'KH1'},list:{updated:[{DJBH:'" + djbh + "',MXBH:1,SL:3,JE:30}]," +
                    "deleted:[{DJBH:'" + djbh + "',MXBH:2}],inserted:[{MXBH:3,HH:3,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:2,CKJ:20,ZK:1,DJ:20,JE:40}]}}"));
                r = app.Get("api/PFXHDApi/GetDetails?billtype=" + billType + "&djbh=" + djbh + "&dm1=KH1");
                // The edit leaves lines of 3 and 2.
                Assert.Equal(new[] { 3m, 2m }, r.Json["data"]["DetailsOfGoods"].Select(g => (decimal)g["SL"]));
                Ok(app.PostJson("api/PFXHDApi/EditPrint", "{djbh:'" + djbh + "',billtype:" + billType + ",count:1}"));

                // Settle 70 with rounding 1, fee 5 and 50 received now.
                r = app.PostJson("api/PFXHDApi/Edit", "{form:{BillType:" + billType + ",DJBH:'" + djbh + "'," + Head + ",ZSR:'01',YS:1,YSR:'admin',YSRQ:'2026-12-02'," +
                    "SL:5,JE:70,YSJE:70,BYZD8:50,BYZD11:50,ZRJE:1,FYJE:5,SKBZ:'收'}}");
                Ok(r);
                Assert.Equal(new[] { (decimal)sp1, sp2 }, new[] { Stock(db, "SP1"), Stock(db, "SP2") });
                Assert.Equal(new[] { (decimal)je, je1 }, Receivable(db));
                // The receipt voucher linked through BYZD3 carries je - je1, which is 20 for the
                // sale and -20 for the return.
                Assert.Equal(je - je1, db.Sql("select JE_3 from XHSKD where BYZD3=@0", djbh).QuerySingle<decimal>());
                // A settled bill refuses edits.
                Assert.Equal("error", (string)app.PostJson("api/PFXHDApi/Edit", "{form:{BillType:" + billType + ",DJBH:'" + djbh + "',DM1:'KH1',BZ:'x'}}").Json["flag"]);

                // The list totals of both kinds carry the received (JE_1) and open (BCQK) sums.
                r = app.Get("api/PFXHDApi/Get?billtype=" + billType + "&djzt=1&" + Rq);
                Assert.Equal(djbh, (string)r.Json["data"]["rows"].Single()["DJBH"]);
                // BYZD9 holds the print count of 1.
                Assert.Equal(1m, (decimal)r.Json["data"]["rows"][0]["BYZD9"]);
                Assert.NotNull(r.Json["data"]["summary"]["BCQK"]);
                // An unknown customer is refused before anything is saved.
                Assert.Equal("对不起,客户不存在", (string)app.PostJson("api/PFXHDApi/Edit", "{form:{BillType:" + billType + ",DJBH:'',DM1:'NO'}}").Json["msg"]);
                Ok(app.PostJson("api/PFXHDApi/EditDelete", "{djbh:'" + djbh + "',billtype:" + billType + "}"));
                // Deleting the settled bill empties its table.
                Assert.Equal(0, db.Sql("select count(*) from " + table).QuerySingle<int>());
            }
        }

        /// <summary>
        /// Case 0 walks order, delivery notice and sales bill. Case 1 walks return request, return
        /// notice and return bill through the same APIs.
        /// </summary>
        [Theory]
        [InlineData(0, "PFJRD", "FSEND", "PFXHD")]
        [InlineData(1, "FTSQD", "FTSND", "PFTHD")]
        public void Order_is_executed_into_a_notice_and_the_notice_into_a_bill(int billType, string order, string notice, string bill)
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // Both lines are ordered in full: SP1 4 and SP2 8.
                var r = app.PostJson("api/PFJRDApi/Edit", "{form:{BillType:" + billType + ",DJBH:''," + Head + ",SL:12,JE:200,BYZD9:'0'},list:{" + Lines + "}}");
                Ok(r);
                string dd = (string)(r.Json["data"]["BillType"] ?? r.Json["data"]["DJBH"]);
                Ok(app.PostJson("api/PFJRDApi/Edit", "{form:{BillType:" + billType + ",DJBH:'" + dd + "',DM1:'KH1'},list:{updated:[{DJBH:'" + dd + "',MXBH:1,SL:3,JE:30}]}}"));
                Assert.Equal(new[] { 3m, 8m }, app.Get("api/PFJRDApi/GetDetailsByGoods?billtype=" + billType + "&djbh=" + dd).Json["data"].Select(g => (decimal)g["SL"]));
                Assert.Equal(dd, (string)app.Get("api/PFJRDApi/Get?billtype=" + billType + "&" + Rq).Json["data"]["rows"].Single()["DJBH"]);
                Ok(app.PostJson("api/PFJRDApi/EditPrint", "{djbh:'" + dd + "',billtype:" + billType + ",count:1}"));
                // The print count is stored as the string "1".
                Assert.Equal("1", db.Sql("select BYZD9 from " + order).QuerySingle<string>());

                // gentype 1: only what is in stock: SP1 3, SP2 capped at its stock of 5.
                Assert.Equal("对不起,缺少参数ckdm", (string)app.PostJson("api/PFJRDApi/EditJS", "{djbh:'" + dd + "',billtype:" + billType + ",gentype:1,username:'admin'}").Json["msg"]);
                r = app.PostJson("api/PFJRDApi/EditJS", "{djbh:'" + dd + "',billtype:" + billType + ",ckdm:'CK1',gentype:1,username:'admin'}");
                Ok(r);
                // The reply data is the new notice number.
                string fh = (string)r.Json["data"];
                Assert.Equal(new[] { 3m, 5m }, app.Get("api/FSENDApi/GetDetailsByGoods?billtype=" + billType + "&djbh=" + fh).Json["data"].Select(g => (decimal)g["SL"]));
                Ok(app.PostJson("api/FSENDApi/EditPrint", "{djbh:'" + fh + "',billtype:" + billType + ",count:1}"));
                // Update with JZ audits the notice, and exactly one message mentioning its number
                // is written to SM_Message.
                Ok(app.PostJson("api/FSENDApi/Update", "{form:{BillType:" + billType + ",DJBH:'" + fh + "',JZ:'1',JZR:'admin',JZRQ:'2026-12-02'}}"));
                Assert.Equal(1, Db.Context("Sys").Sql("select count(*) from SM_Message where vSubject like @0", "%" + fh + "%").QuerySingle<int>());
                // Auditing the notice a second time is refused.
                Assert.Equal("error", (string)app.PostJson("api/FSENDApi/Update", "{form:{BillType:" + billType + ",DJBH:'" + fh + "',JZ:'1',JZR:'admin'}}").Json["flag"]);

                // Executes the notice into a bill for both goods, and the reply data is the bill
                // number.
                r = app.PostJson("api/FSENDApi/EditJS", "{djbh:'" + fh + "',billtype:" + billType + ",khdm:'KH1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1','SP2'],rq:'2026-12-02'}");
                Ok(r);
                string xs = (string)r.Json["data"];
                // The bill links back to the notice through BYZD3 and holds 3 + 5 = 8.
                Assert.Equal(8m, db.Sql("select SL from " + bill + " where DJBH=@0 and BYZD3=@1", xs, fh).QuerySingle<decimal>());
                Assert.Equal(new[] { 3m, 5m }, db.Sql("select SL_1 from " + order + "MX order by MXBH").QueryMany<decimal>());  // notified
                // The date range start is moved earlier so the notice is listed. EXEIST "1" marks
                // it executed.
                var row = app.Get("api/FSENDApi/Get?billtype=" + billType + "&" + Rq.Replace("2026-12-01~", "2000-01-01~")).Json["data"]["rows"].Single();
                Assert.Equal("1", (string)row["EXEIST"]);
                // Executing the same notice again is refused.
                Assert.Equal("error", (string)app.PostJson("api/FSENDApi/EditJS", "{djbh:'" + fh + "',billtype:" + billType + ",khdm:'KH1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1']}").Json["flag"]);

                // Settling the bill closes the notice and records the done quantities on notice and order lines.
                Ok(app.PostJson("api/PFXHDApi/Edit", "{form:{BillType:" + billType + ",DJBH:'" + xs + "',RQ:'2026-12-02',QDDM:'QD1',DM1:'KH1',DM2:'CK1',DM4:'01',ZDR:'admin',YS:1,YSR:'admin',YSRQ:'2026-12-02',SL:8,JE:130,YSJE:130}}"));
                // The notice is closed with JS "1".
                Assert.Equal("1", db.Sql("select JS from " + notice).QuerySingle<string>());
                Assert.Equal(new[] { 3m, 5m }, db.Sql("select SL_2 from " + notice + "MX order by MXBH").QueryMany<decimal>());
                Assert.Equal(new[] { 3m, 5m }, db.Sql("select SL_2 from " + order + "MX order by MXBH").QueryMany<decimal>());
                Assert.Null(db.Sql("select JS from " + order).QuerySingle<string>());  // SP2 3 still open
                // The receivable holds the full 130, negated for the return case.
                Assert.Equal(billType == 0 ? 130m : -130m, Receivable(db)[0]);

                // The notice is deleted before its order, and the order's detail table is then
                // empty.
                Ok(app.PostJson("api/FSENDApi/EditDelete", "{djbh:'" + fh + "',billtype:" + billType + "}"));
                Ok(app.PostJson("api/PFJRDApi/EditDelete", "{djbh:'" + dd + "',billtype:" + billType + "}"));
                Assert.Equal(0, db.Sql("select count(*) from " + order + "MX").QuerySingle<int>());
            }
        }

        [Fact]
        public void Notice_is_saved_and_checked_against_stock_when_audited()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // Saving unaudited accepts SP2's 8 despite stock 5.
                var r = app.PostJson("api/FSENDApi/Edit", "{form:{BillType:0,DJBH:''," + Head + ",YS:0},list:{" + Lines + "}}");
                Ok(r);
                Assert.Equal("FH001", (string)r.Json["data"]["DJBH"]);
                // Auditing with no line changes is refused because SP2's 8 exceeds its stock.
                r = app.PostJson("api/FSENDApi/Edit", "{form:{BillType:0,DJBH:'FH001',DM1:'KH1',DM2:'CK1',YS:1,YSR:'admin'},list:{inserted:[],updated:[]}}");
                Assert.Equal("对不起,负库存不允许审核", (string)r.Json["msg"]);
                r = app.PostJson("api/FSENDApi/Edit", "{form:{BillType:0,DJBH:'FH001',DM1:'KH1',DM2:'CK1',YS:1,YSR:'admin'},list:{inserted:[]," +
                    "updated:[{DJBH:'FH001',MXBH:2,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:5,JE:100}],deleted:[{DJBH:'FH001',MXBH:1}]}}");
                Assert.Equal("对不起,负库存不允许审核", (string)r.Json["msg"]);  // the saved line (8) is checked as well
                // The line change is saved first, without YS, so that the later audit sees the
                // stored 5.
                Ok(app.PostJson("api/FSENDApi/Edit", "{form:{BillType:0,DJBH:'FH001',DM1:'KH1'},list:{updated:[{DJBH:'FH001',MXBH:2,SL:5,JE:100}],deleted:[{DJBH:'FH001',MXBH:1}]}}"));
                // Now SP2's 5 equals its stock of 5, and the audit passes.
                Ok(app.PostJson("api/FSENDApi/Edit", "{form:{BillType:0,DJBH:'FH001',DM1:'KH1',DM2:'CK1',YS:1,YSR:'admin'},list:{inserted:[],updated:[]}}"));
                Assert.Equal("1", db.Sql("select YS from FSEND").QuerySingle<string>());
                // Only the SP2 line of 5 remains.
                Assert.Equal(5m, (decimal)app.Get("api/FSENDApi/GetDetails?billtype=0&djbh=FH001&dm1=KH1").Json["data"].Single()["SL"]);
                Assert.Equal("对不起,客户不存在", (string)app.PostJson("api/FSENDApi/Edit", "{form:{BillType:0,DJBH:'',DM1:'NO'}}").Json["msg"]);
                // The list without rq is refused.
                Assert.Equal("对不起,缺少参数rq", (string)app.Get("api/FSENDApi/Get?billtype=0").Json["msg"]);
            }
        }
    }
}
