/*
 * Serves request bills stored in PTSQD (header) and PTSQDMX (lines): it reads their lines with
 * stock and credit figures, saves, deletes and print-counts them, and executes one into a new
 * PTSND bill. Reads group the detail rows per product and attach the same customer credit info to
 * each group. Saving goes through the inherited Edit with two XML settings, while the OnBefor
 * hooks block saves for bills whose stored JZ is 1 and give new bills a number. Execution checks
 * the JS flag, gathers header, type and debt values, and takes a fresh PTSND number. Inside one
 * transaction it then copies the header and lines, trims quantities according to gentype and
 * recomputes the header totals.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;


namespace API.Web.Models
{
    public class PTSQDService : ServiceBase<PTSQD>
    {
        /// <summary>
        /// Returns one OrderFirst per product in the bill named by request["djbh"]. Each holds that
        /// product's lines, sorted by GG1DM and GG2DM, plus the credit fields looked up for
        /// request["dm1"].
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            var results = new List<OrderFirst>();

            // Derived columns treat a NULL SL_1, SL_2 or SL_3 as 0: SL_3N = SL - SL_3, SL_1N =
            // SL_3N - SL_1 and SL_2N = SL_3N - SL_2. For example SL 10, SL_3 2 and SL_1 3 give
            // SL_3N 8 and SL_1N 5. The inner joins drop any line whose product or either GuiGe
            // code has no match.
            var sql = @"select PTSQDMX.DJBH, PTSQDMX.MXBH, Isnull(PTSQDMX.HH,0) as HH,PTSQDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        PTSQDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, PTSQDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        PTSQDMX.BYZD12, PTSQDMX.CKJ, PTSQDMX.ZK, PTSQDMX.DJ, 
                        SL-isnull(SL_3, 0) as SL_3N, PTSQDMX.SL, PTSQDMX.SL_3, PTSQDMX.SL_1, SL-isnull(SL_3, 0)-isnull(SL_1, 0) as SL_1N, PTSQDMX.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N, 
                        PTSQDMX.JE,PTSQDMX.BZJE,
                        PTSQDMX.BZ,isnull(PTSQDMX.BYZD1,0) as BYZD1 from PTSQDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON PTSQDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON PTSQDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON PTSQDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE PTSQDMX.DJBH = @0 
                        Order By PTSQDMX.HH,PTSQDMX.SPDM,PTSQDMX.GG1DM,PTSQDMX.GG2DM";
            var detailList = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            // The header's DM2 serves as the warehouse code (CKDM) for the stock lookups below.
            sql = "SELECT DM2 FROM PTSQD WITH (NOLOCK) WHERE DJBH = @0";
            var warehouseCode = db.Sql(sql, request["djbh"]).QuerySingle<string>();

            // Runs one stock query per line. AvailableSL is SPKCB's SL minus SL_1 for the same
            // SPDM, GG1DM and GG2DM in that warehouse.
            foreach (var detail in detailList)
            {
                sql = @"SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                detail.AvailableSL = db.Sql(sql, detail.SPDM, detail.GG1DM, detail.GG2DM, warehouseCode).QuerySingle<decimal>();
            }

            // Totals are taken per product. Two lines of product A with SL 2 and 3 and JE 20 and
            // 30 collapse into one group with SL 5 and JE 50.
            var productGroups =
                (from o in detailList
                    group o by new { o.SPDM, o.SPMC, o.ZJF }
                    into grouping
                    select
                        new { SPDM = grouping.Key.SPDM, SPMC = grouping.Key.SPMC, ZJF = grouping.Key.ZJF, SL = grouping.Sum(details => details.SL), JE = grouping.Sum(details => details.JE) });
            // Credit info is fetched once for request["dm1"] and copied onto every OrderFirst, so
            // all groups carry the same SFZ and XYJE.
            var ysyfService = new YSYFService();
            var xyxx = ysyfService.GetXyxx(request["dm1"]);
            foreach (var row in productGroups)
            {
                // Details re-filters the full line list by SPDM alone, then orders the matches by
                // GG1DM and then GG2DM.
                var orderFirst = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF,
                    Details =
                        (from details in detailList
                            where details.SPDM.Equals(row.SPDM)
                            orderby details.GG1DM, details.GG2DM
                            select details).
                            ToList(),
                    SFZ = xyxx.SFZ,
                    XYJE = xyxx.XYJE
                };
                results.Add(orderFirst);
            }
            return results;
        }

        /// <summary>
        /// Returns the bill's lines summed per product and HH, with the unit name taken from
        /// DANWEI. Because HH is in the GROUP BY, a product that appears under two HH values yields
        /// two rows. The SL_nN columns use the same formulas as GetDetails, applied per line before
        /// summing.
        /// </summary>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            var sql = @"select PTSQDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(PTSQDMX.SL) AS SL, SUM(PTSQDMX.SL - ISNULL(PTSQDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(PTSQDMX.SL_3, 0)) AS SL_3, SUM(PTSQDMX.SL_1) AS SL_1,
                        SUM(PTSQDMX.SL - ISNULL(PTSQDMX.SL_3, 0) - ISNULL(PTSQDMX.SL_1, 0)) AS SL_1N,
                        SUM(PTSQDMX.SL_2) AS SL_2,
                        SUM(PTSQDMX.SL - ISNULL(PTSQDMX.SL_3, 0) - ISNULL(PTSQDMX.SL_2, 0)) AS SL_2N 
                        from PTSQDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON PTSQDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE PTSQDMX.DJBH = @0 
                        GROUP BY PTSQDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, PTSQDMX.HH 
                        ORDER BY HH";
            var data = db.Sql(sql, request["djbh"]).QueryMany<dynamic>();
            return data;
        }

        /// <summary>
        /// Executes a PTSQD bill into a new PTSND bill. The steps before the transaction only read
        /// data and obtain a number; gentype chooses how line quantities are derived.
        /// </summary>
        public object EditJS(JObject data)
        {

            var sql = "";
            // Refuses when the bill's JS flag is already 1. VerifyStatusForJS sets no Msg, so the
            // error text is built here.
            bool isOk = VerifyStatusForJS(data);
            if (!isOk) return GenRet.Error("对不起,该单据已执行不能重复操作", "");
            var djbh = data.Value<string>("djbh");
            var ckdm = data.Value<string>("ckdm");
            var gentype = data.Value<int>("gentype");
            var username = data.Value<string>("username");
            // DM1 feeds the debt lookup and DM4 feeds the DDLX lookup. The returned fhlx becomes
            // the new bill's DM4, with ISNULL giving '000' when the matched BYZD1 is NULL.
            sql = "SELECT DM1, DM4 FROM dbo.PTSQD WHERE DJBH = @0";
            var details = db.Sql(sql, djbh).QuerySingle<PTSQD>();
            sql = "SELECT TOP 1 ISNULL(BYZD1, '000') FROM DDLX WHERE DDDM = @0";
            var fhlx = db.Sql(sql, details.DM4).QuerySingle<string>();
            var parameterWrapper = RequestWrapper.Instance()
                .SetRequestData("khdm", details.DM1);
            // The customer's debt amount, stored on the new header as JE_2.
            var scqk=GetDebtMoney(parameterWrapper);
            // The PTSND number is taken before the transaction opens. If that number already
            // exists in PTSND, execution stops and returns the message from GetNewKey.
            var sndbillData = GetNewKey("005", "806", "80603002", "PTSND");
            if (!sndbillData.Item1) return GenRet.Error(sndbillData.Item2, "");
            var ptsndbillno = sndbillData.Item2;
            Logger("商店退货申请单执行", () =>
            {
                // All writes below run on this transaction; the success path commits and the error
                // callback rolls back.
                db.UseTransaction(true);
                // Copies the header from the request bill, with LXDJ pointing back to the request
                // bill's DJBH. It overrides DM2 with ckdm, DM4 with fhlx, and sets JE_2, ZDR and
                // RQ_4. SL, JE, BZJE, YS, JZ, JS and SP start at 0, and the totals are filled in
                // by the update at the end.
                sql = @"INSERT INTO PTSND(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, SL, JE, BZJE, YS, JZ, JS, SP, YXRQ, LL, JE_2, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                        SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, @2 AS DM2, @3 AS DM4, BYZD1, BYZD5, BYZD12, YGDM, DJBH AS LXDJ, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @4 AS JE_2, FPLX, ZSR, LLR, @5 AS ZDR, @6 AS RQ_4, BZ FROM dbo.PTSQD WHERE DJBH = @7";
                db.Sql(sql, ptsndbillno, GDateTime.GetDate(), ckdm, fhlx, scqk, username, GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss"), djbh).Execute();

                // gentype 0 copies no lines, so only the header is written before the totals
                // update.
                if (gentype == 0)
                {
                }
                else if (gentype == 1)
                {
                    // gentype 1 uses SL - SL_3 - SL_1 as the line quantity (NULLs as 0) and writes
                    // it to both SL and SL_1. JE and BZJE are that quantity times DJ and CKJ, and
                    // lines whose quantity is zero or below are skipped. For example SL 10, SL_3 2
                    // and SL_1 3 copies a quantity of 5.
                    sql = @"INSERT INTO PTSNDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * CKJ) AS BZJE, BZ
                            FROM PTSQDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) > 0";
                    db.Sql(sql, ptsndbillno, djbh).Execute();
                    // Caps each copied line to warehouse stock, where stock is SPKCB SL - SL_1 +
                    // SL_2 for ckdm. The cap applies only when stock is positive and below the
                    // line's SL. A line of 8 with stock 5 becomes 5, with JE = 5 × DJ; with stock
                    // 9 the line stays at 8. SL_1 keeps the uncapped value.
                    sql = @"UPDATE PTSNDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM PTSNDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                    db.Sql(sql, ptsndbillno, ckdm).Execute();
                    // Zeroes lines whose stock is zero or negative. Because CKDM sits in the LEFT
                    // JOIN's ON clause, a missing stock row counts as 0, so those lines are zeroed
                    // too.
                    sql = @"UPDATE PTSNDMX SET SL = 0, BZJE = 0, JE = 0 FROM PTSNDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, ptsndbillno, ckdm).Execute();
                    // Removes the lines that were zeroed by the previous step.
                    sql = @"DELETE FROM PTSNDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, ptsndbillno).Execute();
                    // Drops copied lines for any SPDM, GG1DM and GG2DM whose request line has SL -
                    // SL_3 - SL_2 equal to 0 while the warehouse still has positive stock. The
                    // parameter order differs here: @0 is the request bill, @1 the warehouse and
                    // @2 the new bill.
                    sql = @"DELETE PTSNDMX FROM PTSNDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM PTSQDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                    db.Sql(sql, djbh, ckdm, ptsndbillno).Execute();
                    
                }
                else if (gentype == 2)
                {
                    // gentype 2 uses SL - SL_3 - SL_2 as the quantity and copies it with no stock
                    // capping or removal. For example SL 10, SL_3 2 and SL_2 4 copies 4.
                    sql = @"INSERT INTO PTSNDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * CKJ) AS BZJE, BZ
                            FROM PTSQDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) > 0";
                    db.Sql(sql, ptsndbillno, djbh).Execute();
                }
                else if (gentype == 3)
                {
                    // gentype 3 uses SL - SL_3 alone as the quantity. The same stock capping,
                    // zeroing and deletions as in gentype 1 then follow.
                    sql = @"INSERT INTO PTSNDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * CKJ) AS BZJE, BZ
                            FROM PTSQDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0)) > 0";
                    db.Sql(sql, ptsndbillno, djbh).Execute();
                    sql = @"UPDATE PTSNDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM PTSNDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                    db.Sql(sql, ptsndbillno, ckdm).Execute();
                    sql = @"UPDATE PTSNDMX SET SL = 0, BZJE = 0, JE = 0 FROM PTSNDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, ptsndbillno, ckdm).Execute();
                    sql = @"DELETE FROM PTSNDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, ptsndbillno).Execute();
                    sql = @"DELETE PTSNDMX FROM PTSNDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM PTSQDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                    db.Sql(sql, djbh, ckdm, ptsndbillno).Execute();
                }
                // Recomputes the header totals from the lines that remain. It must run after the
                // gentype branch so that capped and deleted lines are reflected.
                sql = @"UPDATE PTSND SET SL=(SELECT SUM(ISNULL(SL, 0)) FROM PTSNDMX WHERE DJBH = @0),
                         SL_1=(SELECT SUM(ISNULL(SL_1, 0)) FROM PTSNDMX WHERE DJBH = @0),
                         SL_2=(SELECT SUM(ISNULL(SL_2, 0)) FROM PTSNDMX WHERE DJBH = @0),
                         JE=(SELECT SUM(ISNULL(JE, 0)) FROM PTSNDMX WHERE DJBH = @0),
                         BZJE=(SELECT SUM(ISNULL(BZJE, 0)) FROM PTSNDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                db.Sql(sql, ptsndbillno).Execute();
                db.Commit();
                Msg.Set(MsgType.INFO, "执行成功");
            }, e =>
            {
                // Undoes the header and line writes made inside the transaction.
                db.Rollback();
                Msg.Set(MsgType.ERROR, "执行失败");
            });
            // The new bill number is returned together with whichever message the success or error
            // callback set.
            return GenRet.Msg(Msg, ptsndbillno);
        }

        /// <summary>
        /// Deletes the bill's lines and then its header in one batch; result holds the value
        /// Execute returns.
        /// </summary>
        public int EditDelete(JObject data)
        {
            int result = 0;
            Logger("商店退货申请删除", () =>
            {
                var djbh = data.Value<string>("djbh");
                var sql = "delete from PTSQDMX where djbh=@0;delete from PTSQD where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Adds count to the header's BYZD8 for the given DJBH; result holds the value Execute
        /// returns.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int result = 0;
            Logger("商店退货订单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                string sql = "update PTSQD set BYZD8 = BYZD8 + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Saves a header and its lines through the inherited Edit, then returns the form's DJBH.
        /// Master rows are matched by DJBH, and detail rows by DJBH and MXBH.
        /// </summary>
        public object Edit(JObject data)
        {
            var masterXml = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PTSQD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            // The ignore list names the display columns that GetDetails joins in from SHANGPIN and
            // GuiGe1/GuiGe2, which PTSQDMX itself does not hold.
            var detailXml = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PTSQDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            var masterSettings = RequestWrapper.Instance().LoadSettingXmlString(masterXml);
            var detailSettings = RequestWrapper.Instance().LoadSettingXmlString(detailXml);
            var rows = Edit(masterSettings, detailSettings, data);
            var ret = new { 单据编号 = data["form"].Value<string>("DJBH") };
            return GenRet.Msg(Msg, ret);
        }

        /// <summary>
        /// Runs before the master row is written. It rejects bills whose stored JZ is 1, stamps
        /// JZRQ with today's date when the form sets JZ to 1, and gives a new bill a PTSQD number.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            var isOk = VerifyStatus(arg);
            if (!isOk) return false;
            int status = arg.form.Value<int>("JZ");
            if (status == 1)
            {
                arg.form["JZRQ"] = GDateTime.GetDate();
            }
            // Existing bills return here without calling the base hook; only new bills go on to
            // numbering and base.OnBeforEditMaster.
            if (!arg.formIsNew) return true;
            var bptsqdData = GetNewKey("005", "806", "80603001", "PTSQD");
            if (!bptsqdData.Item1)
            {
                // A duplicate or failed number stops the save, and GetNewKey's text is set as the
                // error message.
                Msg.Set(MsgType.ERROR, bptsqdData.Item2);
                return false;
            }
            arg.form["DJBH"] = bptsqdData.Item2;

            return base.OnBeforEditMaster(arg);

        }

        /// <summary>
        /// New detail rows take whatever DJBH the form holds at this point, which links them to the
        /// header.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.NEW)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Looks up the stored header by the form's DJBH. JZ is compared as text with NULL treated
        /// as '0', so only a stored '1' blocks the save.
        /// </summary>
        private bool VerifyStatus(EditEventArgs arg)
        {
            var sql = "select count(1) from PTSQD where DJBH = @0 and Isnull(JZ,'0')='1'";
            var count = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.ERROR, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Same kind of check as VerifyStatus, but on JS and without setting Msg; true means the
        /// bill may still be executed.
        /// </summary>
        private bool VerifyStatusForJS(JObject data)
        {//判断单据是否已执行
            var sql = "select count(1) from PTSQD where DJBH = @0 and Isnull(JS,'0')='1'";
            var count = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (count > 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// Builds a new wrapper holding only khdm and asks YSYFService for its debt figure, passing
        /// the argument 1. DebtMoney is then converted with GConvert.ToDecimal.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            var dataResult = 0.0M;
            var ysyfservice = new YSYFService();
            var parameterWrapper = RequestWrapper.Instance()
                .SetRequestData("khdm", data["khdm"]);
            var xyxxInfo = ysyfservice.GetDebtMoney(parameterWrapper,1);
            dataResult= GConvert.ToDecimal(xyxxInfo.DebtMoney);
            return dataResult;

        }
        /// <summary>
        /// Takes the next number from BillCodingRuleService for the given list, module and function
        /// codes, then checks tableName's DJBH column for it. Returns (true, number) when the
        /// number is unused, and (false, message) when a row already has it.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID,string tableName)
        {
            var billService = new BillCodingRuleService();
            var newKey = billService.GetNewKey(listID, moduleID, funcID, true);
            var sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var count = db.Sql(sql, newKey).QuerySingle<int>();
            if (count == 0) return Tuple.Create(true, newKey);
            return Tuple.Create(false, $"单号:{newKey}重复");
        }
    }
}
