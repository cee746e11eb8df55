/*
 * Reads, saves and carries forward a bill kept as a JSEND master row with JSENDMX detail rows,
 * using the db, Msg, Logger and Edit members inherited from ServiceBase. The read methods join
 * detail rows to goods and spec tables, and GetDetails also attaches the stock left in the bill's
 * warehouse and groups the lines per goods. Saving goes through the base Edit with XML settings,
 * while the overridden hooks check the YS audit flag, number new bills, stamp detail rows and set
 * YS after the save. EditJS turns a bill into a new SPJHD bill inside one transaction and adds its
 * quantities into the JORDER order named by LXDJ. Update, EditDelete and EditPrint write the JZ
 * booking fields, remove a bill or raise its print count.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using Bralalia.Core;
using Bralalia.Utils;
using Bralalia.Data;
using Newtonsoft.Json.Linq;


namespace API.Web.Models
{
    public class JSENDService : ServiceBase<JSEND>
    {
        /// <summary>
        /// Returns one OrderFirst per goods code for the bill in request["djbh"], each holding its
        /// own detail lines. The inner joins drop any detail line whose SPDM, GG1DM or GG2DM has no
        /// match in SHANGPIN, GuiGe1 or GuiGe2. DifferenceSL treats a null SL_1 as 0, so SL 10 with
        /// SL_1 4 gives 6.
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            var list = new List<OrderFirst>();
            string sql = @"select JSENDMX.DJBH, JSENDMX.MXBH, Isnull(JSENDMX.HH,0) as HH,JSENDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        JSENDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, JSENDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        JSENDMX.BYZD12, JSENDMX.CKJ, JSENDMX.ZK, JSENDMX.DJ, JSENDMX.SL, isnull(JSENDMX.SL_1,0) AS SL_1, isnull(JSENDMX.SL_2,0) AS SL_2, (JSENDMX.SL - isnull(JSENDMX.SL_1,0)) as DifferenceSL, JSENDMX.JE,JSENDMX.BZJE,
                        JSENDMX.BZ,isnull(JSENDMX.BYZD1,0) as BYZD1 from JSENDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON JSENDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON JSENDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON JSENDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE JSENDMX.DJBH = @0 
                        Order By JSENDMX.HH,JSENDMX.SPDM,JSENDMX.GG1DM,JSENDMX.GG2DM";
            var data = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            sql = "SELECT DM2 FROM JSEND WITH (NOLOCK) WHERE DJBH = @0";
            // DM2 on the master row is used as the warehouse code for the stock lookups below.
            string DepotId = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            foreach (var details in data)
            {
                // One query per detail line: stock left is SL minus SL_1 in SPKCB for the same
                // goods, both specs and the bill's warehouse.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                details.AvailableSL = db.Sql(sql, details.SPDM, details.GG1DM, details.GG2DM, DepotId).QuerySingle<decimal>();
            }
            // Lines with the same SPDM, SPMC and ZJF collapse into one row whose SL and JE are
            // sums, e.g. two lines with SL 3 and 5 and JE 30 and 50 give SL 8 and JE 80. Groups
            // keep the order in which their first line appears, which is the HH order of the SQL.
            var query = from details in data
                        group details by new {
                            details.SPDM,
                            details.SPMC,
                            details.ZJF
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
                var first = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };
                // Lines are matched to the group by SPDM alone and re-sorted by GG1DM then GG2DM,
                // replacing the HH order used by the SQL.
                first.Details = data.Where(details => details.SPDM.Equals(row.SPDM)).OrderBy(details => details.GG1DM).ThenBy(details => details.GG2DM).ToList();
                list.Add(first);
            }

            return list;
        }

        /// <summary>
        /// Removes the detail rows before the master row in one batch, both keyed on djbh, inside a
        /// Logger call that labels the action. The returned value stays 0 unless the statement
        /// runs.
        /// </summary>
        public int EditDelete(JObject data)
        {
            int result = 0;
            Logger("商品进货通知单删除", () => {
                string djbh = data.Value<string>("djbh");
                string sql = @"delete from JSENDMX where djbh=@0;delete from JSEND where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });

            return result;
        }

        public int EditPrint(JObject data)
        {
            int result = 0;
            Logger("商品进货通知单打印", () => {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                // Adds the posted count to the stored total, so a bill printed 2 times and sent
                // count 1 ends at 3.
                string sql = "update JSEND set PrintCount = PrintCount + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Saves a master and its detail rows through the base Edit. The master settings key JSEND
        /// by DJBH, and the detail settings key JSENDMX by DJBH plus a numeric MXBH match. The
        /// detail ignore list names SPMC, GG1MC, GG2MC, SPBM and ZJF, which GetDetails takes from
        /// joined tables and not from JSENDMX.
        /// </summary>
        public object Edit(JObject data)
        {
            string setting1 = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>JSEND</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            string setting2 = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>JSENDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            var requestMaster = RequestWrapper.Instance().LoadSettingXmlString(setting1);
            var requestDetail = RequestWrapper.Instance().LoadSettingXmlString(setting2);

            int result = this.Edit(requestMaster, requestDetail, data);

            // The reply carries the DJBH read from the posted form.
            var ret = new { DJBH =  data["form"].Value<string>("DJBH")};
            return GenRet.Msg(Msg, ret);
        }

        /// <summary>
        /// Rejects the save when the stored bill already has YS '1'; VerifyStatus has already put
        /// the error in Msg.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            var isTrue = VerifyStatus(arg);
            if (!isTrue) return false;

            string Verifier = arg.form.Value<string>("YSR");
            // With a verifier in YSR, the form keeps YS at "0" and gets today's date in YSRQ; YS
            // becomes '1' only in OnAfterEdit, once the save has run.
            if (!string.IsNullOrEmpty(Verifier))
            {
                arg.form["YS"] = "0";
                arg.form["YSRQ"] = GDateTime.GetDate();
            }

            // Existing bills keep their number and return here without calling the base hook.
            if (!arg.formIsNew) return true;

            // A new bill gets a JSEND number from GetNewKey; if that number is already used, the
            // message goes to Msg and the save stops.
            var tuple = GetNewKey("002", "803", "80303002", "JSEND");
            if (!tuple.Item1)
            {
                Msg.Set(MsgType.Error, tuple.Item2);
                return false;
            }

            arg.form["DJBH"] = tuple.Item2;
            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // Added rows take the form's DJBH, which OnBeforEditMaster has filled with the
            // generated number for a new bill.
            if (arg.type == OptType.Add)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Marks the bill audited only when a verifier was given in YSR; the tuple that EditAudit
        /// returns is not used.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            string Verifier = arg.form.Value<string>("YSR");
            if (string.IsNullOrEmpty(Verifier))
                return;

            this.EditAudit(arg);
        }

        /// <summary>
        /// Sums each goods code's quantities for the bill in request["djbh"]. HH is part of the
        /// grouping, so one goods code on two line numbers gives two rows. Example for SL 10, SL_3
        /// 2 and SL_1 5: SL_3N is 8 and SL_1N is 3. The inner join to DANWEI drops goods whose DWMC
        /// has no matching DWDM.
        /// </summary>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            string sql = @"select JSENDMX.SPDM AS SPDM, SHANGPIN.SPMC AS SPMC, SHANGPIN.ZJF AS ZJF, DANWEI.DWMC AS DWMC,
                        SUM(JSENDMX.SL) AS SL, SUM(JSENDMX.SL - ISNULL(JSENDMX.SL_3, 0)) AS SL_3N,
                        SUM(ISNULL(JSENDMX.SL_3, 0)) AS SL_3, SUM(JSENDMX.SL_1) AS SL_1,
                        SUM(JSENDMX.SL - ISNULL(JSENDMX.SL_3, 0) - ISNULL(JSENDMX.SL_1, 0)) AS SL_1N,
                        SUM(JSENDMX.SL_2) AS SL_2,
                        SUM(JSENDMX.SL - ISNULL(JSENDMX.SL_3, 0) - ISNULL(JSENDMX.SL_2, 0)) AS SL_2N 
                        from JSENDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON JSENDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE JSENDMX.DJBH = @0 
                        GROUP BY JSENDMX.SPDM, SHANGPIN.SPMC, SHANGPIN.ZJF, DANWEI.DWMC, JSENDMX.HH 
                        ORDER BY HH";


            var ret = db.Sql(sql, request["djbh"]).QueryMany<dynamic>();
            return ret;
        }

        public object Update(JObject data)
        {
            // Refuses to book again once JZ is '1'; otherwise JZ, JZR and JZRQ are written exactly
            // as posted in the form.
            bool isTrue = VerifyStatusForJZ(data);
            if (!isTrue)
                return GenRet.Error("对不起,该单据已记账不能重复操作", "");

            int result = 0;
            string djbh = data["form"].Value<string>("DJBH");
            string JZ = data["form"].Value<string>("JZ");
            string JZR = data["form"].Value<string>("JZR");
            string JZRQ = data["form"].Value<string>("JZRQ");
            string sql = "UPDATE JSEND SET JZ = @0, JZR = @1, JZRQ = @2 WHERE DJBH = @3";
            result = db.Sql(sql, JZ, JZR, JZRQ, djbh).Execute();

            return result;
        }

        /// <summary>
        /// Builds a new SPJHD bill from this bill. State 1 means JS is '1', and state 2 means an
        /// SPJHD already names this bill in BYZD3, so each bill can be carried forward only once.
        /// </summary>
        public object EditJS(JObject data)
        {
            int state = this.VerifyStatusForJS(data);
            switch (state)
            {
                case 1:
                    return GenRet.Error("对不起,该单据已执行不能重复操作", "");
                case 2:
                    return GenRet.Error("对不起,该单据已执行且相关单据未被验收", "");
            }
            string djbh = data.Value<string>("djbh");
            string khdm = data.Value<string>("khdm");
            string ckdm = data.Value<string>("ckdm");
            int gentype = data.Value<int>("gentype");
            string username = data.Value<string>("username");
            // spArr is read as a list of goods codes, and each entry is cast to string below.
            dynamic spList = data.Value<dynamic>("spArr");
            // The SPJHD number is taken before the transaction starts, and it is returned even
            // when the transaction fails.
            var tuple = this.GetNewKey("002", "803", "80303003", "SPJHD");
            if (!tuple.Item1)
                return GenRet.Error(tuple.Item2, "");

            //单据存储
            string SPJHDBillNo = tuple.Item2;
            var request = RequestWrapper.Instance().SetRequestData("khdm", khdm);
            // The debt for khdm, from YSYFService, is stored in the new bill's JE_2.
            decimal scqk = this.GetDebtMoney(request);
            this.Logger("采购通知单执行", () => {
                string sql;
                // Starts the transaction before the first insert, so that Commit or Rollback
                // covers every statement in this block.
                db.UseTransaction(true);
                // Copies the header fields from JSEND with zero totals and flags, and stores the
                // source bill number in BYZD3; that is the link VerifyStatusForJS checks.
                sql = @"INSERT INTO SPJHD(DJBH, RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, BYZD3, SL, JE, BZJE, BYZD8, YS, JZ, JS, SP, YXRQ, LL, JE_2, JE_3, FPLX, ZSR, LLR, ZDR, RQ_4, BZ) 
                            SELECT @0 AS DJBH, @1 AS RQ, QDDM, DM1, DM2, DM4, BYZD1, BYZD5, BYZD12, YGDM, LXDJ, DJBH AS BYZD3, 0 AS SL, 0 AS JE, 0 AS BZJE, 0 AS BYZD8, 0 AS YS, 0 AS JZ, 0 AS JS, 0 AS SP, YXRQ, LL, @2 AS JE_2, IsNull(JE_3,0) AS JE_3, FPLX, ZSR, LLR, @3 AS ZDR, @4 AS RQ_4, BZ FROM dbo.JSEND WHERE DJBH = @5";
                db.Sql(sql, SPJHDBillNo, GDateTime.GetDate(), scqk, username, GDateTime.GetDate(), djbh).Execute();
                // gentype 0 creates only the header. Type 1 copies quantity into SL and SL_1 and
                // prices the line, e.g. SL 4, DJ 12.5 and CKJ 15 give JE 50 and BZJE 60. Type 2
                // keeps SL and amounts at 0 and puts the quantity in SL_1. Type 3 starts every
                // line at 0.
                switch (gentype)
                {
                    case 0: break;
                    case 1:
                        foreach (dynamic spObj in spList)
                        {
                            var spdm = (string)spObj;
                            sql = @"INSERT INTO SPJHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, IsNull(SL, 0) AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, (IsNull(SL, 0) * DJ) AS JE, (IsNull(SL, 0) * CKJ) AS BZJE, BZ FROM JSENDMX WHERE DJBH = @1 AND SPDM = @2";
                            db.Sql(sql, SPJHDBillNo, djbh, spdm).Execute();
                        }
                        break;
                    case 2:
                        foreach (dynamic spObj in spList)
                        {
                            var spdm = (string)spObj;
                            sql = @"INSERT INTO SPJHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, IsNull(SL, 0) AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM JSENDMX WHERE DJBH = @1 AND SPDM = @2";
                            db.Sql(sql, SPJHDBillNo, djbh, spdm).Execute();
                        }
                        break;
                    case 3:
                        foreach (dynamic spObj in spList)
                        {
                            var spdm = (string)spObj;
                            sql = @"INSERT INTO SPJHDMX(DJBH, MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, BYZD12, CKJ, ZK, DJ, JE, BZJE, BZ)
                            SELECT @0 AS DJBH, 0 AS MIBH, MXBH, HH, BYZD1, SPDM, GG1DM, GG2DM, 0 AS SL, 0 AS SL_1, 0 AS SL_2,
                            BYZD12, CKJ, ZK, DJ, 0 AS JE, 0 AS BZJE, BZ FROM JSENDMX WHERE DJBH = @1 AND SPDM = @2";
                            db.Sql(sql, SPJHDBillNo, djbh, spdm).Execute();
                        }
                        // For type 3, lines whose goods and specs have positive stock in warehouse
                        // ckdm take that stock as SL and are priced from it; all other lines stay
                        // at 0.
                        sql = @"UPDATE SPJHDMX SET SL = ISNULL(B.SL, 0), BZJE = ISNULL(B.SL, 0) * CKJ, JE = ISNULL(B.SL, 0) * DJ
                            FROM SPJHDMX AS A INNER JOIN SPKCB AS B ON A.SPDM = B.SPDM AND A.GG1DM = B.GG1DM AND A.GG2DM = B.GG2DM
                            WHERE A.DJBH = @0 AND B.CKDM = @1 AND ISNULL(B.SL, 0) > 0 ";
                        db.Sql(sql, SPJHDBillNo, ckdm).Execute();
                        break;
                }
                // Recomputes the header totals from the detail rows, but only when detail rows
                // were created; with gentype 0 the header keeps its zero totals.
                sql = @"UPDATE SPJHD SET SL=(SELECT SUM(ISNULL(SL, 0)) FROM SPJHDMX WHERE DJBH = @0),
                         SL_1=(SELECT SUM(ISNULL(SL_1, 0)) FROM SPJHDMX WHERE DJBH = @0),
                         SL_2=(SELECT SUM(ISNULL(SL_2, 0)) FROM SPJHDMX WHERE DJBH = @0),
                         JE=(SELECT SUM(ISNULL(JE, 0)) FROM SPJHDMX WHERE DJBH = @0),
                         BZJE=(SELECT SUM(ISNULL(BZJE, 0)) FROM SPJHDMX WHERE DJBH = @0) 
                         WHERE DJBH = @0";
                if (gentype != 0)
                {
                    db.Sql(sql, SPJHDBillNo).Execute();
                }
                // Copies JE into YSJE only when the SPJHD table has a YSJE column.
                sql = @"SELECT 1 FROM dbo.syscolumns WHERE id = object_id('[dbo].[SPJHD]')  AND OBJECTPROPERTY(id, N'IsUserTable') = 1 AND name = 'YSJE'";
                int result = db.Sql(sql).QuerySingle<int>();
                if (result > 0)
                {
                    sql = @"UPDATE SPJHD set YSJE = JE WHERE DJBH = @0";
                    db.Sql(sql, SPJHDBillNo).Execute();
                }
                //采购询价单修改明细,累计数量
                sql = @"update JORDERMX  set SL_1 = SD.SL + DD.SL_1  from JSEND as SM, JSENDMX as SD, JORDER as DM, JORDERMX as DD  where SM.DJBH = @0 and SM.DJBH = SD.DJBH and SM.LXDJ = DM.DJBH and DM.DJBH = DD.DJBH and SD.SPDM = DD.SPDM and SD.GG1DM = DD.GG1DM and SD.GG2DM = DD.GG2DM";
                db.Sql(sql, djbh).Execute();
                //采购询价单子修改累计数量
                sql = @" update JORDER  set SL_1 = isnull(SM.SL, 0)+isnull(DM.SL_1, 0)  from JSEND as SM, JORDER as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH ";
                // Adds the bill's total SL to the order header's SL_1, with null taken as 0 on
                // both sides.
                db.Sql(sql, djbh).Execute();
                db.Commit();
                Msg.Set(MsgType.Info, "执行成功");
            }, (ex) =>
            {
                // Any failure inside the block undoes every insert and update made by this run.
                db.Rollback();
                Msg.Set(MsgType.Error, "执行失败");
            });
            return GenRet.Msg(Msg, SPJHDBillNo);
        }

        /// <summary>
        /// 判断当前单据是否已经执行/是否相关单据未被验收
        /// </summary>
        /// <returns> 
        ///  0.当前单据可执行
        ///  1.当前单据已被执行
        ///  2.当前单据相关单据已被执行且未被验收
        ///</returns>
        private int VerifyStatusForJS(JObject data)
        {
            //单据是否执行
            string sql = "select count(1) from JSEND where DJBH = @0 and Isnull(JS,'0')='1'";
            int result = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (result > 0)
            {
                return 1;
            }
            //检查相关单据是否已被验收
            sql = "select count(1) from SPJHD where BYZD3 = @0";
            // Any SPJHD row with this bill number in BYZD3 counts, whatever that row's status.
            result = db.Sql(sql, data.Value<string>("djbh")).QuerySingle<int>();
            if (result > 0)
            {
                return 2;
            }
            return 0;
        }
        /// <summary>
        /// 获取账款
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            // Delegates to YSYFService with flag 1 and converts the DebtMoney member of its
            // dynamic result to decimal.
            decimal result = 0;
            YSYFService ysyfService = new YSYFService();
            var ysyfRequestWrapper = RequestWrapper.Instance().SetRequestData("khdm", data["khdm"]);
            dynamic ret = ysyfService.GetDebtMoney(ysyfRequestWrapper, 1);
            result = GConvert.ToDecimal(ret.DebtMoney);
            return result;
        }

        /// <summary>
        /// 审核逻辑操作
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private Tuple<bool,string> EditAudit(EditEventArgs arg) {
            // Writes YS '1' straight to the stored bill and always reports success.
            string sql = "update JSEND set YS='1' where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH") ).Execute();
            return Tuple.Create<bool, string>(true, "" );
        }
        /// <summary>
        /// 判断单据是否已记账
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool VerifyStatusForJZ(JObject data)
        {
            // Unlike VerifyStatusForJS, this check reads DJBH from the posted form, and a null JZ
            // counts as not booked.
            string sql = "select count(1) from JSEND where DJBH = @0 and Isnull(JZ,'0')='1'";
            int result = db.Sql(sql, data["form"].Value<string>("DJBH")).QuerySingle<int>();
            if (result > 0)
            {
                return false;
            }
            return true;
        }

        private bool VerifyStatus(EditEventArgs arg)
        {
            // A null YS counts as not audited; when the bill is already audited, the error text is
            // put in Msg for the caller.
            string sql = "select count(1) from JSEND where DJBH = @0 and Isnull(YS,'0')='1'";
            int result = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (result > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取单据号
        /// </summary>
        /// <param name="listID"></param>
        /// <param name="moduleID"></param>
        /// <param name="funcID"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID,string funcID,string tableName)
        {
            // Takes the next number from BillCodingRuleService and checks it against the given
            // table, which is only JSEND or SPJHD in this class. A result of 0 is taken to mean
            // the number is free and yields (true, number); otherwise Item2 carries the
            // duplicate-number message.
            string billCode = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            int result = db.Sql(sql, billCode).QuerySingle<int>();
            if (result == 0)
                return Tuple.Create<bool, string>(true, billCode);
            return Tuple.Create<bool, string>(false, string.Format("单号:{0}重复", billCode));
        }
    }
}
