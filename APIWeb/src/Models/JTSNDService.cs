/*
 * Manages a document whose header is stored in JTSND and whose lines are stored in JTSNDMX. It
 * reads the lines with stock figures, saves, deletes and prints documents, and executes a document
 * into a new SPTHD/SPTHDMX document. Edit passes two XML settings to base.Edit, which relies on
 * the OnBeforEditMaster, OnBeforEditDetail and OnAfterEdit hooks to check status, number new
 * documents and set audit flags. The header flags YS, JZ and JS each gate one path: saving, Update
 * and EditJS. All SQL goes through the shared db object, and outcomes are reported through Msg.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;

namespace API.Web.Models
{
    public class JTSNDService : ServiceBase<JTSND>
    {
        /// <summary>
        /// Builds one OrderFirst per distinct SPDM/SPMC/ZJF group, with summed SL and JE, and
        /// attaches that product's JTSNDMX lines sorted by GG1DM and then GG2DM.
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            List<OrderFirst> OrderFirstList = new List<OrderFirst>();
            // DifferenceSL is SL minus SL_1, with a null SL_1 counted as 0; for example, SL 10 and
            // SL_1 null give 10. The inner joins drop any line whose SPDM, GG1DM or GG2DM has no
            // match.
            string sql = @"select JTSNDMX.DJBH, JTSNDMX.MXBH, Isnull(JTSNDMX.HH,0) as HH,JTSNDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        JTSNDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, JTSNDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        JTSNDMX.BYZD12, JTSNDMX.CKJ, JTSNDMX.ZK, JTSNDMX.DJ, JTSNDMX.SL, isnull(JTSNDMX.SL_1,0) AS SL_1, isnull(JTSNDMX.SL_2,0) AS SL_2, (JTSNDMX.SL - isnull(JTSNDMX.SL_1,0)) as DifferenceSL, JTSNDMX.JE,JTSNDMX.BZJE,
                        JTSNDMX.BZ,isnull(JTSNDMX.BYZD1,0) as BYZD1 from JTSNDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON JTSNDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON JTSNDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON JTSNDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE JTSNDMX.DJBH = @0 
                        Order By JTSNDMX.HH,JTSNDMX.SPDM,JTSNDMX.GG1DM,JTSNDMX.GG2DM";
            List<OrderDetails> details = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            // The header's DM2 is used below as the CKDM warehouse code when stock is looked up.
            sql = "SELECT DM2 FROM JTSND WITH (NOLOCK) WHERE DJBH = @0";
            string ckdm = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            foreach (var item in details)
            {
                // Runs one query per line. AvailableSL is the stock SL minus SL_1 for the same
                // SPDM, GG1DM and GG2DM in that warehouse; for example, 50 and 12 give 38.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = db.Sql(sql, item.SPDM, item.GG1DM, item.GG2DM, ckdm).QuerySingle<decimal>();
            }
            #region
            // Sums per product; two lines of one SPDM with SL 3 and 5 give SL 8. Groups keep the
            // order in which their keys first appear in the HH-sorted result.
            var groupedDetails = from detail in details
                                 group detail by new { detail.SPDM, detail.SPMC, detail.ZJF } into grouping
                                 select new
                                 {
                                     grouping.Key.SPDM,
                                     grouping.Key.SPMC,
                                     grouping.Key.ZJF,
                                     SL = grouping.Sum(detail => detail.SL),
                                     JE = grouping.Sum(detail => detail.JE)
                                 };
            #endregion
            foreach (var row in groupedDetails)
            {
                var tmp = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };
                // Lines are matched to their group by SPDM alone and re-sorted by GG1DM and GG2DM,
                // so the HH order of the query is not kept inside a group.
                tmp.Details = details.Where(detail => detail.SPDM.Equals(row.SPDM)).OrderBy(detail => detail.GG1DM).ThenBy(detail => detail.GG2DM).ToList();
                OrderFirstList.Add(tmp);
            }
            return OrderFirstList;
        }
        /// <summary>
        /// Removes the lines first and then the header, in one SQL batch for the given djbh. The
        /// value of i is set inside the Logger delegate and returned afterwards.
        /// </summary>
        public int EditDelete(JObject data)
        {
            int i = 0;
            Logger("商品退货通知单删除", () =>
            {
                var djbh = data.Value<string>("djbh");
                var sql = @"delete from JTSNDMX where djbh=@0;delete from JTSND where djbh=@0";
                i = db.Sql(sql, djbh).Execute();
            });

            return i;
        }

        /// <summary>
        /// Adds the count from the request to PrintCount; for example, PrintCount 2 and count 1
        /// give 3.
        /// </summary>
        public int EditPrint(JObject data) {
            int i = 0;
            Logger("商品退货通知单打印", () => {
                var djbh = data.Value<string>("djbh");
                var count = data.Value<int>("count");
                var sql = @"update JTSND set PrintCount = PrintCount + @0 where DJBH = @1";
                i = db.Sql(sql, count, djbh).Execute();
            });

            return i;
        }

        /// <summary>
        /// The master settings match the header by DJBH and skip BillType. The detail settings
        /// match lines by DJBH and a numeric MXBH, and skip ZJF, SPBM, SPMC, GG1MC and GG2MC, which
        /// GetDetails takes from joined tables rather than from JTSNDMX.
        /// </summary>
        public object Edit(JObject data)
        {
            var masterSettingXmlString = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>JTSND</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            var detailSettingXmlString = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>JTSNDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            var masterRequest = RequestWrapper.Instance().LoadSettingXmlString(masterSettingXmlString);
            var detailRequest = RequestWrapper.Instance().LoadSettingXmlString(detailSettingXmlString);

            var i = base.Edit(masterRequest, detailRequest, data);
            // The returned djbh is read from the request form after base.Edit has run.
            var ret = new { djbh = data["form"].Value<string>("DJBH") };
            return GenRet.Msg(Msg, ret);
        }

        /// <summary>
        /// Refuses the save once YS is '1'. A non-empty YSR sets YS to "0" and YSRQ to today;
        /// OnAfterEdit then sets YS to '1' after the save.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            bool ret = VerifyStatus(arg);
            if (ret == false)
            {
                return false;
            }
            else
            {
                var ysr = arg.form.Value<string>("YSR");
                if (!string.IsNullOrEmpty(ysr))
                {
                    arg.form["YS"] = "0";
                    arg.form["YSRQ"] = GDateTime.GetDate();
                }
            }

            // Existing documents return here, so only new documents are numbered and reach the
            // base hook.
            if (!arg.formIsNew == true)
                return true;
            #region ---------单据编码---------
            // Asks the coding rule service for a number and checks it against JTSND; a number that
            // already exists stops the save with an error.
            var keyRet = GetNewKey("002", "803", "80304002", "JTSND");
            if (!keyRet.Item1)
            {
                Msg.Set(MsgType.Error, keyRet.Item2);
                return false;
            }

            //单据编码   
            arg.form[("DJBH")] = keyRet.Item2;

            #endregion

            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// Added rows receive the DJBH currently on the form, which links them to their header.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Add)
            {
                arg.row[("DJBH")] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Marks the document audited only when YSR is filled in, so an unaudited save leaves YS
        /// unchanged.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            var ysr = arg.form.Value<string>("YSR");
            if (string.IsNullOrEmpty(ysr))
                return;

            EditAudit(arg);
        }

        /// <summary>
        /// Refuses the request once JZ is '1'. Otherwise it writes JZ, JZR and JZRQ exactly as they
        /// appear on the form and returns the result of Execute.
        /// </summary>
        public object Update(JObject data) {
            bool ret = VerifyStatusForJZ (data);
            if (ret == false) {
                return GenRet.Error ("对不起,该单据已记账不能重复操作", "");
            } else {

                int i = 0;

                var djbh = data ["form"].Value<string> ("DJBH");

                var jz = data ["form"].Value<string> ("JZ");
                var jzr = data ["form"].Value<string> ("JZR");
                var jzrq = data ["form"].Value<string> ("JZRQ");

                var sql = @"UPDATE JTSND SET JZ = @0, JZR = @1, JZRQ = @2 WHERE DJBH = @3";

                i = db.Sql (sql, jz, jzr, jzrq, djbh).Execute ();

                return i;
            }
        }

        /// <summary>
        /// Sums quantities per product. Because HH is also in the GROUP BY, a product that appears
        /// on several HH values gives several rows. With SL 10, SL_3 2 and SL_1 3, SL_3N is 8 and
        /// SL_1N is 5. The unit name comes from DANWEI, joined on SHANGPIN.DWMC = DANWEI.DWDM.
        /// </summary>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            var sql = @"select JTSNDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(JTSNDMX.SL) AS SL, SUM(JTSNDMX.SL - ISNULL(JTSNDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(JTSNDMX.SL_3, 0)) AS SL_3, SUM(JTSNDMX.SL_1) AS SL_1,
                        SUM(JTSNDMX.SL - ISNULL(JTSNDMX.SL_3, 0) - ISNULL(JTSNDMX.SL_1, 0)) AS SL_1N,
                        SUM(JTSNDMX.SL_2) AS SL_2,
                        SUM(JTSNDMX.SL - ISNULL(JTSNDMX.SL_3, 0) - ISNULL(JTSNDMX.SL_2, 0)) AS SL_2N 
                        from JTSNDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON JTSNDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE JTSNDMX.DJBH = @0 
                        GROUP BY JTSNDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, JTSNDMX.HH 
                        ORDER BY HH";
            var result = db.Sql(sql, request["djbh"]).QueryMany<dynamic>();

            return result;
        }

        /// <summary>
        /// A null JZ counts as not posted, so only an explicit '1' blocks Update.
        /// </summary>
        private bool VerifyStatusForJZ(JObject data)
        {
            string sql = "select count(1) from JTSND where DJBH = @0 and Isnull(JZ,'0')='1'";
            var result = db.Sql(sql, data["form"].Value<string>("DJBH")).QuerySingle<int>();
            if (result > 0)
            {
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Creates an SPTHD document from this document: it checks the status, takes a new SPTHD
        /// number, reads the payable amount, and then writes the header, lines, totals and linked
        /// JTSQD quantities inside one transaction.
        /// </summary>
        public object EditJS(JObject data)
        {
            // A code of 1 means JS is already '1'. A code of 2 means an SPTHD row already points
            // to this document through BYZD3.
            var jsret = VerifyStatusForJS(data);
            if (jsret == 1)
                return GenRet.Error("对不起,该单据已执行不能重复操作", "");
            else if (jsret == 2)
                return GenRet.Error("对不起,该单据已执行且相关单据未被验收", "");

            var djbh = data.Value<string>("djbh");
            var khdm = data.Value<string>("khdm");
            var ckdm = data.Value<string>("ckdm");
            var gentype = data.Value<int>("gentype");
            var username = data.Value<string>("username");
            // Each element of spArr is later cast to string and used as an SPDM filter.
            dynamic spList = data.Value<object>("spArr");

            #region ---------获取单号---------

            var keyret = GetNewKey("002", "803", "80304003", "SPTHD");
            if (!keyret.Item1)
                return GenRet.Error(keyret.Item2, "");
            //单据编码   
            var SPTHDBillNo = keyret.Item2;

            #endregion

            #region ---------获取应付账款---------

            // The payable amount for khdm is stored in JE_2 of the new header.
            var reqq = RequestWrapper.Instance().SetRequestData("khdm", khdm);
            var scqk = GetDebtMoney(reqq);

            #endregion

            Logger("采购通知单执行", () =>
            {
                // Every write from here to Commit belongs to one transaction; the error delegate
                // rolls it back.
                db.UseTransaction(true);
                string sql;

                //新单据记录到SPTHD，YSJE已删除
                sql =
                    @"INSERT INTO SPTHD(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, BYZD3, SL, JE, BZJE, BYZD8, YS
                            , JZ, JS, SP, YXRQ, LL, JE_2, JE_3, FPLX, ZSR, LLR, ZDR, RQ_4, BZ)
                            SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, DJBH AS BYZD3, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS BYZD8, 0 AS YS
                            , 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @2 AS JE_2, IsNull(JE_3,0) AS JE_3, FPLX, ZSR, LLR, @3 AS ZDR, @4 AS RQ_4, BZ
                            FROM dbo.JTSND WHERE DJBH = @5";
                db.Sql(sql, SPTHDBillNo, GDateTime.GetDate(), scqk, username, GDateTime.GetDate(), djbh).Execute();


                if (gentype == 0)//全部执行
                {
                }
                else if (gentype == 1)//执行验收数量
                {
                    // Copies each selected product's lines with SL and SL_1 both set to the source
                    // SL. JE is SL × DJ and BZJE is SL × CKJ; for example, SL 4 and DJ 2.5 give JE
                    // 10.
                    foreach (var sp in spList)
                    {
                        string spdm = (string)sp;
                        sql = @"INSERT INTO SPTHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, IsNull(SL, 0) AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, (IsNull(SL, 0) * DJ) AS JE, (IsNull(SL, 0) * CKJ) AS BZJE, BZ FROM JTSNDMX WHERE DJBH = @1 AND SPDM = @2";
                        db.Sql(sql, SPTHDBillNo, djbh, spdm).Execute();
                    }
                }
                else if (gentype == 2)//执行剩余数量
                {
                    // Lines are created with SL 0, SL_1 set to the source SL, and zero amounts.
                    foreach (var sp in spList)
                    {
                        string spdm = (string)sp;
                        sql = @"INSERT INTO SPTHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM JTSNDMX WHERE DJBH = @1 AND SPDM = @2";
                        db.Sql(sql, SPTHDBillNo, djbh, spdm).Execute();
                    }
                }
                else if (gentype == 3)//执行库存量
                {
                    // Lines are inserted with zero quantities first. The UPDATE below then fills
                    // SL, JE and BZJE from SPKCB for warehouse ckdm.
                    foreach (var sp in spList)
                    {
                        string spdm = (string)sp;
                        sql = @"INSERT INTO SPTHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, 0 AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM JTSNDMX WHERE DJBH = @1 AND SPDM = @2";
                        db.Sql(sql, SPTHDBillNo, djbh, spdm).Execute();
                    }

                    // Only stock rows with SL above 0 match, so lines without positive stock keep
                    // SL 0.
                    sql = @"UPDATE SPTHDMX SET SL = ISNULL(B.SL, 0), BZJE = ISNULL(B.SL, 0) * CKJ, JE = ISNULL(B.SL, 0) * DJ
                            FROM SPTHDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                            WHERE A.DJBH = @0 AND B.CKDM = @1 AND ISNULL(B.SL, 0) > 0 ";
                    db.Sql(sql, SPTHDBillNo, ckdm).Execute();
                }

                //更新SPTHD的SL、SL_1、SL_2、JE和BZJE
                sql = @"UPDATE SPTHD SET SL=(SELECT SUM(ISNULL(SL, 0)) FROM SPTHDMX WHERE DJBH = @0),
                         SL_1=(SELECT SUM(ISNULL(SL_1, 0)) FROM SPTHDMX WHERE DJBH = @0),
                         SL_2=(SELECT SUM(ISNULL(SL_2, 0)) FROM SPTHDMX WHERE DJBH = @0),
                         JE=(SELECT SUM(ISNULL(JE, 0)) FROM SPTHDMX WHERE DJBH = @0),
                         BZJE=(SELECT SUM(ISNULL(BZJE, 0)) FROM SPTHDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                // Header totals are recomputed from SPTHDMX only when gentype is not 0.
                if (gentype != 0)
                {
                    db.Sql(sql, SPTHDBillNo).Execute();
                }
                //判断是否有YSJE字段，如果有，则用JE更新YSJE
                sql = @"SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPTHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE'";
                int ysjeRet = db.Sql(sql).QuerySingle<int>();
                if (ysjeRet > 0)
                {
                    sql = @"UPDATE SPTHD set YSJE = JE WHERE DJBH = @0";
                    db.Sql(sql, SPTHDBillNo).Execute();
                }

                // Adds each source line's full SL onto SL_1 of the matching JTSQDMX line of the
                // document named in LXDJ, matched by SPDM, GG1DM and GG2DM. For example, SL 3 and
                // SL_1 5 give 8, whatever gentype was.
                sql = @"update JTSQDMX  set SL_1 = SD.SL + DD.SL_1
                                from JTSND as SM, JTSNDMX as SD, JTSQD as DM, JTSQDMX as DD
                                where SM.DJBH = @0 and SM.DJBH = SD.DJBH and SM.LXDJ = DM.DJBH and DM.DJBH = DD.DJBH and SD.SPDM = DD.SPDM and SD.GG1DM = DD.GG1DM and SD.GG2DM = DD.GG2DM";
                db.Sql(sql, djbh).Execute();


                // Applies the same addition at header level, treating null quantities as 0.
                sql = @" update JTSQD  set SL_1 = isnull(SM.SL, 0)+isnull(DM.SL_1, 0)
                    from JTSND as SM, JTSQD as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH ";
                db.Sql(sql, djbh).Execute();
                db.Commit();

                Msg.Set(MsgType.Successful, "执行成功");
            }
            ,
            e =>
            {
                db.Rollback();
                Msg.Set(MsgType.Error, "执行失败");
            });
            // The new number is returned whether the transaction committed or rolled back; Msg
            // tells which happened.
            return GenRet.Msg(Msg, SPTHDBillNo);
        }

        /// <summary>
        /// Returns 0 when execution may proceed. JS is checked before the existing SPTHD link.
        /// </summary>
        private int VerifyStatusForJS(JObject data)
        {
            string sql = "select count(1) from JTSND where DJBH = @0 and Isnull(JS,'0')='1'";
            var result = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (result > 0)
            {
                return 1;
            }
            else
            {
                sql = "select count(1) from SPTHD where BYZD3 = @0";
                result = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
                if (result > 0)
                    return 2;

                return 0;
            }
        }

        /// <summary>
        /// Calls YSYFService.GetDebtMoney for khdm with 1 and converts the DebtMoney it returns to
        /// decimal.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            decimal debtMoney = 0;
            var yf = new YSYFService();
            var reqq = RequestWrapper.Instance().SetRequestData("khdm", data["khdm"]);
            dynamic money = yf.GetDebtMoney(reqq, 1);
            debtMoney = (decimal)GConvert.ToDecimal(money.DebtMoney);
            return debtMoney;
        }

        /// <summary>
        /// Always reports success. OnAfterEdit does not read the result.
        /// </summary>
        private Tuple<bool, string> EditAudit(EditEventArgs arg)
        {
            var sql = @"update JTSND set YS='1' where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Sets the error message as well as returning false, so the caller only needs to stop.
        /// </summary>
        private bool VerifyStatus(EditEventArgs arg)
        {
            var sql = "select count(1) from JTSND where DJBH = @0 and Isnull(YS,'0')='1'";
            var result = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (result > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            else
                return true;
        }

        /// <summary>
        /// Asks BillCodingRuleService for the next number and checks whether tableName already
        /// contains that DJBH. If it does, it returns false and a duplicate message, without trying
        /// another number.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            BillCodingRuleService bcr = new BillCodingRuleService();
            string billNo = bcr.GetNewKey(listID, moduleID, funcID, true);

            string billNoSql = "select top 1 1 from " + tableName + " where DJBH = @0";
            int ret = db.Sql(billNoSql, billNo).QuerySingle<int>();
            if (ret == 0)
                return Tuple.Create(true, billNo);

            return Tuple.Create(false, "单号:" + billNo + "重复");
        }
    }
}
