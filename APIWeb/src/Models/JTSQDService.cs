/*
 * Reads, deletes, prints, saves and executes a header/detail document held in JTSQD (header) and
 * JTSQDMX (lines), all through the inherited db and Msg. GetDetails loads a document's lines and
 * adds per-line stock from SPKCB for the header's DM2 warehouse, then groups the lines by product.
 * Edit hands two XML settings to the base Edit, which calls back into OnBeforEditMaster (new DJBH)
 * and OnBeforEditDetail (copy DJBH onto new lines). EditJS checks the JS flag and gathers values
 * from the header, DDLX and the debt service. It reserves a JTSND number and then, in one
 * transaction, copies header and lines into JTSND/JTSNDMX according to gentype and recomputes the
 * header totals.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    public class JTSQDService : ServiceBase<JTSQD>
    {
        /// <summary>
        /// Returns one OrderFirst per distinct SPDM/SPMC/ZJF, each with summed SL and JE and its
        /// own lines. It runs one query for the lines, one for the header, and then one stock query
        /// per line, so N lines cost N+2 round trips.
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            var content = new List<OrderFirst>();
            
            // Derived columns treat NULL as 0: SL_3N = SL-SL_3, SL_1N = SL-SL_3-SL_1, SL_2N =
            // SL-SL_3-SL_2; e.g. SL 10, SL_3 2, SL_1 3 gives SL_3N 8 and SL_1N 5. The inner joins
            // drop any line whose SPDM, GG1DM or GG2DM has no match in SHANGPIN, GuiGe1 or GuiGe2,
            // and a NULL HH is returned as 0.
            string sql = @"select JTSQDMX.DJBH, JTSQDMX.MXBH, Isnull(JTSQDMX.HH,0) as HH,JTSQDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        JTSQDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, JTSQDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        JTSQDMX.BYZD12, JTSQDMX.CKJ, JTSQDMX.ZK, JTSQDMX.DJ,
                        SL-isnull(SL_3, 0) as SL_3N, JTSQDMX.SL, JTSQDMX.SL_3, JTSQDMX.SL_1, SL-isnull(SL_3, 0)-isnull(SL_1, 0) as SL_1N, JTSQDMX.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N,
                        JTSQDMX.JE, JTSQDMX.BZJE,
                        JTSQDMX.BZ,isnull(JTSQDMX.BYZD1,0) as BYZD1 from JTSQDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON JTSQDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON JTSQDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON JTSQDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE JTSQDMX.DJBH = @0 
                        Order By JTSQDMX.HH,JTSQDMX.SPDM,JTSQDMX.GG1DM,JTSQDMX.GG2DM";

            var detailList = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            // The header's DM2 is used below as the CKDM warehouse code for every stock lookup.
            sql = @"SELECT DM2 FROM JTSQD WITH (NOLOCK) WHERE DJBH = @0";

            var store = db.Sql(sql, request["djbh"]).QuerySingle<string>();

            foreach(var detail in detailList)
            {
                // AvailableSL is SL minus SL_1 of the SPKCB row for the same SPDM, GG1DM and GG2DM
                // in that warehouse.
                sql = @"SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";

                detail.AvailableSL = db.Sql(sql, detail.SPDM, detail.GG1DM, detail.GG2DM, store).QuerySingle<decimal>();
            }

            // Groups keep the order in which each key first appears in detailList, which is sorted
            // by HH, so products come out in line-number order. Example: two lines of SPDM A with
            // SL 2 and 3 and JE 20 and 30 give SL 5 and JE 50.
            var query = from detail in detailList
                        group detail by new
                        {
                            detail.SPDM,
                            detail.SPMC,
                            detail.ZJF
                        }
                        into grouping
                        select new
                        {
                            grouping.Key.SPDM,
                            grouping.Key.SPMC,
                            grouping.Key.ZJF,
                            SL = grouping.Sum(details => details.SL),
                            JE = grouping.Sum(details => details.JE)
                        };

            foreach (var row in query)
            {
                var list = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };

                // Each group's lines are picked again by SPDM alone and re-sorted by GG1DM then
                // GG2DM, replacing the HH order of the query.
                list.Details = (from details in detailList
                                where details.SPDM.Equals(row.SPDM)
                                orderby details.GG1DM, details.GG2DM
                                select details).ToList();

                content.Add(list);
            }
            

            return content;
        }
        /// <summary>
        /// Deletes the lines and then the header for djbh in one batch. ret holds whatever Execute
        /// reports for that batch and stays 0 if the lambda does not run to the end.
        /// </summary>
        public int EditDelete(JObject data)
        {
            int ret = 0;

            Logger("商品退货申请单删除", () =>
            {
                string djbh = data.Value<string>("djbh");


                string sql = @"delete from JTSQDMX where djbh=@0;delete from JTSQD where djbh=@0";
                ret = db.Sql(sql, djbh).Execute();
            });


            return ret;
        }
        /// <summary>
        /// Adds count to the header's BYZD8 print counter for djbh; ret is the Execute result.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int ret = 0;

            Logger("退货申请单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");

                string sql = @"update JTSQD set BYZD8 = BYZD8 + @0 where DJBH = @1";
                ret = db.Sql(sql, count, djbh).Execute();
            });


            return ret;
        }
        /// <summary>
        /// Saves header and lines through base.Edit. The master setting matches JTSQD rows on DJBH
        /// and skips the BillType column. The detail setting matches JTSQDMX rows on DJBH and a
        /// numeric MXBH, and skips ZJF, SPBM, SPMC, GG1MC and GG2MC, which exist only as joined
        /// display columns from GetDetails. The reply carries Msg and the DJBH found in
        /// data["form"] after the save.
        /// </summary>
        public object Edit(JObject data)
        {
            string masterSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>JTSQD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            string detailsSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>JTSQDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";


            var masterObj = RequestWrapper.Instance().LoadSettingXmlString(masterSetting);
            var detailsObj = RequestWrapper.Instance().LoadSettingXmlString(detailsSetting);

            int result = base.Edit(masterObj, detailsObj, data);

            var content = new
            {
                djbh = data["form"].Value<string>("DJBH")
            };

            return GenRet.Msg(Msg, content);
        }
        /// <summary>
        /// Sums quantities per product straight in SQL. HH is in the GROUP BY, so one product on
        /// several HH values yields several rows, ordered by HH. DWMC is the DANWEI name found
        /// through SHANGPIN.DWMC = DANWEI.DWDM; products without a matching unit are dropped by the
        /// inner join.
        /// </summary>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            string sql = @"select JTSQDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(JTSQDMX.SL) AS SL, SUM(JTSQDMX.SL - ISNULL(JTSQDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(JTSQDMX.SL_3, 0)) AS SL_3, SUM(JTSQDMX.SL_1) AS SL_1,
                        SUM(JTSQDMX.SL - ISNULL(JTSQDMX.SL_3, 0) - ISNULL(JTSQDMX.SL_1, 0)) AS SL_1N,
                        SUM(JTSQDMX.SL_2) AS SL_2,
                        SUM(JTSQDMX.SL - ISNULL(JTSQDMX.SL_3, 0) - ISNULL(JTSQDMX.SL_2, 0)) AS SL_2N 
                        from JTSQDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON JTSQDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE JTSQDMX.DJBH = @0 
                        GROUP BY JTSQDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, JTSQDMX.HH 
                        ORDER BY HH";

            var details = db.Sql(sql, request["djbh"]).QueryMany<object>();

            return details;
        }
        /// <summary>
        /// Creates a JTSND document from JTSQD djbh in warehouse ckdm and returns its number with
        /// Msg. gentype selects how many of each line's units are copied: 1 remaining after SL_3
        /// and SL_1, 2 remaining after SL_3 and SL_2, 3 remaining after SL_3. Types 1 and 3 are
        /// also clipped to stock.
        /// </summary>
        public object EditJS(JObject data)
        {
            string sql;
            string JTSNDbillno, ckdm, fhlx;
            decimal scqk;
            string username;
            string djbh;
            int gentype;

            // A header already flagged JS = '1' is refused before anything is read or written.
            bool ok = VerifyStatusForJS(data);

            if (!ok)
                return GenRet.Error("对不起,该单据已执行不能重复操作", "");

            djbh = data.Value<string>("djbh");
            ckdm = data.Value<string>("ckdm");
            gentype = data.Value<int>("gentype");
            username = data.Value<string>("username");

            sql = @"SELECT DM1, DM4 FROM dbo.JTSQD WHERE DJBH = @0";
            JTSQD jtsqd = db.Sql(sql, djbh).QuerySingle<JTSQD>();

            // fhlx is DDLX.BYZD1 for the header's DM4 ('000' when NULL) and becomes DM4 of the new
            // header.
            sql = @"SELECT TOP 1 ISNULL(BYZD1, '000') FROM DDLX WHERE DDDM = @0";
            fhlx = db.Sql(sql, jtsqd.DM4).QuerySingle<string>();

            var request = RequestWrapper.Instance().SetRequestData("khdm", jtsqd.DM1);
            // scqk is the customer DM1's debt and is stored in JE_2 of the new header.
            scqk = GetDebtMoney(request);
            // The number is reserved and checked for duplicates before the transaction starts, so
            // a clash returns without writing anything.
            var newKey = GetNewKey("002", "803", "80304002", "JTSND");
            if (!newKey.Item1) return GenRet.Error(newKey.Item2, "");
            JTSNDbillno = newKey.Item2;
            Logger("批发销售订单执行", () => 
            {
                // All writes below share this transaction and are either committed together or
                // rolled back in the error callback.
                db.UseTransaction(true);

                //添加JTSND头表信息
                sql = @"INSERT INTO JTSND(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, SL, JE, BZJE, YS, JZ, JS, SP, YXRQ, LL, JE_2, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                        SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, @2 AS DM2, @3 AS DM4, BYZD1, BYZD5, BYZD12, YGDM, DJBH AS LXDJ, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @4 AS JE_2, FPLX, ZSR, LLR, @5 AS ZDR, @6 AS RQ_4, BZ FROM dbo.JTSQD WHERE DJBH = @7";
                // The copied header starts with SL, JE, BZJE and status fields at 0, LXDJ pointing
                // back to djbh, DM2 set to ckdm, and ZDR/RQ_4 set to the user and current time;
                // the totals are filled in at the end.
                db.Sql(sql, JTSNDbillno, GDateTime.GetDate(), ckdm, fhlx, scqk, username, GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss"), djbh).Execute();
                
                //单行全执行
                if (gentype == 0)
                {

                }
                //按数量执行
                else if(gentype == 1)
                {
                    //添加JTSND表体信息
                    sql = @"INSERT INTO JTSNDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * CKJ) AS BZJE, BZ
                            FROM JTSQDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) > 0";
                    // Copies only lines whose SL-SL_3-SL_1 is positive, using that value as SL and
                    // SL_1, with JE = qty*DJ and BZJE = qty*CKJ; e.g. SL 10, SL_3 2, SL_1 3 copies
                    // 5 units.
                    db.Sql(sql, JTSNDbillno, djbh).Execute();

                    //修正数据差异
                    sql = @"UPDATE JTSNDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM JTSNDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                    // Lowers a copied line to the warehouse stock SL-SL_1+SL_2 when that stock is
                    // positive but below the line's SL, recomputing JE and BZJE; e.g. stock 10-4+1
                    // = 7 against SL 9 gives SL 7 and JE 7*DJ.
                    db.Sql(sql, JTSNDbillno, ckdm).Execute();
                    // The LEFT JOIN turns a missing SPKCB row into stock 0, so lines with no stock
                    // record or non-positive stock in ckdm are zeroed.
                    sql = @"UPDATE JTSNDMX SET SL = 0, BZJE = 0, JE = 0 FROM JTSNDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, JTSNDbillno, ckdm).Execute();
                    // Zeroed lines are then removed, so the document keeps only lines that can be
                    // filled.
                    sql = @"DELETE FROM JTSNDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, JTSNDbillno).Execute();
                    // Also removes copied lines whose product has positive stock in ckdm while the
                    // source JTSQDMX line has SL-SL_3-SL_2 equal to 0. Parameters are djbh, ckdm
                    // and then the new number.
                    sql = @"DELETE JTSNDMX FROM JTSNDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM JTSQDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                    db.Sql(sql, djbh, ckdm, JTSNDbillno).Execute();
                }
                //按金额执行
                else if(gentype == 2)
                {
                    //添加JTSND表体信息
                    sql = @"INSERT INTO JTSNDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * CKJ) AS BZJE, BZ
                            FROM JTSQDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) > 0";
                    // Uses SL-SL_3-SL_2 instead, with no stock clipping; e.g. SL 10, SL_3 2, SL_2
                    // 5 copies 3 units.
                    db.Sql(sql, JTSNDbillno, djbh).Execute();
                }
                //自由数量执行
                else if(gentype == 3)
                {
                    //添加JTSND表体信息
                    sql = @"INSERT INTO JTSNDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * CKJ) AS BZJE, BZ
                            FROM JTSQDMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0)) > 0";
                    // Copies SL-SL_3 of every line where that is positive; e.g. SL 10, SL_3 2
                    // copies 8. The same stock clipping and deletions as in type 1 follow.
                    db.Sql(sql, JTSNDbillno, djbh).Execute();

                    //修正数据差异
                    sql = @"UPDATE JTSNDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM JTSNDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                    db.Sql(sql, JTSNDbillno, ckdm).Execute();
                    sql = @"UPDATE JTSNDMX SET SL = 0, BZJE = 0, JE = 0 FROM JTSNDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, JTSNDbillno, ckdm).Execute();
                    sql = @"DELETE FROM JTSNDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, JTSNDbillno).Execute();
                    sql = @"DELETE JTSNDMX FROM JTSNDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM JTSQDMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                    db.Sql(sql, djbh, ckdm, JTSNDbillno).Execute();
                }

                // Header totals are re-summed from the surviving lines; ISNULL makes them 0 when
                // no line survives.
                sql = @"UPDATE JTSND SET SL=(SELECT ISNULL(SUM(SL), 0) FROM JTSNDMX WHERE DJBH = @0),
                         SL_1=(SELECT ISNULL(SUM(SL_1), 0) FROM JTSNDMX WHERE DJBH = @0),
                         SL_2=(SELECT ISNULL(SUM(SL_2), 0) FROM JTSNDMX WHERE DJBH = @0),
                         JE=(SELECT ISNULL(SUM(JE), 0) FROM JTSNDMX WHERE DJBH = @0),
                         BZJE=(SELECT ISNULL(SUM(BZJE), 0) FROM JTSNDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                db.Sql(sql, JTSNDbillno).Execute();

                db.Commit();
                Msg.Set(MsgType.Success, "执行成功");
            }, e =>
            {
                db.Rollback();
                Msg.Set(MsgType.Error, "执行失败");
            });
            // JTSNDbillno is returned even when the transaction failed; Msg then carries the error
            // text.
            return GenRet.Msg(Msg, JTSNDbillno);
        }

        /// <summary>
        /// Counts headers with djbh whose JS is '1'. An unknown djbh counts 0 and so passes.
        /// </summary>
        private bool VerifyStatusForJS(JObject data)
        {
            string sql = "select count(1) from JTSQD where DJBH = @0 and Isnull(JS,'0')='1'";
            var number = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (number > 0)
            {
                return false;
            }

            return true;
        }

        /// <summary>
        /// Builds a fresh request holding only khdm, asks YSYFService.GetDebtMoney with argument 1,
        /// and converts the dynamic DebtMoney member with GConvert.ToDecimal.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            var DebtMoney = default(decimal);
            var query = new YSYFService();

            var request = RequestWrapper.Instance().SetRequestData("khdm", data["khdm"]);

            dynamic result = query.GetDebtMoney(request, 1);
            DebtMoney = GConvert.ToDecimal(result.DebtMoney);
            return DebtMoney;
        }

        /// <summary>
        /// Takes the next number from BillCodingRuleService, then looks for that DJBH in tableName.
        /// A result of 0 is read as "not used" and yields (true, number); otherwise it yields
        /// (false, message). tableName is formatted into the SQL text, and both callers pass fixed
        /// table names.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            BillCodingRuleService Service = new BillCodingRuleService();
            var newKey = Service.GetNewKey(listID, moduleID, funcID, true);
            var sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var ret = db.Sql(sql, newKey).QuerySingle<int>();
            if(ret == 0)
                return Tuple.Create(true, newKey);
            else
                return Tuple.Create(false, string.Format("单号:{0}重复", newKey));
        }
        /// <summary>
        /// A JZ of 1 stamps JZRQ with today's date on every save. Existing headers return true
        /// without calling the base hook. New headers get a number from function 80304001 for
        /// JTSQD; a duplicate sets Msg and returns false.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            int i = arg.form.Value<int>("JZ");
            if (i == 1)
            {
                arg.form["JZRQ"] = GDateTime.GetDate();
            }
            if (!arg.formIsNew)            
                return true;

            var tp = GetNewKey("002", "803", "80304001", "JTSQD");
            if(!tp.Item1)
            {
                Msg.Set(MsgType.Error, tp.Item2);
                return false;
            }
            arg.form["DJBH"] = tp.Item2;
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// Only inserted lines take DJBH from the form; updated and deleted lines keep the DJBH
        /// they already carry.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if(arg.type == OptType.Insert)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }
    }
}
