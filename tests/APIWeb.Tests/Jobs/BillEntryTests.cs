/*
 * Tests the bill-entry helper endpoints of the app against one fixed set of partners, goods,
 * stock, balances and bills that Seed writes through the "Bus" context. Each test starts a
 * TestApp, seeds it, calls the Web API by URL and checks the JSON reply or the tables the call
 * wrote. The expected figures follow from the seed rows, and the traces on the assertions show
 * how. Bills flagged YS '1' count as accepted history and XS3 (YS '0') as an unaccepted one.
 */
using System.Linq;
using Bralalia.Data;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>Helpers while keying a bill, through the app: the goods pop-up (price, stock, history), partner balance and
    /// credit, goods picked from earlier sales for a return, bills built from counter tickets and bills copied to several
    /// partners. Customer K2 (branch of K1) bought SP1 on XS1 (2 red @90, 1 blue @90) and XS2 (3 red @85) and returned 1 (TH1).</summary>
    public class BillEntryTests
    {
        /// <summary>
        /// Writes the shared fixture in one batch and returns the same "Bus" context, so a test can
        /// change rows afterwards or read back what the app wrote. K1 is the parent of K2 and K3,
        /// CK1 holds 15 of SP1 and CK2 holds 3. YSYF holds partner balances, with SFLX '1' for
        /// customers and '0' for the supplier G1.
        /// </summary>
        private static IDbContext Seed()
        {
            var db = Db.Context("Bus");
            db.Sql(@"insert into QUDAO(QDDM,QDMC) values('QD1','渠道');
                     insert into CANGKU(CKDM,CKMC,QDDM) values('CK1','一仓','QD1');
                     insert into CANGKU(CKDM,CKMC,QDDM) values('CK2','二仓','QD1');
                     insert into KeHu(KHDM,KHMC,QDDM,SFZ,XYJE) values('K1','总店','QD1',1,5000);
                     insert into KeHu(KHDM,KHMC,QDDM,SJKHDM,SFZ,XYJE) values('K2','分店甲','QD1','K1',0,100);
                     insert into KeHu(KHDM,KHMC,QDDM,SJKHDM) values('K3','分店乙','QD1','K1');
                     insert into YuanGong(YGDM,YGMC) values('Y1','张三');
                     insert into SHANGPIN(SPDM,SPMC,BZJJ,BZSJ,SJ1,SJ2) values('SP1','衬衫',50,100,80,70);
                     insert into SHANGPIN(SPDM,SPMC,BZJJ,BZSJ,SJ1) values('SP2','裤子',30,60,50);
                     insert into GuiGe1(GGDM,GGMC) values('01','红');
                     insert into GuiGe1(GGDM,GGMC) values('02','蓝');
                     insert into GuiGe2(GGDM,GGMC,GGWZ2) values('01','M',1);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP1','01','01',10,1,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK1','SP1','02','01',5,0,0);
                     insert into SPKCB(CKDM,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2) values('CK2','SP1','01','01',3,0,0);
                     insert into SPTPK(ID,SPDM,NAME) values(2,'SP1','SP1_b');
                     insert into SPTPK(ID,SPDM,NAME) values(1,'SP1','SP1_a');
                     insert into MAIN2(ID,FLAG7,BFLT3) values(2,1,2000);
                     insert into YSYF(SFLX,DM,JE,JE1) values('1','K1',1000,300);
                     insert into YSYF(SFLX,DM,JE,JE1) values('1','K2',500,100);
                     insert into YSYF(SFLX,DM,JE,JE1) values('1','K3',200,0);
                     insert into YSYF(SFLX,DM,JE,JE1) values('0','G1',800,650);
                     insert into PFXHD(DJBH,RQ,QDDM,DM1,DM2,YGDM,YS,SL,JE,BZJE) values('XS1',date('now','-3 days'),'QD1','K2','CK1','Y1','1',3,270,300);
                     insert into PFXHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE,BZJE) values('XS1',1,'SP1','01','01',2,100,0.9,90,180,200);
                     insert into PFXHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE,BZJE) values('XS1',2,'SP1','02','01',1,100,0.9,90,90,100);
                     insert into PFXHD(DJBH,RQ,QDDM,DM1,DM2,YGDM,YS,SL,JE) values('XS2',date('now','-1 days'),'QD1','K2','CK1','Y1','1',4,305);
                     insert into PFXHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE) values('XS2',1,'SP1','01','01',3,100,0.85,85,255);
                     insert into PFXHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE) values('XS2',2,'SP2','01','01',1,60,0.8333,50,50);
                     insert into PFXHD(DJBH,RQ,QDDM,DM1,DM2,YGDM,YS,SL,JE) values('XS3',date('now'),'QD1','K3','CK1','Y1','0',1,60);
                     insert into PFXHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE) values('XS3',1,'SP1','01','01',1,100,0.6,60,60);
                     insert into PFTHD(DJBH,RQ,QDDM,DM1,DM2,YGDM,YS,SL,JE) values('TH1',date('now'),'QD1','K2','CK1','Y1','1',1,85);
                     insert into PFTHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE) values('TH1',1,'SP1','01','01',1,100,0.85,85,85);
                     insert into SDPHD(DJBH,RQ,QDDM,DM1,DM2,YGDM,YS,SL,JE) values('PH1',date('now','-2 days'),'QD1','CK2','CK1','Y1','1',4,280);
                     insert into SDPHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE) values('PH1',1,'SP1','01','01',4,100,0.7,70,280);
                     insert into QDDBD(DJBH,RQ,QDDM,DM1,DM2,YGDM,YS,SL,JE) values('DB1',date('now','-2 days'),'QD1','K2','CK1','Y1','1',2,190);
                     insert into QDDBDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE) values('DB1',1,'SP1','01','01',2,100,0.95,95,190);
                     insert into SPJHD(DJBH,RQ,QDDM,DM1,DM2,YGDM,YS,SL,JE) values('JH1',date('now','-5 days'),'QD1','G1','CK1','Y1','1',6,300);
                     insert into SPJHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE) values('JH1',1,'SP1','01','01',6,50,1,50,300);
                     insert into SPYCD(DJBH,RQ,QDDM,DM1,DM2,YGDM,YS,SL,JE) values('YC1',date('now','-2 days'),'QD1','CK1','CK2','Y1','1',2,200);
                     insert into SPYCDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE) values('YC1',1,'SP1','01','01',2,100,1,100,200)").Execute();
            return db;
        }

        [Fact]
        public void Goods_popup_gives_price_stock_and_history_of_each_bill_kind()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                // DiscountPrice 72 is SJ1 80 × rebate 0.9, and BYZD12 70 is the SJ2 price named by
                // referencePricekind. The picture is SP1_a.jpg, the SPTPK row with the lower ID,
                // although it was inserted second.
                var r = app.Get("api/DKGZTApi/GetInfo?qddm=QD1&ckdm=CK1&khdm=K2&spdm=SP1&pricekind=SJ1&rebate=0.9&adjustprice=0&referencePricekind=SJ2");
                var d = r.Json["data"];
                Assert.Equal("SP1_a.jpg", (string)d["pic"]["pic"]);
                Assert.Equal(72m, (decimal)d["shangpinPrice"]["DiscountPrice"]);
                Assert.Equal(70m, (decimal)d["shangpinPrice"]["BYZD12"]);
                // An unknown goods code still answers, with a reference price of 0.
                r = app.Get("api/DKGZTApi/GetInfo?qddm=QD1&ckdm=CK1&khdm=K2&spdm=SP9&pricekind=SJ1&rebate=0.9&adjustprice=0&referencePricekind=SJ2");
                Assert.Equal(0m, (decimal)r.Json["data"]["shangpinPrice"]["BYZD12"]);
                // 85 is the price on XS2, K2's newest accepted sale. XS1 at 90 is older, and XS3
                // at 60 was sold to K3.
                Assert.Equal(85m, (decimal)d["latestPrice"]);
                Assert.Equal(9m, (decimal)d["inventories"][0]["SL_1"]);          // 10 - 1 reserved
                Assert.Equal(9m, (decimal)d["virtual_inventories"][0]["SL"]);    // 10 - 1 on the unaccepted XS3
                Assert.Equal(3m, (decimal)d["count"]);

                // 15 matches SP1's stock in CK1 (10 red + 5 blue). jz 6 is the pieces sold to K2
                // (2 + 1 on XS1, 3 on XS2), and yz -1 is the one piece returned on TH1.
                d = app.Get("api/DKGZTApi/GetHistorySale?qddm=QD1&ckdm=CK1&khdm=K2&spdm=SP1").Json["data"];
                Assert.Equal("XS2", (string)d["latestSale"]["DJBH"]);
                Assert.Equal(15m, (decimal)d["summary"]["totalCount"]);
                Assert.Equal(6, (int)d["totalSale"]["jz"]);
                Assert.Equal(-1, (int)d["totalSale"]["yz"]);
                // Asked for the parent K1, which has no bills of its own, the history holds four
                // rows from its branches. The first row, TH1, shows the branch name 分店甲.
                d = app.Get("api/DKGZTApi/GetMoreHistorySaleBySJ?qddm=QD1&khdm=K1&spdm=SP1&pageindex=0&pagesize=2").Json["data"];
                Assert.Equal(4, (int)d["total"]);
                Assert.Equal("TH1", (string)d["rows"][0]["DJBH"]);
                Assert.Equal("分店甲", (string)d["rows"][0]["KHMC"]);

                // The other bill kinds read their own accepted history.
                Assert.Equal(95m, (decimal)app.Get("api/QDDBDApi/GetInfo?qddm=QD1&ckdm=CK1&khdm=K2&spdm=SP1").Json["data"]["lastestprice"]);
                // 50 is the price on the purchase JH1 from supplier G1.
                Assert.Equal(50m, (decimal)app.Get("api/SPJHDApi/GetInfo?qddm=QD1&ckdm=CK1&khdm=G1&spdm=SP1").Json["data"]["Records"]);
                // The WPPHD endpoint reads the SDPHD bill PH1 from CK2, priced at 70.
                Assert.Equal(70m, (decimal)app.Get("api/WPPHDApi/GetInfo?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1").Json["data"]["price"]);
                // 100 is the price on the transfer YC1 between CK1 and CK2.
                Assert.Equal(100m, (decimal)app.Get("api/SPYCDAPi/GetInfo?qddm=QD1&ckdm=CK1&khdm=CK2&spdm=SP1").Json["data"]["LatestPrice"]);
                // DB1 is the only accepted QDDBD bill for K2 and SP1.
                Assert.Equal(1, (int)app.Get("api/QDDBDApi/GetMoreHistorySale?qddm=QD1&khdm=K2&spdm=SP1").Json["data"]["total"]);

                // A missing required parameter is answered with a message naming it, not with a
                // failure.
                r = app.Get("api/WPPHDApi/GetInventory?spdm=SP1");
                Assert.Equal("对不起,缺少参数ckdm", (string)r.Json["msg"]);
                // Passing pricekind makes rebate required as well.
                r = app.Get("api/DKGZTApi/GetInfo?qddm=QD1&ckdm=CK1&khdm=K2&spdm=SP1&pricekind=SJ1");
                Assert.Equal("对不起,缺少参数rebate", (string)r.Json["msg"]);
            }
        }

        [Fact]
        public void Balance_of_a_parent_customer_sums_its_branches()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                var d = app.Get("api/DKGZTApi/GetLedger?khdm=K1").Json["data"];
                Assert.Equal(600m, (decimal)d["DebtMoney"]);   // K2 400 + K3 200; K1's own row is not counted
                Assert.Equal(5000m, (decimal)d["XYJE"]);
                // K2's arrears are 500 − 100, and its credit limit is its own XYJE of 100.
                d = app.Get("api/QDDBDApi/GetLedger?khdm=K2").Json["data"];
                Assert.Equal(400m, (decimal)d["Arrears"]);
                Assert.Equal(100m, (decimal)d["XYJE"]);
                // For supplier G1 (SFLX '0') the debt is 800 − 650.
                Assert.Equal(150m, (decimal)app.Get("api/SPJHDApi/GetLedger?khdm=G1").Json["data"]["DebtMoney"]);

                // FLAG7 0: one credit limit (BFLT3) for all customers.
                db.Sql("update MAIN2 set FLAG7=0 where ID=2").Execute();
                // With FLAG7 0, K2 gets the shared 2000 instead of its own 100.
                Assert.Equal(2000m, (decimal)app.Get("api/DKGZTApi/GetLedger?khdm=K2").Json["data"]["XYJE"]);
            }
        }

        [Fact]
        public void Return_pick_list_pages_the_goods_sold_to_the_customer()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // Over 30 days K2 bought SP1 and SP2. The 6 pieces of SP1 are 2 + 1 + 3, and 525
                // is 180 + 90 + 255; the TH1 return is not netted out.
                var rows = app.Get("api/DKGZTApi/GetSells?type=PF&page=0&time=30&khdm=K2&qddm=QD1").Json["data"];
                Assert.Equal(2, rows.Count());
                Assert.Equal("SP1", (string)rows[0]["GoodsCode"]);
                Assert.Equal(6m, (decimal)rows[0]["Quantity"]);
                Assert.Equal(525m, (decimal)rows[0]["Money"]);
                Assert.Equal("SP1_a.jpg", (string)rows[0]["GoodsImage"]);
                // Type ph reads the SDPHD bills of the partner CK2, here PH1 at 280.
                rows = app.Get("api/DKGZTApi/GetSells?type=ph&page=0&time=30&khdm=CK2&qddm=QD1").Json["data"];
                Assert.Equal(280m, (decimal)rows.Single()["Money"]);
                // Per goods the record gives 85, the price of XS2, not the 90 of XS1.
                rows = app.Get("api/DKGZTApi/GetSellRecord?billtype=PF&type=0&page=0&time=30&khdm=K2&qddm=QD1").Json["data"];
                Assert.Equal(85m, (decimal)rows.Single(x => (string)x["GoodsCode"] == "SP1")["UnitPrice"]);

                // Six goods a page.
                for (int i = 1; i <= 7; i++)
                    db.Sql("insert into PFXHD(DJBH,RQ,QDDM,DM1,YS) values(@0,date('now'),'QD1','K9','1'); insert into PFXHDMX(DJBH,MXBH,SPDM,SL,JE) values(@0,1,@1,@2,@2)", "B" + i, "G" + i, i).Execute();
                // Seven goods G1..G7 were sold to K9 with quantity and amount i, so page 0 holds
                // six of them.
                Assert.Equal(6, app.Get("api/DKGZTApi/GetSells?type=PF&page=0&time=30&khdm=K9&qddm=QD1").Json["data"].Count());
                // The seventh, G1, is alone on page 1.
                Assert.Equal("G1", (string)app.Get("api/DKGZTApi/GetSells?type=PF&page=1&time=30&khdm=K9&qddm=QD1").Json["data"].Single()["GoodsCode"]);
            }
        }

        [Fact]
        public void Transfer_request_and_bill_are_built_from_counter_tickets()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // DKGZT_FH holds the goods issued on counter tickets and DKGZT_TH the goods taken
                // back. GT1 issues 5 SP1 and takes 1 back; GT2 issues 2 SP1 and 3 SP2.
                db.Sql(@"insert into DKGZT_FH(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL) values('GT1',1,'SP1','01','01',5);
                         insert into DKGZT_FH(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL) values('GT2',1,'SP1','01','01',2);
                         insert into DKGZT_FH(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL) values('GT2',2,'SP2','01','01',3);
                         insert into DKGZT_TH(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL) values('GT1',1,'SP1','01','01',1)").Execute();
                // The DKGZT header rows carry the IsGenSPYC flag that the build sets.
                db.Sql("insert into DKGZT(DJBH) values('GT1'); insert into DKGZT(DJBH) values('GT2')").Execute();
                // The form fields are shared by every build call below, with CK1 as DM1 and CK2 as
                // DM2.
                const string form = "RQ:'2026-12-01',QDDM:'QD1',DM1:'CK1',DM2:'CK2',DM4:'01',ZDR:'admin'";

                // BillType 0: request YCJRD; BYZD1 3 prices at BZSJ. Sold minus returned: SP1 6 × 100, SP2 3 × 60.
                var r = app.PostJson("api/SPYCDAPi/EditAutoCreate", "{form:{BillType:0,BYZD1:3," + form + "},condition:{djbh:'GT1,GT2'}}");
                // The reply carries the number of the new bill, used to read its rows back.
                string djbh = (string)r.Json["data"]["DJBH"];
                Assert.Equal(780m, db.Sql("select JE from YCJRD where DJBH=@0", djbh).QuerySingle<decimal>());
                Assert.Equal(6m, db.Sql("select SL from YCJRDMX where DJBH=@0 and SPDM='SP1'", djbh).QuerySingle<decimal>());
                Assert.Equal(new[] { 1, 1 }, db.Sql("select IsGenSPYC from DKGZT order by DJBH").QueryMany<int>());  // built, out of the ticket list

                // BillType 2: the transfer bill itself; BYZD1 5 prices at SJ1.
                r = app.PostJson("api/SPYCDAPi/EditAutoCreate", "{form:{BillType:2,BYZD1:5," + form + "},condition:{djbh:'GT2'}}");
                djbh = (string)r.Json["data"]["DJBH"];
                Assert.Equal(310m, db.Sql("select JE from SPYCD where DJBH=@0", djbh).QuerySingle<decimal>());   // 2 × 80 + 3 × 50

                // A ticket number with no rows gives the "no sales data" message instead of an
                // empty bill.
                r = app.PostJson("api/SPYCDAPi/EditAutoCreate", "{form:{BillType:0,BYZD1:3," + form + "},condition:{djbh:'NONE'}}");
                Assert.Equal("对不起,没有销售数据", (string)r.Json["msg"]);
            }
        }

        [Fact]
        public void A_bill_is_copied_unsettled_to_each_partner_of_the_list()
        {
            using (var app = new TestApp().Start())
            {
                var db = Seed();
                // Each entry names the controller, the BillType sent and the table written: a bill
                // kind and, with BillType 1, its return kind.
                string[][] kinds =
                {
                    new[] { "PFXHDApi", "0", "PFXHD" }, new[] { "PFXHDApi", "1", "PFTHD" }, new[] { "SDPHDApi", "0", "SDPHD" }, new[] { "SDPHDApi", "1", "SDTHD" },
                    new[] { "FSENDApi", "0", "FSEND" }, new[] { "FSENDApi", "1", "FTSND" }, new[] { "PSENDApi", "0", "PSEND" }, new[] { "PSENDApi", "1", "PTSND" },
                };
                foreach (var k in kinds)
                {
                    string t = k[2];
                    // C1 is seeded accepted (YS '1') with header totals of 1 that disagree with
                    // its lines, so the copies show whether totals are summed again.
                    db.Sql("insert into " + t + "(DJBH,RQ,QDDM,DM1,DM2,YGDM,YS,JZ,SL,JE,BZJE) values('C1','2026-11-01','QD1','K2','CK1','Y1','1','1',1,1,1);"
                        + "insert into " + t + "MX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE,BZJE) values('C1',1,'SP1','01','01',2,100,0.9,90,180,200);"
                        + "insert into " + t + "MX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,ZK,DJ,JE,BZJE) values('C1',2,'SP2','01','01',1,60,1,60,60,60)").Execute();
                    // One copy is asked for each partner in khArr, K1 and K3.
                    var r = app.PostJson("api/" + k[0] + "/EditBatchCopy", "{BillType:" + k[1] + ",DJBH:'C1',khArr:[{KHDM:'K1'},{KHDM:'K3'}]}");
                    Assert.Equal("1", r.Body);
                    // Two new numbers, not accepted, totals taken again from the lines (3 pieces, 240).
                    var copies = db.Sql("select DM1||' '||YS||' '||SL||' '||JE||' '||(select count(*) from " + t + "MX M where M.DJBH=H.DJBH) from " + t + " H where RQ_4 is not null order by DM1").QueryMany<string>();
                    Assert.Equal(new[] { "K1 0 3 240 2", "K3 0 3 240 2" }, copies);
                }
                // Without a partner list nothing is copied.
                Assert.Equal("0", app.PostJson("api/PFXHDApi/EditBatchCopy", "{BillType:0,DJBH:'C1'}").Body);
            }
        }
    }
}
