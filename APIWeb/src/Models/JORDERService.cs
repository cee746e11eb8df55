/*
 * Reads, deletes, edits and executes JORDER orders and their JORDERMX detail rows. Reads go
 * straight to SQL through db: GetDetails returns detail rows nested under per-product totals, and
 * GetDetailsByGoods returns flat per-product sums. Writes run inside Logger callbacks and report
 * their outcome through the shared Msg. EditJS checks the JS flag, reads the order's DM1 and DM4,
 * fetches a balance from YSYFService and a new number from BillCodingRuleService, then builds a
 * JSEND header with JSENDMX rows in one transaction. The OnBefor overrides hook into the base
 * Edit: a new order gets its DJBH there, and new detail rows copy the form's DJBH.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Mvc;
using Bralalia;
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Data;

namespace API.Web.Models
{
    public class JORDERService : ServiceBase<JORDER>
    {

        // 商品进货订单查询
        /*
         *  采用分组的形式进行数据的归类
         */
        public object GetDetails(RequestWrapper request)
        {
            // One OrderFirst per distinct SPDM/SPMC/ZJF, each carrying that product's detail rows.
            List<OrderFirst> rtn = new List<OrderFirst>();
            // The inner joins drop any detail row whose SPDM, GG1DM or GG2DM has no match in
            // SHANGPIN, GuiGe1 or GuiGe2. The derived columns are remainders, for example SL 10,
            // SL_3 2 and SL_1 3 give SL_3N 8 and SL_1N 5. A NULL SL_3, SL_1 or SL_2 counts as 0 in
            // these remainders.
            string sql = @"select JORDERMX.DJBH, JORDERMX.MXBH, Isnull(JORDERMX.HH,0) as HH,JORDERMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        JORDERMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, JORDERMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        JORDERMX.BYZD12, JORDERMX.CKJ, JORDERMX.ZK, JORDERMX.DJ, 
                        SL-isnull(SL_3, 0) as SL_3N, JORDERMX.SL, JORDERMX.SL_3, JORDERMX.SL_1, SL-isnull(SL_3, 0)-isnull(SL_1, 0) as SL_1N, JORDERMX.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N,
                        JORDERMX.JE,JORDERMX.BZJE,
                        JORDERMX.BZ,isnull(JORDERMX.BYZD1,0) as BYZD1 from JORDERMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON JORDERMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON JORDERMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON JORDERMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE JORDERMX.DJBH = @0 
                        Order By JORDERMX.HH,JORDERMX.SPDM,JORDERMX.GG1DM,JORDERMX.GG2DM";
            List<OrderDetails> detailList = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            sql = "SELECT DM2 FROM JORDER WITH (NOLOCK) WHERE DJBH = @0";
            // The order's DM2 is used as the CKDM for every stock lookup below.
            string ckdm = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            foreach (OrderDetails item in detailList)
            {
                // One query per detail row; available stock is SPKCB.SL minus SL_1 for that
                // SPDM/GG1DM/GG2DM in the order's CKDM, e.g. 12 and 4 give 8.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = db.Sql(sql, item.SPDM, item.GG1DM, item.GG2DM, ckdm).QuerySingle<decimal>();
            }

            // This query runs lazily and is enumerated once by the loop below. Groups come out in
            // the order each key first appears, so they follow the HH ordering of the SQL.
            var ret = from d in detailList
                      group d by new { d.SPDM, d.SPMC, d.ZJF } into grouping
                      select new
                      {
                          SPDM = grouping.Key.SPDM,
                          SPMC = grouping.Key.SPMC,
                          ZJF = grouping.Key.ZJF,
                          SL = grouping.Sum(details => details.SL),
                          JE = grouping.Sum(details => details.JE)
                      };
            foreach (var row in ret)
            {
                OrderFirst first = new OrderFirst
                { SPDM = row.SPDM, SPMC = row.SPMC, SL = row.SL, JE = row.JE, ZJF = row.ZJF };
                // Detail rows are matched on SPDM alone and re-sorted by GG1DM then GG2DM,
                // dropping the HH order inside a group.
                first.Details = detailList
                    .Where(details => details.SPDM.Equals(row.SPDM))
                    .OrderBy(details => details.GG1DM)
                    .ThenBy(details => details.GG2DM)
                    .ToList();
                rtn.Add(first);
            }
            return rtn;
        }


        /// <summary>
        /// 删除商品进货单
        /// </summary>
        public int EditDelete(JObject data)
        {
            int num = 0;
            // Both deletes run in one batch, detail rows first, then the header with the same
            // DJBH; num is whatever Execute reports for that batch.
            Logger("商品进货订单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                string sql = "delete from JORDERMX where djbh=@0;delete from JORDER where djbh=@0";
                num = db.Sql(sql, djbh).Execute();
            });
            return num;
        }

        /// <summary>
        /// 修改打印次数 
        /// </summary>
        public int EditPrint(JObject data)
        {
            int num = 0;
            Logger("进货订单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                // Adds count to the stored value, e.g. BYZD8 3 with count 2 becomes 5. In SQL a
                // NULL BYZD8 stays NULL after the addition. num is 0 when no JORDER row has that
                // DJBH.
                string sql = "update JORDER set BYZD8 = BYZD8 + @0 where DJBH = @1";
                num = db.Sql(sql, count, djbh).Execute();
            });
            return num;
        }

        /// <summary>
        /// 修改商品进货单
        /// </summary>
        public object Edit(JObject data)
        {
            // Header settings match the row on DJBH and leave BillType out of the saved columns.
            string editJordersql = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>JORDER</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            // Detail rows are matched on DJBH plus a numeric MXBH. ZJF, SPBM, SPMC, GG1MC and
            // GG2MC are ignored because GetDetails brings them in from SHANGPIN, GuiGe1 and
            // GuiGe2, not from JORDERMX.
            string editDetailssql = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>JORDERMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            var master = RequestWrapper.Instance().LoadSettingXmlString(editJordersql);
            var detalis = RequestWrapper.Instance().LoadSettingXmlString(editDetailssql);
            // The base Edit drives OnBeforEditMaster and OnBeforEditDetail. The caller learns the
            // outcome through Msg, not through num.
            int num = Edit(master, detalis, data);
            var ret = new { DJBH = data["form"].Value<string>("DJBH") };
            return GenRet.Msg(Msg, ret);
        }

        // 商品进货查询--根据商品进行进行分组
        public object GetDetailsByGoods(RequestWrapper request)
        {
            // HH is in the GROUP BY, so one SPDM listed under two HH values gives two rows.
            // Products whose SHANGPIN.DWMC has no DANWEI.DWDM match are dropped by the inner join.
            string sql = @"select JORDERMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(JORDERMX.SL) AS SL, SUM(JORDERMX.SL - ISNULL(JORDERMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(JORDERMX.SL_3, 0)) AS SL_3, SUM(JORDERMX.SL_1) AS SL_1,
                        SUM(JORDERMX.SL - ISNULL(JORDERMX.SL_3, 0) - ISNULL(JORDERMX.SL_1, 0)) AS SL_1N,
                        SUM(JORDERMX.SL_2) AS SL_2,
                        SUM(JORDERMX.SL - ISNULL(JORDERMX.SL_3, 0) - ISNULL(JORDERMX.SL_2, 0)) AS SL_2N 
                        from JORDERMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON JORDERMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE JORDERMX.DJBH = @0 
                        GROUP BY JORDERMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, JORDERMX.HH 
                        ORDER BY HH";
            List<object> ret = db.Sql(sql, request["djbh"]).QueryMany<object>();
            return ret;
        }


        /// <summary>
        /// 采购订单执行
        /// </summary>
        public object EditJS(JObject data)
        {
            // 验证单据状态
            bool valideStatus = VerifyStatusForJS(data);
            // Returns before any number is generated or row written when the order's JS is '1'.
            if(valideStatus == false)  { return GenRet.Error("对不起,该单据已执行不能重复操作",""); }
            string djbh = data.Value<string>("djbh");
            string ckdm = data.Value<string>("ckdm");
            int gentype = data.Value<int>("gentype");
            string username = data.Value<string>("username");

            string sql = "SELECT DM1, DM4 FROM dbo.JORDER WHERE DJBH = @0";
            // DM1 supplies the khdm for the balance lookup, and DM4 supplies the DDDM for the DDLX
            // lookup.
            JORDER jorder = db.Sql(sql, djbh).QuerySingle<JORDER>();

            // 获取供货类型
            sql = "SELECT TOP 1 ISNULL(BYZD1, '000') FROM DDLX WHERE DDDM = @0";
            // ISNULL only covers a NULL BYZD1 on a matching row. The result becomes the new
            // header's DM4.
            string fhlx = db.Sql(sql, jorder.DM4).QuerySingle<string>();

            // 获取供应商的期初借方余额
            RequestWrapper request = RequestWrapper.Instance().SetRequestData("khdm", jorder.DM1);
            // The balance is written into the new header's JE_2 column.
            decimal scqk = GetDebtMoney(request);

            // 生成JSENDBillNO
            var d = GetNewKey("002", "803", "80303002", "JSEND");
            if (!d.Item1) return GenRet.Error(d.Item2, "");
            string JSENDBillNo = d.Item2;

            Logger("采购订单执行", () => {
                // All writes from here to Commit share one transaction. Any exception goes to the
                // second callback, which rolls back and sets an error Msg.
                db.UseTransaction(true);

                // 新增采购订单
                sql = @"INSERT INTO JSEND(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, SL, JE, BZJE, YS, JZ, JS, SP, YXRQ, LL, JE_2, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                        SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, @2 AS DM2, @3 AS DM4, BYZD1, BYZD5, BYZD12, YGDM, DJBH AS LXDJ, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @4 AS JE_2, FPLX, ZSR, LLR, @5 AS ZDR, @6 AS RQ_4, BZ FROM dbo.JORDER WHERE DJBH = @7";
                db.Sql(sql,JSENDBillNo, Bralalia.Utils.GDateTime.GetDate(), ckdm, fhlx, scqk, username, Bralalia.Utils.GDateTime.GetDateTime("yyyy-MM-dd HH:mm:ss"), djbh).Execute();

                // A gentype of 0, or any value outside 1 to 3, inserts no detail rows, so the
                // closing totals update leaves every sum at 0.
                if (gentype == 0)
                {
                    // 无库存操作
                }
                else if (gentype == 1)
                {
                    // 有库存执行
                    // 新增采购订单明细 
                    sql = @"INSERT INTO JSENDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) * CKJ) AS BZJE, BZ
                            FROM JORDERMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_1, 0)) > 0";
                    db.Sql(sql, JSENDBillNo, djbh).Execute();

                    // 需求数量多于库存可执行数量,执行数量=可执行数量
                    sql = @"UPDATE JSENDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM JSENDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                    db.Sql(sql, JSENDBillNo, ckdm).Execute();

                    //  将明细中库存无库存的进行设置为空值
                    sql = @"UPDATE JSENDMX SET SL = 0, BZJE = 0, JE = 0 FROM JSENDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, JSENDBillNo, ckdm).Execute();

                    // 将进货明细中，未知或执行的数量等于0的删除
                    sql = @"DELETE FROM JSENDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, JSENDBillNo).Execute();

                    // 删除进货数量大于可用数量的部分
                    sql = @"DELETE JSENDMX FROM JSENDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM JORDERMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                    db.Sql(sql, djbh, ckdm, JSENDBillNo).Execute();
                }
                else if (gentype == 2)
                {
                    // 生成部分执行
                    // 新增采购订单明细
                    sql = @"INSERT INTO JSENDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) * CKJ) AS BZJE, BZ
                            FROM JORDERMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0) - ISNULL(SL_2, 0)) > 0";
                    db.Sql(sql, JSENDBillNo, djbh).Execute();
                }
                else if (gentype == 3)
                {
                    // 全部执行
                    // 新增采购订单明细
                    sql = @"INSERT INTO JSENDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL, 
                            (ISNULL(SL, 0) - ISNULL(SL_3, 0)) AS SL_1, 0 AS SL_2, 0 AS SL_3, BYZD12, CKJ, ZK, DJ, 
                            ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * DJ) AS JE, ((ISNULL(SL, 0) - ISNULL(SL_3, 0)) * CKJ) AS BZJE, BZ
                            FROM JORDERMX WHERE DJBH = @1 AND (ISNULL(SL, 0) - ISNULL(SL_3, 0)) > 0";
                    db.Sql(sql, JSENDBillNo, djbh).Execute();


                    // 需求数量多于库存可执行数量,执行数量=可执行数量  
                    sql = @"UPDATE JSENDMX SET SL = ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0),
                             BZJE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * CKJ,
                             JE = (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) * DJ FROM JSENDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                             WHERE A.DJBH = @0 AND B.CKDM = @1 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) > 0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) < ISNULL(A.SL,0)";
                    db.Sql(sql, JSENDBillNo, ckdm).Execute();


                    // 将明细中库存无库存的进行设置为空值
                    sql = @"UPDATE JSENDMX SET SL = 0, BZJE = 0, JE = 0 FROM JSENDMX AS A LEFT JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND B.CKDM = @1 WHERE A.DJBH = @0 AND (ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0) + ISNULL(B.SL_2, 0)) <= 0";
                    db.Sql(sql, JSENDBillNo, ckdm).Execute();

                    // 将进货明细中，未知或执行的数量等于0的删除
                    sql = @"DELETE FROM JSENDMX WHERE DJBH = @0 AND ISNULL(SL, 0) = 0";
                    db.Sql(sql, JSENDBillNo).Execute();

                    // 删除进货数量大于可用数量的部分
                    sql = @"DELETE JSENDMX FROM JSENDMX C INNER JOIN 
                            (
                                SELECT A.SPDM, A.GG1DM, A.GG2DM,(ISNULL(B.SL, 0) - ISNULL(B.SL_1, 0)+ ISNULL(B.SL_2, 0)) AS SL_KC,(ISNULL(A.SL, 0) - ISNULL(A.SL_3, 0)- ISNULL(A.SL_2, 0)) AS SL_WW 
                                FROM JORDERMX AS A, SPKCB B WHERE  A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM AND A.DJBH = @0 AND B.CKDM = @1 
                            ) D ON C.SPDM = D.SPDM AND C.GG1DM = D.GG1DM AND C.GG2DM = D.GG2DM AND D.SL_KC > 0 AND SL_WW = 0 
                            WHERE C.DJBH = @2";
                    db.Sql(sql, djbh, ckdm, JSENDBillNo).Execute();
                }
                //  新增进货单后  统计进货单的各种金额
                sql = @"UPDATE JSEND SET SL=(SELECT ISNULL(SUM(SL), 0) FROM JSENDMX WHERE DJBH = @0),
                         SL_1=(SELECT ISNULL(SUM(SL_1), 0) FROM JSENDMX WHERE DJBH = @0),
                         SL_2=(SELECT ISNULL(SUM(SL_2), 0) FROM JSENDMX WHERE DJBH = @0),
                         JE=(SELECT ISNULL(SUM(JE), 0) FROM JSENDMX WHERE DJBH = @0),
                         BZJE=(SELECT ISNULL(SUM(BZJE), 0) FROM JSENDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                db.Sql(sql, JSENDBillNo).Execute();
                db.Commit();
                Msg.Set(0,"执行成功");
            },(Exception e) => {
                db.Rollback();
                Msg.Set(MsgType.Error,"执行失败");
            });
            // The new number is returned on both success and rollback. Msg tells the caller which
            // happened.
            return GenRet.Msg(Msg,JSENDBillNo);
        }

        /// <summary>
        /// 验证状态(JS)
        /// </summary>
        private bool VerifyStatusForJS(JObject data)
        {
            // A NULL JS counts as '0'. Only a value of '1' blocks execution, and a DJBH with no
            // JORDER row passes.
            string sql = @"select count(1) from JORDER where DJBH = @0 and Isnull(JS,'0')='1'";
            int ret = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (ret > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 基本资料期初借方余额
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            decimal scqk = 0.0M;
            YSYFService debtBalanceService = new YSYFService();
            // A fresh wrapper is built so that only khdm is passed to YSYFService.
            RequestWrapper request = RequestWrapper.Instance().SetRequestData("khdm", data["khdm"]);
           
            // The result is read dynamically, so the code needs a DebtMoney member at run time.
            // That member is converted to decimal by GConvert.
            dynamic debtBalance = debtBalanceService.GetDebtMoney(request, 1);
            scqk = Bralalia.Utils.GConvert.ToDecimal(debtBalance.DebtMoney);
            return scqk;
        }

        /// <summary>
        /// 获取新单号并校验是否重复
        /// </summary>
        /// <param name="listID">单据类型</param>
        /// <param name="moduleID">模块编号</param>
        /// <param name="funcID">功能编号</param>
        /// <param name="tableName">表名</param>
        /// <returns>true新单号,false错误信息</returns>
        private Tuple<bool,string> GetNewKey(string listID, string moduleID, string funcID,string tableName)
        {
            // The number comes from BillCodingRuleService with the given codes. The existence
            // check then runs against tableName, so the same helper serves both JORDER and JSEND.
            string billNo = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            string sql = $"select top 1 1 from {tableName} where DJBH = @0";
            int ret = db.Sql(sql, billNo).QuerySingle<int>();
            // A result of 0 is taken to mean no row in tableName already has this DJBH.
            if (ret == 0) return Tuple.Create(true, billNo);
            return Tuple.Create(false, $"单号:{billNo}重复");
        }

        #region  单据对象方法事件

        /// <summary>
        /// Sets JZRQ to today whenever JZ is 1, for new and existing orders alike. An existing
        /// order then returns true without reaching the base hook. A new order gets a fresh DJBH in
        /// JORDER; if that number already exists, the hook sets an error Msg and returns false
        /// before the base hook runs.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            // 当结案字段=1时
            int jz = arg.form.Value<int>("JZ");
            if (jz == 1)
            {
                arg.form["JZRQ"] = Bralalia.Utils.GDateTime.GetDate();
            }
            if (arg.formIsNew == false) return true;
            var v = GetNewKey("002","803","80303001",nameof(JORDER));
            if (!v.Item1)
            {
                Msg.Set(MsgType.Error, v.Item2);
                return false;
            }
            arg.form["DJBH"] = v.Item2;
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// Only new detail rows get the form's DJBH; existing rows keep theirs. For a new order
        /// this is the number OnBeforEditMaster wrote onto the form.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.New)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        #endregion
    }
}
