/*
 * Serves FTSND bills and their FTSNDMX detail rows through the db, Msg and Logger members
 * inherited from ServiceBase<FTSND>. The read methods join detail rows to product, spec and unit
 * tables and group them per SPDM, adding per-warehouse available stock and customer figures from
 * YSYFService. EditJS first checks the bill's state and stock, then in one transaction builds a
 * PFTHD bill with PFTHDMX rows from it and adds its quantities into the linked FTSQD/FTSQDMX rows.
 * Saving goes through the base Edit pipeline, which these overrides hook to block audited bills,
 * number new ones and mark audits, while other methods set JZ, delete, count prints and copy a
 * bill to many customers. Every new bill number comes from GetNewKey, which refuses a number
 * already present in the target table.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;
using Bralalia.Core;
using Bralalia.Utils;
using Bralalia.Data;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    public class FTSNDService : ServiceBase<FTSND>
    {
        /// <summary>
        /// Builds one OrderFirst per product group of bill request["djbh"], each holding its spec
        /// rows and the SFZ and XYJE that YSYFService.GetXyxx returns for customer request["dm1"].
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            List<OrderFirst> ff_arrOrderFirst = new List<OrderFirst>();
            // The inner joins drop any detail row whose product, GG1DM, GG2DM or unit has no
            // match. DifferenceSL treats a null SL_2 as 0, so SL 10 with SL_2 null gives 10.
            string ll_sql = "select FTSNDMX.DJBH, FTSNDMX.MXBH, Isnull(FTSNDMX.HH,0) as HH,FTSNDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM, DANWEI.DWMC,\r\n                        FTSNDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, FTSNDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,\r\n                        FTSNDMX.BYZD12, FTSNDMX.CKJ, FTSNDMX.ZK, FTSNDMX.DJ, FTSNDMX.SL, isnull(FTSNDMX.SL_1,0) AS SL_1,isnull(FTSNDMX.SL_2,0) AS SL_2, (FTSNDMX.SL - isnull(FTSNDMX.SL_2,0)) as DifferenceSL, FTSNDMX.JE,\r\n                        FTSNDMX.BZ,isnull(FTSNDMX.BYZD1,0) as BYZD1 from FTSNDMX WITH (NOLOCK)\r\n                        INNER JOIN SHANGPIN ON FTSNDMX.SPDM = SHANGPIN.SPDM \r\n                        INNER JOIN dbo.GuiGe1 ON FTSNDMX.GG1DM = dbo.GuiGe1.GGDM \r\n                        INNER JOIN dbo.GuiGe2 ON FTSNDMX.GG2DM = dbo.GuiGe2.GGDM \r\n                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM \r\n                        WHERE FTSNDMX.DJBH = @0 \r\n                        Order By FTSNDMX.HH,FTSNDMX.SPDM,FTSNDMX.GG1DM,FTSNDMX.GG2DM";
            List<OrderDetails> m_ArrList = db.Sql(ll_sql, request["djbh"]).QueryMany<OrderDetails>();

            // The header's DM2 is used below as the CKDM of the stock table.
            ll_sql = "SELECT DM2 FROM FTSND WITH (NOLOCK) WHERE DJBH = @0";
            String ls_ckDm = db.Sql(ll_sql, request["djbh"]).QuerySingle<String>();
            foreach (OrderDetails details in m_ArrList)
            {
                // Runs one query per detail row; AvailableSL is stock SL minus SL_1 for that SPDM,
                // GG1DM and GG2DM in warehouse DM2, e.g. 12 - 5 = 7.
                ll_sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";                
                    details.AvailableSL = db.Sql(ll_sql, details.SPDM, details.GG1DM, details.GG2DM, ls_ckDm).QuerySingle<decimal>();
               
            }

            // The key also holds SPMC, DWMC and ZJF; SL and JE are summed per group, so two rows
            // of one product with SL 3 and 5 give SL 8.
            var ff_query =
                from details in m_ArrList
                group details by new { details.SPDM, details.SPMC, details.DWMC, details.ZJF } into grouping
                select new
                {
                    SPDM = grouping.Key.SPDM,
                    SPMC = grouping.Key.SPMC,
                    ZJF = grouping.Key.ZJF,
                    DWMC = grouping.Key.DWMC,
                    SL = grouping.Sum(details => details.SL),
                    JE = grouping.Sum(details => details.JE), 
                };
            // Fetched once, outside the loop; the same SFZ and XYJE are copied onto every entry.
            YSYFService service = new YSYFService();
            var sfz = service.GetXyxx(request["dm1"]);
            foreach (var row in ff_query)
            {
                OrderFirst goods1 = new OrderFirst() { SPDM = row.SPDM, SPMC = row.SPMC, DWMC = row.DWMC, SL = row.SL, JE = row.JE, ZJF = row.ZJF};
                // Details are picked by SPDM alone from the full list and resorted by GG1DM then
                // GG2DM, replacing the SQL's HH order within a product.
                goods1.Details = m_ArrList.Where(details=>details.SPDM.Equals(row.SPDM)).OrderBy(details => details.GG1DM).ThenBy(details => details.GG2DM).ToList();
                goods1.SFZ = sfz.SFZ;
                goods1.XYJE = sfz.XYJE;
                ff_arrOrderFirst.Add(goods1);
            }
            

            return ff_arrOrderFirst;
        }

        /// <summary>
        /// Returns per-product quantity totals for bill request["djbh"] as untyped rows. SL_3N is
        /// SL - SL_3, SL_1N is SL - SL_3 - SL_1 and SL_2N is SL - SL_3 - SL_2, nulls counted as 0;
        /// SL 10, SL_3 2, SL_1 3 give SL_3N 8 and SL_1N 5. HH is in the GROUP BY, so a product on
        /// two HH lines comes back as two rows.
        /// </summary>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            string ll_sql = "select FTSNDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,\r\n                        SUM(FTSNDMX.SL) AS SL, SUM(FTSNDMX.SL - ISNULL(FTSNDMX.SL_3, 0)) AS SL_3N,\r\n                        SUM(ISNULL(FTSNDMX.SL_3, 0)) AS SL_3, SUM(FTSNDMX.SL_1) AS SL_1,\r\n                        SUM(FTSNDMX.SL - ISNULL(FTSNDMX.SL_3, 0) - ISNULL(FTSNDMX.SL_1, 0)) AS SL_1N,\r\n                        SUM(FTSNDMX.SL_2) AS SL_2,\r\n                        SUM(FTSNDMX.SL - ISNULL(FTSNDMX.SL_3, 0) - ISNULL(FTSNDMX.SL_2, 0)) AS SL_2N \r\n                        from FTSNDMX WITH (NOLOCK) \r\n                        INNER JOIN SHANGPIN ON FTSNDMX.SPDM = SHANGPIN.SPDM \r\n                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM \r\n                        WHERE FTSNDMX.DJBH = @0 \r\n                        GROUP BY FTSNDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, FTSNDMX.HH \r\n                        ORDER BY HH";
            List<object> result = db.Sql(ll_sql, request["djbh"]).QueryMany<object>();
            return result;
        }

        /// <summary>
        /// Creates a PFTHD bill from FTSND bill data["djbh"]. Every check and the new number happen
        /// before any write, so a failed check returns an error result and changes nothing; the
        /// writes then run in one transaction.
        /// </summary>
        public object EditJS(JObject data)
        {
            // 1 means JS is already '1'; 2 means a PFTHD row already carries this bill in BYZD3.
            int state = VerifyStatusForJS(data);
            if(state == 1)return GenRet.Error("对不起,该单据已执行不能重复操作", "");
            if(state == 2)return GenRet.Error("对不起,该单据已执行且相关单据未被验收", "");

            // Type 1 makes the stock check read the lowercase djbh, ckdm and rq keys of data.
            var result_KC = VerifyStatusForKC(data,1);
            if(!result_KC.Item1)return GenRet.Error("对不起,负库存不允许执行", result_KC.Item2);

            String djbh = data.Value<string>("djbh");
            String khdm = data.Value<string>("khdm");
            String ckdm = data.Value<string>("ckdm");
            int genType = data.Value<int>("gentype");
            String username = data.Value<string>("username");
            // spArr is read as a list of SPDM strings; only those products get detail rows.
            dynamic spList = data.Value<dynamic>("spArr");

            // The number is generated and duplicate-checked in PFTHD before the transaction opens.
            var res = GetNewKey("004", "805", "80503003", "PFTHD");
            if (!res.Item1)
                return GenRet.Error(res.Item2, "");

            String pfthdBillNo = res.Item2;

            RequestWrapper request = RequestWrapper.Instance()
                .SetRequestData("khdm", khdm);
            // The customer's debt is stored in the new header's JE_2.
            decimal debtMoney = GetDebtMoney(request);

            Logger("批发退货通知单执行", () =>
            {
                // Everything up to Commit is one transaction; the error callback rolls it back.
                db.UseTransaction(true);

                // The header copies FTSND fields, keeps the source DJBH in BYZD3, which
                // VerifyStatusForJS and VerifyStatusForEXEIST look for, and starts its totals at 0
                // until they are recomputed.
                String sql = @"INSERT INTO PFTHD(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, BYZD3, SL, JE, BZJE, YS, JZ, JS, SP, YXRQ, LL, JE_2, JE_3, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                            SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, DJBH AS BYZD3, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @2 AS JE_2, IsNull(JE_3,0) AS JE_3, FPLX, ZSR, LLR, @3 AS ZDR, @4 AS RQ_4, BZ FROM dbo.FTSND WHERE DJBH = @5";
                db.Sql(sql, pfthdBillNo, GDateTime.GetDate(), debtMoney, username, GDateTime.GetDate(), djbh).Execute();

                // genType 0 writes the header alone, and the total update below is skipped, so its
                // totals stay 0.
                if (genType == 0)
                {
                }
                else if(genType == 1)
                {
                    // Each SPDM copies every FTSNDMX row of that product in the bill; mode 1 puts
                    // SL into both SL and SL_1 with JE = SL * DJ and BZJE = SL * CKJ.
                    foreach (var sp in spList)
                    {
                        String spdm = (string)sp;
                        sql = @"INSERT INTO PFTHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, IsNull(SL, 0) AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, (IsNull(SL, 0) * DJ) AS JE, (IsNull(SL, 0) * CKJ) AS BZJE, BZ FROM FTSNDMX WHERE DJBH = @1 AND SPDM = @2";
                        db.Sql(sql, pfthdBillNo, djbh, spdm).Execute();
                    }
                }else if(genType == 2)
                {
                    // Mode 2 puts the quantity only in SL_1 and leaves SL, JE and BZJE at 0.
                    foreach (var sp in spList)
                    {
                        String spdm = (string)sp;
                        sql = @"INSERT INTO PFTHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM FTSNDMX WHERE DJBH = @1 AND SPDM = @2";
                        db.Sql(sql, pfthdBillNo, djbh, spdm).Execute();
                    }
                }else if(genType == 3)
                {
                    // Mode 3 inserts zeroed rows first; the update below fills them from warehouse
                    // stock.
                    foreach (var sp in spList)
                    {
                        String spdm = (string)sp;
                        sql = @"INSERT INTO PFTHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, 0 AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM FTSNDMX WHERE DJBH = @1 AND SPDM = @2";
                        db.Sql(sql, pfthdBillNo, djbh, spdm).Execute();
                    }

                    // Only rows whose stock SL in warehouse ckdm is above 0 are filled; the rest
                    // stay 0. Stock SL 4 with DJ 12.5 gives JE 50.
                    sql = @"UPDATE PFTHDMX SET SL = ISNULL(B.SL, 0), BZJE = ISNULL(B.SL, 0) * CKJ, JE = ISNULL(B.SL, 0) * DJ
                            FROM PFTHDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                            WHERE A.DJBH = @0 AND B.CKDM = @1 AND ISNULL(B.SL, 0) > 0 ";
                    db.Sql(sql, pfthdBillNo,ckdm).Execute();
                }

                // Header totals are the sums of the new detail rows; a bill with no detail rows
                // gets null sums.
                sql = @"UPDATE PFTHD SET SL=(SELECT SUM(ISNULL(SL, 0)) FROM PFTHDMX WHERE DJBH = @0),
                         SL_1=(SELECT SUM(ISNULL(SL_1, 0)) FROM PFTHDMX WHERE DJBH = @0),
                         SL_2=(SELECT SUM(ISNULL(SL_2, 0)) FROM PFTHDMX WHERE DJBH = @0),
                         JE=(SELECT SUM(ISNULL(JE, 0)) FROM PFTHDMX WHERE DJBH = @0),
                         BZJE=(SELECT SUM(ISNULL(BZJE, 0)) FROM PFTHDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                if (genType != 0)
                {
                    db.Sql(sql, pfthdBillNo).Execute();
                }

                // 如果有字段YSJE则赋值
                sql = "SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[PFTHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE'";
                var exits = db.Sql(sql).QuerySingle<Int32>();
                if (exits > 0)
                {
                    // Runs after the totals update, so YSJE takes the recomputed JE.
                    sql = "UPDATE PFTHD set YSJE = JE WHERE DJBH = @0";
                    db.Sql(sql, pfthdBillNo).Execute();
                }


                // Adds each FTSNDMX quantity to the SL_1 of the FTSQDMX row with the same SPDM,
                // GG1DM and GG2DM on the bill named in FTSND.LXDJ. A second run for the same bill
                // is stopped earlier by VerifyStatusForJS finding the PFTHD row whose BYZD3 is
                // this bill.
                sql = "update FTSQDMX  set SL_1 = SD.SL + DD.SL_1  from FTSND as SM, FTSNDMX as SD, FTSQD as DM, FTSQDMX as DD  where SM.DJBH = @0 and SM.DJBH = SD.DJBH and SM.LXDJ = DM.DJBH and DM.DJBH = DD.DJBH and SD.SPDM = DD.SPDM and SD.GG1DM = DD.GG1DM and SD.GG2DM = DD.GG2DM";
                db.Sql(sql, djbh).Execute();



                // Likewise adds the header SL to FTSQD.SL_1, counting nulls as 0.
                sql = " update FTSQD  set SL_1 = isnull(SM.SL, 0)+isnull(DM.SL_1, 0)  from FTSND as SM, FTSQD as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH ";
                db.Sql(sql, djbh).Execute();

                db.Commit();

                Msg.Set(MsgType.Normal, "执行成功");
            }, (Exception e) =>
            {
                db.Rollback();
                Msg.Set(MsgType.Exception, "执行失败");
            });
            
            // Returned whether the transaction committed or rolled back; Msg tells which.
            return GenRet.Msg(Msg, pfthdBillNo);
        }

        /// <summary>
        /// Sets JZ, JZR and JZRQ from data["form"], then updates the matching work item and adds a
        /// message in the system database. Refuses when JZ is already '1'. Only the FTSND row count
        /// is returned.
        /// </summary>
        public object Update(JObject data)
        {

            bool state = VerifyStatusForJZ(data);
            if (!state) return GenRet.Error("对不起,该单据已记账不能重复操作","");

            int count = 0;
            String djbh = data["form"].Value<string>("DJBH");
            String jz = data["form"].Value<string>("JZ");
            String jzr = data["form"].Value<string>("JZR");
            String jzrq = data["form"].Value<string>("JZRQ");

            // Insert index 3 in title and index 7 in vPrimaryKey both fall just after '[', so the
            // bill number lands between the brackets.
            String title = "单据[]待执行";
            String vPrimaryKey = "000-单据[]待执行";

            String sql = @"UPDATE FTSND SET JZ = @0, JZR = @1, JZRQ = @2 WHERE DJBH = @3";
            count = db.Sql(sql, jz, jzr, jzrq, djbh).Execute();

            sql = @"UPDATE [BS3000+_SYSTEM].dbo.SM_Work SET vWorkID = @0, iWorkKind = @1, iStatus = @2, vDispatcher = @3, dtSendDate = @4 WHERE vActID = @5 AND vFuncID = @6 AND vBillID = @7";
            // The work item is found by activity "000", function "80503003" and the bill number.
            db.Sql(sql, "8050300205", 2, 0, jzr, DateTime.Now, "000", "80503003", djbh).Execute();

            sql = @"select MAX(iListID) from [BS3000+_SYSTEM].dbo.SM_Message";
            // The message id is the current maximum plus 1.
            int iListId = db.Sql(sql).QuerySingle<int>();

            sql = @"INSERT INTO [BS3000+_SYSTEM].dbo.SM_Message (iListID,iMsgKind, vSubject, vContext, dtDate, vDispatcher, vAccepter) VALUES(@0,@1, @2, @3, @4, @5, @6)";
            db.Sql(sql, iListId + 1, "1", title.Insert(3, djbh), vPrimaryKey.Insert(7, djbh), DateTime.Now, jzr, "---").Execute();

            return count;

           
        }

        /// <summary>
        /// Deletes the detail rows and then the header of data["djbh"] in one batch inside Logger;
        /// result is the value Execute returns.
        /// </summary>
        public int EditDelete(JObject data)
        {
            int result = 0;
            Logger("批发通知单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                string sql = @"delete from FTSNDMX where djbh=@0;delete from FTSND where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Runs before the base class saves the header. It stops the save when YS is already '1',
        /// and when YSR is given it sets YS to "0" and today's YSRQ; OnAfterEdit then sets YS to
        /// '1'. An existing bill returns true here without reaching base.OnBeforEditMaster.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            bool verifyRet = VerifyStatus(arg);
            if (!verifyRet)
                return false;

            string ysr = arg.form.Value<string>("YSR");
            if (!string.IsNullOrEmpty(ysr))
            {
                arg.form["YS"] = "0";
                arg.form["YSRQ"] = GDateTime.GetDate();
            }

            if (!arg.formIsNew)
                return true;

            // Only new bills get a number; a duplicate fails the save with the message from
            // GetNewKey.
            var res = GetNewKey("004", "805", "80503002", "FTSND");
            if (!res.Item1)
            {
                Msg.Set(MsgType.Exception, res.Item2);
                return false;
            }
            arg.form["DJBH"] = res.Item2;

            return base.OnBeforEditMaster(arg);
        }
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // Added detail rows take the form's DJBH, so new rows follow the header's number.
            if (arg.type == OptType.Add)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }

            return base.OnBeforEditDetail(arg);
        }
        /// <summary>
        /// After the save, a form with YSR marks the bill audited through EditAudit.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            string ysr = arg.form.Value<string>("YSR");
            if (string.IsNullOrEmpty(ysr))
                return;

            EditAudit(arg);
        }

        /// <summary>
        /// Saves a bill with its detail rows from data["form"] and its row list. An audit (YS 1)
        /// first needs the stock check to pass, and every save needs DM1 to exist in KeHu.
        /// </summary>
        public object Edit(JObject data)
        {
            int ys = data["form"].Value<int>("YS");
            // 审核的时候判断一次当前是否有负库存
            if(ys == 1)
            {
                // Type 0 makes the check read DJBH, DM2 and RQ from data["form"].
                var result_KC = VerifyStatusForKC(data,0);
                if(!result_KC.Item1) return GenRet.Error("对不起,负库存不允许审核", result_KC.Item2);
            }

            bool ret = VerifyKehu(data);
            if (!ret) return GenRet.Error("对不起,客户不存在", null);

            // The master row is matched by DJBH; BillType and EXEIST are left out of the save.
            string mSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>FTSND</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType,EXEIST'></columns>
                         </settings>";
            // Detail rows are matched by DJBH and MXBH; the display-only names and codes from
            // GetDetails are left out.
            string dSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>FTSNDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            RequestWrapper mRequest = RequestWrapper.Instance()
                .LoadSettingXmlString(mSetting);
            RequestWrapper dRequest = RequestWrapper.Instance()
                .LoadSettingXmlString(dSetting);
            // The returned count is not used; the reply carries Msg and the DJBH found in
            // data["form"].
            int count = Edit(mRequest, dRequest, data);
            var result = new
            {
                DJBH = data["form"].Value<string>("DJBH")
            };
            return GenRet.Msg(Msg, result);
        }

        /// <summary>
        /// Adds data["count"] to BYZD8 of bill data["djbh"] inside Logger.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int result = 0;
            Logger("商品进货通知单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                string sql = "update FTSND set BYZD8 = BYZD8 + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Sets YS to '1' and always reports success.
        /// </summary>
        private Tuple<bool, string> EditAudit(EditEventArgs arg)
        {
            string sql = "update FTSND set YS='1' where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();
            return Tuple.Create<bool, string>(true, "");
        }

        private bool VerifyStatus(EditEventArgs arg)
        {
            // A null YS counts as '0', so only bills audited with '1' are refused.
            string sql = "select count(1) from FTSND where DJBH = @0 and Isnull(YS,'0')='1'";
            int count = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.Exception, "对不起,该单据已审核不能重复操作");
                return false;
            }

            return true;
        }
        private bool VerifyKehu(JObject data)
        {
            // True when the form's DM1 exists as a KHDM.
            string sql = "select count(1) from KeHu where KHDM = @0";
            int count = db.Sql(sql, data["form"].Value<string>("DM1")).QuerySingle<int>();
            if (count == 0)
            {
                return false;
            }
            return true;
        }
        private bool VerifyStatusForJZ(JObject data)
        {
            // True while JZ, null counted as '0', is not '1'.
            string sql = "select count(1) from FTSND where DJBH = @0 and Isnull(JZ,'0')='1'";
            int count = db.Sql(sql, data["form"].Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                return false;
            }
            return true;
        }

        // 是否执行过
        private int VerifyStatusForJS(JObject data)
        {
            // Checks JS first, so a bill with JS '1' returns 1 even when a PFTHD row also exists.
            string sql = "select count(1) from FTSND where DJBH = @0 and Isnull(JS,'0')='1'";
            int count = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if(count > 0)
            {
                return 1;
            }
            sql = "select count(1) from PFTHD where BYZD3 = @0";
            count = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if(count > 0)
            {
                return 2;
            }
            return 0;
        }

        // 执行状况字段是否执行
        public string VerifyStatusForEXEIST(string djbh)
        {
            // "1" once any PFTHD row holds djbh in BYZD3, the same test as the second query of
            // VerifyStatusForJS.
            string sql = "select count(1) from PFTHD where BYZD3 = @0";
            int count = db.Sql(sql, djbh).QuerySingle<int>();
            if (count > 0)
            {
                return "1";
            }
            return "0";
        }
        
        // 是否有负库存
        private Tuple<bool,List<Object>> VerifyStatusForKC(JObject data, int type)
        {
            // Type 1 reads lowercase keys and BINT5, and type 0 reads form keys and BINT4. The
            // check passes when that setting is 0, or when it is 1, the warehouse BYZD8 is 1,
            // FLAG18 is above 0 and Pro_StorAlarm returns no rows. Any other case fails, with the
            // SPDM of each row the procedure returned; a setting of 1 with warehouse BYZD8 0 fails
            // with an empty list.
            string sql = "select BINT5 from ZXMAIN where ID = '5'";//允许负库存
            String djbh = data.Value<string>("djbh");
            String ckdm = data.Value<string>("ckdm");
            String rq = data.Value<string>("rq");
            if(type == 0)
            {
                sql = "select BINT4 from ZXMAIN where ID = '5'";//允许负库存
                djbh = data["form"].Value<string>("DJBH");
                ckdm = data["form"].Value<string>("DM2");
                rq = data["form"].Value<string>("RQ");
            }
            int IsNegative = db.Sql(sql).QuerySingle<int>();
            sql = "select BYZD8 from CangKu where CKDM = @0";
            int IsCansell = db.Sql(sql, ckdm).QuerySingle<int>();
            sql = "select FLAG18 from ZXMAIN where ID = '5'";//库存监控
            int IsStorMon = db.Sql(sql).QuerySingle<int>();

            sql = "EXEC Pro_StorAlarm @0,@1,@2,@3,@4,@5,@6";
            // The procedure gets the table name, bill, warehouse, date, IsStorMon and two fixed
            // "1" values; each row it returns must have an SPDM, read below.
            List<Object> resultList = db.Sql(sql,"FTSNDMX",djbh,ckdm,rq,"1",IsStorMon,"1").QueryMany<object>();
            List<Object> resultListAllObject = new List<Object>();
            if ((IsNegative == 1) && (IsCansell == 1) && (IsStorMon>0) && (resultList.Count==0))
            {
                return Tuple.Create<bool, List<Object>>(true, resultListAllObject);
            }
            else if (IsNegative == 0)
            {
                return Tuple.Create<bool, List<Object>>(true, resultListAllObject);
            }
            else
            {
                // 有负库存,返回负库存的信息
                if(resultList.Count>0)
                {
                    foreach (dynamic item in resultList)
                    {
                        var itemMsg = item.SPDM.ToString();
                        resultListAllObject.Add(new { SPDM = itemMsg });
                    }
                }
                return Tuple.Create<bool, List<Object>>(false, resultListAllObject);
            }
        }

        /// <summary>
        /// Asks YSYFService.GetDebtMoney, mode 1, for customer data["khdm"] and converts its
        /// DebtMoney through GConvert.ToDecimal.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            decimal DebtMoney = 0;

            var service = new YSYFService();
            RequestWrapper request = RequestWrapper.Instance()
                .SetRequestData("khdm", data["khdm"]);
            dynamic ret = service.GetDebtMoney(request, 1);
            DebtMoney = GConvert.ToDecimal(ret.DebtMoney);

            return DebtMoney;
        }

        /// <summary>
        /// Gets the next number for the given list, module and function ids from
        /// BillCodingRuleService, and returns it only if tableName has no row with that DJBH;
        /// otherwise it returns false and a message naming the number.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var service = new BillCodingRuleService();
            string billBH = service.GetNewKey(listID, moduleID, funcID, true);

            // The table name is formatted into the SQL; the callers here pass only FTSND or PFTHD.
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var ret = db.Sql(sql, billBH).QuerySingle<int>();
            if (ret == 0)
                return Tuple.Create<bool, string>(true, billBH);
            else
                return Tuple.Create<bool, string>(false, string.Format("单号:{0}重复", billBH));

        }
        /// <summary>
        /// Copies bill data["DJBH"] once for each khArr entry, all in one transaction. Returns 1
        /// only after the commit; a duplicate number rolls back every copy made so far and leaves
        /// 0.
        /// </summary>
        public int EditBatchCopy(JObject data)
        {
            int result = 0;
            var list = data["khArr"];
            string ydjh = data.Value<string>("DJBH");
            Logger("批量复制", () =>
            {
                string sql = "";
                db.UseTransaction(true);
                foreach (var item in list.Children())
                {
                    var keyRet = GetNewKey("004", "805", "80503002", "FTSND");
                    if (!keyRet.Item1)
                    {
                        db.Rollback();
                        Msg.Set(MsgType.Exception, keyRet.Item2);
                        return;
                    }

                    string djbh = keyRet.Item2;
                    string khdm = item.Value<string>("KHDM");

                    // The copy takes the entry's KHDM as DM1, today as RQ and RQ_4, and resets YS,
                    // JZ, JS, SH, SP and LL to '0'.
                    sql = "INSERT INTO dbo.FTSND (DJBH, RQ, FPLX, LYLX, DAYS, DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, YS, JZ, JS, SH, SP, LL, LLR, ZS ,ZSR, ZDR, RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12, BYZD13, BZ) SELECT @0 AS DJBH, @1 AS RQ, FPLX, LYLX, DAYS, @2 AS DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, '0' AS YS, '0' AS JZ, '0' AS JS, '0' AS SH, '0' AS SP, '0' AS LL, LLR, ZS, ZSR, ZDR, @1 AS RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12 ,BYZD13, BZ FROM FTSND WHERE DJBH = @3";
                    db.Sql(sql, djbh, GDateTime.GetDate(), khdm, ydjh).Execute();
                    // Copies every detail row unchanged apart from DJBH.
                    sql = "INSERT INTO DBO.FTSNDMX (DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13) SELECT @0 AS DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13 FROM FTSNDMX WHERE DJBH = @1";
                    db.Sql(sql, djbh, ydjh).Execute();
                    // Header totals are recomputed from the copied rows; with no rows the grouped
                    // subquery is empty, so the copied totals stay.
                    sql = "UPDATE FTSND SET SL = B.SL, JE = B.JE, BZJE = B.BZJE FROM FTSND A , (SELECT DJBH, SUM(SL) AS SL, SUM(JE) AS JE, SUM(BZJE) AS BZJE FROM FTSNDMX WHERE DJBH = @0 GROUP BY DJBH) AS B WHERE A.DJBH = B.DJBH";
                    db.Sql(sql, djbh).Execute();
                }
                db.Commit();
                result = 1;
            }, e => db.Rollback());

            return result;

        }
    }

}
