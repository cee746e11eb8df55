/*
 * Serves FTSQD orders with their FTSQDMX detail rows, the FTSQD_SK and FTSQD_FY lines, and the
 * FTSND bills generated from them. GetDetails builds the read view: header values from
 * YSYFService, detail rows grouped by SPDM with SPKCB availability in the header's DM2 warehouse,
 * and the two line lists. EditJS turns one FTSQD into a new FTSND in a single transaction. It
 * copies the header, inserts detail rows chosen by gentype, clips them against SPKCB stock, then
 * recomputes the FTSND totals from its details. Edit checks the customer and hands off to
 * base.Edit. The OnBefor overrides check status, stamp JZRQ and a new DJBH, and copy DJBH onto
 * added rows. GetNewKey pairs BillCodingRuleService numbering with a check that the number is not
 * already taken.
 */
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Dynamic;
using System.Linq;

namespace API.Web.Models
{
    /// <summary>
    /// Relies on members inherited from ServiceBase&lt;FTSQD&gt;: db, Msg, Logger, GetDynamicList
    /// and Edit are used here without being declared in this class.
    /// </summary>
    public class FTSQDService : ServiceBase<FTSQD>
    {
        #region 批发销售订单Get接口
        /// <summary>
        /// Reads "dm1" for the YSYFService lookup and "djbh" for the three lists, each fetched by
        /// its own query, and returns them as one ExpandoObject.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic result = new ExpandoObject();
            //获取信用额度 
            YSYFService DMService = new YSYFService();
            // DMXX is dynamic, so SFZ and XYJE are bound at runtime; a result lacking those
            // members, or a null result, fails on the next line rather than here.
            dynamic DMXX = DMService.GetXyxx(request["dm1"]);
            result.MainInfo = new { SFZ = DMXX.SFZ, XYJE = DMXX.XYJE };
            result.DetailsOfGoods = GetDetailsOfGoods(request);
            result.DetailsOfReceipt = GetDetailsOfReceipt(request);
            result.DetailsOfCost = GetDetailsOfCost(request);
            return result;
        }

        /// <summary>
        /// Returns one OrderFirst per SPDM, each holding its FTSQDMX rows. The query derives
        /// remaining counts with nulls as 0: SL_3N = SL - SL_3, SL_1N = SL - SL_3 - SL_1, SL_2N =
        /// SL - SL_3 - SL_2. For example, SL 10, SL_3 2 and SL_1 5 give SL_3N 8 and SL_1N 3. The
        /// inner joins drop any row whose SPDM, GG1DM or GG2DM has no match.
        /// </summary>
        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            var orderList = new List<OrderFirst>();

            var sql = @"select FTSQDMX.DJBH, FTSQDMX.MXBH, Isnull(FTSQDMX.HH,0) as HH,FTSQDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
       FTSQDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, FTSQDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
       FTSQDMX.BYZD12, FTSQDMX.CKJ, FTSQDMX.ZK, FTSQDMX.DJ,  
       SL-isnull(SL_3, 0) as SL_3N, FTSQDMX.SL, FTSQDMX.SL_3, FTSQDMX.SL_1, SL-isnull(SL_3, 0)-isnull(SL_1, 0) as SL_1N, FTSQDMX.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N, 
       FTSQDMX.JE,FTSQDMX.BZJE,
				FTSQDMX.BZ,isnull(FTSQDMX.BYZD1,0) as BYZD1 from FTSQDMX WITH (NOLOCK)
       INNER JOIN SHANGPIN ON FTSQDMX.SPDM = SHANGPIN.SPDM 
       INNER JOIN dbo.GuiGe1 ON FTSQDMX.GG1DM = dbo.GuiGe1.GGDM 
       INNER JOIN dbo.GuiGe2 ON FTSQDMX.GG2DM = dbo.GuiGe2.GGDM 
       WHERE FTSQDMX.DJBH = @0 
       Order By FTSQDMX.HH,FTSQDMX.SPDM,FTSQDMX.GG1DM,FTSQDMX.GG2DM";

            // These OrderDetails rows are read twice below, once for availability and once for
            // grouping, so the list is materialised before either step.
            var result = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            // The header's DM2 serves as the warehouse code (CKDM) for every SPKCB lookup below.
            // It is read once rather than per row.
            sql = "SELECT DM2 FROM FTSQD WITH (NOLOCK) WHERE DJBH = @0";
            var ckdm = db.Sql(sql, request["djbh"]).QuerySingle<string>();

            foreach (var r in result)
            {
                // One query per detail row. AvailableSL is SPKCB SL minus SL_1 for the same SPDM,
                // GG1DM and GG2DM in warehouse ckdm; for example, SL 50 and SL_1 20 give 30.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                r.AvailableSL = db.Sql(sql, r.SPDM, r.GG1DM, r.GG2DM, ckdm).QuerySingle<decimal>();
            }

            // Totals SL and JE per distinct SPDM, SPMC and ZJF. Two rows of one SPDM with SL 3 and
            // 4 become one entry with SL 7.
            var rows = result.GroupBy(details => new { details.SPDM, details.SPMC, details.ZJF }).Select(grouping => new { grouping.Key.SPDM, grouping.Key.SPMC, grouping.Key.ZJF, SL = grouping.Sum(details => details.SL), JE = grouping.Sum(details => details.JE) });

            foreach (var row in rows)
            {
                var orderFirst = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,

                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };

                // Children are matched on SPDM alone and re-sorted by GG1DM then GG2DM, which
                // replaces the HH-first order of the SQL within each group.
                orderFirst.Details = result.Where(details => details.SPDM.Equals(row.SPDM)).OrderBy(details => details.GG1DM).ThenBy(details => details.GG2DM).ToList();

                orderList.Add(orderFirst);
            }

            return orderList;
        }

        private dynamic GetDetailsOfReceipt(RequestWrapper request)
        {
            // Selects FTSQD_SK lines of the order sorted by MXBH. A null from GetDynamicList
            // becomes an empty list, so callers always get a list.
            var query = Bralalia.Core.ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("FTSQD_SK")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var result = GetDynamicList(query) ?? new List<dynamic>();

            return result;
        }

        private dynamic GetDetailsOfCost(RequestWrapper request)
        {
            // Same shape as GetDetailsOfReceipt but reads FTSQD_FY.
            var query = Bralalia.Core.ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("FTSQD_FY")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var result = GetDynamicList(query) ?? new List<dynamic>();

            return result;
        }
        #endregion

        /// <summary>
        /// 明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetDetailsByGoods(RequestWrapper request)
        {
            // Aggregates in SQL rather than in memory. Because HH is in the GROUP BY, one SPDM on
            // two HH values yields two rows, ordered by HH. The unit name comes from joining
            // SHANGPIN.DWMC to DANWEI.DWDM. SL_3 is summed through ISNULL while SL, SL_1 and SL_2
            // are summed as stored.
            var sql = @"select FTSQDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(FTSQDMX.SL) AS SL, SUM(FTSQDMX.SL - ISNULL(FTSQDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(FTSQDMX.SL_3, 0)) AS SL_3, SUM(FTSQDMX.SL_1) AS SL_1,
                        SUM(FTSQDMX.SL - ISNULL(FTSQDMX.SL_3, 0) - ISNULL(FTSQDMX.SL_1, 0)) AS SL_1N,
                        SUM(FTSQDMX.SL_2) AS SL_2,
                        SUM(FTSQDMX.SL - ISNULL(FTSQDMX.SL_3, 0) - ISNULL(FTSQDMX.SL_2, 0)) AS SL_2N 
                        from FTSQDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON FTSQDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE FTSQDMX.DJBH = @0 
                        GROUP BY FTSQDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, FTSQDMX.HH 
                        ORDER BY HH";

            var result = db.Sql(sql, request["djbh"]).QueryMany<dynamic>();
            return result;
        }

        /// <summary>
        /// 批发销售订单执行
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public dynamic EditJS(JObject data)
        {
            // Stops before any key is generated or row written when the stored header already has
            // JS = '1'. VerifyStatusForJS sets no Msg, so the message is supplied here.
            var i = VerifyStatusForJS(data);

            if (!i)
                return GenRet.Error("对不起,该单据已执行不能重复操作", "");

            var djbh = data.Value<string>("djbh");
            var ckdm = data.Value<string>("ckdm");
            // Only gentype 0 to 3 have branches. Any other value, like 0, leaves the new FTSND
            // with a header and no details.
            var gentype = data.Value<int>("gentype");
            var username = data.Value<string>("username");

            var sql = "SELECT DM1, DM4 FROM dbo.FTSQD WHERE DJBH = @0";  //查询客户

            // Only DM1 and DM4 are read. DM1 drives the balance lookup and DM4 picks the DDLX row
            // below.
            var result = db.Sql(sql, djbh).QuerySingle<FTSQD>();

            //发货类型
            sql = "SELECT TOP 1 ISNULL(BYZD1, '000') FROM DDLX WHERE DDDM = @0";
            // BYZD1 of the DDLX row whose DDDM equals the order's DM4, with '000' when BYZD1 is
            // null. This value is written into the new FTSND as DM4.
            var fhlx = db.Sql(sql, result.DM4).QuerySingle<string>();

            //查找往来余额
            RequestWrapper request = RequestWrapper.Instance()
                .SetRequestData("khdm", result.DM1);

            #region 欠款计算 全公司合计计算 上次欠款 + 本期发生 - 已收款

            // The balance for customer DM1 is stored as JE_2 of the new FTSND.
            decimal scqk = GetDebtMoney(request);

            #endregion
            //销售单据号
            var key = GetNewKey("004", "805", "80503002", "FTSND");

            if (!key.Item1)
                return GenRet.Error(key.Item2, "");

            string ftsndbillno = key.Item2;

            // Logger runs the first lambda and, on an exception, the second one, which rolls back.
            // Every statement between UseTransaction and Commit therefore lands or fails together.
            // The captured sql variable is reassigned for each step.
            Logger("批发销售订单执行", () =>
            {
                base.db.UseTransaction(true);


                // The header is copied from FTSQD with LXDJ set to the source DJBH and SL, JE,
                // BZJE, YS, JZ, JS and SP zeroed. SL, JE and BZJE are filled later by the totals
                // UPDATE. RQ takes a date and RQ_4 a formatted date-time string.
                sql = @"INSERT INTO FTSND(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, SL, JE, BZJE, YS, JZ, JS, SP, YXRQ, LL, JE_2, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                        SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, @2 AS DM2, @3 AS DM4, BYZD1, BYZD5, BYZD12, YGDM, DJBH AS LXDJ, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @4 AS JE_2, FPLX, ZSR, LLR, @5 AS ZDR, @6 AS RQ_4, BZ FROM dbo.FTSQD WHERE DJBH = @7";
                db.Sql(sql, ftsndbillno, GDateTime.GetDate(), ckdm, fhlx, scqk, username, GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss"), djbh).Execute();

                // gentype 0 inserts no detail rows. The header keeps zero totals after the final
                // UPDATE.
                if (gentype == 0) { }
                else if (gentype == 1)
                {
                    //插入明细(存在部分发货时加载未发货的数量)
                    sql = @"INSERT INTO FTSNDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * CKJ) AS BZJE, BZ
                            FROM FTSQDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) > 0";

                    // Copies each FTSQDMX row whose remainder SL - SL_3 - SL_1 (nulls as 0) is
                    // positive. The remainder fills SL and SL_1, SL_2 and SL_3 are set to 0, JE =
                    // remainder × DJ and BZJE = remainder × CKJ. For example, SL 10, SL_3 2, SL_1
                    // 5 and DJ 20 give SL 3 and JE 60.
                    db.Sql(sql, ftsndbillno, djbh).Execute();

                    //以实际库存数量为准 2014-01-05
                    sql = @"UPDATE FTSNDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM FTSNDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";

                    // Stock K is SPKCB SL - SL_1 + SL_2 in warehouse ckdm. Where 0 < K < the
                    // line's SL, SL becomes K and JE and BZJE are recomputed; SL_1 keeps the
                    // copied value. A line of SL 3 with K 2 and DJ 20 becomes SL 2 and JE 40.
                    db.Sql(sql, ftsndbillno, ckdm).Execute();

                    // Covers what the previous step skips: K of 0 or less, including no SPKCB row
                    // in ckdm, since the LEFT JOIN yields nulls that count as 0. Such lines get
                    // SL, JE and BZJE set to 0.
                    sql = @"UPDATE FTSNDMX SET SL = 0, BZJE = 0, JE = 0 FROM FTSNDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, ftsndbillno, ckdm).Execute();

                    // Removes the lines zeroed above, along with any copied with SL 0 or null, so
                    // the bill keeps only shippable lines.
                    sql = @"DELETE FROM FTSNDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, ftsndbillno).Execute();

                    //删除库存内有、往来无、明细数量>0
                    sql = @"DELETE FTSNDMX FROM FTSNDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM FTSQDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";

                    // Parameters are the source djbh, ckdm and the new bill number in that order.
                    // A new line is deleted when its source FTSQDMX row has SL - SL_3 - SL_2 equal
                    // to 0 while stock K in ckdm is positive.
                    db.Sql(sql, djbh, ckdm, ftsndbillno).Execute();
                }
                else if (gentype == 2)
                {
                    // gentype 2 uses the remainder SL - SL_3 - SL_2 instead of SL_1, with the same
                    // field mapping as gentype 1. This branch makes no SPKCB adjustment.
                    sql = @"INSERT INTO FTSNDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * CKJ) AS BZJE, BZ
                            FROM FTSQDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) > 0";

                    db.Sql(sql, ftsndbillno, djbh).Execute();
                }
                else if (gentype == 3)
                {
                    // gentype 3 uses the remainder SL - SL_3, ignoring SL_1 and SL_2. The stock
                    // clip, zeroing and deletes that follow are the same as in gentype 1.
                    sql = @"INSERT INTO FTSNDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * CKJ) AS BZJE, BZ
                            FROM FTSQDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0)) > 0";

                    db.Sql(sql, ftsndbillno, djbh).Execute();

                    sql = @"UPDATE FTSNDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM FTSNDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";

                    // Same rule as in gentype 1: lines above positive stock K are cut down to K,
                    // with JE and BZJE recomputed.
                    db.Sql(sql, ftsndbillno, ckdm).Execute();

                    sql = @"UPDATE FTSNDMX SET SL = 0, BZJE = 0, JE = 0 FROM FTSNDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    // Zeroes lines with no positive stock in ckdm. It must follow the clip, which
                    // only handles positive K.
                    db.Sql(sql, ftsndbillno, ckdm).Execute();

                    sql = @"DELETE FROM FTSNDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    // Drops the zero-quantity lines before the source-based delete runs.
                    db.Sql(sql, ftsndbillno).Execute();

                    //删除库存内有、往来无、明细数量>0
                    sql = @"DELETE FTSNDMX FROM FTSNDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM FTSQDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";

                    // Same source-based delete as in gentype 1, with parameters in the order djbh,
                    // ckdm and new bill number.
                    db.Sql(sql, djbh, ckdm, ftsndbillno).Execute();
                }

                // Must run after every detail change, since it reads FTSNDMX as left by the chosen
                // branch. ISNULL turns a bill with no details into zeros.
                sql = @"UPDATE FTSND SET SL=(SELECT ISNULL(SUM(SL), 0) FROM FTSNDMX WHERE DJBH = @0),
                         SL_1=(SELECT ISNULL(SUM(SL_1), 0) FROM FTSNDMX WHERE DJBH = @0),
                         SL_2=(SELECT ISNULL(SUM(SL_2), 0) FROM FTSNDMX WHERE DJBH = @0),
                         JE=(SELECT ISNULL(SUM(JE), 0) FROM FTSNDMX WHERE DJBH = @0),
                         BZJE=(SELECT ISNULL(SUM(BZJE), 0) FROM FTSNDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                db.Sql(sql, ftsndbillno).Execute();

                // Commit is reached only if every statement above succeeded, and only then is Msg
                // set to success.
                db.Commit();
                Msg.Set(MsgType.Success, "执行成功");
            },
            (e) =>
            {
                // Undoes the header and detail writes of this call. The FTSND number from
                // GetNewKey was already taken before the transaction began.
                db.Rollback();
                Msg.Set(MsgType.Error, "执行失败");
            });

            // ftsndbillno is returned on success and failure alike; Msg tells the caller which
            // case occurred.
            return GenRet.Msg(Msg, ftsndbillno);
        }

        /// <summary>
        /// 批发销售订单删除
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditDelete(JObject data)
        {
            // Detail rows are deleted before the header, in one batch sharing @0. The returned int
            // is whatever Execute reports for that batch.
            int result = 0;
            Logger("批发销售订单删除", () =>
            {
                var djbh = data.Value<string>("djbh");
                // 删除订单（明细、表头）
                var sql = "delete from FTSQDMX where djbh=@0;delete from FTSQD where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });

            return result;
        }

        /// <summary>
        /// 更新退货申请单打印次数
        /// </summary>
        public int EditPrint(JObject data)
        {
            // BYZD9 is increased by the given count rather than set, so repeated prints
            // accumulate.
            int result = 0;
            Logger("批发退货申请单打印", () =>
            {
                var sql = "update FTSQD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                result = db.Sql(sql, data.Value<int>("count"), data.Value<string>("djbh")).Execute();
            });
            return result;
        }

        /// <summary>
        /// 批发销售订单编辑
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public dynamic Edit(JObject data)
        {
            // The customer check runs before base.Edit. On failure, VerifyKehu has already set Msg
            // and nothing is saved.
            var result = VerifyKehu(data);
            if (!result)
                return GenRet.Error("对不起,客户不存在", null);
            // Master settings match FTSQD on DJBH equality and exclude the BillType column from
            // the saved fields.
            string Ftcondition = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>FTSQD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            // Detail settings match FTSQDMX on DJBH and numeric MXBH. They exclude ZJF, SPBM,
            // SPMC, GG1MC and GG2MC, which GetDetailsOfGoods reads from SHANGPIN and the GuiGe
            // tables.
            string Ftsqdmxcondition = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>FTSQDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            RequestWrapper Mainrw = RequestWrapper.Instance().LoadSettingXmlString(Ftcondition);
            RequestWrapper Itemrw = RequestWrapper.Instance().LoadSettingXmlString(Ftsqdmxcondition);

            var count = base.Edit(Mainrw, Itemrw, data);
            // DJBH is read from data["form"] after base.Edit, and Msg carries the outcome.
            var result1 = new { DJBH = data["form"].Value<string>("DJBH") };
            return GenRet.Msg(Msg, result1);
        }

        /// <summary>
        /// 订单包括人员分析
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public dynamic GetOrderDataAnalyse(JObject data)
        {
            // Ignores its data argument and returns every row matching fixed filters. The filters
            // keep VW_PFJRDMX rows with DJXZ 24, FJSX1 among the four listed codes, and DM2 either
            // empty or a warehouse with TZSY '0'. Month and week are padded by digit: month 7
            // gives str(0) + str(7) = "07". CONVERT style 120 cut to 10 characters gives the
            // yyyy-mm-dd date. Sums use ABS except SL_2N and JE_2N.
            var sql = @"SELECT QUDAO.QDMC ,
         KEHU.KHMC ,
         SHANGPIN.SPDM ,
         YUANGONG.YGMC ,
         SUBSTRING(CONVERT(CHAR,RQ,120),1,10) ,
         datepart(year,RQ) ,
         datepart(quarter,RQ) ,
         str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1) ,
         str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1) ,
         VW_PFJRDMX.DJBH ,
         VW_PFJRDMX.YDJH ,
         QUYU.QYDM ,
         QUYU.QYMC ,
         QUDAO.QDDM ,
         KEHU.KHDM ,
         KEHU.QYDM ,
         A.QYMC ,
         KHLB.LBMC ,
         CANGKU.CKMC ,
         SHANGPIN.SPMC ,
         SHANGPIN.ZJF ,
         SHANGPIN.SPBM ,
         SHANGPIN.PIC ,
	     GONGHUOSHANG.GHSDM ,
		 GONGHUOSHANG.GHSMC ,
         DDLX.DDDM ,
         DDLX.DDMC ,
         ZDR ,
         VW_PFJRDMX.ZY ,
         VW_PFJRDMX.BZ ,
         SHANGPIN.FJSX1 ,
         FJSX1.SXMC ,
         SHANGPIN.FJSX2 ,
         FJSX2.SXMC ,
         SHANGPIN.FJSX3 ,
         FJSX3.SXMC ,
         SHANGPIN.FJSX4 ,
         FJSX4.SXMC ,
         SHANGPIN.FJSX5 ,
         FJSX5.SXMC ,
         SHANGPIN.FJSX6 ,
         FJSX6.SXMC ,
         SHANGPIN.FJSX7 ,
         FJSX7.SXMC ,
         SHANGPIN.FJSX8 ,
         FJSX8.SXMC ,
         SHANGPIN.FJSX9 ,
         FJSX9.SXMC ,
         SHANGPIN.FJSX10 ,
         FJSX10.SXMC ,
         VW_PFJRDMX.CKJ ,
         ROUND(VW_PFJRDMX.ZK, 2) ,
         VW_PFJRDMX.DJ ,
         Sum(ABS(VW_PFJRDMX.SL)) ,
         Sum(ABS(VW_PFJRDMX.SL_3N)) ,
         Sum(ABS(VW_PFJRDMX.SL_3)) ,
         Sum(ABS(VW_PFJRDMX.SL_1)) ,
         Sum(ABS(VW_PFJRDMX.SL_2)) ,
         Sum(VW_PFJRDMX.SL_2N) ,
         Sum(ABS(VW_PFJRDMX.JE)) ,
         Sum(ABS(VW_PFJRDMX.JE_3N)) ,
         Sum(ABS(VW_PFJRDMX.JE_3)) ,
         Sum(ABS(VW_PFJRDMX.JE_1)) ,
         Sum(ABS(VW_PFJRDMX.JE_2)) ,
         Sum(VW_PFJRDMX.JE_2N)
FROM     VW_PFJRDMX
left join DDLX on VW_PFJRDMX.LXDM =DDLX.DDDM,SHANGPIN 
LEFT JOIN GONGHUOSHANG ON SHANGPIN.vDefine5 = GONGHUOSHANG.GHSDM,
         yuangong,
         KEHU,
         KHLB,
         QUDAO,
         QUYU,
         CANGKU,
         QUYU A,
         FJSX1,
         FJSX2,
         FJSX3,
         FJSX4,
         FJSX5,
         FJSX6,
         FJSX7,
         FJSX8,
         FJSX9,
         FJSX10 
WHERE    VW_PFJRDMX.SPDM = SHANGPIN.SPDM
AND      VW_PFJRDMX.DM1 = KEHU.KHDM
AND      VW_PFJRDMX.YGDM = YuanGong.YGDM
AND      KEHU.LBDM = KHLB.LBDM 
AND      VW_PFJRDMX.QDDM = QUDAO.QDDM
AND      QUDAO.QYDM = QUYU.QYDM 
AND      VW_PFJRDMX.DM2 = CANGKU.CKDM 
And      KEHU.QYDM = A.QYDM 
AND      SHANGPIN.FJSX1 = FJSX1.SXDM 
AND      SHANGPIN.FJSX2 = FJSX2.SXDM 
AND      SHANGPIN.FJSX3 = FJSX3.SXDM 
AND      SHANGPIN.FJSX4 = FJSX4.SXDM 
AND      SHANGPIN.FJSX5 = FJSX5.SXDM 
AND      SHANGPIN.FJSX6 = FJSX6.SXDM 
AND      SHANGPIN.FJSX7 = FJSX7.SXDM 
AND      SHANGPIN.FJSX8 = FJSX8.SXDM 
AND      SHANGPIN.FJSX9 = FJSX9.SXDM 
AND      SHANGPIN.FJSX10 = FJSX10.SXDM 
AND      SHANGPIN.FJSX1 IN('000','002','003','004') 
AND VW_PFJRDMX.DJXZ = 24 
AND     (VW_PFJRDMX.DM2 in (SELECT CKDM FROM cangku WHERE TZSY = '0') or ISNULL(VW_PFJRDMX.DM2,'')= '' )
GROUP BY QUDAO.QDMC ,
         KEHU.KHMC ,
         SHANGPIN.SPDM ,
         YUANGONG.YGMC ,
         SUBSTRING(CONVERT(CHAR,RQ,120),1,10) ,
         datepart(year,RQ) ,
         datepart(quarter,RQ) ,
         str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1) ,
         str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1) ,
         VW_PFJRDMX.DJBH ,
         VW_PFJRDMX.YDJH ,
         QUYU.QYDM ,
         QUYU.QYMC ,
         QUDAO.QDDM ,
         KEHU.KHDM ,
         KEHU.QYDM ,
         A.QYMC ,
         KHLB.LBMC ,
         CANGKU.CKMC ,
         SHANGPIN.SPMC ,
         SHANGPIN.ZJF ,
         SHANGPIN.SPBM ,
         SHANGPIN.PIC ,
	     GONGHUOSHANG.GHSDM ,
		 GONGHUOSHANG.GHSMC ,
         DDLX.DDDM ,
         DDLX.DDMC ,
         ZDR ,
         VW_PFJRDMX.ZY ,
         VW_PFJRDMX.BZ ,
         SHANGPIN.FJSX1 ,
         FJSX1.SXMC ,
         SHANGPIN.FJSX2 ,
         FJSX2.SXMC ,
         SHANGPIN.FJSX3 ,
         FJSX3.SXMC ,
         SHANGPIN.FJSX4 ,
         FJSX4.SXMC ,
         SHANGPIN.FJSX5 ,
         FJSX5.SXMC ,
         SHANGPIN.FJSX6 ,
         FJSX6.SXMC ,
         SHANGPIN.FJSX7 ,
         FJSX7.SXMC ,
         SHANGPIN.FJSX8 ,
         FJSX8.SXMC ,
         SHANGPIN.FJSX9 ,
         FJSX9.SXMC ,
         SHANGPIN.FJSX10 ,
         FJSX10.SXMC ,
         VW_PFJRDMX.CKJ ,
         ROUND(VW_PFJRDMX.ZK, 2) ,
         VW_PFJRDMX.DJ
ORDER BY QUDAO.QDMC ,
         KEHU.KHMC ,
         SHANGPIN.SPDM ,
         YUANGONG.YGMC ,
         SUBSTRING(CONVERT(CHAR,RQ,120),1,10) ,
         datepart(year,RQ) ,
         datepart(quarter,RQ) ,
         str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1) ,
         str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1) ,
         VW_PFJRDMX.DJBH ,
         VW_PFJRDMX.YDJH ,
         QUYU.QYDM ,
         QUYU.QYMC ,
         QUDAO.QDDM ,
         KEHU.KHDM ,
         KEHU.QYDM ,
         A.QYMC ,
         KHLB.LBMC ,
         CANGKU.CKMC ,
         SHANGPIN.SPMC ,
         SHANGPIN.ZJF ,
         SHANGPIN.SPBM ,
         SHANGPIN.PIC ,
	     GONGHUOSHANG.GHSDM ,
		 GONGHUOSHANG.GHSMC , 
         DDLX.DDDM ,
         DDLX.DDMC ,
         ZDR ,
         VW_PFJRDMX.ZY ,
         VW_PFJRDMX.BZ ,
         SHANGPIN.FJSX1 ,
         FJSX1.SXMC ,
         SHANGPIN.FJSX2 ,
         FJSX2.SXMC ,
         SHANGPIN.FJSX3 ,
         FJSX3.SXMC ,
         SHANGPIN.FJSX4 ,
         FJSX4.SXMC ,
         SHANGPIN.FJSX5 ,
         FJSX5.SXMC ,
         SHANGPIN.FJSX6 ,
         FJSX6.SXMC ,
         SHANGPIN.FJSX7 ,
         FJSX7.SXMC ,
         SHANGPIN.FJSX8 ,
         FJSX8.SXMC ,
         SHANGPIN.FJSX9 ,
         FJSX9.SXMC ,
         SHANGPIN.FJSX10 ,
         FJSX10.SXMC ,
         VW_PFJRDMX.CKJ ,
         ROUND(VW_PFJRDMX.ZK, 2) ,
         VW_PFJRDMX.DJ ";
            // The full grouped result is loaded into memory at once.
            List<dynamic> result = db.Sql(sql).QueryMany<dynamic>();
            return result;
        }

        /// <summary>
        /// The order of steps matters. Any form whose stored header has JZ = '1' is rejected first.
        /// A form arriving with JZ 1 gets today's JZRQ. Existing forms return true there without
        /// calling the base hook. New forms get an 80503001 number checked against FTSQD and only
        /// then reach base.OnBeforEditMaster.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            var result = VerifyStatus(arg);
            if (!result)
                return false;
            var status = arg.form.Value<int>("JZ");
            if (status == 1)
            {
                arg.form["JZRQ"] = GDateTime.GetDate();
            }
            if (!arg.formIsNew)
                return true;
            var m = GetNewKey("004", "805", "80503001", "FTSQD");
            if (!m.Item1)
            {
                // A taken number blocks the save, and the message comes from GetNewKey.
                Msg.Set(MsgType.Error, m.Item2);
                return false;
            }
            arg.form["DJBH"] = m.Item2;
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// Only added rows receive the form's DJBH. For a new form, that value is the one assigned
        /// in OnBeforEditMaster if that hook has already run.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Add)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }
        /// <summary>
        /// 客户验证
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool VerifyKehu(JObject data)
        {
            // Counts KeHu rows whose KHDM equals the form's DM1; zero means the customer is
            // unknown.
            var sql = @"select count(1) from KeHu where KHDM = @0";

            var count = db.Sql(sql, data["form"].Value<string>("DM1")).QuerySingle<int>();

            if (count == 0)
            {
                Msg.Set(MsgType.Error, "对不起,客户不存在");
                return false;
            }
            return true;
        }

        private bool VerifyStatus(EditEventArgs arg)
        {
            // Checks the stored row, not the incoming form, treating a null JZ as '0'. A brand-new
            // DJBH has no row and passes.
            var sql = @"select count(1) from FTSQD where DJBH = @0 and Isnull(JZ,'0')='1'";
            var count = base.db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }

        private bool VerifyStatusForJS(JObject data)
        {
            // Same pattern as VerifyStatus but on JS, with no message set.
            var sql = @"select count(1) from FTSQD where DJBH = @0 and Isnull(JS,'0')='1'";
            var count = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (count > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Only khdm is passed on, in a fresh RequestWrapper, together with the fixed argument 1.
        /// DebtMoney is converted with GConvert.ToDecimal.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            decimal ReceMoney = 0;
            YSYFService dmService = new YSYFService();
            RequestWrapper request = RequestWrapper.Instance()
                .SetRequestData("khdm", data["khdm"]);

            dynamic dmxx = dmService.GetDebtMoney(request, 1);
            ReceMoney = GConvert.ToDecimal(dmxx.DebtMoney);
            return ReceMoney;
        }

        /// <summary>
        /// Takes the next number from BillCodingRuleService and looks it up in tableName. A result
        /// of 0 is treated as free, anything else as a duplicate. tableName is placed into the SQL
        /// text rather than passed as a parameter; the callers here pass only FTSQD and FTSND.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var svc = new BillCodingRuleService();
            var djbh = svc.GetNewKey(listID, moduleID, funcID, true);
            var sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var billCount = db.Sql(sql, djbh).QuerySingle<int>();
            if (billCount == 0)
                return Tuple.Create(true, djbh);
            else
                return Tuple.Create(false, string.Format("单号:{0}重复", djbh));
        }
    }
}
