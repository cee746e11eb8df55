/*
 * Integration tests for the report, analysis and bill-sharing endpoints. Each test starts a
 * TestApp, seeds one shared set of master data and bills into the "Bus" database through Seed,
 * then calls endpoints over HTTP and compares totals with sums worked out from the seeded lines.
 * Data asserts a successful reply and returns its data node, Error asserts an error reply and
 * returns its message, and Row picks one row by a key column. Bills written with the {T}
 * placeholder are dated today and so fall inside Range; the other bills carry fixed dates and are
 * reached through explicit periods.
 */
using System;
using System.Linq;
using Bralalia.Data;
using Newtonsoft.Json.Linq;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>The reports and the bill sharing on one set of bills: purchase J1 (15 SP1 + 4 SP2 into CK1)
    /// and its return H1 (1 SP1), wholesale sales X1 (K1: 2 SP1 + 1 SP2) and X2 (K2: 3 SP1), wholesale return T1 (K1: 1 SP1),
    /// store distribution P1 (3 SP1 from CK1 to store S1), retail sale L1 (1 SP1 in S1), a receipt, a payment, orders.</summary>
    public class ReportsTests
    {
        /// <summary>
        /// Computed once, when the class is initialised, in the yyyy-MM-dd form that the seeded RQ
        /// and YSRQ columns take.
        /// </summary>
        private static readonly string Today = DateTime.Today.ToString("yyyy-MM-dd");
        /// <summary>
        /// Runs from 20 days before today to 5 days after, joined by "~"; endpoints that expect "到"
        /// between the dates get it through Range.Replace.
        /// </summary>
        private static readonly string Range = DateTime.Today.AddDays(-20).ToString("yyyy-MM-dd") + "~" + DateTime.Today.AddDays(5).ToString("yyyy-MM-dd");

        /// <summary>
        /// Writes the whole fixture in one batch, replacing every {T} with Today before executing,
        /// so the bills that use it move with the day the tests run.
        /// </summary>
        private static void Seed()
        {
            // YSYF leaves K1 owing 500 - 200 = 300 and K2 owing 100 (SFLX 1), and G1 at 900 - 100
            // = 800 (SFLX 0); the dashboard debts are checked against these. Only SP1 gets
            // SPGG1/SPGG2 rows, so the colour/size lists below hold four SP1 combinations.
            Db.Context("Bus").Sql((@"insert into QUDAO(QDDM,QDMC) values('QD1','渠道一');
                insert into CANGKU(CKDM,CKMC,QDDM,TZSY) values('CK1','一仓','QD1','0');
                insert into CANGKU(CKDM,CKMC,QDDM,TZSY) values('CK2','二仓','QD1','0');
                insert into CANGKU(CKDM,CKMC,QDDM,TZSY) values('S1','门店一','QD1','0');
                insert into KHLB(LBDM,LBMC) values('L1','批发');
                insert into KEHU(KHDM,KHMC,QDDM,LBDM,XZDM,MRCK) values('K1','客户一','QD1','L1','1','CK1');
                insert into KEHU(KHDM,KHMC,QDDM,LBDM,XZDM,MRCK) values('K2','客户二','QD1','L1','1','CK1');
                insert into KEHU(KHDM,KHMC,QDDM,LBDM,XZDM,MRCK) values('K3','客户三','QD1','L1','1','CK1');
                insert into KEHU(KHDM,KHMC,QDDM,LBDM,XZDM,MRCK) values('S1','门店一','QD1','L1','2','S1');
                insert into GONGHUOSHANG(GHSDM,GHSMC,QDDM) values('G1','供货商一','QD1');
                insert into YUANGONG(YGDM,YGMC) values('Y1','张三');
                insert into DANWEI(DWDM,DWMC) values('01','件');
                insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,BZSJ,BZJJ,DWMC,vDefine5,FJSX1,FJSX2,FJSX3,FJSX4,FJSX5,FJSX6,FJSX7,FJSX8,FJSX9,FJSX10)
                    values('SP1','衬衫','CS','B1',100,60,'01','G1','000','01','01','01','01','01','01','01','01','01');
                insert into SHANGPIN(SPDM,SPMC,ZJF,SPBM,BZSJ,BZJJ,DWMC,vDefine5,FJSX1,FJSX2,FJSX3,FJSX4,FJSX5,FJSX6,FJSX7,FJSX8,FJSX9,FJSX10)
                    values('SP2','裤子','KZ','B2',50,30,'01','G1','000','01','01','01','01','01','01','01','01','01');
                insert into FJSX1(SXDM,SXMC) values('000','品牌');
                insert into FJSX2(SXDM,SXMC) values('01','二'); insert into FJSX3(SXDM,SXMC) values('01','三');
                insert into FJSX4(SXDM,SXMC) values('01','四'); insert into FJSX5(SXDM,SXMC) values('01','五');
                insert into FJSX6(SXDM,SXMC) values('01','六'); insert into FJSX7(SXDM,SXMC) values('01','七');
                insert into FJSX8(SXDM,SXMC) values('01','八'); insert into FJSX9(SXDM,SXMC) values('01','九');
                insert into FJSX10(SXDM,SXMC) values('01','十');
                insert into GuiGe1(GGDM,GGMC) values('01','红'); insert into GuiGe1(GGDM,GGMC) values('02','蓝');
                insert into GuiGe2(GGDM,GGMC,GGWZ2) values('01','M',1); insert into GuiGe2(GGDM,GGMC,GGWZ2) values('02','L',2);
                insert into SPGG1(SPDM,GGDM) values('SP1','01'); insert into SPGG1(SPDM,GGDM) values('SP1','02');
                insert into SPGG2(SPDM,GGDM) values('SP1','01'); insert into SPGG2(SPDM,GGDM) values('SP1','02');
                insert into YHZH(ZHDM,ZHMC) values('Z1','现金'); insert into YHZH(ZHDM,ZHMC) values('Z2','银行');
                insert into SFKFS(FSDM,FSMC) values('01','现金');
                insert into YSYF(DM,JE,JE1,SFLX) values('K1',500,200,'1'); insert into YSYF(DM,JE,JE1,SFLX) values('K2',100,0,'1');
                insert into YSYF(DM,JE,JE1,SFLX) values('G1',900,100,'0');
                insert into SPJHD(DJBH,RQ,QDDM,DM1,DM2,YS,YSRQ,JE,SL,YGDM,ZDR) values('J1','2026-12-01','QD1','G1','CK1','1','2026-12-01',1020,19,'Y1','admin');
                insert into SPJHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('J1','1','SP1','01','01',10,100,60,600,0.6);
                insert into SPJHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('J1','2','SP1','02','02',5,100,60,300,0.6);
                insert into SPJHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('J1','3','SP2','01','01',4,50,30,120,0.6);
                insert into SPTHD(DJBH,RQ,QDDM,DM1,DM2,YS,YSRQ,JE,SL,YGDM,ZDR) values('H1','2026-12-05','QD1','G1','CK1','1','2026-12-05',60,1,'Y1','admin');
                insert into SPTHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('H1','1','SP1','01','01',1,100,60,60,0.6);
                insert into JHFKD(DJBH,RQ,QDDM,DM1,FPLX,JE) values('F1','2026-12-06','QD1','G1','0',500);
                insert into PFXHD(DJBH,RQ,QDDM,DM1,DM2,YS,YSRQ,JE,SL,YGDM,ZDR) values('X1','{T}','QD1','K1','CK1','1','{T}',250,3,'Y1','admin');
                insert into PFXHDMX(DJBH,MXBH,HH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('X1','1',1,'SP1','01','01',2,100,100,200,1);
                insert into PFXHDMX(DJBH,MXBH,HH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('X1','2',2,'SP2','01','01',1,50,50,50,1);
                insert into PFXHD(DJBH,RQ,QDDM,DM1,DM2,YS,YSRQ,JE,SL,YGDM,ZDR) values('X2','{T}','QD1','K2','CK1','1','{T}',300,3,'Y1','admin');
                insert into PFXHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('X2','1','SP1','02','02',3,100,100,300,1);
                insert into PFTHD(DJBH,RQ,QDDM,DM1,DM2,YS,YSRQ,JE,SL,YGDM,ZDR) values('T1','{T}','QD1','K1','CK1','1','{T}',100,1,'Y1','admin');
                insert into PFTHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('T1','1','SP1','01','01',1,100,100,100,1);
                insert into SDPHD(DJBH,RQ,QDDM,DM1,DM2,YS,YSRQ,JE,SL,YGDM,ZDR) values('P1','{T}','QD1','S1','CK1','1','{T}',270,3,'Y1','admin');
                insert into SDPHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('P1','1','SP1','01','01',3,100,90,270,0.9);
                insert into LSXHD(DJBH,RQ,QDDM,DM1,YS,YSRQ,JE,SL) values('L1','{T}','QD1','S1','1','{T}',120,1);
                insert into LSXHDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('L1','1','SP1','01','01',1,120,120,120,1);
                insert into XHSKD(DJBH,RQ,QDDM,DM1,DM2,FPLX,JE,SJJE,YGDM) values('S1','{T}','QD1','K1','01','0',150,150,'Y1');
                insert into XHSKDMX1(DJBH,MXBH,KMDM,JE) values('S1','1','Z1',100); insert into XHSKDMX1(DJBH,MXBH,KMDM,JE) values('S1','2','Z2',50);
                insert into PFJRD(DJBH,RQ,QDDM,DM1,DM2,YGDM,JE,SL) values('R1','2026-12-01','QD1','K1','CK1','Y1',500,5);
                insert into PFJRDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2,SL_3,CKJ,DJ,JE) values('R1','1','SP1','01','01',5,2,1,1,100,100,500);
                insert into JORDER(DJBH,RQ,QDDM,DM1,DM2,YGDM,JE,SL) values('O1','2026-12-01','QD1','G1','CK1','Y1',360,6);
                insert into JORDERMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,SL_1,SL_2,SL_3,CKJ,DJ,JE) values('O1','1','SP1','01','01',6,1,2,3,100,60,360)").Replace("{T}", Today)).Execute();
        }

        /// <summary>
        /// Fails the test, naming the url and the whole reply, unless the status is 200 and flag is
        /// "success". The data node it returns is an object or an array, depending on the endpoint.
        /// </summary>
        private static JToken Data(TestApp app, string url)
        {
            var r = app.Get(url);
            Assert.True(r.Status == 200 && (string)r.Json["flag"] == "success", url + " -> " + r);
            return r.Json["data"];
        }

        /// <summary>
        /// Unlike Data, this does not check the HTTP status, so an error reply passes whatever its
        /// status is.
        /// </summary>
        private static string Error(TestApp app, string url)
        {
            var r = app.Get(url);
            Assert.Equal("error", (string)r.Json["flag"]);
            return (string)r.Json["msg"];
        }

        /// <summary>
        /// Single throws unless exactly one row has that value, so a duplicated or missing row also
        /// fails the test.
        /// </summary>
        private static JToken Row(JToken rows, string key, string value) { return rows.Single(x => (string)x[key] == value); }

        [Fact]
        public void Dashboard_nets_wholesale_returns_and_counts_retail_once()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                // dm2=CK1 picks the warehouse whose bills count; every seeded sale bill ships from
                // CK1.
                var d = Data(app, "api/ReportApi/GetSummaryOfOperations?qddm=QD1&dm2=CK1&rq=" + Range);
                // wholesale 250 + 300 - 100 (return) plus store distribution 270
                Assert.Equal(720m, (decimal)d["TodaySaleMoney"]);
                // X1, X2, T1 and P1 are all dated today, so the seven-day total repeats today's
                // 720 and yesterday has nothing.
                Assert.Equal(720m, (decimal)d["SevenDaysMoney"]);
                Assert.Equal(0m, (decimal)d["YesterdaySaleMoney"]);
                // The wholesale figures are net of T1: quantity 3 + 3 - 1 = 5 and money 250 + 300
                // - 100 = 450. Retail L1 shows only in its own pair and stays out of
                // TodaySaleMoney.
                Assert.Equal(new[] { 5m, 450m, 3m, 270m, 1m, 120m }, new[] { "PFXHDOfQuantity", "PFXHDOfMoney", "SDPHDOfQuantity", "SDPHDOfMoney", "RetailOfQuantity", "RetailOfMoney" }.Select(k => (decimal)d[k]));
                // Customer debt sums K1 (500 - 200) and K2 (100 - 0) to 400, supplier debt is G1's
                // 900 - 100 = 800, and income is receipt S1's 150.
                Assert.Equal(new[] { 400m, 800m, 150m }, new[] { "TotalCustomerDebt", "TotalSupplierDebt", "SaleTotalIncome" }.Select(k => (decimal)d[k]));
                // The text lists receipt S1's two XHSKDMX1 lines by account name: Z1's 100 and
                // Z2's 50.
                Assert.Equal("现金:100, 银行:50", (string)d["SaleTotalIncomeDescribe"]);
                // Leaving out dm2 is refused with the message that names the missing parameter.
                Assert.Equal("对不起,缺少参数dm2", Error(app, "api/ReportApi/GetSummaryOfOperations?qddm=QD1&rq=" + Range));
            }
        }

        [Fact]
        public void Stock_summary_by_goods_and_by_colour_size_and_the_ledger_of_one_goods()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                const string keys = "qddm=QD1&usercode=admin&allchannels=1&stocksbrowseanalyse=1";
                // Rows are per warehouse and goods, with zerokcflag=1, page 0 and a page size of
                // 20; the summary adds over CK1 and S1.
                var d = Data(app, "api/ReportApi/GetSPKCHZTJ?zerokcflag=1&pageindex=0&pagesize=20&" + keys);
                var sp1 = d["rows"].Single(x => (string)x["CKDM"] == "CK1" && (string)x["SPDM"] == "SP1");
                Assert.Equal(7m, (decimal)sp1["SL"]);       // 15 - 1 - 2 - 3 + 1 - 3
                Assert.Equal(15m, (decimal)sp1["LJJHS"]);
                Assert.Equal(9m, (decimal)d["summary"]["SL"]); // CK1: 7 SP1 + 3 SP2, S1: -1 SP1 sold
                // Missing qddm gives the error naming qddm, even though the other scope keys are
                // present.
                Assert.Equal("对不起,缺少参数qddm", Error(app, "api/ReportApi/GetSPKCHZTJ?usercode=admin&allchannels=1&stocksbrowseanalyse=1"));

                // The colour/size view of CK1 spreads each colour row over size columns: size 01
                // lands in Col_1 and size 02 in Col_2.
                d = Data(app, "api/ReportApi/GetSPKCHZTJOfKZ?ckdm=CK1&" + keys);
                var red = d["rows"].Single(x => (string)x["SPDM"] == "SP1" && (string)x["GG1DM"] == "01");
                // Red SP1 in CK1 is J1 10, H1 -1, X1 -2, T1 +1 and P1 -3, giving 5 in size M. It
                // never had size L, so Col_2 is null rather than 0.
                Assert.Equal(new decimal?[] { 5m, null }, new[] { (decimal?)red["Col_1"], (decimal?)red["Col_2"] });
                // SL is 7 SP1 + 3 SP2 = 10. Col_1 is red M's 5 plus SP2's 3 = 8. Col_2 is blue L's
                // 5 - 3 (X2) = 2.
                Assert.Equal(new[] { 10m, 8m, 2m }, new[] { "SL", "Col_1", "Col_2" }.Select(k => (decimal)d["summary"][k]));

                // The opening stops before rq_s: J1 of that day is listed once, and the running balance meets the closing.
                d = Data(app, "api/ReportApi/GetJXCLSForDJ?ckdm=CK1&spdm=SP1&qr=1&rqlx=0&rq_s=2026-12-01&rq_e=2026-12-31");
                var rows = d["rows"];
                // The opening and closing rows have a null DJBH and frame the bills.
                Assert.Equal(new[] { null, "J1", "H1", "P1", "X1", "X2", "T1", null }, rows.Select(x => (string)x["DJBH"]));
                // SL is the running balance after each bill: 0, +15 (J1), -1 (H1), -3 (P1), -2
                // (X1), -3 (X2), +1 (T1) = 7, and the closing row repeats it.
                Assert.Equal(new[] { 0m, 15m, 14m, 11m, 9m, 6m, 7m, 7m }, rows.Select(x => (decimal)x["SL"]));
                Assert.Equal(new[] { null, "供货商一", "供货商一", "门店一", "客户一", "客户二", "客户一", null }, rows.Select(x => (string)x["DXMC"]));
                // SL1 sums incoming J1 15 + T1 1 = 16 and SL2 outgoing H1 1 + P1 3 + X1 2 + X2 3 =
                // 9; 0 + 16 - 9 = 7.
                Assert.Equal(new[] { 16m, 9m }, new[] { (decimal)d["footer"]["SL1"], (decimal)d["footer"]["SL2"] });
                // rqlx is required; without it the call fails with the message naming it.
                Assert.Equal("对不起,缺少参数rqlx", Error(app, "api/ReportApi/GetJXCLSForDJ?ckdm=CK1&spdm=SP1&rq_s=2026-12-01&rq_e=2026-12-31"));

                // On the confirm date (rqlx 1) the rows are picked as the balances are: H1, confirmed after the period, is left out.
                Db.Context("Bus").Sql("update SPTHD set YSRQ='2027-01-05' where DJBH='H1'").Execute();
                rows = Data(app, "api/ReportApi/GetJXCLSForDJ?ckdm=CK1&spdm=SP1&qr=1&rqlx=1&rq_s=2026-12-01&rq_e=2026-12-31")["rows"];
                // Without H1 the balance runs 15, 12 (P1), 10 (X1), 7 (X2), 8 (T1) and closes at
                // 8, one more than on the bill date.
                Assert.Equal(new[] { 0m, 15m, 12m, 10m, 7m, 8m, 8m }, rows.Select(x => (decimal)x["SL"]));
            }
        }

        [Fact]
        public void Wholesale_distribution_and_purchase_analyses_sum_returns_as_negative()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                // The same scope keys go to each DKGZTApi call below; GetSummaryByGoods without
                // allareas fails, naming it.
                const string scope = "allareas=1&allchannels=1&stocksbrowseanalyse=1&allcustomers=1&usercode=admin&username=admin&qddm=QD1&rq=";
                var d = Data(app, "api/DKGZTApi/GetStatisticsDetails?" + scope + Range);
                // The four detail rows are X1's two lines, X2's one and T1's one; the summary nets
                // T1's 1 and 100 to 5 and 450.
                Assert.Equal(4, d["rows"].Count());
                Assert.Equal(new[] { 5m, 450m }, new[] { (decimal)d["summary"]["SL"], (decimal)d["summary"]["JE"] });
                d = Data(app, "api/DKGZTApi/GetSummaryByGoods?ckj=BZSJ&" + scope + Range);
                // SP1 nets 2 + 3 - 1 = 4 and 200 + 300 - 100 = 400; with ckj=BZSJ, CKJE is 4 ×
                // SP1's BZSJ of 100 = 400.
                Assert.Equal(new[] { 4m, 400m, 400m }, new[] { "SL", "JE", "CKJE" }.Select(k => (decimal)Row(d["rows"], "SPDM", "SP1")[k]));
                d = Data(app, "api/DKGZTApi/GetSummaryByCustomer?" + scope + Range);
                // K1 ships X1 (3, 250) and takes back T1 (1, 100), netting 2 and 150; X2 belongs
                // to K2.
                Assert.Equal(new[] { 3m, 250m, 1m, 100m, 2m, 150m }, new[] { "FHSL", "FHJE", "THSL", "THJE", "SL", "JE" }.Select(k => (decimal)Row(d["rows"], "DM1", "K1")[k]));
                d = Data(app, "api/DKGZTApi/GetSummaryBySalesMan?" + scope + Range);
                // Y1 is the salesman on all three bills: shipped 3 + 3 = 6, returned 1, net 5 and
                // 450.
                Assert.Equal(new[] { 6m, 1m, 5m, 450m }, new[] { "FHSL", "THSL", "SL", "JE" }.Select(k => (decimal)Row(d["rows"], "YGDM", "Y1")[k]));
                d = Data(app, "api/DKGZTApi/GetSummaryByExtend?ckj=BZSJ&qddm=QD1&rq=" + Range);
                var blue = d["rows"].Single(x => (string)x["SPDM"] == "SP1" && (string)x["GG1DM"] == "02");
                // Blue SP1 in size L moved only on X2, 3 pieces.
                Assert.Equal(3m, (decimal)blue["Col_2"]);
                Assert.Equal("对不起,缺少参数allareas", Error(app, "api/DKGZTApi/GetSummaryByGoods?qddm=QD1"));

                d = Data(app, "api/WPPHDApi/GetStatisticsDetails?qddm=QD1&rq=" + Range);
                // P1 is the only store distribution bill.
                Assert.Equal("P1", (string)d["rows"].Single()["DJBH"]);
                d = Data(app, "api/WPPHDApi/GetSummaryByGoods?ckj=BZSJ&qddm=QD1&rq=" + Range);
                // CKJE 300 is 3 × BZSJ 100, while JE keeps P1's discounted 270.
                Assert.Equal(new[] { 3m, 270m, 300m }, new[] { "SL", "JE", "CKJE" }.Select(k => (decimal)d["summary"][k]));

                d = Data(app, "api/SPJHDApi/GetStatisticsDetails?qddm=QD1&dm1=G1&rq=2026-12-01~2026-12-31");
                // G1's purchase J1 (19, 1020) less return H1 (1, 60) gives 18 and 960.
                Assert.Equal(new[] { 18m, 960m }, new[] { (decimal)d["summary"]["SL"], (decimal)d["summary"]["JE"] });
                d = Data(app, "api/SPJHDApi/GetSummaryByGoods?qddm=QD1&dm1=G1&rq=2026-12-01~2026-12-31");
                // SP1 alone nets 15 - 1 = 14 pieces, and CKJE is 14 × 60 = 840.
                Assert.Equal(new[] { 14m, 840m }, new[] { "SL", "CKJE" }.Select(k => (decimal)Row(d["rows"], "SPDM", "SP1")[k]));

                // The customer statement of DKGZTApi: sales and returns apart.
                d = Data(app, "api/DKGZTApi/GetWLZMX?khdm=K1&rq_s=2026-12-01&rq_e=2026-12-31");
                // The return total stays negative: T1's 100 comes back as -100.
                Assert.Equal(new[] { 250m, -100m }, new[] { (decimal)d["totalForSale"], (decimal)d["totalForSaleReturn"] });
            }
        }

        [Fact]
        public void Order_fulfilment_supplier_payables_and_receipts()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                // The quantities below come from R1's one line, with SL 5, SL_1 2, SL_2 1, SL_3 1
                // and DJ 100; DDJE is R1's JE of 500.
                var r = Data(app, "api/PFJRDApi/GetOrderDataAnalyse?djxz=8&QDDM=QD1&KHDM=K1")["rows"].Single();
                Assert.Equal(new[] { 5m, 4m, 1m, 2m, 1m, 3m, 500m }, new[] { "DHSL", "YXSL", "ZZSL", "TZSL", "WGSL", "WWGSL", "DDJE" }.Select(k => (decimal)r[k]));
                Assert.Equal(new[] { 400m, 100m, 200m, 100m, 300m }, new[] { "YXJE", "ZZJE", "TZJE", "WGJE", "WWGJE" }.Select(k => (decimal)r[k]));  // quantity x DJ
                // Orders and return requests with no warehouse count as well.
                Db.Context("Bus").Sql(@"insert into PFJRD(DJBH,RQ,QDDM,DM1,DM2,YGDM) values('R2','2026-12-01','QD1','K1','','Y1');
                    insert into PFJRDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,DJ,JE) values('R2','1','SP1','01','01',2,100,200);
                    insert into FTSQD(DJBH,RQ,QDDM,DM1,YGDM) values('Q1','2026-12-01','QD1','K1','Y1');
                    insert into FTSQDMX(DJBH,MXBH,SPDM,GG1DM,GG2DM,SL,DJ,JE) values('Q1','1','SP1','01','01',1,100,100)").Execute();
                Assert.Equal(new[] { "R1", "R2" }, Data(app, "api/PFJRDApi/GetOrderDataAnalyse?djxz=8&QDDM=QD1&KHDM=K1")["rows"].Select(x => (string)x["DJBH"]));
                // djxz=9 reads return requests; here that is Q1's single line of 1.
                Assert.Equal(1m, (decimal)Data(app, "api/PFJRDApi/GetOrderDataAnalyse?djxz=9&QDDM=QD1&KHDM=K1")["rows"].Single()["DHSL"]);
                // O1's line has SL 6, SL_1 1, SL_2 2, SL_3 3 and DJ 60. Each amount below is its
                // quantity × 60, e.g. WTZSL 2 gives WTZJE 120.
                r = Data(app, "api/JORDERApi/GetOrderDataAnalyse?djxz=0&GHSDM=G1&RQ=2026-12-01~2026-12-31")["rows"].Single();
                Assert.Equal(new[] { 6m, 3m, 3m, 1m, 2m, 2m, 1m }, new[] { "DDSL", "YXSL", "ZZSL", "TZSL", "WTZSL", "WGSL", "WWGSL" }.Select(k => (decimal)r[k]));
                Assert.Equal(new[] { 180m, 180m, 60m, 120m, 120m, 60m }, new[] { "YXJE", "ZZJE", "TZJE", "WTZJE", "WGJE", "WWGJE" }.Select(k => (decimal)r[k]));

                const string period = "rq_s=2026-12-01&rq_e=2026-12-31";
                // For G1, J1's 1020 less H1's 60 gives BQYF 960; F1 pays 500, leaving QMJE 460
                // from an opening of 0.
                r = Data(app, "api/ReportApi/GetWLZForGHS?ghsdm=G1&allchannels=1&allareas=1&allvendors=1&usercode=admin&" + period)["rows"].Single();
                Assert.Equal(new[] { 1020m, 60m, 960m, 500m, 460m }, new[] { "JHJE", "THJE", "BQYF", "BQFK", "QMJE" }.Select(k => (decimal)r[k]));
                // Without allvendors the call fails, and the message names it.
                Assert.Equal("对不起,缺少参数allvendors", Error(app, "api/ReportApi/GetWLZForGHS?allchannels=1&allareas=1&" + period));
                var rows = Data(app, "api/ReportApi/GetWLZMXForGHS?ghsdm=G1&" + period);
                // The opening row has an empty DJBH string, not null, and is followed by the
                // purchase, the return and the payment.
                Assert.Equal(new[] { "", "J1", "H1", "F1" }, rows.Select(x => (string)x["DJBH"]));
                Assert.Equal(new[] { "期初", "商品进货单", "商品退货单", "进货付款单" }, rows.Select(x => (string)x["DJMC"]));
                // QMJE3 is the running payable: 0, +1020, -60, -500.
                Assert.Equal(new[] { 0m, 1020m, 960m, 460m }, rows.Select(x => (decimal)x["QMJE3"]));
                // SL is signed per bill: J1 +19, H1 -1, and the payment carries none.
                Assert.Equal(new[] { 0m, 19m, -1m, 0m }, rows.Select(x => (decimal)x["SL"]));

                r = Data(app, "api/ReportApi/GetSKLSZ?qddm=QD1&usercode=admin&allareas=1&allcustomers=1&rq=" + Range)["rows"].Single();
                // Receipt S1 is split into one column per account: YHZH_1 holds Z1's 100 and
                // YHZH_2 holds Z2's 50. JE holds the 150 total, and the way name comes from SFKFS
                // code 01.
                Assert.Equal(new[] { 100m, 50m, 150m }, new[] { "YHZH_1", "YHZH_2", "JE" }.Select(k => (decimal)r[k]));
                Assert.Equal("现金", (string)r["FSMC"]);
            }
        }

        [Fact]
        public void Sell_through_with_drill_downs_and_retail_store_sales()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                // This endpoint reads its period from ywrq, with "到" between the dates.
                var d = Data(app, "api/ReportApi/GetSluggishSales?fjsx1=000&ywrq=" + Range.Replace("~", "到"));
                // sl_jh is J1's 15 less H1's 1. sl_kc is CK1's 7 plus S1's -1 = 6. sl_jrd 3 comes
                // from O1. K1 and K2 bought SP1 and K3 did not, giving 2 and 1.
                var sp1 = Row(d["rows"], "SPDM", "SP1");
                // sold 5, returned -1: sell-through 4 (a number, not the text "5.0-1.0")
                Assert.Equal(new[] { 5m, -1m, 4m, 14m, 6m, 3m, 1m, 2m, 1m }, new[] { "sl_pfxh", "sl_pfth", "sl_pfsx", "sl_jh", "sl_kc", "sl_jrd", "sl_jsend", "sl_pfkehu", "sl_unpfkehu" }.Select(k => (decimal)sp1[k]));
                // type=0 lists the customers that bought SP1 at wholesale: K1 and K2.
                Assert.Equal(new[] { "K1", "K2" }, Data(app, "api/ReportApi/GetKHSL?spdm=SP1&type=0")["rows"].Select(x => (string)x["KHDM"]));
                // type=1 gives the one that did not, K3; store customer S1 does not appear.
                Assert.Equal("K3", (string)Data(app, "api/ReportApi/GetKHSL?spdm=SP1&type=1")["rows"].Single()["KHDM"]);
                d = Data(app, "api/ReportApi/GetKCSL?spdm=SP1");
                // There is one entry per SP1 colour/size (2 × 2 = 4), with red M first and blue L
                // last; blue L is 5 - 3 = 2.
                Assert.Equal(new[] { 4m, 0m, 0m, 2m }, d["data"].Select(x => (decimal)x["sl_kc"])); // red/M: CK1 5, S1 -1

                // Retail sales count positive, returns negative.
                var r = Data(app, "api/ReportApi/GetOfStoreData?qddm=QD1&allchannels=1&rq=" + Range)["rows"].Single();
                // This is L1's one line: 1 piece for 120.
                Assert.Equal(new[] { 1m, 120m }, new[] { (decimal)r["SL"], (decimal)r["JE"] });
                Assert.Equal("对不起,缺少参数qddm", Error(app, "api/ReportApi/GetOfStoreData?allchannels=1"));
                // All three retail drill-downs take S1 as khdm and the period with "到", and each
                // gives the single L1 figure.
                foreach (var a in new[] { "GetLSDataByStore", "GetSalesDataByGoods", "GetSalesDataBySKU" })
                {
                    r = Data(app, "api/ReportApi/" + a + "?qddm=QD1&khdm=S1&rq=" + Range.Replace("~", "到"))["rows"].Single();
                    Assert.Equal(new[] { 1m, 120m }, new[] { "SL", "JE" }.Select(k => (decimal)r[k]));
                }
                // rq is required here; qddm alone fails, naming it.
                Assert.Equal("对不起,缺少参数rq", Error(app, "api/ReportApi/GetLSDataByStore?qddm=QD1"));
                // An order saved in the app (no cancelled quantity given) is on order in full: 3 + 20.
                Assert.Equal("success", (string)app.PostJson("api/JORDERApi/Edit", "{form:{BillType:0,DJBH:'',RQ:'2026-12-01',QDDM:'QD1',DM1:'G1',DM2:'CK1',SL:20,JE:1200},"
                    + "list:{inserted:[{MXBH:1,SPDM:'SP1',GG1DM:'01',GG2DM:'01',SL:20,DJ:60,JE:1200}]}}").Json["flag"]);
                // Re-reading the sell-through picks up the order just posted, without seeding
                // again.
                Assert.Equal(23m, (decimal)Row(Data(app, "api/ReportApi/GetSluggishSales?fjsx1=000&ywrq=" + Range.Replace("~", "到"))["rows"], "SPDM", "SP1")["sl_jrd"]);
            }
        }

        [Fact]
        public void Shared_bills_name_the_partner_of_each_bill_kind()
        {
            using (var app = new TestApp().Start())
            {
                Seed();
                var db = Db.Context("Bus");
                // Adds one bill of each of four kinds, each shipping 3 SP1 from CK1 for 300. The
                // three transfer-style kinds point DM1 at CK2, and DKGZT points it at customer K1.
                foreach (var t in new[] { "QDDBD", "DSEND", "DBJRD", "DKGZT" })
                {
                    db.Sql("insert into " + t + "(DJBH,RQ,QDDM,DM1,DM2,YGDM,SL,JE) values(@0,'2026-12-02','QD1',@1,'CK1','Y1',3,300)", "B" + t, t == "DKGZT" ? "K1" : "CK2").Execute();
                    // DKGZT keeps shipped lines in DKGZT_FH and returned lines in DKGZT_TH; the
                    // other kinds use their MX table.
                    db.Sql("insert into " + (t == "DKGZT" ? "DKGZT_FH" : t + "MX") + "(DJBH,MXBH,HH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values(@0,'1',1,'SP1','01','01',3,100,100,300,1)", "B" + t).Execute();
                }
                // This return line of 1 SP2 for 50 is what GetBillInfo shows as -50.
                db.Sql("insert into DKGZT_TH(DJBH,MXBH,HH,SPDM,GG1DM,GG2DM,SL,CKJ,DJ,JE,ZK) values('BDKGZT','1',2,'SP2','01','01',1,50,50,50,1)").Execute();

                // Each table answers in its own shape. pfxhd gives Master and Items, qddbd gives
                // master, dsend and dbjrd give Bill, and jorder and dkgzt give master and list;
                // KHMC carries the partner's name.
                var d = Data(app, "api/BillShareApi/GetBillInfo?table=pfxhd&djbh=X1&level=2");
                Assert.Equal("客户一", (string)d["Master"]["KHMC"]);
                Assert.Equal(new[] { "SP1", "SP2" }, d["Items"].Select(x => (string)x["SPDM"]));
                // Without a level the lines group as level 2.
                Assert.Equal(new[] { "SP1", "SP2" }, Data(app, "api/BillShareApi/GetBillInfo?table=pfxhd&djbh=X1")["Items"].Select(x => (string)x["SPDM"]));
                // Transfers name the receiving warehouse (DM1).
                Assert.Equal("二仓", (string)Data(app, "api/BillShareApi/GetBillInfo?table=qddbd&djbh=BQDDBD&level=1")["master"]["KHMC"]);
                Assert.Equal("二仓", (string)Data(app, "api/BillShareApi/GetBillInfo?table=dsend&djbh=BDSEND&level=1")["Bill"]["KHMC"]);
                Assert.Equal("二仓", (string)Data(app, "api/BillShareApi/GetBillInfo?table=dbjrd&djbh=BDBJRD&level=1")["Bill"]["KHMC"]);
                d = Data(app, "api/BillShareApi/GetBillInfo?table=jorder&djbh=O1&level=0");
                // O1's YSJE matches its JE of 360.
                Assert.Equal(360m, (decimal)d["master"]["YSJE"]);
                d = Data(app, "api/BillShareApi/GetBillInfo?table=dkgzt&djbh=BDKGZT&level=0");
                // Shipped lines are positive and returned lines negative: 300 and -50.
                Assert.Equal(new[] { 300m, -50m }, d["list"].Select(x => (decimal)x["JE"]));

                d = Data(app, "api/DKGZTApi/GetBillInfo?djlx=9&djbh=T1");
                // djlx=9 finds T1, with its header under order and its one line under details.
                Assert.Equal(new[] { "K1", "SP1" }, new[] { (string)d["order"]["KHDM"], (string)d["details"].Single()["SPDM"] });
                // An unknown djlx yields a literal null body rather than an error reply, so the
                // raw Body is compared.
                Assert.Equal("null", app.Get("api/DKGZTApi/GetBillInfo?djlx=ZZ&djbh=X1").Body);
            }
        }
    }
}
