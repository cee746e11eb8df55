/*
 * Builds customer receivable ledgers from KHYSMX, a union of posted bills in which JE1 raises the
 * amount owed and JE2 lowers it. The three public GetWLZ methods share one private GetWLZ. It
 * totals per customer or per parent customer into a global temporary table, pages over that table
 * with the base list query, then drops it. GetMX builds a running-balance ledger, which GetWLZMX
 * returns and GetKHDZFX sums by bill type. GetRQ gives every query its half-open date range.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
namespace API.Web.Models
{
    /// <summary>
    /// 客户应收往来账（客户往来账汇总、按上级客户汇总、往来流水、对账分析）
    /// </summary>
    public class KHYSWLLSZService : ServiceBase<KHYSWLLSZ>
    {
        //客户应收明细：审核后记入YSYF的单据。JE1为应收增加（退货为负），JE2为收款，DJJE为单据本身金额
        //DJXZ：0批发销货 1批发退货 2商店配货 3商店退货 4渠道调拨 5渠道退货 A应收调整 B销售费用 C收款
        private const string KHYSMX = @"(
                         SELECT DM1 AS KHDM,RQ,DJBH,'0' AS DJXZ,isnull(SL,0) AS SL,isnull(JE,0) AS DJJE,isnull(JE,0) AS JE1,0 AS JE2 FROM PFXHD WHERE YS='1'
                         UNION ALL SELECT DM1,RQ,DJBH,'1',isnull(SL,0),isnull(JE,0),-isnull(JE,0),0 FROM PFTHD WHERE YS='1'
                         UNION ALL SELECT DM1,RQ,DJBH,'2',isnull(SL,0),isnull(JE,0),isnull(JE,0),0 FROM SDPHD WHERE YS='1'
                         UNION ALL SELECT DM1,RQ,DJBH,'3',isnull(SL,0),isnull(JE,0),-isnull(JE,0),0 FROM SDTHD WHERE YS='1'
                         UNION ALL SELECT DM3,RQ,DJBH,'4',isnull(SL,0),isnull(JE,0),isnull(JE,0),0 FROM QDDBD WHERE YS='1'
                         UNION ALL SELECT DM3,RQ,DJBH,'5',isnull(SL,0),isnull(JE,0),-isnull(JE,0),0 FROM QDTHD WHERE JZ='1'
                         UNION ALL SELECT DM2,RQ,DJBH,'A',0,isnull(JE,0),isnull(JE,0),0 FROM YSTZD
                         UNION ALL SELECT DM2,RQ,DJBH,'B',0,isnull(JE,0),isnull(JE,0),0 FROM XHFYD
                         UNION ALL SELECT DM1,RQ,DJBH,'C',0,isnull(SJJE,0),0,isnull(SJJE,0) FROM XHSKD) A";

        /// <summary>
        /// Keys are the DJXZ codes that KHYSMX emits, plus "", which is the DJXZ of GetMX's opening
        /// row; a code missing here would throw KeyNotFoundException in GetMX and GetKHDZFX.
        /// </summary>
        private static readonly Dictionary<string, string> DJMC = new Dictionary<string, string>
        {
            { "", "期初余额" }, { "0", "批发销货单" }, { "1", "批发退货单" }, { "2", "商店配货单" }, { "3", "商店退货单" },
            { "4", "渠道调拨单" }, { "5", "渠道退货单" }, { "A", "应收调整单" }, { "B", "销售费用单" }, { "C", "收款单" }
        };

        //按上级往来账：下级客户的往来并入上级客户（没有上级的客户自成一行）
        public object GetWLZForSJKH(RequestWrapper request)
        {
            // Groups by SJKH, which is the parent customer, or the customer itself when SJKHDM is
            // empty, so KHS counts the customers merged into each line.
            return GetWLZ(request, true, null);
        }

        //通过上级客户（sjkhdm，未给出时为khdm）查下级客户的往来账
        public object GetWLZBySJKHDM(RequestWrapper request)
        {
            // The parent code falls back to khdm, then to "", which is not null and so still adds
            // KEHU.SJKHDM=@4. For example, khdm K01 with no sjkhdm lists the customers whose
            // SJKHDM is K01, and the khdm filter is skipped because it equals the parent.
            return GetWLZ(request, false, ValidateHelper.IsNull(request["sjkhdm"]) ? request["khdm"] ?? "" : request["sjkhdm"]);
        }

        //按客户往来账：期初、本期销货/退货/调整/费用、本期应收、本期收款、期末
        public object GetWLZ(RequestWrapper request)
        {
            return GetWLZ(request, false, null);
        }

        private object GetWLZ(RequestWrapper request, bool bySJKH, string sjkhdm)
        {
            // The ## table is global, and SQL Server drops it when the session that created it
            // ends, so the SELECT INTO, the paged read and the drop run with the shared connection
            // on.
            db.UseSharedConnection(true);
            // A fresh GUID per call stops concurrent requests from sharing one global table name.
            string TableName = string.Format("##BSTempTableName{0}", Guid.NewGuid().ToString("N").ToUpper());
            string khSql = bySJKH ? "SJKH" : "KEHU";
            // QCJE sums bills before @0, and the period columns sum bills from @0 on. QMJE has no
            // date test, but the WHERE keeps only RQ < @1, so QMJE = QCJE + BQYS − BQSK. Example:
            // 1000 owed and 200 paid before the period, then 500 sold and 300 received, gives QCJE
            // 800, BQYS 500, BQSK 300 and QMJE 1000.
            string querySql = "SELECT " + khSql + ".KHDM," + khSql + @".KHMC,COUNT(DISTINCT KEHU.KHDM) AS KHS,
                         SUM(CASE WHEN A.RQ < @0 THEN A.JE1-A.JE2 ELSE 0 END) AS QCJE,
                         SUM(CASE WHEN A.RQ >= @0 AND A.DJXZ IN ('0','2','4') THEN A.JE1 ELSE 0 END) AS XSJE,
                         SUM(CASE WHEN A.RQ >= @0 AND A.DJXZ IN ('1','3','5') THEN -A.JE1 ELSE 0 END) AS THJE,
                         SUM(CASE WHEN A.RQ >= @0 AND A.DJXZ='A' THEN A.JE1 ELSE 0 END) AS TZJE,
                         SUM(CASE WHEN A.RQ >= @0 AND A.DJXZ='B' THEN A.JE1 ELSE 0 END) AS FYJE,
                         SUM(CASE WHEN A.RQ >= @0 THEN A.JE1 ELSE 0 END) AS BQYS,
                         SUM(CASE WHEN A.RQ >= @0 THEN A.JE2 ELSE 0 END) AS BQSK,
                         SUM(A.JE1-A.JE2) AS QMJE
                         INTO " + TableName + " FROM " + KHYSMX + @"
                         INNER JOIN KEHU ON KEHU.KHDM=A.KHDM";
            if (bySJKH) querySql += " INNER JOIN KEHU AS SJKH ON SJKH.KHDM=(CASE WHEN isnull(KEHU.SJKHDM,'')='' THEN KEHU.KHDM ELSE KEHU.SJKHDM END)";
            // A missing qddm becomes "", so only customers whose QDDM is '' match.
            querySql += " WHERE A.RQ < @1 AND KEHU.QDDM=@2";
            // In parent mode this tests the parent's KHDM, so khdm picks one merged line.
            if (!ValidateHelper.IsNull(request["khdm"]) && sjkhdm != request["khdm"]) querySql += " AND " + khSql + ".KHDM=@3";
            if (sjkhdm != null) querySql += " AND KEHU.SJKHDM=@4";
            // Only the literal "0" restricts the rows; both limits match @5, the usercode, against
            // that user's rows in UserAreas or UserCustomers.
            if (!ValidateHelper.IsNull(request["allareas"]) && request["allareas"] == "0")
                querySql += " and Exists(select top 1 1 from UserAreas where UserAreas.vUserCode=@5 and UserAreas.QYDM=KEHU.QYDM)";
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
                querySql += " and Exists(select top 1 1 from UserCustomers where UserCustomers.vUserCode=@5 and UserCustomers.KHDM=KEHU.KHDM)";
            string groupSql = " GROUP BY " + khSql + ".KHDM," + khSql + ".KHMC";
            var rq = GetRQ(request);
            // All six values are always passed, so @0 to @5 keep their positions even when a
            // clause that uses them was not added.
            this.db.Sql(querySql + groupSql, rq.Item1, rq.Item2, request["qddm"] ?? "", request["khdm"] ?? "", sjkhdm ?? "", request["usercode"] ?? "").Execute();
            // The paged read takes every column of the temp table, ordered by KHDM by default, and
            // ignores empty filters.
            var settingXml = @"<settings defaultOrderBy='KHDM Asc'>
                            <select>
                                 *
                            </select>
                            <from>
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXml);
            ParamQuery pQuery = request.ToParamQuery();
            pQuery.From(TableName);
            var ret = this.GetDynamicListWithPaging(pQuery);
            this.db.Sql("drop table " + TableName).Execute();
            return ret;
        }

        //客户往来账流水：首行期初余额，其后本期单据按日期，QMJE3为该行后的余额
        public object GetWLZMX(RequestWrapper request)
        {
            return GetMX(request["khdm"], GetRQ(request));
        }

        private List<dynamic> GetMX(string khdm, Tuple<string, string> rq)
        {
            // The first SELECT is an aggregate with no GROUP BY, so it always gives exactly one
            // opening row: NOID 0, RQ set to the start date, and a balance of 0 when no earlier
            // bills exist. Giving the bills NOID 1 sorts them after it, by date and then bill
            // number.
            string sql = "SELECT 0 AS NOID,@1 AS RQ,'' AS DJBH,'' AS DJXZ,0 AS SL,0 AS DJJE,0 AS JE_ADD,0 AS JE_DEC,isnull(SUM(A.JE1-A.JE2),0) AS QMJE3 FROM " + KHYSMX + @" WHERE A.KHDM=@0 AND A.RQ < @1
                           UNION ALL
                           SELECT 1,A.RQ,A.DJBH,A.DJXZ,A.SL,A.DJJE,A.JE1,A.JE2,0 FROM " + KHYSMX + @" WHERE A.KHDM=@0 AND A.RQ >= @1 AND A.RQ < @2
                           ORDER BY NOID,RQ,DJBH";
            List<dynamic> rows = this.db.Sql(sql, khdm ?? "", rq.Item1, rq.Item2).QueryMany<dynamic>();
            decimal qmje = 0;
            int noid = 0;
            foreach (dynamic row in rows)
            {
                // Running balance example: an opening of 800, then a sale with JE_ADD 500 gives
                // 1300, then a receipt with JE_DEC 300 gives 1000.
                if (noid == 0) qmje = GConvert.ToDecimal(row.QMJE3);
                else qmje += GConvert.ToDecimal(row.JE_ADD) - GConvert.ToDecimal(row.JE_DEC);
                row.NOID = noid++;
                // The opening row's DJXZ '' maps to 期初余额; a null DJXZ maps the same way.
                row.DJMC = DJMC[(string)row.DJXZ ?? ""];
                row.QMJE3 = qmje;
            }
            return rows;
        }

        //客户对账分析：期初 + 本期应收 - 本期收款 = 期末，按单据类型汇总，附往来流水
        public object GetKHDZFX(RequestWrapper request)
        {
            string khdm = request["khdm"] ?? "";
            var rq = GetRQ(request);
            List<dynamic> mx = GetMX(khdm, rq);
            // mx always holds the opening row, so mx[0] and the last row exist; with no bills in
            // the period, QCJE equals QMJE.
            List<dynamic> bills = mx.Skip(1).ToList();
            string khmc = this.db.Sql("SELECT KHMC FROM KEHU WHERE KHDM=@0", khdm).QuerySingle<string>();
            // For each bill type, sums the count, quantity and DJJE; DJJE is the bill's own
            // amount, which stays positive for returns even though their JE1 is negative.
            var lx = bills.GroupBy(r => (string)r.DJXZ).OrderBy(g => g.Key).Select(g => new
            {
                DJXZ = g.Key,
                DJMC = DJMC[g.Key],
                BS = g.Count(),
                SL = g.Sum(r => GConvert.ToDecimal((object)r.SL)),
                JE = g.Sum(r => GConvert.ToDecimal((object)r.DJJE))
            }).ToList();
            // RQ_S and RQ_E echo the raw request strings, not the normalised range.
            return new
            {
                KHDM = khdm,
                KHMC = khmc,
                RQ_S = request["rq_s"],
                RQ_E = request["rq_e"],
                QCJE = GConvert.ToDecimal((object)mx[0].QMJE3),
                BQYS = bills.Sum(r => GConvert.ToDecimal((object)r.JE_ADD)),
                BQSK = bills.Sum(r => GConvert.ToDecimal((object)r.JE_DEC)),
                QMJE = GConvert.ToDecimal((object)mx[mx.Count - 1].QMJE3),
                LX = lx,
                MX = mx
            };
        }

        //期间：rq_s（含）至rq_e（含，取次日之前），格式yyyy-MM-dd；未给出时不限
        private static Tuple<string, string> GetRQ(RequestWrapper request)
        {
            DateTime s, e;
            string rq_s = DateTime.TryParse(request["rq_s"], out s) ? s.ToString("yyyy-MM-dd") : "1900-01-01";
            // The end is made exclusive by moving to the next day, so an end on the 31st becomes
            // RQ < the 1st of the next month. The MaxValue check avoids the exception AddDays
            // would throw on the last representable day, and 9999-12-31 means no upper bound.
            string rq_e = DateTime.TryParse(request["rq_e"], out e) && e.Date < DateTime.MaxValue.Date ? e.Date.AddDays(1).ToString("yyyy-MM-dd") : "9999-12-31";
            return Tuple.Create(rq_s, rq_e);
        }
    }
    public class KHYSWLLSZ : ModelBase
    {
    }
}
