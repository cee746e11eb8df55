/*
 * Serves PSEND bills and their PSENDMX detail rows. It reads details together with stock and
 * credit figures, deletes bills, counts prints, saves through the base class edit hooks, sets
 * posting fields, copies a bill for several customers and turns a bill into a new SDPHD bill. The
 * multi-table writes in EditJS and EditBatchCopy open a db transaction inside a Logger callback,
 * commit at the end and roll back in the failure callback. Status flags on PSEND (YS, JZ, JS) and,
 * where configured, SPKCB stock checks from VerifyStatusForKC can refuse a call before anything is
 * written. New bill numbers come from GetNewKey, which first looks in the target table for a
 * clash.
 */
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;

namespace API.Web.Models {
    public class PSENDService : ServiceBase<PSEND> {
        /// <summary>
        /// Builds one OrderFirst per product of bill request["djbh"], each carrying that product's
        /// detail rows. The detail query joins product, unit and both spec tables, so a detail row
        /// whose product, unit or spec codes have no match is dropped. DifferenceSL is SL minus
        /// SL_2, with a null SL_2 read as 0; SL 10 and SL_2 4 give 6.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request) {
            List<OrderFirst> data = new List<OrderFirst>();
            string sql = @"select PSENDMX.DJBH, PSENDMX.MXBH, Isnull(PSENDMX.HH,0) as HH,PSENDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM,DANWEI.DWMC,
                        PSENDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, PSENDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        PSENDMX.CKJ, PSENDMX.ZK, PSENDMX.DJ, PSENDMX.SL, isnull(PSENDMX.SL_1,0) AS SL_1,isnull(PSENDMX.SL_2,0) AS SL_2, (PSENDMX.SL - isnull(PSENDMX.SL_2,0)) as DifferenceSL, PSENDMX.JE, PSENDMX.BYZD12,
                        PSENDMX.BZ,isnull(PSENDMX.BYZD1,0) as BYZD1 from PSENDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON PSENDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON PSENDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON PSENDMX.GG2DM = dbo.GuiGe2.GGDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE PSENDMX.DJBH = @0 
                        Order By PSENDMX.HH,PSENDMX.SPDM,PSENDMX.GG1DM,PSENDMX.GG2DM";
            var list = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            // DM2 of the header is used as the warehouse code for the stock lookups below.
            sql = @"SELECT DM2 FROM PSEND WITH (NOLOCK) WHERE DJBH = @0";
            var ck = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            // One query per detail row: AvailableSL is stock SL minus SL_1 in SPKCB for the same
            // product, both spec codes and the header's warehouse.
            foreach (var item in list) {
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = db.Sql(sql, item.SPDM, item.GG1DM, item.GG2DM, ck).QuerySingle<decimal>();
            }
            // Groups detail rows by product code, name, unit and ZJF and sums SL and JE. Two rows
            // of one product with SL 3 and 5 and JE 30 and 50 become a single entry with SL 8 and
            // JE 80.
            var details1 = from details in list group details by new { details.SPDM, details.SPMC, details.DWMC, details.ZJF } into grouping select (new { grouping.Key.SPDM, grouping.Key.SPMC, grouping.Key.ZJF, grouping.Key.DWMC, SL = grouping.Sum(details => details.SL), JE = grouping.Sum(details => details.JE) });
            YSYFService ss = new YSYFService();
            // Credit figures are read once for customer request["dm1"] and copied onto every
            // product entry, so every entry carries the same SFZ and XYJE.
            var xyxx = ss.GetXyxx(request["dm1"]);
            foreach (var row in details1) {
                var od = new OrderFirst { SPDM = row.SPDM, SPMC = row.SPMC, DWMC = row.DWMC, SL = row.SL, JE = row.JE, ZJF = row.ZJF };
                // Each entry gets all detail rows with its product code, reordered by GG1DM and
                // then GG2DM, which replaces the HH order of the query inside a product.
                od.Details = list.Where(details => details.SPDM.Equals(row.SPDM)).OrderBy(details => details.GG1DM).ThenBy(details => details.GG2DM).ToList();
                od.SFZ = xyxx.SFZ;
                od.XYJE = xyxx.XYJE;
                data.Add(od);
            }
            return data;
        }

        /// <summary>
        /// 删除配货通知单
        /// </summary>
        /// <returns></returns>
        public int EditDelete(JObject data) {
            // Stays 0 unless the Logger callback runs the delete.
            var result = 0;
            Logger("配货通知单删除", () => {
                string djbh = data.Value<String>("djbh");
                // Detail rows are deleted before the header in the same batch, both keyed by the
                // same bill number; result holds whatever Execute reports for the batch.
                String sql = "delete from PSENDMX where djbh=@0;"
                    + "delete from PSEND where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// 明细打印
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditPrint(JObject data) {
            // Stays 0 unless the Logger callback runs the update.
            var result = 0;
            Logger("商店配货通知单打印", () => {
                string djbh = data.Value<String>("djbh");
                int count = data.Value<int>("count");
                // Adds count to the stored PrintCount instead of overwriting it: PrintCount 2 and
                // count 3 give 5.
                String sql = "update PSEND set PrintCount = PrintCount + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// 修改配货通知单
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected override bool OnBeforEditMaster(EditEventArgs arg) {
            // Refuses any save once the stored bill is audited (YS is '1'); VerifyStatus has
            // already set the error message.
            bool verification = this.VerifyStatus(arg);
            if (!verification) return false;
            var ysr = arg.form.Value<string>("YSR");
            // When an auditor YSR is supplied, the form is saved with YS "0" and today's date in
            // YSRQ. OnAfterEdit then sets YS to '1' after the save, so the check in VerifyStatus
            // still passes during this save.
            if (!string.IsNullOrEmpty(ysr)) {
                arg.form["YS"] = "0";
                arg.form["YSRQ"] = GDateTime.GetDate();
            }
            // An existing bill returns true here and does not reach the base hook; only a new bill
            // goes on to get a number.
            if (!arg.formIsNew) return true;
            // A new bill gets a number from the coding rule for PSEND; a clash with an existing
            // DJBH stops the save with an error.
            var keyResult = this.GetNewKey("005", "806", "80602002", "PSEND");
            if (!keyResult.Item1) {
                Msg.Set(MsgType.Error, keyResult.Item2);
                return false;
            }
            arg.form["DJBH"] = keyResult.Item2;
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// Inserted detail rows take DJBH from the form. For a new bill that is the number set in
        /// OnBeforEditMaster, provided that hook ran on the same form first. Updated and deleted
        /// rows keep their own DJBH.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg) {
            if (arg.type == OptType.Insert) {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Runs the audit step only when the form has a non-empty YSR, matching the YS reset in
        /// OnBeforEditMaster.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg) {
            var ysr = arg.form.Value<string>("YSR");
            if (string.IsNullOrEmpty(ysr)) return;
            EditAudit(arg);
        }

        /// <summary>
        /// Marks the bill audited by setting YS to '1' for the form's DJBH. It always returns
        /// (true, "").
        /// </summary>
        private Tuple<bool, string> EditAudit(EditEventArgs arg) {
            string sql = @"update PSEND set YS='1' where DJBH=@0";
            this.db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 验证单据状态
        /// </summary>
        /// <returns></returns>
        private bool VerifyStatus(EditEventArgs arg) {
            // A null YS counts as '0', so only bills explicitly set to '1' count as audited.
            string sql = @"select count(1) from PSEND where DJBH = @0 and Isnull(YS,'0')='1'";
            var count = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0) {
                Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Gets the next number from BillCodingRuleService for the given list, module and function
        /// IDs, then looks for that DJBH in tableName. A result of 0 counts as unused and gives
        /// (true, number); otherwise it gives (false, message) carrying the number. tableName is
        /// placed into the SQL text, and every call here passes a fixed table name.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName) {
            var _LogNo = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var count = db.Sql(sql, _LogNo).QuerySingle<int>();
            if (count == 0) return Tuple.Create(true, _LogNo);
            return Tuple.Create(false, string.Format("单号:{0}重复", _LogNo));
        }

        /// <summary>
        /// 修改
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public dynamic Edit(JObject data) {
            // YS 1 means the bill is being audited. That path runs the stock check in mode 0 and
            // reports failure as "not allowed to audit". Any other value runs mode 2 and reports
            // failure as "not allowed to save". Either failure returns the product codes that fell
            // short.
            var YS = data["form"].Value<int>("YS");
            if (YS == 1) {//单据状态变化由否变为是
                var KCresult = VerifyStatusForKC(data, 0);
                if (!KCresult.Item1) return GenRet.Error("对不起,负库存不允许审核", KCresult.Item2);
            } else {
                var KCresult = VerifyStatusForKC(data, 2);
                if (!KCresult.Item1) return GenRet.Error("对不起,负库存不允许保存", KCresult.Item2);
            }
            // Header rows are matched on DJBH, and the BillType column is left out of the write.
            string formSettingXml = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PSEND</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            // Detail rows are matched on DJBH plus a numeric MXBH. ZJF, SPBM, SPMC, GG1MC and
            // GG2MC are left out; these are the columns GetDetails adds from joined tables.
            string detailsSettingXml = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PSENDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            var rwForm = RequestWrapper.Instance().LoadSettingXmlString(formSettingXml);
            var rwDetails = RequestWrapper.Instance().LoadSettingXmlString(detailsSettingXml);
            // The base Edit runs the OnBefor and OnAfter hooks of this class. Errors they set in
            // Msg are what GenRet.Msg returns, together with the bill number sent by the client.
            var ret = Edit(rwForm, rwDetails, data);
            var _keys = new { DJBH = data["form"].Value<string>("DJBH") };
            return GenRet.Msg(Msg, _keys);
        }
        /// <summary>
        /// 更新
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public dynamic Update(JObject data) {
            // Refuses to change posting once JZ is '1' on the stored bill; a null JZ counts as
            // '0'.
            var verification = VerifyStatusForJZ(data);
            if (!verification) return GenRet.Error("对不起,该单据已记账不能重复操作", "");
            int count = 0;
            string DJBH = data["form"].Value<string>("DJBH");
            string JZ = data["form"].Value<string>("JZ");
            string JZR = data["form"].Value<string>("JZR");
            string JZRQ = data["form"].Value<string>("JZRQ");

            // Writes JZ, JZR and JZRQ exactly as sent in the form and returns the affected row
            // count; a DJBH with no row gives 0.
            string sql = @"UPDATE PSEND SET JZ = @0, JZR = @1, JZRQ = @2 WHERE DJBH = @3";
            count = db.Sql(sql, JZ, JZR, JZRQ, DJBH).Execute();
            return count;
        }

        /// <summary>
        /// 验证单据状态
        /// </summary>
        /// <returns></returns>
        private bool VerifyStatusForJZ(JObject data) {
            // Returns false only when the stored bill already has JZ '1'.
            string sql = @"select count(1) from PSEND where DJBH = @0 and Isnull(JZ,'0')='1'";
            var count = db.Sql(sql, data["form"].Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0) {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取反写配货通知单商品
        /// </summary>
        /// <param name="request"></param>
        public dynamic GetDetailsByGoods(RequestWrapper request) {
            // Sums quantities per product and row number HH, so one product on two HH values gives
            // two rows. With SL 10, SL_3 2 and SL_1 3: SL_3N is 8, SL_1N is 5, and SL_2N is 8
            // minus SL_2. Rows are ordered by HH.
            string sql = @"select PSENDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(PSENDMX.SL) AS SL, SUM(PSENDMX.SL - ISNULL(PSENDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(PSENDMX.SL_3, 0)) AS SL_3, SUM(PSENDMX.SL_1) AS SL_1,
                        SUM(PSENDMX.SL - ISNULL(PSENDMX.SL_3, 0) - ISNULL(PSENDMX.SL_1, 0)) AS SL_1N,
                        SUM(PSENDMX.SL_2) AS SL_2,
                        SUM(PSENDMX.SL - ISNULL(PSENDMX.SL_3, 0) - ISNULL(PSENDMX.SL_2, 0)) AS SL_2N 
                        from PSENDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON PSENDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE PSENDMX.DJBH = @0 
                        GROUP BY PSENDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, PSENDMX.HH 
                        ORDER BY HH";
            var obj = db.Sql(sql, request["djbh"]).QueryMany<dynamic>();
            return obj;
        }

        /// <summary>
        /// 生成批发销售通知单
        /// </summary>
        public dynamic EditJS(JObject data) {
            // Result 1 means the bill's JS flag is set; 2 means an SDPHD already points to it
            // through BYZD3. Both stop the run before the stock check in mode 1.
            int i = VerifyStatusForJS(data);
            if (i == 1) return GenRet.Error("对不起,该单据已执行不能重复操作", "");
            if (i == 2) return GenRet.Error("对不起,该单据已执行且相关单据未被验收", "");
            var kcResult = VerifyStatusForKC(data, 1);
            if (!kcResult.Item1) return GenRet.Error("对不起,负库存不允许执行", kcResult.Item2);

            //获取PSEND中的值
            var djbh = data.Value<string>("djbh");
            var khdm = data.Value<string>("khdm");
            var ckdm = data.Value<string>("ckdm");
            // gentype picks how detail rows are made: 0 none, 1 copy quantities, 2 blank
            // quantities, 3 quantities from stock. spArr lists the product codes to copy.
            var gentype = data.Value<int>("gentype");
            var username = data.Value<string>("username");
            var spList = data.Value<dynamic>("spArr");
            // The SDPHD number is reserved and checked before the transaction starts, so a clash
            // returns at once with nothing written.
            var newKey = this.GetNewKey("005", "806", "80602003", "SDPHD");
            if (!newKey.Item1) return GenRet.Error(newKey.Item2, "");
            string SDPHDBillNo = newKey.Item2;
            var rw = RequestWrapper.Instance().SetRequestData("khdm", khdm);
            // The customer's debt is read before the transaction and stored as JE_2 of the new
            // header.
            var scqk = GetDebtMoney(rw);
            Logger("批发销售通知单执行", () => {
                db.UseTransaction(true);
                // Copies the PSEND header into SDPHD with zeroed totals and flags. BYZD3 holds the
                // source DJBH, which is what VerifyStatusForJS looks up to block a second run.
                var sql = @" INSERT INTO SDPHD(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, BYZD3, SL, JE, BZJE, BYZD8, YS, JZ, JS, SP, YXRQ, LL, JE_2, JE_3, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                            SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, DJBH AS BYZD3, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS BYZD8, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @2 AS JE_2, IsNull(JE_3,0) AS JE_3, FPLX, ZSR, LLR, @3 AS ZDR, @4 AS RQ_4, BZ FROM dbo.PSEND WHERE DJBH = @5";
                db.Sql(sql, SDPHDBillNo, GDateTime.GetDate(), scqk, username, GDateTime.GetDate(), djbh).Execute();
                sql = @"select JSXZ from KEHU where KHDM=@0";
                int JSXZ = db.Sql(sql, khdm).QuerySingle<int>();
                // A customer with JSXZ above 0 gets LL '0' on the new bill; zero or below gets
                // '1'.
                if (JSXZ > 0) {
                    sql = @"UPDATE SDPHD SET LL = '0' WHERE DJBH = @0";
                    db.Sql(sql, SDPHDBillNo).Execute();
                } else {
                    sql = @"UPDATE SDPHD SET LL = '1' WHERE DJBH = @0";
                    db.Sql(sql, SDPHDBillNo).Execute();
                }
                switch (gentype) {
                    case 0://手工生成
                        break;
                    case 1://选择商品
                        foreach (var item in spList) {
                            var spdm = (String)item;
                            // Copies the chosen product's rows with SL and SL_1 both set to the
                            // source SL. JE is SL times DJ and BZJE is SL times CKJ, so SL 4 with
                            // DJ 25 gives JE 100.
                            sql = @"INSERT INTO SDPHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, IsNull(SL, 0) AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, (IsNull(SL, 0) * DJ) AS JE, (IsNull(SL, 0) * CKJ) AS BZJE, BZ FROM PSENDMX WHERE DJBH = @1 AND SPDM = @2";
                            db.Sql(sql, SDPHDBillNo, djbh, spdm).Execute();
                        }
                        break;
                    case 2://生成空白
                        foreach (var item in spList) {
                            var spdm = (String)item;
                            // Keeps the source SL only in SL_1 and sets SL, JE and BZJE to 0.
                            sql = @"INSERT INTO SDPHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM PSENDMX WHERE DJBH = @1 AND SPDM = @2";
                            db.Sql(sql, SDPHDBillNo, djbh, spdm).Execute();
                        }
                        break;
                    case 3://生成库存
                        foreach (var item in spList) {
                            var spdm = (String)item;
                            // Inserts the rows with all quantities 0 first; the update below fills
                            // them from stock.
                            sql = @"INSERT INTO SDPHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, 0 AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM PSENDMX WHERE DJBH = @1 AND SPDM = @2";
                            db.Sql(sql, SDPHDBillNo, djbh, spdm).Execute();
                        }
                        // Sets SL, JE and BZJE from SPKCB stock in warehouse ckdm. Only rows with
                        // positive stock are touched, so a spec with no stock or with stock of 0
                        // or less keeps 0. The update covers every row of the new bill, not only
                        // the products in this loop.
                        sql = @"UPDATE SDPHDMX SET SL = ISNULL(B.SL, 0), BZJE = ISNULL(B.SL, 0) * CKJ, JE = ISNULL(B.SL, 0) * DJ
                            FROM SDPHDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                            WHERE A.DJBH = @0 AND B.CKDM = @1 AND ISNULL(B.SL, 0) > 0 ";
                        db.Sql(sql, SDPHDBillNo, ckdm).Execute();
                        break;
                }
                // Rolls the detail sums up to the header. It is skipped for gentype 0, where no
                // detail rows were inserted and the header keeps its zeros.
                sql = @"UPDATE SDPHD SET SL=(SELECT SUM(ISNULL(SL, 0)) FROM SDPHDMX WHERE DJBH = @0),
                         SL_1=(SELECT SUM(ISNULL(SL_1, 0)) FROM SDPHDMX WHERE DJBH = @0),
                         SL_2=(SELECT SUM(ISNULL(SL_2, 0)) FROM SDPHDMX WHERE DJBH = @0),
                         JE=(SELECT SUM(ISNULL(JE, 0)) FROM SDPHDMX WHERE DJBH = @0),
                         BZJE=(SELECT SUM(ISNULL(BZJE, 0)) FROM SDPHDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                if (gentype != 0) {
                    this.db.Sql(sql, SDPHDBillNo).Execute();
                }
                // YSJE is copied from JE only if the SDPHD table has a YSJE column, which
                // syscolumns is queried to find out.
                sql = @"SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SDPHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE'";
                var exist = this.db.Sql(sql).QuerySingle<int>();
                if (exist > 0) {
                    sql = @"UPDATE SDPHD set YSJE = JE WHERE DJBH = @0";
                    this.db.Sql(sql, SDPHDBillNo).Execute();
                }
                //创建配货通知单时候更新还剩未成交的数量
                sql = @"update PHJRDMX " +
                        " set SL_1 = SD.SL + DD.SL_1 " +
                        " from PSEND as SM, PSENDMX as SD, PHJRD as DM, PHJRDMX as DD " +
                        " where SM.DJBH = @0 and SM.DJBH = SD.DJBH and SM.LXDJ = DM.DJBH and DM.DJBH = DD.DJBH and SD.SPDM = DD.SPDM and SD.GG1DM = DD.GG1DM and SD.GG2DM = DD.GG2DM";
                // Adds this bill's detail SL to SL_1 of the matching rows in the PHJRD bill named
                // by PSEND.LXDJ, matched on product and both spec codes. SL_1 3 plus SL 5 becomes
                // 8.
                this.db.Sql(sql, djbh).Execute();
                // The same accumulation at header level, with nulls read as 0 on both sides.
                sql = @" update PHJRD " +
                       " set SL_1 = isnull(SM.SL, 0)+isnull(DM.SL_1, 0) " +
                       " from PSEND as SM, PHJRD as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH ";
                this.db.Sql(sql, djbh).Execute();
                // Nothing above is committed until here. The failure callback rolls back
                // everything from the header insert on and sets an error message.
                db.Commit();
                Msg.Set(MsgType.Info, "执行成功");
            }, (ex) => {
                db.Rollback();
                Msg.Set(MsgType.Error, "执行失败");
            });
            // The new SDPHD number is returned even when Msg holds the failure message.
            return GenRet.Msg(Msg, SDPHDBillNo);
        }

        /// <summary>
        /// 验证单据状态
        /// </summary>
        /// <returns></returns>
        private int VerifyStatusForJS(JObject data) {
            // Checks JS first, then whether any SDPHD already names this bill in BYZD3; 0 means
            // neither holds.
            string sql = @"select count(1) from PSEND where DJBH = @0 and Isnull(JS,'0')='1'";
            var count = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (count > 0) {
                return 1;
            } else {
                sql = @"select count(1) from SDPHD where BYZD3 = @0";
                count = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
                if (count > 0) {
                    return 2;
                }
            }
            return 0;
        }

        /// <summary>
        /// Passes on only the customer code khdm from data and converts DebtMoney from
        /// YSYFService's result to decimal.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data) {
            decimal result = default(decimal);
            YSYFService ss = new YSYFService();
            RequestWrapper rw = RequestWrapper.Instance().SetRequestData("khdm", data["khdm"]);
            dynamic obj = ss.GetDebtMoney(rw, 1);
            result = GConvert.ToDecimal(obj.DebtMoney);
            return result;
        }

        /// <summary>
        /// 验证库存状态
        /// </summary>
        /// <param name="data"></param>
        /// <param name="type">0:修改记账或者审核，1：计算销售，2：保存</param>
        /// <returns></returns>
    private Tuple<bool, List<object>> VerifyStatusForKC(JObject data, int type) {
            // Collects the product codes whose requested quantity is above available stock; a code
            // can appear more than once.
            List<object> result = new List<object>();
            //获取该ID启用了参数
            string sql = @"select BINT5 from ZXMAIN where ID = '4'";
            //单据状态变化时获取的参数值
            string djbh = data.Value<string>("djbh");
            // Mode 1 (EditJS) reads the bill, warehouse and date from top-level keys and the BINT5
            // setting. Modes 0 and 2 read DJBH, DM2 and RQ from data["form"] and the BINT4 or
            // BYZD3 setting instead.
            string ckdm = data.Value<string>("ckdm");
            string rq = data.Value<string>("rq");

            if (type == 0) {
                //验证仓库取BINT4调用
                sql = @"select BINT4 from ZXMAIN where ID = '4'";
                djbh = data["form"].Value<string>("DJBH");
                ckdm = data["form"].Value<string>("DM2");
                rq = data["form"].Value<string>("RQ");
            } else if (type == 2) {
                //修改取BYZD3
                sql = @"select BYZD3 from ZXMAIN where ID = '4'";
                djbh = data["form"].Value<string>("DJBH");
                ckdm = data["form"].Value<string>("DM2");
                rq = data["form"].Value<string>("RQ");
            }
            var flagResult = db.Sql(sql).QuerySingle<int>();
            sql = @"select BYZD8 from CangKu where CKDM = @0";
            var ckData = db.Sql(sql, ckdm).QuerySingle<int>();
            sql = @"select FLAG18 from ZXMAIN where ID = '4'";
            //该物料操作权限
            var kPower = db.Sql(sql).QuerySingle<int>();
            // Stock is checked only when the chosen setting is 1, the warehouse has BYZD8 1 and
            // FLAG18 is not negative.
            if (flagResult == 1 && ckData == 1 && kPower >= 0) {
                // Reads the detail rows already stored for the bill, so in modes 0 and 2 these are
                // the rows as they were before this save.
                sql = @"select spdm,gg1dm,gg2dm,sl from psendmx where djbh = @0";
                var detailsList = db.Sql(sql, djbh).QueryMany<dynamic>();
                if (detailsList.Count > 0) {
                    foreach (var item in detailsList) {
                        String spdm = item.spdm;
                        String gg1dm = item.gg1dm;
                        String gg2dm = item.gg2dm;
                        double wzSl = Convert.ToDouble(item.sl);
                        // Available stock is SL minus SL_1 plus SL_2, with nulls as 0. SL 10, SL_1
                        // 4 and SL_2 1 give 7, so a request of 8 is listed.
                        sql = @"select (isnull(SL, 0)-isnull(SL_1, 0)+isnull(SL_2, 0)) as SL from spkcb where spdm = @0 and gg1dm = @1 and gg2dm=@2 and ckdm = @3";
                        var wzData = db.Sql(sql, spdm, gg1dm, gg2dm, ckdm).QuerySingle<double>();
                        if (wzSl > wzData) {
                            result.Add(new { spdm = spdm });
                        }
                    }
                }

                // Saves (modes 0 and 2) also check the rows being inserted and updated in
                // data["list"]. Deleted rows are not checked.
                if (type == 0 || type == 2) {
                    var inserted = data["list"]["inserted"];
                    var updated = data["list"]["updated"];
                    if (inserted.Count() > 0) {
                        foreach (var item in inserted) {
                            string spdm = item["SPDM"].ToString();
                            string gg1dm = item["GG1DM"].ToString();
                            string gg2dm = item["GG2DM"].ToString();
                            double sl = Convert.ToDouble(item["SL"].ToString());
                            sql = @"select (isnull(SL, 0)-isnull(SL_1, 0)+isnull(SL_2, 0)) as SL from spkcb where spdm = @0 and gg1dm = @1 and gg2dm=@2 and ckdm = @3";
                            double slData = db.Sql(sql, spdm, gg1dm, gg2dm, ckdm).QuerySingle<double>();
                            if (sl > slData) {
                                result.Add(new { spdm = spdm });
                            }
                        }
                    }
                    if (updated.Count() > 0) {
                        foreach (var item in updated) {
                            string spdm = item["SPDM"].ToString();
                            string gg1dm = item["GG1DM"].ToString();
                            string gg2dm = item["GG2DM"].ToString();
                            double sl = Convert.ToDouble(item["SL"].ToString());
                            sql = @"select (isnull(SL, 0)-isnull(SL_1, 0)+isnull(SL_2, 0)) as SL from spkcb where spdm = @0 and gg1dm = @1 and gg2dm=@2 and ckdm = @3";
                            double slData = db.Sql(sql, spdm, gg1dm, gg2dm, ckdm).QuerySingle<double>();
                            if (sl > slData) {
                                result.Add(new { spdm = spdm });
                            }
                        }
                    }
                }
                //判断是否启用负库存和重复分析
                if (flagResult == 1 && ckData == 1 && kPower > 0 && result.Count > 0) {
                    return Tuple.Create(false, result);
                }
            }
            return Tuple.Create(true, result);
        }

        /// <summary>
        /// 批量复制配货通知单
        /// </summary>
        public int EditBatchCopy(JObject data) {
            // Stays 0 unless every copy commits; 1 means all were written.
            var result = 0;
            // khArr lists the customers; each gets its own copy of bill DJBH.
            var list = data["khArr"];
            //原单据号
            var ydjh = data.Value<string>("DJBH");
            Logger("批量复制", () => {
                string sql = "";
                db.UseTransaction(true);
                foreach (JToken jt in list.Children()) {
                    //取单据编号
                    var keyResult = this.GetNewKey("005", "806", "80602002", "PSEND");
                    if (!keyResult.Item1) {
                        db.Rollback();
                        Msg.Set(MsgType.Error, keyResult.Item2);
                        return;
                    }
                    string _num = keyResult.Item2;
                    //插入配货通知单
                    string KHDM = jt.Value<string>("KHDM");
                    // Copies the header with the new number, today's date as RQ and RQ_4, and the
                    // customer as DM1. All status flags (YS, JZ, JS, SH, SP, LL) are reset to '0'.
                    sql = @"INSERT INTO dbo.PSEND (DJBH, RQ, FPLX, LYLX, DAYS, DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, YS, JZ, JS, SH, SP, LL, LLR, ZS ,ZSR, ZDR, RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12, BYZD13, BZ) SELECT @0 AS DJBH, @1 AS RQ, FPLX, LYLX, DAYS, @2 AS DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, '0' AS YS, '0' AS JZ, '0' AS JS, '0' AS SH, '0' AS SP, '0' AS LL, LLR, ZS, ZSR, ZDR, @1 AS RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12 ,BYZD13, BZ FROM PSEND WHERE DJBH = @3";
                    db.Sql(sql, _num, GDateTime.GetDate(), KHDM, ydjh).Execute();
                    //插入明细
                    sql = @"INSERT INTO DBO.PSENDMX (DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13) SELECT @0 AS DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13 FROM PSENDMX WHERE DJBH = @1";
                    // Copies every detail row unchanged except DJBH.
                    db.Sql(sql, _num, ydjh).Execute();
                    //同步SL,JE,BZJE到表头
                    sql = @"UPDATE PSEND SET SL = B.SL, JE = B.JE, BZJE = B.BZJE FROM PSEND A , (SELECT DJBH, SUM(SL) AS SL, SUM(JE) AS JE, SUM(BZJE) AS BZJE FROM PSENDMX WHERE DJBH = @0 GROUP BY DJBH) AS B WHERE A.DJBH = B.DJBH";
                    db.Sql(sql, _num).Execute();
                }
                db.Commit();
                result = 1;
            }, (ex) => db.Rollback());
            return result;
        }
    }
}
