/*
 * Drives the store distribution endpoints through the app and checks both the JSON replies and the
 * rows they leave in the database. Each test starts a TestApp and seeds the business and system
 * databases with Seed. It then saves, edits, settles or approves, prints, executes and deletes
 * documents in a fixed order, since later steps use the numbers returned by earlier ones. Expected
 * document numbers are a rule prefix plus Today plus four digits. Money and stock figures follow
 * from the seeded rows: 10 of each goods in CK1 and the store's debt.
 */
using System;
using System.Linq;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>Store distribution through the app: ticket WangPuPH, store bills SDPHD/SDTHD, replenishment
    /// orders PHJRD/PTSQD and notices PSEND/PTSND. Warehouse CK1 holds 10 of SP1 and of SP2; store MD1 owes 60 (100 − 40).</summary>
    public class StoreDistributionTests
    {
        /// <summary>
        /// Two detail lines: SP1 4 × 10 = 40 and SP2 2 × 20 = 40, so a whole document of them is SL
        /// 6 and JE 80, the totals the heads below send.
        /// </summary>
        private const string Lines = "[{MXBH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:4,CKJ:10,ZK:1,DJ:10,JE:40},{MXBH:2,SPDM:'SP2',GG1DM:'01',GG2DM:'02',SL:2,CKJ:20,ZK:1,DJ:20,JE:40}]";
        /// <summary>
        /// Head fields shared by the new documents: channel QD1, store MD1 as DM1, warehouse CK1 as
        /// DM2 and type 01.
        /// </summary>
        private const string Head = "RQ:'2026-12-01',QDDM:'QD1',DM1:'MD1',DM2:'CK1',DM4:'01',FPLX:'0',ZDR:'admin'";
        /// <summary>
        /// Formatted like the 'yyMMdd' part of the rule rows, so a number such as PH + Today + 0001
        /// can be matched by prefix.
        /// </summary>
        private static readonly string Today = DateTime.Now.ToString("yyMMdd");

        /// <summary>
        /// Must run after the app has started. It fills the business database with one channel,
        /// warehouse CK1, store MD1 with its receivable, both goods with sizes and 10 in stock
        /// each, then adds the numbering rules to the system database. The business context is
        /// returned so the asserts can query it.
        /// </summary>
        private static IDbContext Seed()
        {
            var db = Db.Context("Bus");
            db.Sql(@"insert into QUDAO(QDDM,QDMC) values('QD1','渠道');
                     insert into CANGKU(CKDM,CKMC,QDDM,BYZD8) values('CK1','总仓','QD1','0');
                     insert into CANGKU(CKDM,CKMC,QDDM) values('MD1','一店','QD1');
                     insert into KEHU(KHDM,KHMC,QDDM,JSXZ,SFZ,XYJE) values('MD1','一店','QD1','0',1,500);
                     insert into MAIN2(ID,FLAG7,BFLT3) values('2',1,0);
                     insert into YSYF(SFLX,DM,JE,JE1,JE2) values('1','MD1',100,40,0);
                     insert into FHLX(LXDM,LXMC) values('01','配货');
                     insert into FPLX(FPDM,FPMC) values('0','普通');
                     insert into DDLX(DDDM,DDMC,BYZD1) values('01','订货','01');
                     insert into DANWEI(DWDM,DWMC) values('01','件');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,BZSJ,DWMC) values('SP1','衬衫','CS','B1',10,'01');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,BZSJ,DWMC) values('SP2','裤子','KZ','B2',20,'01');
                     insert into GuiGe1(GGDM,GGMC) values('01','红');
                     insert into GuiGe2(GGDM,GGMC,GGWZ2) values('01','M',1);
                     insert into GuiGe2(GGDM,GGMC,GGWZ2) values('02','L',2);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP1','01','01',10,0,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP2','01','02',10,0,0)").Execute();
            // Numbering rules of the store documents (the other documents number as yyyyMMdd + 4 digits).
            Db.Context("Sys").Sql(@"insert into SM_BillCodingRule values('005','806','80602001','PD','yyMMdd',4,0,'');
                     insert into SM_BillCodingRule values('005','806','80602002','PS','yyMMdd',4,0,'');
                     insert into SM_BillCodingRule values('005','806','80602003','PH','yyMMdd',4,0,'');
                     insert into SM_BillCodingRule values('005','806','80603001','TS','yyMMdd',4,0,'');
                     insert into SM_BillCodingRule values('005','806','80603002','TN','yyMMdd',4,0,'');
                     insert into SM_BillCodingRule values('005','806','80603003','PT','yyMMdd',4,0,'')").Execute();
            return db;
        }

        /// <summary>
        /// Reads a single numeric value, so each query passed here must return exactly one row with
        /// one column.
        /// </summary>
        private static decimal Num(IDbContext db, string sql, params object[] args) { return db.Sql(sql, args).QuerySingle<decimal>(); }
        private static string Flag(TestApp.Reply r) { return (string)r.Json["flag"]; }

        [Fact]
        public void Ticket_is_saved_edited_settled_printed_and_deleted()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // One new ticket carrying sales, a return line, a receipt of 20 and a fee of 5. It
                // creates an outbound bill (PH) and a return bill (PT) whose numbers come back
                // with the ticket's.
                var r = app.PostJson("api/WPPHDApi/Edit", "{form:{DJBH:''," + Head + ",YS:0},sales:{inserted:" + Lines + "},"
                    + "returns:{inserted:[{MXBH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:1,CKJ:10,ZK:1,DJ:10,JE:10}]},"
                    + "receipt:[{MXBH:1,KMDM:'01',JE:20,BZ:'cash'}],cost:[{MXBH:1,KMDM:'F1',JE:5}]}");
                Assert.Equal("success", Flag(r));
                string djbh = (string)r.Json["data"]["DJBH"], ph = (string)r.Json["data"]["PHDJBH"];
                Assert.StartsWith("PH" + Today, ph);
                Assert.StartsWith("PT" + Today, (string)r.Json["data"]["THDJBH"]);

                // Editing the stored ticket: line 1 down to 3, line 2 deleted; the outbound bill follows.
                r = app.PostJson("api/WPPHDApi/Edit", "{form:{DJBH:'" + djbh + "',YS:0,BZ:'x'},sales:{updated:[{DJBH:'" + djbh
                    + "',MXBH:1,SL:3,JE:30}],deleted:[{DJBH:'" + djbh + "',MXBH:2}]}}");
                Assert.Equal("success", Flag(r));
                Assert.Equal(30m, Num(db, "select JE from SDPHD where DJBH=@0", ph));
                r = app.Get("api/WPPHDApi/GetDetails?djbh=" + djbh);
                Assert.Equal(2m, (decimal)r.Json["data"]["DetailsOfGoods"][0]["SL"]); // 3 out, 1 back
                Assert.Equal(5m, (decimal)r.Json["data"]["DetailsOfCost"][0]["JE"]);

                // Settling (the app sends the whole form): stock out 3 and back 1, receivable +30 −10 −1 (rounding) +5 (fee),
                // receipt of 20 posted.
                r = app.PostJson("api/WPPHDApi/Edit", "{form:{DJBH:'" + djbh + "'," + Head + ",LL:1,YS:1,YSR:'admin',SL:2,JE:20,FHJE:30,THJE:10,SSJE:20,ZRJE:1,FYJE:5,ZSR:'01'}}");
                Assert.Equal("success", Flag(r));
                // 10 in stock − 3 sent + 1 returned = 8.
                Assert.Equal(8m, Num(db, "select SL from SPKCB where CKDM='CK1' and SPDM='SP1'"));
                // 100 + 30 − 10 − 1 + 5 = 124.
                Assert.Equal(124m, Num(db, "select JE from YSYF where DM='MD1'"));
                // The receipt of 20 is added to the 40 already received: 60.
                Assert.Equal(60m, Num(db, "select JE1 from YSYF where DM='MD1'"));
                Assert.Equal(20m, Num(db, "select JE from XHSKD where BYZD3=@0", djbh));
                // The ticket, rounding, fee and receipt have no rule row: they draw from one shared series, so each has its own number.
                Assert.Equal(4, new[] { "YSTZD", "XHFYD", "XHSKD" }.Select(t => db.Sql("select DJBH from " + t).QuerySingle<string>()).Concat(new[] { djbh }).Distinct().Count());
                // A ticket that is already settled cannot be settled again.
                Assert.Equal("error", Flag(app.PostJson("api/WPPHDApi/Edit", "{form:{DJBH:'" + djbh + "',YS:1}}")));

                Assert.Equal("success", Flag(app.PostJson("api/WPPHDApi/EditPrint", "{djbh:'" + djbh + "',count:2}")));
                r = app.Get("api/WPPHDApi/Get?rq=2026-12-01~2026-12-31&billstatus=1&usercode=admin&allchannels=1&stocksbrowse=1&pageindex=0&pagesize=10");
                Assert.Equal(0, (int)r.Json["data"]["total"]); // printed now
                // Without the rq date range, the list query is refused.
                Assert.Equal("error", Flag(app.Get("api/WPPHDApi/Get?billstatus=0&usercode=admin&allchannels=1&stocksbrowse=1")));

                Assert.Equal("success", Flag(app.PostJson("api/WPPHDApi/EditDelete", "{djbh:'" + djbh + "'}")));
                // Deleting the ticket also removed its outbound bill, the only SDPHD row.
                Assert.Equal(0m, Num(db, "select count(*) from SDPHD"));
                // The next ticket takes the same number again; no cost line of the deleted one may remain.
                Assert.Equal(0m, Num(db, "select count(*) from WangPuPH_FY"));

                // Removing all sales lines of a ticket empties its outbound bill.
                r = app.PostJson("api/WPPHDApi/Edit", "{form:{DJBH:''," + Head + ",YS:0},sales:{inserted:" + Lines + "}}");
                djbh = (string)r.Json["data"]["DJBH"];
                ph = (string)r.Json["data"]["PHDJBH"];
                Assert.Equal("success", Flag(app.PostJson("api/WPPHDApi/Edit", "{form:{DJBH:'" + djbh + "',YS:0},sales:{deleted:[{DJBH:'" + djbh + "',MXBH:1},{DJBH:'" + djbh + "',MXBH:2}]}}")));
                // The line count and the head amount must both be zero, so their sum is checked
                // against 0.
                Assert.Equal(0m, Num(db, "select count(*) from SDPHDMX where DJBH=@0", ph) + Num(db, "select JE from SDPHD where DJBH=@0", ph));
            }
        }

        [Fact]
        public void Store_bill_is_settled_printed_noted_and_deleted_and_return_bill_restocks()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // A new store bill with the two lines (6 pieces, 80), a receipt of 30 and a fee of
                // 4; dh carries its PH number.
                var r = app.PostJson("api/SDPHDApi/Edit", "{form:{BillType:0,DJBH:''," + Head + ",YS:0,SL:6,JE:80,LL:1,BYZD9:0},list:{inserted:" + Lines
                    + "},receipt:[{MXBH:1,KMDM:'01',JE:30}],cost:[{MXBH:1,KMDM:'F1',JE:4}]}");
                Assert.Equal("success", Flag(r));
                string djbh = (string)r.Json["data"]["dh"];
                Assert.StartsWith("PH" + Today, djbh);
                r = app.Get("api/SDPHDApi/Get?rq=2026-12-01~2026-12-31&billtype=0&billstatus=0&usercode=admin&allchannels=1&stocksbrowse=1&dm4=01&spdm=SP2&pageindex=0&pagesize=10");
                Assert.Equal(djbh, (string)r.Json["data"]["rows"][0]["DJBH"]);
                r = app.Get("api/SDPHDApi/GetDetails?billtype=0&dm1=MD1&djbh=" + djbh);
                // The store's debt before this bill is 100 − 40 = 60.
                Assert.Equal(60m, (decimal)r.Json["data"]["MainInfo"]["DebtMoney"]);
                Assert.Equal(30m, (decimal)r.Json["data"]["DetailsOfReceipt"][0]["JE"]);

                // Settling with lines updated, deleted and inserted: 3 of SP1 and 2 of SP2 go out, 70 is receivable.
                r = app.PostJson("api/SDPHDApi/Edit", "{form:{BillType:0,DJBH:'" + djbh + "'," + Head + ",YS:1,YSR:'admin',YSRQ:'2026-12-02',SL:5,JE:70,LL:1,BYZD8:30,ZSR:'01'},"
                    + "list:{updated:[{DJBH:'" + djbh + "',MXBH:1,SL:3,JE:30}],deleted:[{DJBH:'" + djbh + "',MXBH:2}],"
                    + "inserted:[{MXBH:3,SPDM:'SP2',GG1DM:'01',GG2DM:'02',SL:2,CKJ:20,ZK:1,DJ:20,JE:40}]}}");
                Assert.Equal("success", Flag(r));
                // The new receivable is 70, less the 30 paid (BYZD8), plus the old debt of 60:
                // 100.
                Assert.Equal(70m - 30m + 60m, (decimal)r.Json["data"]["debtMoney"]);
                Assert.Equal(7m, Num(db, "select SL from SPKCB where CKDM='CK1' and SPDM='SP1'"));
                Assert.Equal(8m, Num(db, "select SL from SPKCB where CKDM='CK1' and SPDM='SP2'"));
                Assert.Equal("error", Flag(app.PostJson("api/SDPHDApi/Edit", "{form:{BillType:0,DJBH:'" + djbh + "',YS:1}}")));

                Assert.Equal("success", Flag(app.PostJson("api/SDPHDApi/EditPrint", "{billtype:0,djbh:'" + djbh + "',count:1}")));
                // Printing with count 1 leaves 1 in BYZD9.
                Assert.Equal(1m, Num(db, "select BYZD9 from SDPHD where DJBH=@0", djbh));
                Assert.Equal("success", Flag(app.PostJson("api/SDPHDApi/EditBZ", "{billtype:0,djbh:'" + djbh + "',table:'SDPHD',memo:'Friday'}")));
                Assert.Equal("Friday", db.Sql("select BZ from SDPHD where DJBH=@0", djbh).QuerySingle<string>());
                // A memo without djbh is refused.
                Assert.Equal("error", Flag(app.PostJson("api/SDPHDApi/EditBZ", "{billtype:0,table:'SDPHD',memo:'x'}")));

                Assert.Equal("success", Flag(app.PostJson("api/SDPHDApi/EditDelete", "{billtype:0,djbh:'" + djbh + "'}")));
                // Deleting the bill also deletes its receipt and fee lines.
                Assert.Equal(0m, Num(db, "select count(*) from WangPuPH_SK") + Num(db, "select count(*) from WangPuPH_FY"));

                // A store return bill settled at once puts the goods back and lowers the receivable.
                r = app.PostJson("api/SDPHDApi/Edit", "{form:{BillType:1,DJBH:''," + Head + ",YS:1,YSR:'admin',YSRQ:'2026-12-02',SL:6,JE:80,LL:1,BYZD8:0},list:{inserted:" + Lines + "}}");
                Assert.Equal("success", Flag(r));
                Assert.StartsWith("PT" + Today, (string)r.Json["data"]["djbh"]);
                Assert.Equal("PT" + Today + "0001", (string)r.Json["data"]["djbh"]);  // its rule row keeps its own series
                r = app.Get("api/SDPHDApi/Get?rq=2026-12-01~2026-12-31&billtype=1&billstatus=0&usercode=admin&allchannels=1&stocksbrowse=1&dm4=01&pageindex=0&pagesize=10");
                Assert.Equal("PT" + Today + "0001", (string)r.Json["data"]["rows"][0]["DJBH"]);
                // 7 left after the settled bill plus the 4 of SP1 returned = 11, so deleting the
                // settled bill did not put its 3 back.
                Assert.Equal(11m, Num(db, "select SL from SPKCB where CKDM='CK1' and SPDM='SP1'"));
            }
        }

        [Fact]
        public void Replenishment_order_and_return_request_are_executed_into_notices()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // The same steps run once for a replenishment order (0, PHJRD, numbered PD) and
                // once for a return request (1, PTSQD, numbered TS).
                foreach (var bt in new[] { 0, 1 })
                {
                    var r = app.PostJson("api/PHJRDApi/Edit", "{form:{BillType:" + bt + ",DJBH:''," + Head + ",SL:6,JE:80},list:{inserted:" + Lines + "}}");
                    Assert.Equal("success", Flag(r));
                    string djbh = (string)((JProperty)r.Json["data"].First).Value; // "djbh" (PHJRD) or "单据编号" (PTSQD)
                    Assert.StartsWith((bt == 0 ? "PD" : "TS") + Today, djbh);
                    r = app.PostJson("api/PHJRDApi/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "',JZ:1,JZR:'admin'},list:{updated:[{DJBH:'" + djbh + "',MXBH:1,SL:12,JE:120}]}}");
                    Assert.Equal("success", Flag(r));
                    Assert.Equal("error", Flag(app.PostJson("api/PHJRDApi/Edit", "{form:{BillType:" + bt + ",DJBH:'" + djbh + "',BZ:'x'}}"))); // approved

                    r = app.Get("api/PHJRDApi/Get?rq=2026-12-01~2026-12-31&billtype=" + bt + "&billstatus=2&usercode=admin&allchannels=1&stocksbrowse=1&pageindex=0&pagesize=10");
                    Assert.Equal(djbh, (string)r.Json["data"]["rows"][0]["DJBH"]);
                    r = app.Get("api/PHJRDApi/GetDetails?billtype=" + bt + "&dm1=MD1&djbh=" + djbh);
                    // The order line reports the ordered 12 next to the 10 free in CK1.
                    Assert.Equal(12m, (decimal)r.Json["data"][0]["SL"]);
                    Assert.Equal(10m, (decimal)r.Json["data"][0]["Details"][0]["AvailableSL"]);
                    r = app.Get("api/PHJRDApi/GetDetailsByGoods?billtype=" + bt + "&djbh=" + djbh);
                    Assert.Equal(2m, (decimal)r.Json["data"][1]["SL"]);
                    Assert.Equal("success", Flag(app.PostJson("api/PHJRDApi/EditPrint", "{billtype:" + bt + ",djbh:'" + djbh + "',count:1}")));

                    // Executing without a warehouse (ckdm) is refused.
                    Assert.Equal("error", Flag(app.PostJson("api/PHJRDApi/EditJS", "{billtype:" + bt + ",djbh:'" + djbh + "',gentype:1,username:'admin'}")));
                    // gentype 1: what is still open, capped at the free stock of CK1 (12 of SP1 -> 10).
                    r = app.PostJson("api/PHJRDApi/EditJS", "{billtype:" + bt + ",djbh:'" + djbh + "',ckdm:'CK1',gentype:1,username:'admin'}");
                    Assert.Equal("success", Flag(r));
                    string notice = (string)r.Json["data"], table = bt == 0 ? "PSEND" : "PTSND";
                    Assert.StartsWith((bt == 0 ? "PS" : "TN") + Today, notice);
                    // The notice's line for the order carries 12 for the order, although free
                    // stock caps SP1 at 10.
                    Assert.Equal(12m, Num(db, "select SL from " + table + " where DJBH=@0 and LXDJ=@1", notice, djbh));
                    // 10 × 10 for SP1 plus 2 × 20 for SP2 = 140, so the capped quantity is what is
                    // priced.
                    Assert.Equal(140m, Num(db, "select JE from " + table + " where DJBH=@0", notice));
                    Assert.Equal(60m, Num(db, "select JE_2 from " + table + " where DJBH=@0", notice)); // the store's debt
                    // Executing the notice into a store bill adds its quantities (SP1 10, SP2 2) to the order lines.
                    Assert.Equal("success", Flag(app.PostJson("api/PSENDApi/EditJS", "{billtype:" + bt + ",djbh:'" + notice + "',khdm:'MD1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1','SP2']}")));
                    Assert.Equal(new[] { 10m, 2m }, db.Sql("select SL_1 from " + (bt == 0 ? "PHJRDMX" : "PTSQDMX") + " order by MXBH").QueryMany<decimal>());

                    Assert.Equal("success", Flag(app.PostJson("api/PHJRDApi/EditDelete", "{billtype:" + bt + ",djbh:'" + djbh + "'}")));
                    // A second delete of the same number, sent without billtype, is refused.
                    Assert.Equal("error", Flag(app.PostJson("api/PHJRDApi/EditDelete", "{djbh:'" + djbh + "'}")));
                }
            }
        }

        [Fact]
        public void Notice_is_posted_once_and_executed_into_a_store_bill()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                foreach (var bt in new[] { 0, 1 })
                {
                    // A notice of either kind (0, PSEND, numbered PS; 1, PTSND, numbered TN) made
                    // from the two lines.
                    var r = app.PostJson("api/PSENDApi/Edit", "{form:{BillType:" + bt + ",DJBH:''," + Head + ",YS:0,SL:6,JE:80},list:{inserted:" + Lines + ",updated:[],deleted:[]}}");
                    Assert.Equal("success", Flag(r));
                    string djbh = (string)r.Json["data"]["DJBH"], table = bt == 0 ? "SDPHD" : "SDTHD";
                    Assert.StartsWith((bt == 0 ? "PS" : "TN") + Today, djbh);
                    r = app.Get("api/PSENDApi/Get?rq=2026-12-01~2026-12-31&billtype=" + bt + "&billstatus=0&usercode=admin&allchannels=1&stocksbrowse=1&spdm=SP1");
                    // The SP1 filter still sums the whole notice amount of 80.
                    Assert.Equal(80m, (decimal)r.Json["data"]["summary"]["JE"]);
                    r = app.Get("api/PSENDApi/GetDetails?billtype=" + bt + "&dm1=MD1&djbh=" + djbh);
                    Assert.Equal(4m, (decimal)r.Json["data"][0]["SL"]);
                    r = app.Get("api/PSENDApi/GetDetailsByGoods?billtype=" + bt + "&djbh=" + djbh);
                    Assert.Equal("SP2", (string)r.Json["data"][1]["SPDM"]);

                    string post = "{form:{BillType:" + bt + ",DJBH:'" + djbh + "',JZ:'1',JZR:'admin',JZRQ:'2026-12-02'}}";
                    // Update with JZ 1 posts the notice; the same post sent again is answered with
                    // status 200 but flag error.
                    Assert.Equal("success", Flag(app.PostJson("api/PSENDApi/Update", post)));
                    r = app.PostJson("api/PSENDApi/Update", post); // posted already
                    Assert.Equal(200, r.Status);
                    Assert.Equal("error", Flag(r));
                    Assert.Equal("success", Flag(app.PostJson("api/PSENDApi/EditPrint", "{billtype:" + bt + ",djbh:'" + djbh + "',count:1}")));

                    // Executing for SP1 only: a store bill with the notice's SP1 line, pointing back to the notice.
                    r = app.PostJson("api/PSENDApi/EditJS", "{billtype:" + bt + ",djbh:'" + djbh + "',khdm:'MD1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1']}");
                    Assert.Equal("success", Flag(r));
                    string bill = (string)r.Json["data"];
                    Assert.StartsWith((bt == 0 ? "PH" : "PT") + Today, bill);
                    Assert.Equal(djbh, db.Sql("select BYZD3 from " + table + " where DJBH=@0", bill).QuerySingle<string>());
                    Assert.Equal(40m, Num(db, "select JE from " + table + " where DJBH=@0", bill));
                    Assert.Equal(60m, Num(db, "select JE_2 from " + table + " where DJBH=@0", bill));
                    // Executing the same notice again is refused.
                    Assert.Equal("error", Flag(app.PostJson("api/PSENDApi/EditJS", "{billtype:" + bt + ",djbh:'" + djbh + "',khdm:'MD1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1']}")));

                    Assert.Equal("success", Flag(app.PostJson("api/PSENDApi/EditDelete", "{billtype:" + bt + ",djbh:'" + djbh + "'}")));
                }
                // Posting a return notice leaves a to-do message in the system database.
                Assert.Equal(1m, Num(db, "select count(*) from [BS3000+_SYSTEM].dbo.SM_Message where vSubject like '%TN%'"));
                // A return notice marked executed (JS 1) is not executed again.
                db.Sql("insert into PTSND(DJBH,RQ,QDDM,DM1,DM2,DM4,JS) values('TN1','2026-12-01','QD1','MD1','CK1','01','1')").Execute();
                var done = app.PostJson("api/PSENDApi/EditJS", "{billtype:1,djbh:'TN1',khdm:'MD1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1']}");
                Assert.Equal("对不起,该单据已执行不能重复操作", (string)done.Json["msg"]);
            }
        }

        [Fact]
        public void Stock_control_refuses_lines_beyond_the_stock()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // Switches on stock checking for CK1 through BYZD8 and the ZXMAIN flags, and
                // stores return notice TN1 with a line of SP1 in size 02, a size CK1 has no stock
                // row for.
                db.Sql(@"update CANGKU set BYZD8='1' where CKDM='CK1';
                         insert into ZXMAIN(ID,FLAG16,BINT5,FLAG18) values(4,1,1,1);
                         insert into PTSND(DJBH,RQ,QDDM,DM1,DM2,DM4,JS) values('TN1','2026-12-01','QD1','MD1','CK1','01','0');
                         insert into PTSNDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE) values('TN1',1,'SP1','01','02',1,10,10,10)").Execute();
                // 11 of SP1 against the 10 in CK1.
                string tooMany = "[{MXBH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:11,CKJ:10,ZK:1,DJ:10,JE:110}]";
                var r = app.PostJson("api/WPPHDApi/Edit", "{form:{DJBH:''," + Head + ",YS:0},sales:{inserted:" + tooMany + "}}");
                Assert.Equal("商品:SP1存在负库存", (string)r.Json["msg"]);
                r = app.PostJson("api/SDPHDApi/Edit", "{form:{BillType:0,DJBH:''," + Head + ",YS:0},list:{inserted:" + tooMany + "}}");
                Assert.Equal("error", Flag(r));
                // The store bill names the failing goods in detailMxbh, not the line number.
                Assert.Equal("SP1", (string)r.Json["data"][0]["detailMxbh"]);
                // The stored line of the return notice (SP1 in size 02: no stock in CK1) stops its execution.
                r = app.PostJson("api/PSENDApi/EditJS", "{billtype:1,djbh:'TN1',khdm:'MD1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1']}");
                Assert.Equal("对不起,负库存不允许执行", (string)r.Json["msg"]);
                // None of the refused requests left a ticket or a store bill behind.
                Assert.Equal(0m, Num(db, "select count(*) from WangPuPH") + Num(db, "select count(*) from SDPHD") + Num(db, "select count(*) from SDTHD"));
            }
        }
    }
}
