/*
 * Serves bills kept in PTSND (master) and PTSNDMX (detail lines): it loads a bill's lines grouped
 * per goods code, saves edits through ServiceBase hooks, deletes and counts prints, posts a bill
 * into the workflow tables, executes a bill into a new SDTHD bill, and copies a bill for many
 * customers. A save first runs a stock check. OnBeforEditMaster then blocks audited bills and
 * issues a DJBH for new ones, OnBeforEditDetail copies that DJBH from the form into inserted
 * lines, and OnAfterEdit sets YS once YSR is filled. Edit, EditJS and EditBatchCopy all take new
 * numbers from GetNewKey. EditJS and EditBatchCopy put their writes in a db transaction inside
 * Logger and roll it back in Logger's exception callback.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Bralalia.Utils;
using Bralalia.Core;

namespace API.Web.Models
{
    public class PTSNDService : ServiceBase<PTSND>
    {
        /// <summary>
        /// Returns one OrderFirst per goods code on bill request["djbh"]. Each holds the summed SL
        /// and JE of that code's lines and the lines themselves sorted by GG1DM then GG2DM, plus
        /// the customer's SFZ and XYJE from YSYFService.GetXyxx(request["dm1"]). The lines are
        /// loaded once, given AvailableSL one by one, then grouped in memory.
        /// </summary>
        public Object GetDetails(RequestWrapper request)
        {
            List<OrderFirst> first = new List<OrderFirst>();

            // The inner joins drop any line whose goods, unit or either GG code has no matching
            // row. DifferenceSL is SL minus SL_2, with a null SL_2 taken as 0; for example SL 10
            // with SL_2 null gives 10.
            String sql = @"select PTSNDMX.DJBH, PTSNDMX.MXBH, Isnull(PTSNDMX.HH,0) as HH,PTSNDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM, SHANGPIN.FJSX1 AS PPDM,DANWEI.DWMC,
                        PTSNDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, PTSNDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        PTSNDMX.CKJ, PTSNDMX.ZK, PTSNDMX.DJ, PTSNDMX.SL, isnull(PTSNDMX.SL_1,0) AS SL_1,isnull(PTSNDMX.SL_2,0) AS SL_2, (PTSNDMX.SL - isnull(PTSNDMX.SL_2,0)) as DifferenceSL, PTSNDMX.JE, PTSNDMX.BYZD12,
                        PTSNDMX.BZ,isnull(PTSNDMX.BYZD1,0) as BYZD1 from PTSNDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON PTSNDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON PTSNDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        INNER JOIN dbo.GuiGe2 ON PTSNDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE PTSNDMX.DJBH = @0 
                        Order By PTSNDMX.HH,PTSNDMX.SPDM,PTSNDMX.GG1DM,PTSNDMX.GG2DM";
            List<OrderDetails> data = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            // The master's DM2 serves as the warehouse code (CKDM) in the per-line stock queries
            // below.
            sql = "SELECT DM2 FROM PTSND WITH (NOLOCK) WHERE DJBH = @0";
            String ckdm = db.Sql(sql, request["djbh"]).QuerySingle<String>();

            foreach (OrderDetails details in data)
            {
                // Runs one query per detail line. Available stock is SPKCB.SL minus SL_1 for the
                // same goods and GG codes in that warehouse; for example SL 20 and SL_1 5 give 15.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WHERE SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                details.AvailableSL = db.Sql(sql, details.SPDM, details.GG1DM, details.GG2DM, ckdm).QuerySingle<decimal>();
            }

            // SL and JE are summed per group. For example, two lines with SL 3 and 4 and JE 30 and
            // 40 give SL 7 and JE 70.
            var rows = data.GroupBy(details => new { details.SPDM, details.SPMC, details.DWMC, details.ZJF })
                .Select(grouping =>
                    new
                    {
                        SPDM = grouping.Key.SPDM,
                        SPMC = grouping.Key.SPMC,
                        ZJF = grouping.Key.ZJF,
                        DWMC = grouping.Key.DWMC,
                        SL = grouping.Sum((details) => details.SL),
                        JE = grouping.Sum((details) => details.JE)
                    }
                );

            // The customer lookup runs once, and its SFZ and XYJE are copied into every
            // OrderFirst; they are read through dynamic, so the members are bound only at run
            // time.
            YSYFService ysyf = new YSYFService();
            dynamic ret_custinfo = ysyf.GetXyxx(request["dm1"]);

            foreach (var row in rows)
            {

                OrderFirst od = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    DWMC = row.DWMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };
                // Lines are filtered again from the full list by SPDM alone rather than taken from
                // the grouping, so the anonymous group rows carry only totals.
                od.Details = data.Where(details => details.SPDM.Equals(row.SPDM)).OrderBy(details => details.GG1DM).ThenBy(details => details.GG2DM).ToList();


                od.SFZ = ret_custinfo.SFZ;
                od.XYJE = ret_custinfo.XYJE;

                first.Add(od);
            }
            // A bill with no matching lines yields an empty list, though the customer lookup has
            // still run.
            return first;
        }

        /// <summary>
        /// 批发单删除
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditDelete(JObject data)
        {
            // retValue is set only inside the Logger callback, so it stays 0 unless that callback
            // reaches Execute.
            int retValue = 0;
            //日志
            Logger("批发单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                string sql;
                // Detail rows are removed before the master row in a single two-statement batch,
                // and the method returns whatever Execute reports for that batch.
                sql = "delete from PTSNDMX where djbh=@0;delete from PTSND where djbh=@0";
                retValue = db.Sql(sql, djbh).Execute();
            });
            return retValue;
        }

        /// <summary>
        /// 批发单打印
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditPrint(JObject data)
        {
            int retValue = 0;
            Logger("商店退货通知单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                // count is added to the stored PrintCount; printing 3 copies of a bill at 2 raises
                // it to 5.
                int count = data.Value<int>("count");
                string sql;
                sql = "update PTSND set PrintCount = PrintCount + @0 where DJBH = @1";
                retValue = db.Sql(sql, count, djbh).Execute();
            });
            return retValue;
        }

        /// <summary>
        /// Refuses any edit of a bill already marked YS='1'. A non-empty YSR resets YS to '0' and
        /// stamps YSRQ with today's date, and OnAfterEdit later sets YS to '1'. An existing bill
        /// returns true here without reaching base.OnBeforEditMaster; only a new bill gets a DJBH
        /// from GetNewKey and then goes on to the base hook.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {

            bool success = VerifyStatus(arg);
            if (!success)
                return false;

            string YSR = arg.form.Value<String>("YSR");
            if (!String.IsNullOrEmpty(YSR))
            {
                // Saving with YS '0' keeps the row unaudited until EditAudit runs after the save.
                arg.form["YS"] = "0";
                arg.form["YSRQ"] = GDateTime.GetDate();

            }

            if (!arg.formIsNew)
                return true;
            // The save fails with the duplicate-number message when the generated number already
            // exists in PTSND.
            var ret = GetNewKey("005", "806", "80603002", "PTSND");
            if (ret.Item1 == false)
            {
                Msg.Set(MsgType.Error, ret.Item2);
                return false;
            }
            arg.form["DJBH"] = ret.Item2;

            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// Only inserted lines receive the master's DJBH, and updated lines keep their own. For a
        /// new bill this reads the number that OnBeforEditMaster wrote into arg.form, so that hook
        /// must have run first.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Insert)
            {
                arg.row["DJBH"] = arg.form.Value<String>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Audits after the save only when YSR is non-empty; an empty YSR leaves YS as the master
        /// hook wrote it.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            String YSR = arg.form.Value<String>("YSR");
            if (String.IsNullOrEmpty(YSR))
                return;
            EditAudit(arg);
        }
        /// <summary>
        /// Sets YS='1' on the form's DJBH and returns success whatever number of rows the update
        /// touched.
        /// </summary>
        private Tuple<bool, String> EditAudit(EditEventArgs arg)
        {
            String sql = @"update PTSND set YS='1' where DJBH=@0";
            db.Sql(sql, arg.form.Value<String>("DJBH")).Execute();
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Counts rows of this DJBH whose YS is '1', with a null YS read as '0'. Any match sets an
        /// error message and stops the edit.
        /// </summary>
        private bool VerifyStatus(EditEventArgs arg)
        {
            const String sql = @"select count(1) from PTSND where DJBH = @0 and Isnull(YS,'0')='1'";
            int count = db.Sql(sql, arg.form.Value<String>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.Error, @"对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }
        /// <summary>
        /// 批发单
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public Object Edit(JObject data)
        {
            // Type 0 reads DJBH, DM2 and RQ from data["form"], and it also checks the inserted and
            // updated rows in data["list"]. On failure the reply carries the goods codes that have
            // no stock.
            var verify = VerifyStatusForKC(data, 0);
            if (!verify.Item1)
                return GenRet.Error(@"对不起,负库存不允许保存或审核", verify.Item2);

            // The form settings match the master on DJBH equality and mark BillType as ignored.
            // The list settings match lines on DJBH plus a numeric MXBH and mark the joined
            // display columns ZJF, SPBM, SPMC, GG1MC and GG2MC as ignored.
            string settingForm = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PTSND</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            string settingList = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PTSNDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            RequestWrapper formWrapper = RequestWrapper.Instance().LoadSettingXmlString(settingForm);
            RequestWrapper listWrapper = RequestWrapper.Instance().LoadSettingXmlString(settingList);
            // The reply is built from Msg and the DJBH read back from data["form"], not from
            // base.Edit's int result.
            int ret = base.Edit(formWrapper, listWrapper, data);
            var bn = new { DJBH = data["form"].Value<String>("DJBH") };
            return GenRet.Msg(Msg, bn);
        }

        /// <summary>
        /// Takes the next number from BillCodingRuleService and looks for it in tableName. "top 1
        /// 1" yields 1 when the number exists, and a result of 0 is treated as a free number,
        /// giving (true, number); otherwise it gives (false, duplicate message).
        /// </summary>
        private Tuple<bool, String> GetNewKey(String listID, String moduleID, String funcID, String tableName)
        {
            var billCodingRuleService = new BillCodingRuleService();
            var djbh = billCodingRuleService.GetNewKey(listID, moduleID, funcID, true);

            var sql = $"select top 1 1 from {tableName} where DJBH = @0";
            int ret = db.Sql(sql, djbh).QuerySingle<int>();
            if (ret == 0) return Tuple.Create(true, djbh);
            else return Tuple.Create(false, $"单号:{djbh}重复");
        }

        /// <summary>
        /// Posts a bill. It refuses when JZ is already '1', then writes JZ, JZR and JZRQ from the
        /// form, updates this bill's SM_Work row in the BS3000+_SYSTEM database, and appends an
        /// SM_Message row. It returns the row count of the PTSND update.
        /// </summary>
        public Object Update(JObject data)
        {
            bool verify = VerifyStatusForJZ(data);
            if (!verify)
                return GenRet.Error("对不起,该单据已记账不能重复操作", "");
            int result = 0;
            String DJBH = data["form"].Value<String>("DJBH");
            String JZ = data["form"].Value<String>("JZ");
            String JZR = data["form"].Value<String>("JZR");
            String JZRQ = data["form"].Value<String>("JZRQ");

            // The [] placeholders receive the bill number through string.Insert. Index 3 in MSG
            // and index 7 in MSG1 are both the position just after '[', so DJBH A1 turns MSG1 into
            // 000-单据[A1]待执行.
            String MSG = "单据[]待执行";
            String MSG1 = "000-单据[]待执行";

            String sql = "UPDATE PTSND SET JZ = @0, JZR = @1, JZRQ = @2 WHERE DJBH = @3";
            result = db.Sql(sql, JZ, JZR, JZRQ, DJBH).Execute();

            // The work row is matched on vActID, vFuncID and vBillID. It receives the given
            // vWorkID, kind 2, status 0, the poster as dispatcher and the current time.
            sql = "UPDATE [BS3000+_SYSTEM].dbo.SM_Work SET vWorkID = @0, iWorkKind = @1, iStatus = @2, vDispatcher = @3, dtSendDate = @4 WHERE vActID = @5 AND vFuncID = @6 AND vBillID = @7";
            db.Sql(sql, "8060300205", 2, 0, JZR, DateTime.Now, "000", "80603002", DJBH).Execute();

            // The new message id is the current maximum iListID plus one; a maximum of 41 gives
            // 42.
            sql = "select MAX(iListID) from [BS3000+_SYSTEM].dbo.SM_Message";
            int iListID = db.Sql(sql).QuerySingle<int>();

            sql = "INSERT INTO [BS3000+_SYSTEM].dbo.SM_Message (iListID,iMsgKind, vSubject, vContext, dtDate, vDispatcher, vAccepter) VALUES(@0,@1, @2, @3, @4, @5, @6)";
            db.Sql(sql, iListID + 1, "1", MSG.Insert(3, DJBH), MSG1.Insert(7, DJBH), DateTime.Now, JZR, "---").Execute();

            return result;
        }

        /// <summary>
        /// Returns false when the bill's JZ is '1' (a null JZ counts as '0') and true otherwise.
        /// </summary>
        private bool VerifyStatusForJZ(JObject data)
        {
            const String sql = @"select count(1) from PTSND where DJBH = @0 and Isnull(JZ,'0')='1'";
            int count = db.Sql(sql, data["form"].Value<String>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 通过商品类别查询批发单
        /// 所选商品加载
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public Object GetDetailsByGoods(RequestWrapper request)
        {
            // Sums each goods code's lines in SQL and returns the rows untyped. The N columns are
            // remainders, with nulls taken as 0: SL_3N = SL - SL_3, SL_1N = SL - SL_3 - SL_1,
            // SL_2N = SL - SL_3 - SL_2. For example SL 10, SL_3 2 and SL_1 3 give SL_3N 8 and
            // SL_1N 5. HH is in the GROUP BY, so a code spread over several HH values comes back
            // as several rows.
            var sql =
                    @"select PTSNDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(PTSNDMX.SL) AS SL, SUM(PTSNDMX.SL - ISNULL(PTSNDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(PTSNDMX.SL_3, 0)) AS SL_3, SUM(PTSNDMX.SL_1) AS SL_1,
                        SUM(PTSNDMX.SL - ISNULL(PTSNDMX.SL_3, 0) - ISNULL(PTSNDMX.SL_1, 0)) AS SL_1N,
                        SUM(PTSNDMX.SL_2) AS SL_2,
                        SUM(PTSNDMX.SL - ISNULL(PTSNDMX.SL_3, 0) - ISNULL(PTSNDMX.SL_2, 0)) AS SL_2N 
                        from PTSNDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON PTSNDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE PTSNDMX.DJBH = @0 
                        GROUP BY PTSNDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, PTSNDMX.HH 
                        ORDER BY HH";
            var rets = db.Sql(sql, request["djbh"]).QueryMany<Object>();
            return rets;
        }

        /// <summary>
        /// Executes a bill into a new SDTHD bill. Before the transaction it blocks re-execution,
        /// runs the type 1 stock check with the top-level djbh and ckdm, reserves an SDTHD number
        /// and reads the customer's debt. gentype then decides how SDTHDMX lines are built from the
        /// goods codes in spArr.
        /// </summary>
        public Object EditJS(JObject data)
        {
            // 1 means PTSND.JS is already '1'; 2 means some SDTHD row already names this bill in
            // BYZD3.
            var ret = VerifyStatusForJS(data);
            if (ret == 1)
                return GenRet.Error("对不起,该单据已执行不能重复操作", "");
            else if (ret == 2)
                return GenRet.Error("对不起,该单据已执行且相关单据未被验收", "");

            var verify = VerifyStatusForKC(data, 1);
            if (!verify.Item1)
                return GenRet.Error("对不起,负库存不允许执行", verify.Item2);

            string djbh = data.Value<String>("djbh");
            string khdm = data.Value<String>("khdm");
            string ckdm = data.Value<String>("ckdm");
            int gentype = data.Value<int>("gentype");
            string username = data.Value<String>("username");
            dynamic spList = data.Value<Object>("spArr");

            var newKeyRet = GetNewKey("005", "806", "80603003", "SDTHD");
            if (!newKeyRet.Item1)
                return GenRet.Error(newKeyRet.Item2, "");
            string SDTHDBillNo = newKeyRet.Item2;

            var paramReq = RequestWrapper.Instance().SetRequestData("khdm", khdm);
            // The debt figure becomes JE_2 on the new SDTHD header.
            decimal scqk = GetDebtMoney(paramReq);

            Logger(@"批发销售通知单执行", () =>
            {
                // Every write below shares this transaction. The exception callback rolls it back,
                // so neither the SDTHD rows nor the write-backs survive a failure.
                db.UseTransaction(true);
                String sql;
                //生成配送退货单
                sql = @"INSERT INTO SDTHD(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, BYZD3, SL, JE, BZJE, BYZD8, YS, JZ, JS, SP, YXRQ, LL, JE_2, JE_3, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                            SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, DJBH AS BYZD3, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS BYZD8, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @2 AS JE_2, IsNull(JE_3,0) AS JE_3, FPLX, ZSR, LLR, @3 AS ZDR, @4 AS RQ_4, BZ FROM dbo.PTSND WHERE DJBH = @5";
                // Copies header fields from PTSND and sets BYZD3 to the source DJBH, which is the
                // link VerifyStatusForJS later finds. It zeroes quantities, amounts and status
                // flags, and uses today's date for both RQ and RQ_4.
                db.Sql(sql, SDTHDBillNo, GDateTime.GetDate(), scqk, username, GDateTime.GetDate(), djbh).Execute();

                sql = "select JSXZ from KEHU where KHDM=@0";
                // LL becomes '0' when the customer's JSXZ is positive and '1' when it is zero or
                // negative.
                int JSXZ = db.Sql(sql, khdm).QuerySingle<int>();
                if (JSXZ > 0)
                {
                    sql = "UPDATE SDTHD SET LL = '0' WHERE DJBH = @0";
                    db.Sql(sql, SDTHDBillNo).Execute();
                }
                else
                {
                    sql = "UPDATE SDTHD SET LL = '1' WHERE DJBH = @0";
                    db.Sql(sql, SDTHDBillNo).Execute();
                }

                // gentype 0 adds no lines and also skips the totals update further down.
                if (gentype == 0)
                {
                }
                else if (gentype == 1)
                {
                    // Each spArr element is used as a goods code, and every PTSNDMX line of this
                    // bill with that code is copied.
                    foreach (string spdlJson in spList)
                    {
                        // Type 1 keeps the quantity as both SL and SL_1 and prices it: JE = SL*DJ
                        // and BZJE = SL*CKJ, so SL 4 at DJ 25 gives JE 100.
                        sql = @"INSERT INTO SDTHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, IsNull(SL, 0) AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, (IsNull(SL, 0) * DJ) AS JE, (IsNull(SL, 0) * CKJ) AS BZJE, BZ FROM PTSNDMX WHERE DJBH = @1 AND SPDM = @2";
                        db.Sql(sql, SDTHDBillNo, djbh, spdlJson).Execute();
                    }
                }
                else if (gentype == 2)
                {
                    foreach (string spdlJson in spList)
                    {
                        //生成配送主单明细
                        sql = @"INSERT INTO SDTHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM PTSNDMX WHERE DJBH = @1 AND SPDM = @2";
                        // Type 2 puts the quantity only into SL_1, leaving SL, JE and BZJE at 0.
                        db.Sql(sql, SDTHDBillNo, djbh, spdlJson).Execute();
                    }
                }
                else if (gentype == 3)
                {
                    // Type 3 first inserts the lines with zero quantities, then fills them from
                    // warehouse stock.
                    foreach (string spdlJson in spList)
                    {
                        //生成配送主单明细
                        sql = @"INSERT INTO SDTHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, 0 AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM PTSNDMX WHERE DJBH = @1 AND SPDM = @2";
                        db.Sql(sql, SDTHDBillNo, djbh, spdlJson).Execute();
                    }
                    // Sets SL to the positive SPKCB stock of the matching goods and GG codes in
                    // warehouse ckdm and prices it. Lines without positive stock stay at 0; stock
                    // 6 at DJ 10 gives SL 6 and JE 60.
                    sql = @"UPDATE SDTHDMX SET SL = ISNULL(B.SL, 0), BZJE = ISNULL(B.SL, 0) * CKJ, JE = ISNULL(B.SL, 0) * DJ
                            FROM SDTHDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                            WHERE A.DJBH = @0 AND B.CKDM = @1 AND ISNULL(B.SL, 0) > 0 ";
                    db.Sql(sql, SDTHDBillNo, ckdm).Execute();
                }

                //批发退单汇总
                sql = @"UPDATE SDTHD SET SL=(SELECT SUM(ISNULL(SL, 0)) FROM SDTHDMX WHERE DJBH = @0),
                         SL_1=(SELECT SUM(ISNULL(SL_1, 0)) FROM SDTHDMX WHERE DJBH = @0),
                         SL_2=(SELECT SUM(ISNULL(SL_2, 0)) FROM SDTHDMX WHERE DJBH = @0),
                         JE=(SELECT SUM(ISNULL(JE, 0)) FROM SDTHDMX WHERE DJBH = @0),
                         BZJE=(SELECT SUM(ISNULL(BZJE, 0)) FROM SDTHDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                // Header SL, SL_1, SL_2, JE and BZJE are summed from this bill's SDTHDMX lines.
                // gentype 0 skips this, so its header keeps the zeros from the insert.
                if (gentype != 0)
                {
                    db.Sql(sql, SDTHDBillNo).Execute();
                }

                // Checks syscolumns for a YSJE column on the SDTHD user table, so the same code
                // runs with or without that column. When it exists, YSJE copies JE.
                sql = @"SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SDTHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE'";
                int colist = db.Sql(sql).QuerySingle<int>();
                if (colist > 0)
                {
                    sql = @"UPDATE SDTHD set YSJE = JE WHERE DJBH = @0";
                    db.Sql(sql, SDTHDBillNo).Execute();
                }

                //批发单回写
                sql = @"update PTSQDMX  set SL_1 = SD.SL + DD.SL_1  from PTSND as SM, PTSNDMX as SD, PTSQD as DM, PTSQDMX as DD  where SM.DJBH = @0 and SM.DJBH = SD.DJBH and SM.LXDJ = DM.DJBH and DM.DJBH = DD.DJBH and SD.SPDM = DD.SPDM and SD.GG1DM = DD.GG1DM and SD.GG2DM = DD.GG2DM";
                // Adds each line quantity of this bill to SL_1 of the PTSQDMX line with the same
                // SPDM, GG1DM and GG2DM, on the bill named by PTSND.LXDJ; SL 5 on top of SL_1 3
                // gives 8.
                db.Sql(sql, djbh).Execute();

                // Does the same write-back on the PTSQD header, with nulls counted as 0 on both
                // sides.
                sql = @" update PTSQD  set SL_1 = isnull(SM.SL, 0)+isnull(DM.SL_1, 0)  from PTSND as SM, PTSQD as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH ";
                db.Sql(sql, djbh).Execute();

                // The commit comes only after both write-backs, and the success message is set
                // only after it.
                db.Commit();

                Msg.Set(MsgType.Success, "执行成功");
            }, (Exception e) =>
            {
                db.Rollback();
                Msg.Set(MsgType.Error, "执行失败");
            });
            // The reply carries SDTHDBillNo together with Msg, and Msg tells whether the execution
            // committed or rolled back.
            return GenRet.Msg(Msg, SDTHDBillNo);
        }

        /// <summary>
        /// Returns 1 when PTSND.JS is '1', 2 when an SDTHD already references the bill, and 0 when
        /// it may run.
        /// </summary>
        private int VerifyStatusForJS(JObject data)
        {
            String sql = @"select count(1) from PTSND where DJBH = @0 and Isnull(JS,'0')='1'";
            int result = db.Sql(sql, data.Value<String>("djbh")).QuerySingle<int>();
            if (result > 0)
            {
                return 1;
            }
            // A prior SDTHD pointing at this bill blocks execution even when the PTSND JS flag was
            // never set.
            sql = @"select count(1) from SDTHD where BYZD3 = @0";
            result = db.Sql(sql, data.Value<String>("djbh")).QuerySingle<int>();
            if (result > 0)
            {
                return 2;
            }
            return 0;
        }

        /// <summary>
        /// Builds a fresh request carrying only khdm, calls YSYFService.GetDebtMoney with 1 as its
        /// second argument, and converts the returned DebtMoney to decimal.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            decimal retValue = 0;
            YSYFService ysyfservice = new YSYFService();

            var paramReq = RequestWrapper.Instance().SetRequestData("khdm", data["khdm"]);
            dynamic debtd = ysyfservice.GetDebtMoney(paramReq, 1);

            retValue = GConvert.ToDecimal(debtd.DebtMoney);
            return retValue;
        }
        /// <summary>
        /// Collects goods codes whose stock in the warehouse (SPKCB sl, null as 0) is zero or
        /// below. It fails only when the ZXMAIN setting is 1, the warehouse's BYZD8 is 1, FLAG18 is
        /// positive and the list is not empty; otherwise it returns true with the same list. Type 0
        /// reads BINT4 and takes DJBH, DM2 and RQ from data["form"]; other types read BINT5 and the
        /// top-level djbh, ckdm and rq.
        /// </summary>
        private Tuple<bool, List<Object>> VerifyStatusForKC(JObject data, int type)
        {

            List<Object> objList = new List<object>();

            String sql = @"select BINT5 from ZXMAIN where ID = '4'";
            //库存控制方式, 提交还是执行
            //0->提交
            //1->确认
            //2->检验
            String djbh = data.Value<String>("djbh");
            String ckdm = data.Value<String>("ckdm");
            String rq = data.Value<String>("rq");
            if (type == 0)
            {
                sql = @"select BINT4 from ZXMAIN where ID = '4'";
                djbh = data["form"].Value<String>("DJBH");
                ckdm = data["form"].Value<String>("DM2");
                rq = data["form"].Value<String>("RQ");
            }

            int type_K = db.Sql(sql).QuerySingle<int>();

            //0自动连接直接出货,1预约控制
            sql = @"select BYZD8 from CangKu where CKDM = @0";
            int type_C = db.Sql(sql, ckdm).QuerySingle<int>();

            //允许负库存标志
            sql = @"select FLAG18 from ZXMAIN where ID = '4'";
            int type_F = db.Sql(sql).QuerySingle<int>();

            sql = @"select spdm,gg1dm,gg2dm from ptsndmx where djbh = @0";
            // Saved lines are checked first, and a new bill has none yet. A code lands in the
            // result once per line that matches, so duplicates are possible.
            var list = db.Sql(sql, djbh).QueryMany<Object>();
            if (list.Count > 0)
            {
                foreach (dynamic li in list)
                {
                    String spdm = li.spdm;
                    String gg1dm = li.gg1dm;
                    String gg2dm = li.gg2dm;
                    sql = @"select isnull(sl,0) from spkcb where spdm = @0 and gg1dm = @1 and gg2dm=@2 and ckdm = @3";
                    var sl = db.Sql(sql, spdm, gg1dm, gg2dm, ckdm).QuerySingle<int>();
                    if (sl <= 0)
                    {
                        objList.Add(new { spdm = spdm });
                    }

                }
            }

            if (type == 0)
            {
                // On a save, rows sent in this request are checked too, before they reach the
                // database. data["list"] must carry both inserted and updated, and deleted rows
                // are not examined.
                JToken inserted = data["list"]["inserted"];
                JToken updated = data["list"]["updated"];
                if (inserted.Count() > 0)
                {
                    foreach (var v in inserted)
                    {
                        String spdm = v["SPDM"].ToString();
                        String gg1dm = v["GG1DM"].ToString();
                        String gg2dm = v["GG2DM"].ToString();
                        sql = @"select isnull(sl,0) from spkcb where spdm = @0 and gg1dm = @1 and gg2dm=@2 and ckdm = @3";
                        var sl = db.Sql(sql, spdm, gg1dm, gg2dm, ckdm).QuerySingle<int>();
                        if (sl <= 0)
                        {
                            objList.Add(new { spdm = spdm });
                        }
                    }
                }

                if (updated.Count() > 0)
                {
                    foreach (var v in updated)
                    {
                        String spdm = v["SPDM"].ToString();
                        String gg1dm = v["GG1DM"].ToString();
                        String gg2dm = v["GG2DM"].ToString();
                        sql = @"select isnull(sl,0) from spkcb where spdm = @0 and gg1dm = @1 and gg2dm=@2 and ckdm = @3";
                        var sl = db.Sql(sql, spdm, gg1dm, gg2dm, ckdm).QuerySingle<int>();
                        if (sl <= 0)
                        {
                            objList.Add(new { spdm = spdm });
                        }
                    }
                }
            }

            // For example BINT4 1, BYZD8 1, FLAG18 1 and one code at stock 0 give false. With
            // FLAG18 at 0, the same list passes.
            if (type_K == 1 && type_C == 1 && type_F > 0 && objList.Count > 0)
            {
                return Tuple.Create(false, objList);
            }

            return Tuple.Create(true, objList);
        }

        /// <summary>
        /// Copies bill DJBH once for each customer in khArr. Each copy gets a new number, that
        /// customer's KHDM as DM1, today's date as RQ and RQ_4, and status flags reset to '0'.
        /// result becomes 1 only after the commit.
        /// </summary>
        public int EditBatchCopy(JObject data)
        {
            int result = 0;

            JToken list = data["khArr"];
            String ydjh = data.Value<String>("DJBH");//要复制单据

            Logger(@"批量复制", () =>
            {
                String sql = "";
                db.UseTransaction(true);
                // All copies share one transaction. A duplicate number rolls back every copy made
                // so far and returns early with an error, leaving result at 0.
                foreach (JToken kh in list.Children())
                {
                    var newKeyRet = GetNewKey("005", "806", "80603002", "PTSND");
                    if (!newKeyRet.Item1)
                    {
                        db.Rollback();
                        Msg.Set(MsgType.Error, newKeyRet.Item2);
                        return;
                    }
                    String DJBH = newKeyRet.Item2;
                    String DM1 = kh.Value<String>("KHDM");//新客户

                    // Quantity and amount columns, including the SL_1 to SL_3 progress counts, are
                    // copied from the source as they stand.
                    sql = @"INSERT INTO dbo.PTSND (DJBH, RQ, FPLX, LYLX, DAYS, DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, YS, JZ, JS, SH, SP, LL, LLR, ZS ,ZSR, ZDR, RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12, BYZD13, BZ) SELECT @0 AS DJBH, @1 AS RQ, FPLX, LYLX, DAYS, @2 AS DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, '0' AS YS, '0' AS JZ, '0' AS JS, '0' AS SH, '0' AS SP, '0' AS LL, LLR, ZS, ZSR, ZDR, @1 AS RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12 ,BYZD13, BZ FROM PTSND WHERE DJBH = @3";
                    db.Sql(sql, DJBH, GDateTime.GetDate(), DM1, ydjh).Execute();

                    sql = @"INSERT INTO DBO.PTSNDMX (DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13) SELECT @0 AS DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13 FROM PTSNDMX WHERE DJBH = @1";
                    db.Sql(sql, DJBH, ydjh).Execute();

                    // Re-sums header SL, JE and BZJE from the copied lines. A source with no lines
                    // produces no B row, so the header keeps its copied totals.
                    sql = @" UPDATE PTSND SET SL = B.SL, JE = B.JE, BZJE = B.BZJE FROM PTSND A 
                            , (SELECT DJBH, SUM(SL) AS SL, SUM(JE) AS JE, SUM(BZJE) AS BZJE FROM PTSNDMX WHERE DJBH = @0 GROUP BY DJBH) AS B 
                            WHERE A.DJBH = B.DJBH";
                    db.Sql(sql, DJBH).Execute();

                }
                db.Commit();
                result = 1;
            },
                (Exception e) =>
                {
                    //事务回滚
                    db.Rollback();
                }
            );
            return result;
        }
    }
}
