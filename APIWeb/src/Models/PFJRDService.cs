/*
 * Serves one PFJRD record with its PFJRDMX detail rows: it builds a composite detail view, saves
 * edits through the ServiceBase edit path and deletes records. It also runs a record into a new
 * FSEND master with FSENDMX rows, and produces an aggregate report. GetDetails merges a customer
 * lookup from YSYFService with three lists keyed by the same DJBH. EditJS checks the JS flag,
 * reads the customer's debt and a fresh FSEND number, then writes the FSEND rows inside one
 * transaction run through Logger. It rolls back on failure. Edit checks the customer, and the
 * OnBeforEdit overrides assign a new DJBH to new masters and copy it onto new detail rows.
 */
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace API.Web.Models
{
    /// <summary>
    /// Data access goes through the inherited db, Msg and Logger members, and GetDynamicList and
    /// Edit come from ServiceBase&lt;PFJRD&gt;.
    /// </summary>
    public class PFJRDService : ServiceBase<PFJRD>
    {
        /// <summary>
        /// The request must carry "dm1" for the customer lookup and "djbh" for the three detail
        /// lists. The result is an ExpandoObject, so callers read the members MainInfo,
        /// DetailsOfGoods, DetailsOfReceipt and DetailsOfCost by name.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic result = new System.Dynamic.ExpandoObject();
            YSYFService yf = new YSYFService();
            // Only SFZ and XYJE of the returned customer object are passed on in MainInfo.
            dynamic user = yf.GetXyxx(request["dm1"]);
            result.MainInfo = new
            {
                SFZ = user.SFZ,//客户身份证
                XYJE = user.XYJE,//客户信用额度
            };
            //获取订单详细信息数据
            result.DetailsOfGoods = GetDetailsOfGoods(request);
            //获取订单收款信息数据
            result.DetailsOfReceipt = GetDetailsOfReceipt(request);
            //获取订单费用信息数据
            result.DetailsOfCost = GetDetailsOfCost(request);
            return result;
        }
        /// <summary>
        /// Returns the detail lines as a two-level list: one OrderFirst per product, holding that
        /// product's size rows. The derived columns subtract nullable amounts from SL. For example,
        /// SL 10, SL_3 2 and SL_1 3 give SL_3N 8 and SL_1N 5. The inner joins drop any detail line
        /// whose SPDM, GG1DM or GG2DM has no match in SHANGPIN, GuiGe1 or GuiGe2.
        /// </summary>
        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            List<OrderFirst> result = new List<OrderFirst>();   //要返回的结果
            var sql = @"select PFJRDMX.DJBH, PFJRDMX.MXBH, Isnull(PFJRDMX.HH,0) as HH,PFJRDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        PFJRDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, PFJRDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        PFJRDMX.BYZD12, PFJRDMX.CKJ, PFJRDMX.ZK, PFJRDMX.DJ, 
                        SL-isnull(SL_3, 0) as SL_3N, PFJRDMX.SL, PFJRDMX.SL_3, PFJRDMX.SL_1, SL-isnull(SL_3, 0)-isnull(SL_1, 0) as SL_1N, PFJRDMX.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N, 
                        PFJRDMX.JE,PFJRDMX.BZJE,
                        PFJRDMX.BZ,isnull(PFJRDMX.BYZD1,0) as BYZD1 from PFJRDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON PFJRDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON PFJRDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON PFJRDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE PFJRDMX.DJBH = @0 
                        Order By PFJRDMX.HH,PFJRDMX.SPDM,PFJRDMX.GG1DM,PFJRDMX.GG2DM";
            List<OrderDetails> detailRows = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            //添加可退数量专用
            sql = "SELECT DM2 FROM PFJRD WITH (NOLOCK) WHERE DJBH = @0";
            // The record's DM2 is used below as the CKDM when each row's stock is looked up in
            // SPKCB.
            string ckdm = db.Sql(sql, request["djbh"]).QuerySingle<string>();

            // This runs one extra query per detail row, so the number of round trips grows with
            // the number of lines on the record.
            foreach (OrderDetails row in detailRows)
            {
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                // AvailableSL is SPKCB's SL minus SL_1 for the same product, both spec codes and
                // the warehouse read above.
                row.AvailableSL = db.Sql(sql, row.SPDM, row.GG1DM, row.GG2DM, ckdm).QuerySingle<decimal>();
            }

            // The rows are grouped by product code, name and ZJF, and SL and JE are summed for
            // each group. For example, two rows for one SPDM with SL 3 and 5 and JE 30 and 50
            // become one entry with SL 8 and JE 80.
            var query = detailRows
                           .GroupBy(details => new { details.SPDM, details.SPMC, details.ZJF })
                           .Select(grouping => new
                           {
                               grouping.Key.SPDM,
                               grouping.Key.SPMC,
                               grouping.Key.ZJF,
                               SL = grouping.Sum(details => details.SL),
                               JE = grouping.Sum(details => details.JE)
                           });
            // GroupBy yields the groups in the order in which each key first appears, so the
            // products follow the SQL ORDER BY, which starts with HH.
            foreach (var row in query)
            {
                var firstCol = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };
                // The children are matched on SPDM alone and re-sorted by GG1DM then GG2DM, which
                // replaces the HH-first order of the query inside each product.
                firstCol.Details = detailRows.Where(details => details.SPDM.Equals(row.SPDM))
                                                .OrderBy(details => details.GG1DM)
                                                .ThenBy(details => details.GG2DM)
                                                .ToList();
                result.Add(firstCol);
            }
            return result;
        }

        /// <summary>
        /// Returns the PFJRD_SK lines of the record in MXBH order.
        /// </summary>
        private dynamic GetDetailsOfReceipt(RequestWrapper request)
        {
            ParamQuery cmd = ParamQuery.Instance()
                                       .Select("DJBH,MXBH,KMDM,JE,BZ")
                                       .From("PFJRD_SK")
                                       .AndWhere("DJBH", request["djbh"])
                                       .OrderBy("MXBH Asc");
            List<dynamic> result = GetDynamicList(cmd);
            // A null result from GetDynamicList is replaced by an empty list, so callers always
            // get a list to iterate. GetDetailsOfCost does the same.
            result = result ?? new List<dynamic>();
            return result;
        }

        /// <summary>
        /// Same query shape as GetDetailsOfReceipt, read from PFJRD_FY.
        /// </summary>
        private dynamic GetDetailsOfCost(RequestWrapper request)
        {
            ParamQuery cmd = ParamQuery.Instance()
                                       .Select("DJBH,MXBH,KMDM,JE,BZ")
                                       .From("PFJRD_FY")
                                       .AndWhere("DJBH", request["djbh"])
                                       .OrderBy("MXBH Asc");
            List<dynamic> result = GetDynamicList(cmd);
            result = result ?? new List<dynamic>();
            return result;
        }
        /// <summary>
        /// 根据商品查询批发销售订单详情
        /// </summary>
        public dynamic GetDetailsByGoods(RequestWrapper request)
        {
            // HH is in the GROUP BY, so a product that appears on two HH values comes back as two
            // rows rather than one. Only SL_3 is wrapped in ISNULL before summing, because SUM
            // already skips NULL values of SL_1 and SL_2. For example, lines with SL 4 and 6 and
            // SL_3 NULL and 1 on one HH give SL 10, SL_3 1 and SL_3N 9. The unit name comes from
            // DANWEI joined on SHANGPIN.DWMC = DANWEI.DWDM.
            string sql = @"select PFJRDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(PFJRDMX.SL) AS SL, SUM(PFJRDMX.SL - ISNULL(PFJRDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(PFJRDMX.SL_3, 0)) AS SL_3, SUM(PFJRDMX.SL_1) AS SL_1,
                        SUM(PFJRDMX.SL - ISNULL(PFJRDMX.SL_3, 0) - ISNULL(PFJRDMX.SL_1, 0)) AS SL_1N,
                        SUM(PFJRDMX.SL_2) AS SL_2,
                        SUM(PFJRDMX.SL - ISNULL(PFJRDMX.SL_3, 0) - ISNULL(PFJRDMX.SL_2, 0)) AS SL_2N 
                        from PFJRDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON PFJRDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE PFJRDMX.DJBH = @0 
                        GROUP BY PFJRDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, PFJRDMX.HH 
                        ORDER BY HH";
            List<dynamic> result = db.Sql(sql,request["djbh"]).QueryMany<dynamic>();
            return result;
        }

        /// <summary>
        /// 执行销售订单
        /// </summary>
        public dynamic EditJS(JObject data)
        {
            //检查是否已经生成销售(零售)单执行
            bool js = VerifyStatusForJS(data);
            // VerifyStatusForJS sets no message, so the error text is supplied here. Nothing has
            // been read or written at this point.
            if (!js) return GenRet.Error("对不起,该单据已执行不能重复操作", "");
            string sql, fsendBillNo, ckdm, fhlx;
            decimal scqk;   //售出欠款
            string djbh = data.Value<string>("djbh");
            ckdm = data.Value<String>("ckdm");
            // The value of gentype selects which detail quantities are copied below. A value of 0,
            // or any value outside 1 to 3, still creates the FSEND master, but with no detail rows
            // and zero totals.
            int gentype = data.Value<int>("gentype"); //生成销售单类型 0转入 1只转有库存 2转无库存 3仅转无退货商品
            string username = data.Value<string>("username");

            sql = "SELECT DM1, DM4 FROM dbo.PFJRD WHERE DJBH = @0";
            var parentBill = db.Sql(sql, djbh).QuerySingle<PFJRD>();
            sql = "SELECT TOP 1 ISNULL(BYZD1, '000') FROM DDLX WHERE DDDM = @0";
            // If BYZD1 is NULL, the fallback '000' is used. The value becomes the DM4 of the new
            // FSEND master.
            fhlx = db.Sql(sql, parentBill.DM4).QuerySingle<string>();
            var wrap = RequestWrapper.Instance().SetRequestData("khdm", parentBill.DM1);
            // The customer's outstanding debt is taken before the transaction starts and is stored
            // as JE_2 on the new master.
            scqk = GetDebtMoney(wrap);
            // 销售单编号获取与验证
            var secondCodingRes = GetNewKey("004", "805", "80502002", "FSEND");
            if (!secondCodingRes.Item1) return GenRet.Error(secondCodingRes.Item2, "");
            fsendBillNo = secondCodingRes.Item2;       
            // The first delegate does the work and the second is the failure path. Begin, Commit
            // and Rollback all sit inside these delegates, so every write below is either kept
            // together or rolled back together.
            Logger("批发销售订单执行", () =>
            {
                // The status check, the DDLX lookup and the debt read above run outside this
                // transaction.
                db.UseTransaction(true);
                //新建销售主表信息
                sql = @"INSERT INTO FSEND(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, SL, JE, BZJE, YS, JZ, JS, SP, YXRQ, LL, JE_2, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                        SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, @2 AS DM2, @3 AS DM4, BYZD1, BYZD5, BYZD12, YGDM, DJBH AS LXDJ, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @4 AS JE_2, FPLX, ZSR, LLR, @5 AS ZDR, @6 AS RQ_4, BZ FROM dbo.PFJRD WHERE DJBH = @7";
                // The FSEND header is copied from PFJRD, with LXDJ pointing back to the source
                // DJBH. SL, JE, BZJE and the flag columns start at 0, and the totals are
                // recalculated from FSENDMX at the end.
                db.Sql(sql, fsendBillNo, GDateTime.GetDate(), ckdm, fhlx, scqk, username, GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss"), djbh).Execute();
                //根据生成方式创建销售单详细信息
                if (gentype == 0)
                {
                    //预留
                }
                // Type 1 copies only the quantity SL - SL_3 - SL_1 of each line, and only where it
                // is positive. That quantity is written to both SL and SL_1, and JE and BZJE are
                // priced from DJ and CKJ. For example, SL 10, SL_3 2, SL_1 3 and DJ 20 give SL 5
                // and JE 100.
                if (gentype == 1)   //只转入有库存
                {
                    sql = @"INSERT INTO FSENDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * CKJ) AS BZJE, BZ
                            FROM PFJRDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) > 0";
                    db.Sql(sql, fsendBillNo, djbh).Execute();
                    //根据库存情况匹配以便有库存返回数量
                    sql = @"UPDATE FSENDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM FSENDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                    db.Sql(sql, fsendBillNo, ckdm).Execute();
                    // Because this is a LEFT JOIN with the warehouse in the ON clause, a line with
                    // no SPKCB row counts as zero stock and is zeroed together with the lines
                    // whose stock is zero or negative.
                    sql = @"UPDATE FSENDMX SET SL = 0, BZJE = 0, JE = 0 FROM FSENDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, fsendBillNo, ckdm).Execute();
                    // Lines zeroed by the previous step, or copied with a zero SL, are removed
                    // here.
                    sql = "DELETE FROM FSENDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, fsendBillNo).Execute();
                    // This removes a copied line when the same product and specs have positive
                    // stock and the source line's SL - SL_3 - SL_2 is 0. The parameters run djbh,
                    // ckdm, fsendBillNo, which differs from the order used by the other
                    // statements.
                    sql = @"DELETE FSENDMX FROM FSENDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM PFJRDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                    db.Sql(sql, djbh, ckdm, fsendBillNo).Execute();
                }
                else if (gentype == 2)  //只转入无库存
                {
                    // Type 2 copies SL - SL_3 - SL_2 of each line, where that amount is positive,
                    // and does not check stock.
                    sql = @"INSERT INTO FSENDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * CKJ) AS BZJE, BZ
                            FROM PFJRDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) > 0";
                    db.Sql(sql, fsendBillNo, djbh).Execute();
                }
                else if (gentype == 3)  //只转入无退货商品
                {
                    // Type 3 copies SL - SL_3 of each line, where that amount is positive, and
                    // then applies the same stock cap, zeroing and deletion steps as type 1.
                    sql = @"INSERT INTO FSENDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * CKJ) AS BZJE, BZ
                            FROM PFJRDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0)) > 0";
                    db.Sql(sql, fsendBillNo, djbh).Execute();
                    //根据库存情况匹配以便有库存返回数量
                    sql = @"UPDATE FSENDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM FSENDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                    db.Sql(sql, fsendBillNo, ckdm).Execute();
                    sql = @"UPDATE FSENDMX SET SL = 0, BZJE = 0, JE = 0 FROM FSENDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, fsendBillNo, ckdm).Execute();
                    sql = "DELETE FROM FSENDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, fsendBillNo).Execute();
                    sql = @"DELETE FSENDMX FROM FSENDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM PFJRDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                    db.Sql(sql, djbh, ckdm, fsendBillNo).Execute();
                }
                //更新销售主表信息
                sql = @"UPDATE FSEND SET SL=(SELECT ISNULL(SUM(SL), 0) FROM FSENDMX WHERE DJBH = @0),
                         SL_1=(SELECT ISNULL(SUM(SL_1), 0) FROM FSENDMX WHERE DJBH = @0),
                         SL_2=(SELECT ISNULL(SUM(SL_2), 0) FROM FSENDMX WHERE DJBH = @0),
                         JE=(SELECT ISNULL(SUM(JE), 0) FROM FSENDMX WHERE DJBH = @0),
                         BZJE=(SELECT ISNULL(SUM(BZJE), 0) FROM FSENDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                db.Sql(sql, fsendBillNo).Execute();

                // The commit happens only after the totals update, so the master and its details
                // become visible together.
                db.Commit();
                Msg.Set(MsgType.Success, "执行成功");
            }, (e) =>
            {
                db.Rollback();
                Msg.Set(MsgType.Error, "执行失败");
            }
            );
            // Whatever Logger took as the outcome is reported through Msg, and the generated FSEND
            // number is returned with it.
            return GenRet.Msg(Msg, fsendBillNo);
        }
        /// <summary>
        /// 删除批发销售订单
        /// </summary>
        public int EditDelete(JObject data)
        {
            int res = 0;
            // Detail rows are deleted before the master in a single batch. The value returned is
            // whatever db's Execute reports for that batch.
            Logger("批发销售订单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                string sql = "delete from PFJRDMX where djbh=@0;delete from PFJRD where djbh=@0";
                res = db.Sql(sql, djbh).Execute();
            });
            return res;
        }
        /// <summary>
        /// 更新订单打印次数
        /// </summary>
        public int EditPrint(JObject data)
        {
            int res = 0;
            Logger("批发订单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                // The value of count is added to BYZD9, so a negative count lowers it.
                string sql = "update PFJRD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                res = db.Sql(sql, count, djbh).Execute();
            });
            return res;
        }
        public dynamic Edit(JObject data)
        {
            //检查客户是否存在
            bool e = VerifyKehu(data);
            // VerifyKehu also sets Msg, but this branch returns its own error result with the same
            // text.
            if (!e) return GenRet.Error("对不起,客户不存在", null);
            // The master table is matched on DJBH, and BillType is listed as an ignored column.
            string tableSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFJRD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            // Detail rows are matched on DJBH plus MXBH, compared as a number. The ignored columns
            // are the display fields that GetDetailsOfGoods adds through its joins, so a form
            // returned from that view can be saved as it is.
            string detailSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFJRDMX</table>
                              <where>
.
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            var master = RequestWrapper.Instance()
                                       .LoadSettingXmlString(tableSetting);
            var detail = RequestWrapper.Instance()
                                       .LoadSettingXmlString(detailSetting);
            int res = base.Edit(master, detail, data);
            // The result returns the form's DJBH under the name BillType, read after base.Edit has
            // run.
            var ret = new { BillType = data["form"].Value<string>("DJBH") };
            return GenRet.Msg(Msg, ret);
        }
        public dynamic GetOrderDataAnalyse(JObject data)
        {
            // The query takes no input and covers every VW_PFJRDMX row with DJXZ 23, FJSX1 in the
            // fixed list, and a DM2 that is blank or names a CANGKU row with TZSY '0'. Month and
            // week are built as two digits from tens and units, so month 3 becomes "03" and week
            // 42 stays "42". The date column is the first 10 characters of CONVERT style 120. All
            // sums use ABS except SL_2N and JE_2N, which keep their signs. The expressions have no
            // aliases, so the dynamic rows carry whatever column names the provider gives them.
            string sql = "SELECT QUDAO.QDMC , KEHU.KHMC , SHANGPIN.SPDM , YUANGONG.YGMC , SUBSTRING(CONVERT(CHAR,RQ,120),1,10) , datepart(year,RQ) , datepart(quarter,RQ) , str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1) , str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1) , VW_PFJRDMX.DJBH , VW_PFJRDMX.YDJH , QUYU.QYDM , QUYU.QYMC , QUDAO.QDDM , KEHU.KHDM , KEHU.QYDM , A.QYMC , KHLB.LBMC , CANGKU.CKMC , SHANGPIN.SPMC , SHANGPIN.ZJF , SHANGPIN.SPBM , SHANGPIN.PIC , GONGHUOSHANG.GHSDM , GONGHUOSHANG.GHSMC , DDLX.DDDM , DDLX.DDMC , ZDR , VW_PFJRDMX.ZY , VW_PFJRDMX.BZ , SHANGPIN.FJSX1 , FJSX1.SXMC , SHANGPIN.FJSX2 , FJSX2.SXMC , SHANGPIN.FJSX3 , FJSX3.SXMC , SHANGPIN.FJSX4 , FJSX4.SXMC , SHANGPIN.FJSX5 , FJSX5.SXMC , SHANGPIN.FJSX6 , FJSX6.SXMC , SHANGPIN.FJSX7 , FJSX7.SXMC , SHANGPIN.FJSX8 , FJSX8.SXMC , SHANGPIN.FJSX9 , FJSX9.SXMC , SHANGPIN.FJSX10 , FJSX10.SXMC , VW_PFJRDMX.CKJ , ROUND(VW_PFJRDMX.ZK,2) , VW_PFJRDMX.DJ , Sum(ABS(VW_PFJRDMX.SL)) , Sum(ABS(VW_PFJRDMX.SL_3N)) , Sum(ABS(VW_PFJRDMX.SL_3)) , Sum(ABS(VW_PFJRDMX.SL_1)) , Sum(ABS(VW_PFJRDMX.SL_2)) , Sum(VW_PFJRDMX.SL_2N) , Sum(ABS(VW_PFJRDMX.JE)) , Sum(ABS(VW_PFJRDMX.JE_3N)) , Sum(ABS(VW_PFJRDMX.JE_3)) , Sum(ABS(VW_PFJRDMX.JE_1)) , Sum(ABS(VW_PFJRDMX.JE_2)) , Sum(VW_PFJRDMX.JE_2N) FROM  VW_PFJRDMX left join DDLX on VW_PFJRDMX.LXDM = DDLX.DDDM left join CANGKU on VW_PFJRDMX.DM2=CANGKU.CKDM,SHANGPIN LEFT JOIN GONGHUOSHANG ON SHANGPIN.vDefine5=GONGHUOSHANG.GHSDM,yuangong,KEHU,KHLB,QUDAO,QUYU,QUYU A ,FJSX1 ,FJSX2 ,FJSX3 ,FJSX4 ,FJSX5 ,FJSX6 ,FJSX7 ,FJSX8 ,FJSX9 ,FJSX10  WHERE VW_PFJRDMX.SPDM=SHANGPIN.SPDM AND VW_PFJRDMX.DM1=KEHU.KHDM AND VW_PFJRDMX.YGDM = YuanGong.YGDM AND KEHU.LBDM=KHLB.LBDM AND  VW_PFJRDMX.QDDM=QUDAO.QDDM AND QUDAO.QYDM=QUYU.QYDM AND KEHU.QYDM=A.QYDM  AND SHANGPIN.FJSX1=FJSX1.SXDM  AND SHANGPIN.FJSX2=FJSX2.SXDM  AND SHANGPIN.FJSX3=FJSX3.SXDM  AND SHANGPIN.FJSX4=FJSX4.SXDM  AND SHANGPIN.FJSX5=FJSX5.SXDM  AND SHANGPIN.FJSX6=FJSX6.SXDM  AND SHANGPIN.FJSX7=FJSX7.SXDM  AND SHANGPIN.FJSX8=FJSX8.SXDM  AND SHANGPIN.FJSX9=FJSX9.SXDM  AND SHANGPIN.FJSX10=FJSX10.SXDM  AND SHANGPIN.FJSX1 IN ('000','002','003','004')  AND VW_PFJRDMX.DJXZ = 23  AND (VW_PFJRDMX.DM2 in ( SELECT CKDM FROM cangku WHERE TZSY= '0' ) or ISNULL(VW_PFJRDMX.DM2,'')='' ) GROUP BY QUDAO.QDMC, KEHU.KHMC, SHANGPIN.SPDM, YUANGONG.YGMC, SUBSTRING(CONVERT(CHAR,RQ,120),1,10), datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_PFJRDMX.DJBH, VW_PFJRDMX.YDJH, QUYU.QYDM, QUYU.QYMC, QUDAO.QDDM, KEHU.KHDM, KEHU.QYDM, A.QYMC, KHLB.LBMC, CANGKU.CKMC, SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, GONGHUOSHANG.GHSDM, GONGHUOSHANG.GHSMC, DDLX.DDDM, DDLX.DDMC, ZDR, VW_PFJRDMX.ZY, VW_PFJRDMX.BZ, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC, VW_PFJRDMX.CKJ, ROUND(VW_PFJRDMX.ZK,2), VW_PFJRDMX.DJ ORDER BY QUDAO.QDMC, KEHU.KHMC, SHANGPIN.SPDM, YUANGONG.YGMC, SUBSTRING(CONVERT(CHAR,RQ,120),1,10), datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_PFJRDMX.DJBH, VW_PFJRDMX.YDJH, QUYU.QYDM, QUYU.QYMC, QUDAO.QDDM, KEHU.KHDM, KEHU.QYDM, A.QYMC, KHLB.LBMC, CANGKU.CKMC, SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, GONGHUOSHANG.GHSDM, GONGHUOSHANG.GHSMC, DDLX.DDDM, DDLX.DDMC, ZDR, VW_PFJRDMX.ZY, VW_PFJRDMX.BZ, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC, VW_PFJRDMX.CKJ, ROUND(VW_PFJRDMX.ZK,2), VW_PFJRDMX.DJ";
            List<dynamic> ret = db.Sql(sql).QueryMany<dynamic>();
            return ret;
        }
        /// <summary>
        /// VerifyStatus sets Msg when it fails, so returning false here already has an error
        /// message attached.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            //检查订单状态
            bool b = VerifyStatus(arg);
            if (!b) return false;
            int jz = arg.form.Value<int>("JZ");
            // When the form is marked JZ 1, JZRQ is set to the current date on both new and
            // existing records.
            if (jz == 1)
            {
                arg.form["JZRQ"] = GDateTime.GetDate();
            }
            // An existing record keeps its DJBH and returns true without calling
            // base.OnBeforEditMaster.
            if (!arg.formIsNew)
            {
                return true;
            }
            // A new record receives a fresh PFJRD number. A duplicate stops the save with Msg set
            // to the duplicate text.
            var result = GetNewKey("004", "805", "80502001", "PFJRD");
            if (!result.Item1)
            {
                base.Msg.Set(MsgType.Error, result.Item2);
                return false;
            }
            arg.form["DJBH"] = result.Item2;
            return base.OnBeforEditMaster(arg);
        }
        /// <summary>
        /// Only new detail rows are changed, so existing rows keep the DJBH they already have. A
        /// new row takes whatever DJBH the form holds, including one that OnBeforEditMaster has
        /// already replaced.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            //使主从表订单号一致
            if (arg.type == OptType.New)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        //检查订单状态
        private bool VerifyStatus(EditEventArgs arg)
        {
            // Isnull treats a missing JZ as '0', so only records explicitly marked '1' are
            // blocked.
            string sql = "select count(1) from PFJRD where DJBH = @0 and Isnull(JZ,'0')='1'";
            int count = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                base.Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }
        //检查客户是否存在
        private bool VerifyKehu(JObject data)
        {
            string sql = "select count(1) from KeHu where KHDM = @0";
            int count = db.Sql(sql, data["form"].Value<string>("DM1")).QuerySingle<int>();
            if (count == 0)
            {
                base.Msg.Set(MsgType.Error, "对不起,客户不存在");
                return false;
            }
            return true;
        }
        //检查订单状态
        private bool VerifyStatusForJS(JObject data)
        {
            // Same shape as VerifyStatus but on the JS column. It sets no Msg, and EditJS builds
            // the error itself.
            string sql = "select count(1) from PFJRD where DJBH = @0 and Isnull(JS,'0')='1'";
            int count = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (count > 0)
            {
                return false;
            }
            return true;
        }
        /// <summary>
        /// 获取客户欠款
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            // A fresh wrapper carrying only khdm is passed to YSYFService.GetDebtMoney with the
            // mode argument 1. The DebtMoney value it returns is converted with
            // GConvert.ToDecimal.
            decimal result = 0;
            YSYFService yf = new YSYFService();
            var wrap = RequestWrapper.Instance().SetRequestData("khdm", data["khdm"]);
            var qkInfo = yf.GetDebtMoney(wrap, 1);  //获取客户现时所有未结清应收账款
            result = GConvert.ToDecimal(qkInfo.DebtMoney);
            return result;
        }
        //获取新单号并检查是否重复
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            // A candidate number comes from BillCodingRuleService for the given list, module and
            // function codes.
            string key = new BillCodingRuleService()
                .GetNewKey(listID, moduleID, funcID, true);

            // The table name is formatted into the SQL text, and the callers here pass only the
            // literals "PFJRD" and "FSEND".
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0",tableName);
            int count = db.Sql(sql, key).QuerySingle<int>();
            // The code treats a result of 0 as meaning no row holds the key, and returns it as
            // usable. Otherwise Item1 is false and Item2 carries the duplicate message rather than
            // a key.
            if (count == 0) return Tuple.Create(true, key);
            return Tuple.Create(false, string.Format("单号:{0}重复", key));
        }
    }
}
