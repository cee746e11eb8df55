/*
 * Reads, edits, prints, deletes and executes store distribution orders, which are kept as a header
 * row in PHJRD and line rows in PHJRDMX. GetDetails and GetDetailsByGoods build read views of an
 * order's lines; GetDetails adds stock per line and groups the lines by product. Edit passes XML
 * table settings to ServiceBase.Edit, and the two OnBefor overrides check and fill the master and
 * detail rows. EditJS checks the JS flag, takes a new PSEND number and the customer's debt, then
 * copies the order into PSEND/PSENDMX inside one transaction, using gentype to pick the quantity
 * rule. GetNewKey and the two Verify methods supply bill numbers and status checks to those paths.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.IO;
using System.Security.Cryptography;
using System.Data;
using Bralalia.Core;
using Bralalia.Utils;
using Bralalia.Data;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Converters;

namespace API.Web.Models
{
    /// <summary>
    /// 商店配货订单服务
    /// </summary>
    public class PHJRDService : ServiceBase<PHJRD>
    {
        /// <summary>
        /// 获取商店配货订单明细
        /// </summary>
        /// <param name="request">请求包装对象</param>
        public object GetDetails(RequestWrapper request)
        {
            // Holds one entry per product group, each carrying that product's spec-level lines.
            List<OrderFirst> firstDetailsWrappers = new List<OrderFirst>();
            // Null quantities count as 0 in the remaining amounts: with SL 10, SL_3 2, SL_1 3,
            // SL_2 1 the row gets SL_3N 8, SL_1N 5, SL_2N 7. The inner joins drop any line whose
            // product or spec code has no match, and NOLOCK reads without waiting on writers.
            string sql = "select PHJRDMX.DJBH, PHJRDMX.MXBH, Isnull(PHJRDMX.HH,0) as HH,PHJRDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,\r\n                        PHJRDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, PHJRDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,\r\n                        PHJRDMX.BYZD12, PHJRDMX.CKJ, PHJRDMX.ZK, PHJRDMX.DJ, \r\n                        SL-isnull(SL_3, 0) as SL_3N, PHJRDMX.SL, PHJRDMX.SL_3, PHJRDMX.SL_1, SL-isnull(SL_3, 0)-isnull(SL_1, 0) as SL_1N, PHJRDMX.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N, \r\n                        PHJRDMX.JE,PHJRDMX.BZJE,\r\n                        PHJRDMX.BZ,isnull(PHJRDMX.BYZD1,0) as BYZD1 from PHJRDMX WITH (NOLOCK)\r\n                        INNER JOIN SHANGPIN ON PHJRDMX.SPDM = SHANGPIN.SPDM \r\n                        INNER JOIN dbo.GuiGe1 ON PHJRDMX.GG1DM = dbo.GuiGe1.GGDM \r\n                        INNER JOIN dbo.GuiGe2 ON PHJRDMX.GG2DM = dbo.GuiGe2.GGDM \r\n                        WHERE PHJRDMX.DJBH = @0 \r\n                        Order By PHJRDMX.HH,PHJRDMX.SPDM,PHJRDMX.GG1DM,PHJRDMX.GG2DM";
            List<OrderDetails> details = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            //获取单据仓库
            sql = "SELECT DM2 FROM PHJRD WITH (NOLOCK) WHERE DJBH = @0";
            // The header's DM2 is the warehouse used below for the stock lookup.
            string ckdm = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            // Runs one stock query per line, so the number of round trips grows with the order
            // size.
            foreach (OrderDetails details1 in details)
            {
                // Available stock is SL minus SL_1 for the exact product, spec pair and warehouse.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                details1.AvailableSL = db.Sql(sql, details1.SPDM, details1.GG1DM, details1.GG2DM, ckdm).QuerySingle<decimal>();
            }
            // SPMC and ZJF are part of the key, so a product code appears once as long as its name
            // and ZJF match on every line.
            var groupByGroup = details.GroupBy(detail => new { detail.SPDM, detail.SPMC, detail.ZJF });
            //格式转换
            var groupByToList = groupByGroup.Select(grouping => new
            {
                grouping.Key.SPDM,
                grouping.Key.SPMC,
                grouping.Key.ZJF,
                SL = grouping.Sum(detail => detail.SL),
                JE = grouping.Sum(detail => detail.JE),
            });
            //员工ID
            YSYFService yyf_service = new YSYFService();
            // Credit data is fetched once for dm1, and the same SFZ and XYJE are copied onto every
            // product group.
            dynamic custInfo = yyf_service.GetXyxx(request["dm1"]);
            //拼接结果集
            foreach (var row in groupByToList)
            {                
                // Totals come from the grouped sums, e.g. lines with SL 2 and 3 give the group SL
                // 5.
                OrderFirst firstDetailsWrapper = new OrderFirst {SPDM = row.SPDM,SPMC = row.SPMC, SL = row.SL, JE = row.JE,  ZJF = row.ZJF };
                // Lines are re-sorted by spec codes within the product, replacing the HH-first
                // order of the SQL.
                firstDetailsWrapper.Details = details.Where(detail => detail.SPDM.Equals(row.SPDM))
                    .OrderBy(detail => detail.GG1DM).ThenBy(detail => detail.GG2DM).ToList();
                //员工ID,XYJE
                firstDetailsWrapper.SFZ = custInfo.SFZ;
                firstDetailsWrapper.XYJE = custInfo.XYJE;
                firstDetailsWrappers.Add(firstDetailsWrapper);
            }
            // An order with no lines returns an empty list, though the credit lookup has still
            // run.
            return firstDetailsWrappers;

        }
        /// <summary>
        /// 删除订单
        /// </summary>
        /// <param name="data">数据包</param>
        /// <returns>发送删除命令后数据库中受影响的行数</returns>
        public int EditDelete(JObject data)
        {
            int retRes = 0;
            // The delete runs inside Logger. retRes keeps 0 unless the lambda reaches its
            // assignment.
            Logger("商店配货订单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                // Lines are deleted before the header in a single command, and both statements use
                // the same @0 value.
                string sql = "delete from PHJRDMX where djbh=@0;delete from PHJRD where djbh=@0";
                retRes = db.Sql(sql, djbh).Execute();
            });
            return retRes;
        }

        /// <summary>
        /// 订单打印
        /// </summary>
        /// <param name="data">数据包</param>
        public int EditPrint(JObject data)
        {
            int retRes = 0;
            Logger("商店配货订单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                // Adds count to the BYZD8 print counter. A NULL BYZD8 stays NULL because NULL plus
                // a number is NULL in SQL.
                string sql = "update PHJRD set BYZD8 = BYZD8 + @0 where DJBH = @1";
                retRes = db.Sql(sql, count, djbh).Execute();
            });
            return retRes;
        }

        /// <summary>
        /// 获取商店配货订单商品明细
        /// </summary>
        /// <param name="request">请求包装对象</param>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            // Sums quantities per product, using the same remaining-amount formulas as GetDetails.
            // HH is in the GROUP BY, so a product on two HH values gives two rows. The unit name
            // comes from joining SHANGPIN.DWMC to DANWEI.DWDM.
            string sql = @"select PHJRDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(PHJRDMX.SL) AS SL, SUM(PHJRDMX.SL - ISNULL(PHJRDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(PHJRDMX.SL_3, 0)) AS SL_3, SUM(PHJRDMX.SL_1) AS SL_1,
                        SUM(PHJRDMX.SL - ISNULL(PHJRDMX.SL_3, 0) - ISNULL(PHJRDMX.SL_1, 0)) AS SL_1N,
                        SUM(PHJRDMX.SL_2) AS SL_2,
                        SUM(PHJRDMX.SL - ISNULL(PHJRDMX.SL_3, 0) - ISNULL(PHJRDMX.SL_2, 0)) AS SL_2N 
                        from PHJRDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON PHJRDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE PHJRDMX.DJBH = @0 
                        GROUP BY PHJRDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, PHJRDMX.HH 
                        ORDER BY HH";
            List<dynamic> retRes = db.Sql(sql, request["djbh"]).QueryMany<dynamic>();
            return retRes;
        }

        /// <summary>
        /// 执行商店配货订单
        /// </summary>
        /// <param name="data">包含商店配货订单执行信息的数据包</param>
        /// <returns>包含状态信息及商店配货订单执行新单号的对象</returns>
        public object EditJS(JObject data)
        {
            // Stops when the order header already has JS set to '1'.
            bool flag1 = VerifyStatusForJS(data);
            if (!flag1)
            {
                return GenRet.Error("对不起,该单据已执行不能重复操作");
            }
            // The warehouse comes from the request, not from the header, and feeds PSEND.DM2 and
            // every stock check below.
            string djbh = data.Value<string>("djbh"), ckdm = data.Value<string>("ckdm");//单据编号，仓库
            //genType --= 0-手动生成、1-按订单数-已挂货数、
            //2-按订单数生成、3-按订单数-报挂货数生成
            int gentype = data.Value<int>("gentype");
            string username = data.Value<string>("username");
            string sql;
            sql = "SELECT DM1, DM4 FROM dbo.PHJRD WHERE DJBH = @0";
            // DM1 is the customer code used for the debt lookup, and DM4 is the order type used to
            // find fhlx.
            PHJRD phjrd = db.Sql(sql, djbh).QuerySingle<PHJRD>();
            sql = "SELECT TOP 1 ISNULL(BYZD1, '000') FROM DDLX WHERE DDDM = @0";
            // The type's BYZD1 becomes PSEND.DM4, with '000' when the value is null.
            string fhlx = db.Sql(sql, phjrd.DM4).QuerySingle<string>();
            RequestWrapper detailsWrapper1 = RequestWrapper.Instance().SetRequestData("khdm", phjrd.DM1);
            
            // The customer's debt is stored on the new bill as JE_2.
            decimal scqk = GetDebtMoney(detailsWrapper1);
            // The new PSEND number is taken and checked before the transaction starts, so a
            // duplicate returns an error without touching data.
            Tuple<bool, string> newKeyTuple = GetNewKey("005", "806", "80602002", "PSEND");
            if (!newKeyTuple.Item1) return GenRet.Error(newKeyTuple.Item2);
            string fsendBillNo = newKeyTuple.Item2;

            Logger("商店配货订单执行", () =>
            {
                // Every write from here to Commit belongs to one transaction, and the error
                // handler rolls it back.
                db.UseTransaction(true);
                // Copies the header from PHJRD with zero totals and LXDJ pointing back to the
                // source order. The totals are recomputed at the end.
                sql = @"INSERT INTO PSEND(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, SL, JE, BZJE, YS, JZ, JS, SP, YXRQ, LL, JE_2, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                        SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, @2 AS DM2, @3 AS DM4, BYZD1, BYZD5, BYZD12, YGDM, DJBH AS LXDJ, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @4 AS JE_2, FPLX, ZSR, LLR, @5 AS ZDR, @6 AS RQ_4, BZ FROM dbo.PHJRD WHERE DJBH = @7";
                db.Sql(sql, fsendBillNo, GDateTime.GetDate(), ckdm, fhlx, scqk, username, GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss"), djbh).Execute();
                // gentype 0 adds no lines, so the final update's SUMs over no rows set the header
                // totals to NULL.
                if (gentype == 0)
                {
                    //不做处理
                }
                else if (gentype == 1)
                {
                   // Quantity is SL minus SL_3 minus SL_1, and only positive results are copied.
                   // SL 10, SL_3 2, SL_1 3 gives SL and SL_1 of 5, JE 5×DJ and BZJE 5×CKJ.
                   sql = @"INSERT INTO PSENDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * CKJ) AS BZJE, BZ
                            FROM PHJRDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) > 0";
                   db.Sql(sql, fsendBillNo, djbh).Execute();
                     
                   // Caps a line at warehouse stock (SL − SL_1 + SL_2) when that stock is positive
                   // but below the line's SL. Stock 3 against 5 sets SL 3 and JE 3×DJ, while SL_1
                   // stays 5.
                   sql = @"UPDATE PSENDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM PSENDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                   db.Sql(sql, fsendBillNo, ckdm).Execute();
                     
                   // The left join also zeroes lines that have no stock row in the warehouse,
                   // because their missing stock counts as 0.
                   sql = @"UPDATE PSENDMX SET SL = 0, BZJE = 0, JE = 0 FROM PSENDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                   db.Sql(sql, fsendBillNo, ckdm).Execute();
                     
                   // Removes the lines zeroed above.
                   sql = @"DELETE FROM PSENDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                   db.Sql(sql, fsendBillNo).Execute();
                     
                   // Drops bill lines whose source order line has SL − SL_3 − SL_2 equal to 0
                   // while stock is positive. The arguments fill @0 with the order number, @1 with
                   // the warehouse and @2 with the new bill.
                   sql = @"DELETE PSENDMX FROM PSENDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM PHJRDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                   db.Sql(sql, djbh, ckdm, fsendBillNo).Execute();
                }
                else if (gentype == 2)
                {
                    // gentype 2 uses SL minus SL_3 minus SL_2 and skips the stock trimming, so
                    // lines may exceed warehouse stock.
                    sql = @"INSERT INTO PSENDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * CKJ) AS BZJE, BZ
                            FROM PHJRDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) > 0";
                    db.Sql(sql, fsendBillNo, djbh).Execute();
                }
                else if (gentype == 3)
                {
                    // gentype 3 starts from SL minus SL_3, then trims to stock with the same steps
                    // as gentype 1.
                    sql = @"INSERT INTO PSENDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * CKJ) AS BZJE, BZ
                            FROM PHJRDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0)) > 0";
                    db.Sql(sql, fsendBillNo, djbh).Execute();

                    sql = @"UPDATE PSENDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM PSENDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                    db.Sql(sql, fsendBillNo, ckdm).Execute();

                    sql = @"UPDATE PSENDMX SET SL = 0, BZJE = 0, JE = 0 FROM PSENDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, fsendBillNo, ckdm).Execute();

                    sql = @"DELETE FROM PSENDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, fsendBillNo).Execute();

                    sql = @"DELETE PSENDMX FROM PSENDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM PHJRDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                    db.Sql(sql, djbh, ckdm, fsendBillNo).Execute();
                }
                
                // Rolls the remaining lines' SL, SL_1, SL_2, JE and BZJE up into the header. SL_2
                // is 0 on every inserted line.
                sql = @"UPDATE PSEND SET SL=(SELECT SUM(ISNULL(SL, 0)) FROM PSENDMX WHERE DJBH = @0),
                         SL_1=(SELECT SUM(ISNULL(SL_1, 0)) FROM PSENDMX WHERE DJBH = @0),
                         SL_2=(SELECT SUM(ISNULL(SL_2, 0)) FROM PSENDMX WHERE DJBH = @0),
                         JE=(SELECT SUM(ISNULL(JE, 0)) FROM PSENDMX WHERE DJBH = @0),
                         BZJE=(SELECT SUM(ISNULL(BZJE, 0)) FROM PSENDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                db.Sql(sql, fsendBillNo).Execute();
                // Commits only after every insert, trim and total has succeeded.
                db.Commit();
                Msg.Set(MsgType.Success, "执行成功");                
            },
            e => 
            {
                // On any exception the whole bill is undone. The new number is still returned
                // below alongside the error message.
                db.Rollback();
                Msg.Set(MsgType.Error, "执行失败");  
            });
            return GenRet.Msg(Msg, fsendBillNo);
        }

        /// <summary>
        /// 编辑商店配货订单
        /// </summary>
        /// <param name="data">包含商店配货订单数据的数据包</param>
        /// <returns></returns>
        public object Edit(JObject data)
        {
            // The master is matched by DJBH, and the BillType column is not written.
            string masterSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PHJRD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            // Detail rows are matched by DJBH plus a numeric MXBH. The ignored columns are display
            // fields that GetDetails joins in from other tables.
            string detailsSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PHJRDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            RequestWrapper requestMaster = RequestWrapper.Instance().LoadSettingXmlString(masterSetting),
                requestDetails = RequestWrapper.Instance().LoadSettingXmlString(detailsSetting);
            //这里返回的是影响行数，不需要检测0，为0会抛异常，小于0意味着SQL执行出错
            int retRes = base.Edit(requestMaster, requestDetails, data);
            // The returned key is read from the request's form object after the edit.
            var retKeys = new
            {
                djbh = data["form"].Value<string>("DJBH")
            };
            return GenRet.Msg(Msg, retKeys);
        }

        /// <summary>
        /// 主表数据处理
        /// </summary>
        /// <param name="arg">EditEventArgs包</param>
        /// <returns></returns>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            //执行状态验证
            bool flag1 = VerifyStatus(arg);
            // A false result stops the master edit, and VerifyStatus has already set the error
            // message.
            if (!flag1) return false;
            //JZRQ
            int jz = arg.form.Value<int>("JZ");
            // Stamps today's date as JZRQ whenever the form arrives with JZ equal to 1.
            if (jz == 1)
            {
                arg.form["JZRQ"] = GDateTime.GetDate();
            }
            //如果dialog mode是add
            if (arg.formIsNew)
            {
                // Uses function code 80602001 and checks uniqueness against PHJRD, while EditJS
                // uses 80602002 against PSEND.
                var newKeyTuple = GetNewKey("005", "806", "80602001","PHJRD");
                if (!newKeyTuple.Item1)
                {
                    Msg.Set(MsgType.Error, newKeyTuple.Item2);
                    return false;
                }
                arg.form["DJBH"] = newKeyTuple.Item2;
                // Only new forms reach the base hook, and existing forms return true without
                // calling it.
                return base.OnBeforEditMaster(arg);
            }
            else
            {
                return true;
            }
        }

        /// <summary>
        /// 明细数据处理
        /// </summary>
        /// <param name="arg">EditEventArgs包</param>
        /// <returns></returns>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            //如果dialog mode是add
            if (arg.type == OptType.Insert)
            {
                //设置单据编号
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            // Rows that are not inserts keep their own DJBH and go straight to the base hook.
            return base.OnBeforEditDetail(arg);
        }
        /// <summary>
        /// 状态验证
        /// </summary>
        /// <param name="arg">EditEventArgs包</param>
        /// <returns>状态真假</returns>
        private bool VerifyStatus(EditEventArgs arg)
        {
            //sql
            string sql = @"select count(1) from PHJRD where DJBH = @0 and Isnull(JZ,'0')='1'";
            // Counts headers with JZ '1', treating NULL as '0', so a missing order counts as not
            // audited.
            int status = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (status > 0)
            {
                // Sets the message that the caller passes back to the client.
                Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 执行状态验证
        /// </summary>
        /// <param name="data">数据包</param>
        /// <returns>布尔</returns>
        private bool VerifyStatusForJS(JObject data)
        {
            //sql
            string sql = @"select count(1) from PHJRD where DJBH = @0 and Isnull(JS,'0')='1'";
            // Unlike VerifyStatus, sets no message here, because EditJS builds the error text
            // itself.
            int status = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (status > 0)
            {
                // A non-zero count means the order has already been executed.
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取客户欠款金额
        /// </summary>
        /// <param name="data">请求包装对象</param>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            decimal retRes;
            YSYFService service = new YSYFService();
            // Wraps only the khdm value in a fresh request for the other service.
            RequestWrapper detailsWrapper = RequestWrapper.Instance().SetRequestData("khdm", data["khdm"]);
            // Passes 1 as the second argument, and DebtMoney is then converted to decimal by
            // GConvert.
            dynamic rows = service.GetDebtMoney(detailsWrapper, 1);
            retRes = GConvert.ToDecimal(rows.DebtMoney);
            return retRes;
        }

        /// <summary>
        /// 获取新单号并检查是否重复
        /// </summary>
        /// <param name="listID">列表编号</param>
        /// <param name="moduleID">模块编号</param>
        /// <param name="funcID">功能编号</param>
        /// <param name="tableName">表名</param>
        /// <returns>是否可用及新单号或错误信息</returns>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            // Gets the next number from the coding-rule service for this list, module and
            // function.
            string newKey = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            // The table name is put into the SQL text, and both callers here pass fixed literals.
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            // The query yields 1 when the number is already used, and the code treats 0 as free.
            int exists = db.Sql(sql, newKey).QuerySingle<int>();
            if (exists == 0) return Tuple.Create(true, newKey);
            // Returns false with a message that contains the duplicate number.
            return Tuple.Create(false, string.Format("单号:{0}重复", newKey));
        }

    }
}
