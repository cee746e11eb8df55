/*
 * Drives purchasing through the hosted app's JSON API, then checks the results by querying the
 * business database directly. In each test `TestApp` starts first and `Seed` then writes the
 * bill-number rules and the master data; the tests post bills and read the stored stock, payables
 * and bill links back with `Num` or `QuerySingle`. Bill numbers come from the seeded prefixes with
 * a four-digit serial starting at 0, so the first bill of each kind ends in 0001. The later tests
 * chain bills: an order is executed into a notice, and the notice into a receipt or a return.
 */
using Bralalia.Data;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>Purchasing through the app: receipts/returns (SPJHD/SPTHD), orders/return requests (JORDER/JTSQD) and
    /// notices (JSEND/JTSND), supplier G1, warehouse CK1 holding 10 of SP1 (red/M); SP2 has no stock.</summary>
    public class PurchaseTests
    {
        /// <summary>
        /// Header fields shared by the posted bills: date 2026-12-01, supplier G1 (DM1), warehouse
        /// CK1 (DM2), type 01 and invoice type 0, which match the seeded QUDAO, GONGHUOSHANG,
        /// CANGKU, RKLX and FPLX rows.
        /// </summary>
        private const string Head = "RQ:'2026-12-01',QDDM:'QD1',DM1:'G1',DM2:'CK1',DM4:'01',FPLX:'0',ZDR:'admin'";
        /// <summary>
        /// Two lines: SP1 red/M 12 at 10 = 120, and SP2 blue/M 3 at 10 = 30. Their sums 15 and 150
        /// are the SL and JE the forms post with them.
        /// </summary>
        private const string Lines = "{MXBH:1,HH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:12,CKJ:10,DJ:10,JE:120,SPMC:'衬衫'},"
                                   + "{MXBH:2,HH:2,SPDM:'SP2',GG1DM:'02',GG2DM:'01',SL:3,CKJ:10,DJ:10,JE:30}";

        /// <summary>
        /// Adds one numbering rule per bill kind to the Sys database (prefixes JD, JT, JH, TQ, TT,
        /// TH and FK, serial length 4, serial 0), then master data to the Bus database. SP1 gets 10
        /// in stock in CK1 and SP2 gets no SPKCB row. It returns the Bus context, which the tests
        /// use for their checks.
        /// </summary>
        private static IDbContext Seed()
        {
            Db.Context("Sys").Sql(@"insert into SM_BillCodingRule(vListID,vModuleID,vFuncID,vPrefix,vDateFormat,iSerialLen,iSerialNo,vSerialDate)
                select '002','803','80303001','JD','',4,0,'' union all select '002','803','80303002','JT','',4,0,''
                union all select '002','803','80303003','JH','',4,0,'' union all select '002','803','80304001','TQ','',4,0,''
                union all select '002','803','80304002','TT','',4,0,'' union all select '002','803','80304003','TH','',4,0,''
                union all select '010','81102','81102004','FK','',4,0,''").Execute();
            var db = Db.Context("Bus");
            db.Sql(@"insert into QUDAO(QDDM,QDMC) values('QD1','渠道');
                     insert into CANGKU(CKDM,CKMC,QDDM) values('CK1','一仓','QD1');
                     insert into GONGHUOSHANG(GHSDM,GHSMC,BYZD1) values('G1','供应商',1);
                     insert into RKLX(LXDM,LXMC) values('01','进货');
                     insert into FPLX(FPDM,FPMC) values('0','普票');
                     insert into DDLX(DDDM,DDMC,BYZD1) values('01','订货','01');
                     insert into DanWei(DWDM,DWMC) values('D1','件');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,DWMC) values('SP1','衬衫','CS','B1','D1');
                     insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,DWMC) values('SP2','裤子','KZ','B2','D1');
                     insert into GuiGe1(GGDM,GGMC) values('01','红');
                     insert into GuiGe1(GGDM,GGMC) values('02','蓝');
                     insert into GuiGe2(GGDM,GGMC,GGWZ2) values('01','M',1);
                     insert into MAIN2(ID,BFLT5) values('0',2);
                     insert into MAIN2(ID,FLAG7,BFLT3) values('2',1,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP1','01','01',10,0,0)").Execute();
            return db;
        }

        /// <summary>
        /// Reads one scalar as a decimal. The tests use it for counts as well as for quantities and
        /// amounts.
        /// </summary>
        private static decimal Num(IDbContext db, string sql, params object[] args)
        {
            return db.Sql(sql, args).QuerySingle<decimal>();
        }

        [Fact]
        public void Purchase_receipt_is_saved_edited_settled_printed_and_deleted()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // A new receipt is sent with an empty DJBH and YS 0, so it is saved unsettled; its
                // receipt and cost rows are stored with the bill.
                var r = app.PostJson("api/SPJHDApi/Edit", "{form:{BillType:0,DJBH:''," + Head + ",YS:0,SL:15,JE:150,YSJE:150},list:{inserted:[" + Lines
                    + "]},receipt:[{MXBH:1,KMDM:'K1',JE:5}],cost:[{MXBH:1,KMDM:'F1',JE:3}]}");
                Assert.Equal("success", (string)r.Json["flag"]);
                string djbh = (string)r.Json["data"]["DJBH"];
                Assert.Equal("JH0001", djbh);

                // The filter spdm=SP2 still finds the bill because one of its lines is SP2. The
                // summary JE is the bill's 150.
                r = app.Get("api/SPJHDApi/Get?rq=2026-12-01~2026-12-31&billtype=0&billstatus=0&usercode=admin&allchannels=1&stocksbrowse=1&onlyeditselfbill=0&djzt=0&spdm=SP2&pageindex=0&pagesize=10");
                Assert.Equal(djbh, (string)r.Json["data"]["rows"][0]["DJBH"]);
                Assert.Equal(150m, (decimal)r.Json["data"]["summary"]["JE"]);

                // Settling with the lines changed: SP1 12 -> 3, SP2 (blue) dropped, SP2 (red) 3 added; paid 40, cost 3, transfer 2.
                r = app.PostJson("api/SPJHDApi/Edit", "{form:{BillType:0,DJBH:'" + djbh + "'," + Head + ",YS:1,YSR:'admin',SL:6,JE:60,YSJE:60,BYZD8:40,FYJE:3,ZRJE:2},"
                    + "list:{updated:[{DJBH:'" + djbh + "',MXBH:1,SL:3,JE:30}],deleted:[{DJBH:'" + djbh + "',MXBH:2}],"
                    + "inserted:[{MXBH:3,HH:3,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:3,DJ:10,JE:30}]}}");
                // Settling posts the new lines to stock: SP1 goes from 10 to 10 + 3 = 13, and SP2
                // red, which had no stock row, now holds 3.
                Assert.Equal("success", (string)r.Json["flag"]);
                Assert.Equal(13m, Num(db, "select SL from SPKCB where CKDM='CK1' and SPDM='SP1'"));
                Assert.Equal(3m, Num(db, "select SL from SPKCB where CKDM='CK1' and SPDM='SP2'"));
                // Payable 60; the payment voucher FK0001 (40 paid - 2 transfer + 3 cost) is posted against it.
                Assert.Equal(60m, Num(db, "select JE from YSYF where DM='G1' and SFLX='0'"));
                // JE1 is 41 = 40 paid (BYZD8) - 2 transfer (ZRJE) + 3 cost (FYJE), which is the
                // same amount as the voucher FK0001.
                Assert.Equal(41m, Num(db, "select JE1 from YSYF where DM='G1' and SFLX='0'"));
                Assert.Equal(41m, Num(db, "select JE from JHFKD where DJBH='FK0001'"));

                // After the edit the bill has two goods lines (SP1 and SP2 red). AvailableSL is
                // SP1's stock after settling, 13.
                r = app.Get("api/SPJHDApi/GetDetails?billtype=0&djbh=" + djbh);
                Assert.Equal(2, ((Newtonsoft.Json.Linq.JArray)r.Json["data"]["DetailsOfGoods"]).Count);
                Assert.Equal(13m, (decimal)r.Json["data"]["DetailsOfGoods"][0]["Details"][0]["AvailableSL"]);
                Assert.Equal(5m, (decimal)r.Json["data"]["DetailsOfReceipt"][0]["JE"]);
                Assert.Equal(3m, (decimal)r.Json["data"]["DetailsOfCost"][0]["JE"]);

                // Settling again is refused with the already-settled message. SP1 staying at 13
                // shows the stock was not posted twice.
                r = app.PostJson("api/SPJHDApi/Edit", "{form:{BillType:0,DJBH:'" + djbh + "'," + Head + ",YS:1,YSR:'admin'}}");
                Assert.Equal("对不起,该单据已结算不能重复操作", (string)r.Json["msg"]);
                Assert.Equal(13m, Num(db, "select SL from SPKCB where CKDM='CK1' and SPDM='SP1'"));

                // The count posted to EditPrint is stored as PrintCount.
                Assert.Equal("success", (string)app.PostJson("api/SPJHDApi/EditPrint", "{djbh:'" + djbh + "',billtype:0,count:2}").Json["flag"]);
                Assert.Equal(2m, Num(db, "select PrintCount from SPJHD where DJBH=@0", djbh));
                // Without djbh the delete is refused with the missing-djbh message. With djbh it
                // removes the bill's lines too.
                Assert.Equal("对不起,缺少参数djbh", (string)app.PostJson("api/SPJHDApi/EditDelete", "{billtype:0}").Json["msg"]);
                Assert.Equal("success", (string)app.PostJson("api/SPJHDApi/EditDelete", "{djbh:'" + djbh + "',billtype:0}").Json["flag"]);
                Assert.Equal(0m, Num(db, "select count(*) from SPJHDMX where DJBH=@0", djbh));
            }
        }

        [Fact]
        public void Purchase_return_settles_stock_out_and_lowers_the_payable()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // A return (BillType 1) posted with YS 1 is settled in the same call. Its number
                // uses the TH rule, and it comes back under data.ID rather than data.DJBH.
                var r = app.PostJson("api/SPJHDApi/Edit", "{form:{BillType:1,DJBH:''," + Head + ",YS:1,YSR:'admin',SL:2,JE:20,YSJE:20,BYZD8:0},"
                    + "list:{inserted:[{MXBH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:2,DJ:10,JE:20}]},receipt:[]}");
                Assert.Equal("success", (string)r.Json["flag"]);
                Assert.Equal("TH0001", (string)r.Json["data"]["ID"]);
                // Settling the return takes goods out, 10 - 2 = 8 for SP1, and puts -20 on G1's
                // payable.
                Assert.Equal(8m, Num(db, "select SL from SPKCB where CKDM='CK1' and SPDM='SP1'"));
                Assert.Equal(-20m, Num(db, "select JE from YSYF where DM='G1' and SFLX='0'"));

                // billstatus=3 with djzt=3 lists the settled return. The next query, which has no
                // rq, is refused with the missing-rq message.
                r = app.Get("api/SPJHDApi/Get?rq=2026-12-01~2026-12-31&billtype=1&billstatus=3&usercode=admin&allchannels=1&stocksbrowse=1&onlyeditselfbill=0&djzt=3");
                Assert.Equal("TH0001", (string)r.Json["data"]["rows"][0]["DJBH"]);
                r = app.Get("api/SPJHDApi/Get?billtype=1&billstatus=0&usercode=admin&allchannels=1&stocksbrowse=1&onlyeditselfbill=0");
                Assert.Equal("对不起,缺少参数rq", (string)r.Json["msg"]);
            }
        }

        [Fact]
        public void Purchase_order_is_edited_and_executed_into_a_notice()
        {
            using (var app = new TestApp().Start())
            {
                // The YSYF row uses SFLX 1, while receipts post payables under SFLX 0 (as the
                // first test shows).
                var db = Seed();
                // The supplier's balance (read as SFLX 1, as every execute does) goes into the notice's JE_2.
                db.Sql("insert into YSYF(SFLX,DM,JE,JE1,JE2) values('1','G1',100,30,0)").Execute();
                // A new order is numbered JD0001. Its lines are the same as the receipt's, 15
                // items and 150 in all.
                var r = app.PostJson("api/JORDERApi/Edit", "{form:{BillType:0,DJBH:''," + Head + ",SL:15,JE:150,BYZD8:0},list:{inserted:[" + Lines + "]}}");
                string djbh = (string)r.Json["data"]["DJBH"];
                Assert.Equal("JD0001", djbh);
                // The form carries only JZ/JZR, so the order is posted together with the line
                // changes. Afterwards it holds SP1 4 at 10 = 40 and SP2 red 2 at 10 = 20.
                r = app.PostJson("api/JORDERApi/Edit", "{form:{BillType:0,DJBH:'" + djbh + "',JZ:1,JZR:'admin'},list:{updated:[{DJBH:'" + djbh
                    + "',MXBH:1,SL:4,JE:40}],deleted:[{DJBH:'" + djbh + "',MXBH:2}],inserted:[{MXBH:3,HH:3,SPDM:'SP2',GG1DM:'01',GG2DM:'01',SL:2,CKJ:10,DJ:10,JE:20}]}}");
                Assert.Equal("success", (string)r.Json["flag"]);

                // billstatus=2 with spdm=SP2 lists the posted order.
                r = app.Get("api/JORDERApi/Get?rq=2026-12-01~2026-12-31&billtype=0&billstatus=2&usercode=admin&allchannels=1&stocksbrowse=1&spdm=SP2&pageindex=0&pagesize=10");
                Assert.Equal(djbh, (string)r.Json["data"]["rows"][0]["DJBH"]);
                r = app.Get("api/JORDERApi/GetDetails?billtype=0&djbh=" + djbh);
                // AvailableSL is SP1's stock in CK1, 10.
                Assert.Equal(10m, (decimal)r.Json["data"][0]["Details"][0]["AvailableSL"]);
                Assert.Equal("0", (string)r.Json["data"][0]["Details"][0]["BYZD1"]);  // isnull(text, 0) is text
                // The by-goods view gives SP1's 4 first. The unit name comes from DanWei through
                // SHANGPIN.DWMC 'D1'.
                r = app.Get("api/JORDERApi/GetDetailsByGoods?billtype=0&djbh=" + djbh);
                Assert.Equal(4m, (decimal)r.Json["data"][0]["SL"]);
                Assert.Equal("件", (string)r.Json["data"][1]["DWMC"]);
                Assert.Equal("success", (string)app.PostJson("api/JORDERApi/EditPrint", "{djbh:'" + djbh + "',billtype:0,count:1}").Json["flag"]);

                // Executing an order needs a warehouse code, ckdm.
                Assert.Equal("对不起,缺少参数ckdm", (string)app.PostJson("api/JORDERApi/EditJS", "{djbh:'" + djbh + "',billtype:0,gentype:2,username:'admin'}").Json["msg"]);
                // gentype 2 executes the order into a notice numbered by the JT rule. Its LXDJ
                // points back to the order and its JE is 40 + 20 = 60. JE_2 is 70, derived from
                // the seeded 100 and 30, and it has one line for each of the order's two lines.
                r = app.PostJson("api/JORDERApi/EditJS", "{djbh:'" + djbh + "',billtype:0,ckdm:'CK1',gentype:2,username:'admin'}");
                Assert.Equal("JT0001", (string)r.Json["data"]);
                Assert.Equal(djbh, db.Sql("select LXDJ from JSEND where DJBH='JT0001'").QuerySingle<string>());
                Assert.Equal(60m, Num(db, "select JE from JSEND where DJBH='JT0001'"));
                Assert.Equal(70m, Num(db, "select JE_2 from JSEND where DJBH='JT0001'"));
                Assert.Equal(2m, Num(db, "select count(*) from JSENDMX where DJBH='JT0001'"));

                // Deleting the order also removes its lines.
                Assert.Equal("success", (string)app.PostJson("api/JORDERApi/EditDelete", "{djbh:'" + djbh + "',billtype:0}").Json["flag"]);
                Assert.Equal(0m, Num(db, "select count(*) from JORDERMX"));
            }
        }

        [Fact]
        public void Return_request_executed_by_stock_keeps_only_what_the_warehouse_holds()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // A return request (BillType 1) is numbered by the TQ rule. Here the number comes
                // back under a lowercase data.djbh.
                var r = app.PostJson("api/JORDERApi/Edit", "{form:{BillType:1,DJBH:''," + Head + ",SL:15,JE:150},list:{inserted:[" + Lines + "]}}");
                Assert.Equal("TQ0001", (string)r.Json["data"]["djbh"]);
                // gentype 3 executes the request against CK1's stock into a notice numbered by the
                // TT rule.
                r = app.PostJson("api/JORDERApi/EditJS", "{djbh:'TQ0001',billtype:1,ckdm:'CK1',gentype:3,username:'admin'}");
                Assert.Equal("TT0001", (string)r.Json["data"]);
                // SP1: 12 asked, 10 in stock -> 10 (at 10 = 100); SP2: no stock -> no line.
                Assert.Equal(10m, Num(db, "select SL from JTSND where DJBH='TT0001'"));
                Assert.Equal(100m, Num(db, "select JE from JTSND where DJBH='TT0001'"));
                Assert.Equal(1m, Num(db, "select count(*) from JTSNDMX where DJBH='TT0001'"));

                // Executing the notice: the supplier's balance goes into the return's JE_2, the notice's 10 into the request line's SL_1.
                db.Sql("insert into YSYF(SFLX,DM,JE,JE1,JE2) values('1','G1',100,30,0)").Execute();
                // Action 1005 executes the notice into a return. spArr lists the goods codes that
                // are executed.
                r = app.PostJson("api/JSENDApi/1005", "{djbh:'TT0001',billtype:1,khdm:'G1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1']}");
                Assert.Equal("TH0001", (string)r.Json["data"]);
                Assert.Equal(70m, Num(db, "select JE_2 from SPTHD where DJBH='TH0001'"));
                Assert.Equal(10m, Num(db, "select SL_1 from JTSQDMX where DJBH='TQ0001' and SPDM='SP1'"));
            }
        }

        [Fact]
        public void Purchase_notice_is_listed_posted_printed_and_executed_into_a_receipt_that_closes_it()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // This order is JD0001: SP1 12 and SP2 blue 3.
                var r = app.PostJson("api/JORDERApi/Edit", "{form:{BillType:0,DJBH:''," + Head + ",SL:15,JE:150},list:{inserted:[" + Lines + "]}}");
                // The reply is not checked. The notice is known as JT0001, the first serial of the
                // JT rule.
                app.PostJson("api/JORDERApi/EditJS", "{djbh:'JD0001',billtype:0,ckdm:'CK1',gentype:2,username:'admin'}");
                // This puts the notice's date inside the 2026-12-01~2026-12-31 range that the list
                // query below filters on.
                db.Sql("update JSEND set RQ='2026-12-02' where DJBH='JT0001'").Execute();
                // Action 1001 saves the notice. SP1 drops from 12 to 8, so the totals become 8 + 3
                // = 11 and 80 + 30 = 110.
                r = app.PostJson("api/JSENDApi/1001", "{form:{BillType:0,DJBH:'JT0001',SL:11,JE:110},list:{updated:[{DJBH:'JT0001',MXBH:1,SL:8,JE:80}]}}");
                Assert.Equal("success", (string)r.Json["flag"]);

                // The list answers at the bare controller URL (the action named "").
                r = app.Get("api/JSENDApi?rq=2026-12-01~2026-12-31&billtype=0&billstatus=1&usercode=admin&allchannels=1&stocksbrowse=1&spdm=SP1&pageindex=0&pagesize=10");
                Assert.Equal("JT0001", (string)r.Json["data"]["rows"][0]["DJBH"]);
                // Action 0001 returns the notice's lines, SP1's 8 first. Action 0002 gives the
                // by-goods rows, SP2's 3 second.
                r = app.Get("api/JSENDApi/0001?billtype=0&djbh=JT0001");
                Assert.Equal(8m, (decimal)r.Json["data"][0]["SL"]);
                r = app.Get("api/JSENDApi/0002?billtype=0&djbh=JT0001");
                Assert.Equal(3m, (decimal)r.Json["data"][1]["SL"]);

                // Action 1002 posts the notice. Posting it a second time is refused in the body's
                // flag while the HTTP status stays 200.
                const string post = "{form:{BillType:0,DJBH:'JT0001',JZ:'1',JZR:'admin',JZRQ:'2026-12-02'}}";
                Assert.Equal("success", (string)app.PostJson("api/JSENDApi/1002", post).Json["flag"]);
                r = app.PostJson("api/JSENDApi/1002", post);
                Assert.Equal(200, r.Status);
                Assert.Equal("error", (string)r.Json["flag"]);
                // Action 1004 records a print count, as EditPrint does for the other bills.
                Assert.Equal("success", (string)app.PostJson("api/JSENDApi/1004", "{djbh:'JT0001',billtype:0,count:1}").Json["flag"]);
                // Saving with an auditor (YSR) audits the notice; an audited notice refuses further saves.
                Assert.Equal("success", (string)app.PostJson("api/JSENDApi/1001", "{form:{BillType:0,DJBH:'JT0001',YSR:'admin'}}").Json["flag"]);
                Assert.Equal("1", db.Sql("select YS from JSEND where DJBH='JT0001'").QuerySingle<string>());
                Assert.Equal("error", (string)app.PostJson("api/JSENDApi/1001", "{form:{BillType:0,DJBH:'JT0001',BZ:'x'}}").Json["flag"]);

                // Executing the notice makes receipt JH0001 for 110. Its LXDJ is the order, not
                // the notice, and the order's SL_1 becomes the 11 executed.
                r = app.PostJson("api/JSENDApi/1005", "{djbh:'JT0001',billtype:0,khdm:'G1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1','SP2']}");
                Assert.Equal("JH0001", (string)r.Json["data"]);
                Assert.Equal(110m, Num(db, "select YSJE from SPJHD where DJBH='JH0001'"));
                Assert.Equal("JD0001", db.Sql("select LXDJ from SPJHD where DJBH='JH0001'").QuerySingle<string>());
                Assert.Equal(11m, Num(db, "select SL_1 from JORDER where DJBH='JD0001'"));
                // A notice that has already been executed cannot be executed again.
                r = app.PostJson("api/JSENDApi/1005", "{djbh:'JT0001',billtype:0,khdm:'G1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1']}");
                Assert.Equal("error", (string)r.Json["flag"]);

                // Settling the receipt takes the goods in and closes the notice; the order still lacks 4 of SP1.
                r = app.PostJson("api/SPJHDApi/Edit", "{form:{BillType:0,DJBH:'JH0001'," + Head + ",YS:1,YSR:'admin'}}");
                Assert.Equal("success", (string)r.Json["flag"]);
                Assert.Equal(18m, Num(db, "select SL from SPKCB where CKDM='CK1' and SPDM='SP1'"));
                Assert.Equal("1", db.Sql("select JS from JSEND where DJBH='JT0001'").QuerySingle<string>());
                Assert.Equal(11m, Num(db, "select SL_2 from JORDER where DJBH='JD0001'"));
                Assert.Null(db.Sql("select JS from JORDER where DJBH='JD0001'").QuerySingle<string>());
                // Each order line holds what was executed and received; executing and receiving the rest (4 of SP1) closes the order.
                Assert.Equal(new[] { 8m, 3m, 8m, 3m }, db.Sql("select SL_1 from JORDERMX union all select SL_2 from JORDERMX").QueryMany<decimal>());
                // Executing the order again gives JT0002 for only the 4 of SP1 still open.
                // Executing it into JH0002 and settling that sets the order's JS to 1.
                Assert.Equal("JT0002", (string)app.PostJson("api/JORDERApi/EditJS", "{djbh:'JD0001',billtype:0,ckdm:'CK1',gentype:2,username:'admin'}").Json["data"]);
                Assert.Equal(4m, Num(db, "select SL from JSEND where DJBH='JT0002'"));
                app.PostJson("api/JSENDApi/1005", "{djbh:'JT0002',billtype:0,khdm:'G1',ckdm:'CK1',gentype:1,username:'admin',spArr:['SP1']}");
                Assert.Equal("success", (string)app.PostJson("api/SPJHDApi/Edit", "{form:{BillType:0,DJBH:'JH0002'," + Head + ",YS:1,YSR:'admin'}}").Json["flag"]);
                Assert.Equal("1", db.Sql("select JS from JORDER where DJBH='JD0001'").QuerySingle<string>());

                // Action 1003 deletes a notice and, like the other deletes, needs djbh.
                Assert.Equal("对不起,缺少参数djbh", (string)app.PostJson("api/JSENDApi/1003", "{billtype:0}").Json["msg"]);
                Assert.Equal("success", (string)app.PostJson("api/JSENDApi/1003", "{djbh:'JT0001',billtype:0}").Json["flag"]);
            }
        }
    }
}
