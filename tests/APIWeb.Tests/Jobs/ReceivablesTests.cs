/*
 * Seeds one customer's wholesale bills, returns and receipts around a December period. It then
 * checks the receivables API's ledger summary and per-bill detail against totals worked by hand.
 * The summary must give exactly one row. The detail gives an opening line followed by the period's
 * bills, each with a running balance.
 */
using System.Linq;
using Bralalia.Data;
using Xunit;
using Xunit.Abstractions;

namespace APIWeb.Tests.Jobs
{
    /// <summary>The customer receivables reports of ReportApiController (KHYSWLLSZService) on posted bills.</summary>
    public class ReceivablesTests
    {
        private readonly ITestOutputHelper output;
        public ReceivablesTests(ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void Ledger_sums_opening_period_and_closing_balance_and_runs_the_balance_per_bill()
        {
            using (var app = new TestApp().Start())
            {
                var db = Db.Context("Bus");
                db.Sql("insert into KEHU(KHDM,KHMC,QDDM) values('K1','客户一','QD1')").Execute();
                db.Sql("insert into PFXHD(DJBH,RQ,DM1,SL,JE,YS) values('X1','2026-11-20','K1',1,100,'1')").Execute();
                db.Sql("insert into PFXHD(DJBH,RQ,DM1,SL,JE,YS) values('X2','2026-12-05','K1',3,300,'1')").Execute();
                // X3 is not posted (YS '0'), so its 999 must appear in no total.
                db.Sql("insert into PFXHD(DJBH,RQ,DM1,SL,JE,YS) values('X3','2026-12-06','K1',9,999,'0')").Execute();
                db.Sql("insert into PFTHD(DJBH,RQ,DM1,SL,JE,YS) values('T1','2026-12-06','K1',1,50,'1')").Execute();
                db.Sql("insert into XHSKD(DJBH,RQ,DM1,SJJE) values('S1','2026-12-31','K1',120)").Execute();
                // S2 falls one day after rq_e and is left out of every column.
                db.Sql("insert into XHSKD(DJBH,RQ,DM1,SJJE) values('S2','2027-01-01','K1',7)").Execute();
                const string period = "qddm=QD1&khdm=K1&rq_s=2026-12-01&rq_e=2026-12-31";

                var r = app.Get("api/ReportApi/GetWLZForKH?pageindex=0&pagesize=10&" + period);
                output.WriteLine(r.ToString());
                var row = r.Json["data"]["rows"].Single();
                // The opening 100 is X1 from November. The period receivable is 300 − 50 = 250,
                // and the closing balance is 100 + 250 − 120 = 230.
                Assert.Equal(new[] { 100m, 300m, 50m, 250m, 120m, 230m },
                    new[] { "QCJE", "XSJE", "THJE", "BQYS", "BQSK", "QMJE" }.Select(c => (decimal)row[c]));

                r = app.Get("api/ReportApi/GetWLZMXForKH?" + period);
                output.WriteLine(r.ToString());
                var rows = r.Json["data"];
                // The blank DJBH row carries the opening balance. QMJE3 then runs 100 + 300 = 400,
                // then − 50 = 350, then − 120 = 230, ending on the summary's QMJE.
                Assert.Equal(new[] { "", "X2", "T1", "S1" }, rows.Select(x => (string)x["DJBH"]));
                Assert.Equal(new[] { 100m, 400m, 350m, 230m }, rows.Select(x => (decimal)x["QMJE3"]));
            }
        }
    }
}
