/*
 * Reads and saves PFTHD bills together with their PFTHDMX lines, their PFTHD_SK receipt rows and
 * their PFTHD_FY cost rows. GetDetails builds a read view: customer figures from YSYFService,
 * goods lines grouped by SPDM with per-line stock from SPKCB, then the receipt and cost rows. Edit
 * checks the customer and describes the four tables in XML settings. The private Edit then runs
 * one transaction that writes the master, applies the deleted, updated and inserted lines, and
 * replaces the receipt and cost rows. Before the master is written, OnBeforEditMaster rejects
 * bills already marked YS='1' and numbers new ones. When the form's YS is nonzero, OnAfterEdit
 * runs EditSettlement in the same transaction, and that method writes stock, FTSND and FTSQD
 * quantities, YSYF balances, and the YSTZD, XHFYD and XHSKD bills.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using Newtonsoft.Json;
namespace API.Web.Models
{
    /// <summary>
    /// Every statement below goes through the same db object, so once Edit or EditBatchCopy calls
    /// UseTransaction, the settlement statements run inside that same transaction.
    /// </summary>
    public class PFTHDService : ServiceBase<PFTHD>
    {
        /// <summary>
        /// Expects "dm1" (customer code) and "djbh" (bill number) in the request, and answers with
        /// an ExpandoObject holding MainInfo, DetailsOfGoods, DetailsOfReceipt and DetailsOfCost.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic ret = new ExpandoObject();
            // 基础信息

            //尚欠金额
            YSYFService ysyfService = new YSYFService();
            var xyxx = ysyfService.GetXyxx(request["dm1"]);
            // MainInfo combines the customer's current debt from GetDebtMoney with SFZ and XYJE
            // from the YSYF lookup on the same "dm1".
            ret.MainInfo = new
            {
                DetailsOfMoney = GetDebtMoney(request),
                SFZ = xyxx.SFZ,
                XYJE = xyxx.XYJE,
            };

            // All three sections are queried separately with the same "djbh", so a bill with no
            // rows in a table yields an empty section, not an error.
            ret.DetailsOfGoods = GetDetailsOfGoods(request);
            ret.DetailsOfReceipt = GetDetailsOfReceipt(request);
            ret.DetailsOfCost = GetDetailsOfCost(request);

            return ret;
        }

        /// <summary>
        /// Loads the bill's lines, attaches an available stock figure to each line, then groups the
        /// lines by goods code into OrderFirst entries, each carrying its own lines.
        /// </summary>
        private object GetDetailsOfGoods(RequestWrapper request)
        {
            List<OrderFirst> FirstList = new List<OrderFirst>();   //商品分组列表

            // Because all joins are inner joins, a line whose SPDM, GG1DM, GG2DM or unit has no
            // match is left out. HH defaults to 0, and DifferenceSL is SL minus SL_1 with a null
            // SL_1 read as 0, so SL 5 with SL_1 null gives 5.
            var sql = @"select PFTHDMX.DJBH, PFTHDMX.MXBH, Isnull(PFTHDMX.HH,0) as HH,PFTHDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,SHANGPIN.FJSX1 AS PPDM, DANWEI.DWMC,
                        PFTHDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, PFTHDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        PFTHDMX.BYZD12,PFTHDMX.CKJ,PFTHDMX.ZK, PFTHDMX.DJ, PFTHDMX.SL, isnull(PFTHDMX.SL_1,0) AS SL_1,(PFTHDMX.SL - isnull(PFTHDMX.SL_1,0)) as DifferenceSL,PFTHDMX.JE,PFTHDMX.BZJE,
                        PFTHDMX.BZ,isnull(PFTHDMX.BYZD1,0) as BYZD1 from PFTHDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON PFTHDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON PFTHDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON PFTHDMX.GG2DM = dbo.GuiGe2.GGDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE PFTHDMX.DJBH = @0 
                        Order By PFTHDMX.HH,PFTHDMX.SPDM,PFTHDMX.GG1DM,PFTHDMX.GG2DM";
            List<OrderDetails> detailList = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();   //商品明细

            // The master's DM2 is used as the CKDM filter in the stock query below, so it is read
            // once before the loop.
            sql = @"SELECT DM2 FROM PFTHD WITH (NOLOCK) WHERE DJBH = @0";
            var cKDm = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            // This issues one SPKCB query per line, so a bill with 30 lines costs 30 extra round
            // trips. AvailableSL is that stock row's SL minus SL_1.
            foreach (var details in detailList)
            {
                sql = @"SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                details.AvailableSL = db.Sql(sql, details.SPDM, details.GG1DM, details.GG2DM, cKDm).QuerySingle<decimal>();
            }

            // LINQ GroupBy keeps groups in the order of their first member, so the groups follow
            // the SQL order of HH then SPDM. Two lines of one SPDM with SL 2 and 3 and JE 20 and
            // 30 give one group with SL 5 and JE 50.
            var expr = from details in detailList
                       group details by new
                       {
                           details.SPDM,
                           details.SPMC,
                           details.DWMC,
                           details.ZJF
                       } into grouping
                       select new
                       {
                           SPDM = grouping.Key.SPDM,
                           SPMC = grouping.Key.SPMC,
                           ZJF = grouping.Key.ZJF,
                           DWMC = grouping.Key.DWMC,
                           SL = grouping.Sum(details => details.SL),
                           JE = grouping.Sum(details => details.JE),
                       };

            foreach (var row in expr)
            {
                var group = new OrderFirst()
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    DWMC = row.DWMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };

                // SPMC, ZJF and DWMC all come from the SHANGPIN row joined on SPDM, so one SPDM
                // forms exactly one group, and filtering by SPDM alone selects that group's lines,
                // reordered by GG1DM then GG2DM.
                group.Details = detailList.Where(details => details.SPDM.Equals(row.SPDM))
                    .OrderBy(details => details.GG1DM)
                    .ThenBy(details => details.GG2DM)
                    .ToList();
                FirstList.Add(group);
            }

            return FirstList;
        }

        /// <summary>
        /// Receipt rows come from PFTHD_SK in MXBH order. A null result is turned into an empty
        /// list, so the caller always gets a list.
        /// </summary>
        private object GetDetailsOfReceipt(RequestWrapper request)
        {
            // 收款
            ParamQuery query = ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("PFTHD_SK")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var ret = GetDynamicList(query);
            if (ret == null)
                ret = new List<dynamic>();
            return ret;
        }

        /// <summary>
        /// Reads cost rows from PFTHD_FY the same way as GetDetailsOfReceipt, including the swap of
        /// a null result for an empty list.
        /// </summary>
        private object GetDetailsOfCost(RequestWrapper request)
        {

            // 费用
            ParamQuery query2 = ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("PFTHD_FY")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var ret = GetDynamicList(query2);
            if (ret == null)
                ret = new List<dynamic>();

            return ret;
        }

        /// <summary>
        /// Deletes the PFTHDMX lines before the PFTHD master in one batch for the given "djbh". The
        /// returned number is whatever Execute reports for that batch, and it stays 0 if the logged
        /// action throws before assignment.
        /// </summary>
        public int EditDelete(JObject data)
        {
            int ret = 0;
            Logger("批发退货入库单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                var sql = @"delete from PFTHDMX where djbh=@0;delete from PFTHD where djbh=@0";
                ret = db.Sql(sql, djbh).Execute();
            });
            return ret;
        }

        /// <summary>
        /// Adds "count" to BYZD9 of the bill. In SQL Server NULL plus a number is NULL, so a bill
        /// whose BYZD9 is null keeps a null value.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int ret = 0;
            Logger("批发退货入库单打印", () =>
            {
                var bh = data.Value<string>("djbh");
                var count = data.Value<int>("count");
                var sql = "update PFTHD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                ret = db.Sql(sql, count, bh).Execute();
            });
            return ret;
        }


        /// <summary>
        /// Saves a whole bill from data holding "form", "list", "receipt" and "cost". The customer
        /// in form.DM1 must exist, otherwise nothing is written.
        /// </summary>
        public object Edit(JObject data)
        {
            // 验证客户
            var verify = VerifyKehu(data);
            if (!verify) return GenRet.Error("对不起,客户不存在");

            // In each settings block, the where fields give the key used to find an existing row,
            // and the columns ignore list names form fields the wrapper must not write. The master
            // is keyed by DJBH alone and the three child tables by DJBH plus a numeric MXBH.
            var masterSettingsXmlStr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFTHD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType,BCQK,LJQK'></columns>
                         </settings>";
            var detailSettingsXmlStr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFTHDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            var moneyReceiptSettingsXmlStr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFTHD_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";
            var otherCostSettingsXmlStr = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFTHD_FY</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";
            var masterWrapper = RequestWrapper.Instance().LoadSettingXmlString(masterSettingsXmlStr);
            var detailWrapper = RequestWrapper.Instance().LoadSettingXmlString(detailSettingsXmlStr);
            var moneyReceiptWrapper = RequestWrapper.Instance().LoadSettingXmlString(moneyReceiptSettingsXmlStr);
            var otherCostWrapper = RequestWrapper.Instance().LoadSettingXmlString(otherCostSettingsXmlStr);

            // After the save, form.DJBH holds the number assigned in OnBeforEditMaster for a new
            // bill, because the edit arguments share the same form token, so the reply carries the
            // real bill number.
            var rowsEffect = Edit(masterWrapper, detailWrapper, moneyReceiptWrapper, otherCostWrapper, data);
            var ret = new
            {
                DJBH = data["form"].Value<string>("DJBH"),
                DebtMoney = GetDebtMoney(data),
            };
            // Msg holds whatever the transaction set, either save success or save error, and the
            // reply data is built even when the save failed.
            return GenRet.Msg(Msg, ret);
        }

        /// <summary>
        /// Runs before the master row is written. An already settled bill stops the save, an
        /// existing bill keeps its DJBH, and a new bill gets a fresh DJBH and BYZD13 = 4 before the
        /// base hook runs.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            int result = arg.form.Value<int>("YS");
            bool verify = VerifyStatus(arg);
            if (!verify) return false;

            if (!arg.formIsNew) return true;

            // GetNewKey fails when the generated number already exists in PFTHD. The error goes
            // into Msg and returning false stops the private Edit before anything is written.
            var key = GetNewKey("004", "805", "80503003", "PFTHD");
            if (!key.Item1)
            {
                Msg.Set(MsgType.Error, key.Item2);
                return false;
            }

            arg.form["DJBH"] = key.Item2;
            arg.form["BYZD13"] = 4;//设置为BY3为 入库单
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// Only inserted lines get DJBH stamped. Because the master hook runs first, a new bill's
        /// lines receive the number it has just been given.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Inserted)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }

            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// YS is read as an int, and a missing YS converts to 0, so only a form with a nonzero YS
        /// (for example "1") triggers settlement. A plain save leaves all other tables untouched.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            int result = arg.form.Value<int>("YS");
            if (result == 0)
            {
                return;
            }
            // A failed bill number inside settlement is raised so the whole save rolls back.
            var settled = EditSettlement(arg);
            if (!settled.Item1)
                throw new Exception(settled.Item2);
        }

        /// <summary>
        /// Runs the settlement chain for one bill inside the caller's transaction. The steps depend
        /// on their order because later ones read balances and bills written by earlier ones. It
        /// returns (false, message) only when a generated number clashes.
        /// </summary>
        private Tuple<bool, string> EditSettlement(EditEventArgs arg)
        {
            // The stored procedure is called with 0, 0, the detail table name, the bill number and
            // form.DM2, in that positional order.
            var sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            db.Sql(sql, new object[] { 0, 0, "PFTHDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM2") }).Execute();

            // 更新退货申请单的退货数量
            sql = @"update FTSNDMX set SL_2 = SD.SL+DD.SL_2 from PFTHD as SM, PFTHDMX as SD, FTSND as DM, FTSNDMX as DD  where SM.DJBH=@0 and SM.DJBH = SD.DJBH and SM.BYZD3=DM.DJBH and DM.DJBH=DD.DJBH and SD.SPDM=DD.SPDM and SD.GG1DM=DD.GG1DM and SD.GG2DM=DD.GG2DM;
                    update FTSND set SL_2 = isnull(SM.SL, 0)+isnull(DM.SL_2, 0) from PFTHD as SM, FTSND as DM where SM.DJBH=@0 and SM.BYZD3=DM.DJBH";
            // The first statement adds each PFTHDMX line's SL to the FTSNDMX line with the same
            // SPDM, GG1DM and GG2DM on the bill named by PFTHD.BYZD3. For example, SL_2 4 plus a
            // returned SL of 3 becomes 7. The second statement adds the master SL to FTSND.SL_2.
            // When BYZD3 matches no FTSND bill, both statements change nothing.
            db.Sql(sql, new object[] { arg.form.Value<string>("DJBH") }).Execute();

            // 自动结算退货申请单
            sql = "update FTSND set JS='1', JSR=@1, JSRQ=@2 where DJBH=(select BYZD3 from PFTHD where DJBH= @0) and isnull(SP,'0')<>'1'";
            // JS is set before SP because both statements require SP not to be '1'. Running the SP
            // update first would stop this one from matching.
            db.Sql(sql, new object[] { arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate() }).Execute();
            sql = "update FTSND set SP='1', SPR=@1, SPRQ=@2 where DJBH=(select BYZD3 from PFTHD where DJBH= @0) and isnull(SP,'0')<>'1'";
            db.Sql(sql, new object[] { arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate() }).Execute();

            sql = @"update FTSQDMX set SL_2 = SD.SL+DD.SL_2 from PFTHD as SM, PFTHDMX as SD, FTSQD as DM, FTSQDMX as DD  where SM.DJBH=@0 and SM.DJBH = SD.DJBH and SM.LXDJ=DM.DJBH and DM.DJBH=DD.DJBH and SD.SPDM=DD.SPDM and SD.GG1DM=DD.GG1DM and SD.GG2DM=DD.GG2DM;
                    update FTSQD set SL_2 = isnull(SM.SL, 0)+isnull(DM.SL_2, 0) from PFTHD as SM, FTSQD as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH";
            // Same quantity roll-up as above, but it follows PFTHD.LXDJ to the FTSQD and FTSQDMX
            // bills.
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();
            // 自动结算关联的销售退货申请单
            sql = "update FTSQD set JS='1', JSR=@1, JSRQ=@2 where DJBH= (select LXDJ from PFTHD where DJBH= @0) and isnull(SP, '0')<>'1' and not exists(select 1 from FTSQDMX where DJBH=FTSQD.DJBH and isnull(SL, 0)-isnull(SL_3, 0) > isnull(SL_2, 0))";
            // FTSQD is closed only when no FTSQDMX line still has SL minus SL_3 greater than SL_2.
            // SL 10, SL_3 2 and SL_2 7 leave 8 > 7, which blocks it, while SL_2 8 allows it. As
            // with FTSND, JS is set before SP.
            db.Sql(sql, new object[] { arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate() }).Execute();
            sql = "update FTSQD set SP='1', SPR=@1, SPRQ=@2 where DJBH= (select LXDJ from PFTHD where DJBH= @0) and isnull(SP, '0')<>'1' and not exists(select 1 from FTSQDMX where DJBH=FTSQD.DJBH and isnull(SL, 0)-isnull(SL_3, 0) > isnull(SL_2, 0))";
            db.Sql(sql, new object[] { arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate() }).Execute();


            /*****批发退货执行结算历史业务******/

            #region 批发退货历史业务

            //获取参数设置AutoJZForPF 0不勾选，1自动结算勾选，2为自动结算置灰
            sql = "select AutoJZForPF from WangPu_ParamSetting WHERE ID = 1";
            // The value is read from the ID = 1 row and later decides the JZ flag here and,
            // together with MAIN2.BFLT5, whether the bill posting procedures run.
            int paramSettingJz = db.Sql(sql).QuerySingle<int>();

            double je = arg.form.Value<double>("YSJE");//应收金额
            double sfje = arg.form.Value<double>("SSJE");//实收金额
            if (paramSettingJz == 1)//自动结算勾选
            {
                //判断是否有优惠金额，是写1，否写0
                String YhJe = "";
                // JZ becomes "1" whenever YSJE is at least SSJE, including equality. YSJE 100 with
                // SSJE 90 or 100 gives "1", and SSJE 120 gives "0".
                if (je >= sfje)
                {
                    YhJe = "1";
                }
                else
                {
                    YhJe = "0";
                }
                // Setting YS='1' is what VerifyStatus later checks, so after this update the bill
                // can no longer be saved again.
                sql = @"update PFTHD set YS='1',YSRQ=@1,YSR=@2,JZ=@3,JZRQ=@1,JZR=@2 where DJBH=@0";
                db.Sql(sql, new object[] { arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSRQ"), arg.form.Value<string>("YSR"), YhJe}).Execute();
            }
            else //不勾选或者置灰
            {
                sql = @"update PFTHD set YS='1',YSRQ=@1,YSR=@2,JZ='0',JZRQ=@1,JZR=@2 where DJBH=@0";
                db.Sql(sql, new object[] { arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSRQ"), arg.form.Value<string>("YSR") }).Execute();
            }
            
            // 收款

            sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
            // Finds whether the customer in DM1 already has a YSYF row with SFLX '1'. If so, the
            // bill's JE is subtracted from it, otherwise a row is inserted with -JE. Balance 1200
            // and JE 500 give 700; with no row the new balance is -500.
            var cnt = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
            if (cnt > 0)
                sql = @"update YSYF set JE=isnull(YSYF.JE, 0) - A.JE from PFTHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
            else
                sql = @"insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(-A.JE, 0), 0, 0 from PFTHD as A where A.DJBH=@1";
            db.Sql(sql, new object[] { arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH") }).Execute();

            //抹零金额
            string zrdjbh = "";
            // A nonzero ZRJE creates a YSTZD bill. A numbering clash returns the failure tuple,
            // which OnAfterEdit turns into an exception.
            if (arg.form.Value<decimal>("ZRJE") != 0)
            {
                var keyForZr = GetNewKey("011", "81103", "81103001", "YSTZD");
                if (!keyForZr.Item1)
                    return keyForZr;
                zrdjbh = keyForZr.Item2;
                sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                // This balance is read after the return has been posted above, and it is stored as
                // JE_3 of the YSTZD bill.
                decimal le = db.Sql(sql, new object[] { arg.form.Value<string>("DM1") }).QuerySingle<decimal>();
                // The YSTZD row takes ZRJE as JE, '000' as DM1 and the customer as DM2, and points
                // back to this bill through YDJH.
                sql = @"insert into YSTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,ZDR,FPLX,DAYS,JE_3,JZ,JZRQ,JZR,BZ) 
                       select @0 AS DJBH, @1 AS RQ, CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,DJBH,QDDM,'000' AS DM1,DM1 AS DM2,ZRJE AS JE,0 AS JE_1,ZDR,'0' AS FPLX,4 AS DAYS,@2 AS JE_3,'1' AS JZ,@1 AS JZRQ,YSR AS JZR,'抹零' AS BZ from PFTHD where DJBH=@3";
                db.Sql(sql, new object[] { zrdjbh, arg.form.Value<string>("YSRQ"), le, arg.form.Value<string>("DJBH") }).Execute();
                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                cnt = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                // The YSTZD amount is then added to the customer balance. ZRJE 5 on a balance of
                // 700 gives 705.
                if (cnt > 0)
                    sql = @"update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from YSTZD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql = @"insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from YSTZD as A where A.DJBH=@1";
                db.Sql(sql, new object[] { arg.form.Value<string>("DM1"), zrdjbh }).Execute();
            }

            //客户销售费用
            string ffdjbh = "";
            // A nonzero FYJE creates an XHFYD bill whose JE is -FYJE. Its lines copy PFTHD_FY with
            // negated JE and take BYZD3 from form.ZSR.
            if (arg.form.Value<decimal>("FYJE") != 0)
            {
                var keyForFy = GetNewKey("011", "81103", "81103002", "XHFYD");
                if (!keyForFy.Item1)
                    return keyForFy;
                ffdjbh = keyForFy.Item2;
                sql = @"insert into dbo.XHFYD(DJBH,RQ,YDJH,LXDJ,QDDM,DM2,FFXZ,FPLX,DAYS,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 AS DJBH, @1 AS RQ, DJBH AS YDJH,DJBH AS LXDJ,QDDM,DM1 AS DM2,'1' AS FFXZ,0 AS FPLX,4 AS DAYS,YGDM,-FYJE AS JE,0 AS JE_1,LL,ZDR,CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,'费用' AS BZ,'1' AS JZ,@1 AS JZRQ,YSR AS JZR from PFTHD where DJBH=@2";
                db.Sql(sql, new object[] { ffdjbh, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DJBH") }).Execute();

                sql = @"insert into XHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                        select @0 AS DJBH,MXBH,KMDM,-JE AS JE,@1 as BYZD3,BZ from PFTHD_FY where DJBH=@2";
                db.Sql(sql, new object[] { ffdjbh, arg.form.Value<string>("ZSR"), arg.form.Value<string>("DJBH") }).Execute();

                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                cnt = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                // Adding the negative XHFYD amount lowers the balance. FYJE 20 on a balance of 705
                // gives 685.
                if (cnt > 0)
                    sql = @"update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from XHFYD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql = @"insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from XHFYD as A where A.DJBH=@1";
                db.Sql(sql, new object[] { arg.form.Value<string>("DM1"), ffdjbh }).Execute();
            }

            // When BYZD11 is 0, settlement ends here and no XHSKD bill is made.
            if (arg.form.Value<decimal>("BYZD11") == 0)
                return Tuple.Create(true, "");

            var keyForXskd = GetNewKey("011", "81103", "81103004", "XHSKD");
            if (!keyForXskd.Item1)
                return keyForXskd;
            var djbh = keyForXskd.Item2;

            /**添加付款类型为"退货不退款"时 字段FPLX对应 处理**/
            var fplxBz = "0";
            var sl = arg.form.Value<decimal>("SL");
            // FPLX is "1" only when the bill's SL is 0 and neither a YSTZD nor an XHFYD bill was
            // created in this run.
            if (sl == 0 && String.IsNullOrEmpty(zrdjbh) && String.IsNullOrEmpty(ffdjbh))
            {
                fplxBz = "1";
            }





            // The XHSKD header stores -BYZD8 as SJJE, takes ZSR as DM2 (or '000' when null) and
            // takes BZ from form.SKBZ. JE and JE_1 start at 0 and are totalled from the lines
            // below.
            sql = @"insert into XHSKD(DJBH, RQ, QDDM, DM1, FPLX, DM2, SJJE, JE, JE_1, BYZD3, RQ_4, SYJY, ZDR,YGDM,BZ) 
                    select @0 AS DJBH, @1 AS RQ, QDDM, @2 AS DM1, @5 AS FPLX, ISNULL(ZSR,'000') AS DM2, -BYZD8 AS SJJE, 0 AS JE, 0 AS JE_1, DJBH, CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4, '0' AS SYJY, ZDR,YGDM,@4 AS BZ  from PFTHD where DJBH=@3";
            db.Sql(sql, new object[] { djbh, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH"), arg.form.Value<string>("SKBZ"), fplxBz }).Execute();

            sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                   select @0 AS DJBH, 1 AS MXBH, '1' AS DJXZ, DJBH AS LXDJ, RQ, -JE AS JE_1, JE_1 AS JE_2, -(CASE WHEN isnull(BYZD8, 0) > (isnull(JE, 0)-isnull(JE_1, 0)) THEN (isnull(JE, 0)-isnull(JE_1, 0)) ELSE isnull(BYZD8, 0) END) AS JE, BZ from PFTHD where DJBH=@1";
            db.Sql(sql, new object[] { djbh, arg.form.Value<string>("DJBH") }).Execute();

            if (!String.IsNullOrEmpty(zrdjbh))
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                        select @0 AS DJBH, 3 AS MXBH, 'A' AS DJXZ, DJBH, RQ, JE, 0, JE, BZ from YSTZD where YDJH=@1";
                db.Sql(sql, new object[] { djbh, arg.form.Value<string>("DJBH") }).Execute();
            }

            if (!String.IsNullOrEmpty(ffdjbh))
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 AS DJBH, 4 AS MXBH, 'B' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE,JE AS JE_1, 0 AS JE_2,BZ from XHFYD where DJBH=@1";
                db.Sql(sql, new object[] { djbh, ffdjbh }).Execute();
            }

            // Receipt rows from PFTHD_SK are copied into XHSKDMX1 with JE negated.
            sql = @"insert into XHSKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0, MXBH, KMDM,-JE,BZ from PFTHD_SK where DJBH=@1";
            db.Sql(sql, new object[] { djbh, arg.form.Value<string>("DJBH") }).Execute();

            // The header totals are the sums of the XHSKDMX lines. Lines of -300 and 5 give JE
            // -295, and with no lines ISNULL makes the sum 0.
            sql = @"UPDATE XHSKD SET 
                            JE=(SELECT Isnull(SUM(JE),0) FROM XHSKDMX WHERE DJBH=@0),
                            JE_1=(SELECT Isnull(SUM(JE_1),0) FROM XHSKDMX WHERE DJBH=@0)
                                WHERE DJBH=@0";
            //当输入的金额为0时，收款金额为0
            if (sl == 0 && arg.form.Value<decimal>("BYZD8") < 0)
            {
                // SL here is the value read from the form earlier, and BYZD8 is also read from the
                // form, not from the saved row.
                sql = @"UPDATE XHSKD SET 
                            JE=0 ,
                            JE_1=(SELECT Isnull(SUM(JE_1),0) FROM XHSKDMX WHERE DJBH=@0)
                                WHERE DJBH=@0";
            }
            db.Sql(sql, new object[] { djbh }).Execute();

            // When BFLT5 of MAIN2 row '0' is 2, the posting procedures always run. Otherwise they
            // run only when AutoJZForPF is 1.
            int whetherOpenSaveJaveMoney = db.Sql("SELECT BFLT5 FROM dbo.MAIN2 WHERE ID = '0'").QuerySingle<int>();

            if (whetherOpenSaveJaveMoney != 2)
            {
                if (paramSettingJz == 1)//参数设置自动结算勾选
                {
                    // Both procedures get the new XHSKD number. The second one also gets 0, the
                    // settling user and the settle date.
                    sql = "EXEC Pro_UpdateXJYH @0,@1,@2";
                    db.Sql(sql, new object[] { djbh, 1, 0 }).Execute();

                    //更新收付款单
                    sql = "EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                    db.Sql(sql, new object[] { djbh, 0, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ") }).Execute();
                    sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                    // The balance is read after both procedures have run, so JE_3 of the XHSKD
                    // bill holds the customer's balance after posting.
                    decimal ffx = db.Sql(sql, new object[] { arg.form.Value<string>("DM1") }).QuerySingle<decimal>();
                    sql = @"update XHSKD set JE_3=@0 where DJBH=@1";
                    db.Sql(sql, new object[] { ffx, djbh}).Execute();
                    return Tuple.Create(true, "");
                }
                else//参数设置自动结算未勾选或者置灰
                {
                    return Tuple.Create(true, "");
                }

            }
            else
            {
                // Same posting sequence as the automatic branch above, run regardless of
                // AutoJZForPF.
                sql = "EXEC Pro_UpdateXJYH @0,@1,@2";
                db.Sql(sql, new object[] { djbh, 1, 0 }).Execute();
                sql = "EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                db.Sql(sql, new object[] { djbh, 0, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ") }).Execute();
                sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                decimal ffy = db.Sql(sql, new object[] { arg.form.Value<string>("DM1") }).QuerySingle<decimal>();
                sql = @"update XHSKD set JE_3=@0 where DJBH=@1";
                db.Sql(sql, new object[] { ffy, djbh}).Execute();
                return Tuple.Create(true, "");
            }
            #endregion
        }


        /// <summary>
        /// Requires data to carry a "form" object. It counts KeHu rows with KHDM equal to form.DM1
        /// and sets the error message when there are none.
        /// </summary>
        private bool VerifyKehu(JObject data)
        {
            var sql = "select count(1) from KeHu where KHDM = @0";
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
            // A new bill whose DJBH matches no row counts 0 and passes. Only an existing bill with
            // YS '1' is rejected.
            var sql = "select count(1) from PFTHD where DJBH = @0 and Isnull(YS,'0')='1'";
            var count = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已结算不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Used after a save. It reads the customer from form.DM1, asks YSYFService with the
        /// argument 1, and converts the DebtMoney member with GConvert.ToDecimal.
        /// </summary>
        private decimal GetDebtMoney(JObject data)
        {
            var ret = new decimal(0);
            var ysyfService = new YSYFService();

            RequestWrapper request = RequestWrapper.Instance()
                .SetRequestData("khdm", data["form"].Value<string>("DM1"));
            var debtMoney = ysyfService.GetDebtMoney(request, 1);
            ret = Bralalia.Utils.GConvert.ToDecimal(debtMoney.DebtMoney);
            return ret;
        }

        /// <summary>
        /// Same lookup as the JObject overload, but it takes the customer from the request key
        /// "dm1", as GetDetails supplies it.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            var ret = new decimal(0);
            var ysyfService = new YSYFService();

            RequestWrapper request = RequestWrapper.Instance()
                .SetRequestData("khdm", data["dm1"]);
            var debtMoney = ysyfService.GetDebtMoney(request, 1);
            ret = Bralalia.Utils.GConvert.ToDecimal(debtMoney.DebtMoney);
            return ret;
        }

        /// <summary>
        /// 生成单据唯一编号
        /// </summary>
        /// <returns></returns>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            // Asks the coding rule service for the next number, then checks that no row in
            // tableName already uses it as DJBH. Callers pass fixed names (PFTHD, YSTZD, XHFYD,
            // XHSKD), and only Item2 of a successful result is a number.
            var svr = new BillCodingRuleService();
            string key = svr.GetNewKey(listID, moduleID, funcID, true);
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var cnt = db.Sql(sql, key).QuerySingle<int>();
            if (cnt == 0)
                return Tuple.Create(true, key);
            return Tuple.Create(false, string.Format("单号:{0}重复", key));
        }

        /// <summary>
        /// Runs the whole save in one transaction. The master goes first through the hooks, then
        /// the lines grouped by operation, then the receipt and cost tables are replaced, and
        /// finally OnAfterEdit runs. It returns the master row count plus the line row counts.
        /// </summary>
        private int Edit(RequestWrapper formWrapper, RequestWrapper listWrapper, RequestWrapper receiptWrapper, RequestWrapper costWrapper, JObject data)
        {
            // The keys of data["list"] choose both the OptType given to the hooks and the
            // statement built from the line wrapper.
            Dictionary<string, OptType> types = new Dictionary<string, OptType>{
                {"deleted", OptType.Deleted} , {"updated", OptType.Updated} , {"inserted", OptType.Inserted} 
            };
            Dictionary<string, Func<RequestWrapper, int>> handles = new Dictionary<string, Func<RequestWrapper, int>>{
                {"deleted", (w)=>BuilderParse(w.ToParamDelete()).Execute()} ,
                {"updated",(w)=>BuilderParse(w.ToParamUpdate()).Execute()} , 
                {"inserted",(w)=>BuilderParse(w.ToParamInsert()).Execute()} 
            };

            int rowsAffected = 0;
            Logger("编辑记录", () =>
            {
                db.UseTransaction();
                EditEventArgs editArgs = new EditEventArgs()
                {
                    db = db,
                    form = data["form"],
                    list = data["list"],
                };
                if (data["form"] != null && formWrapper != null)
                {
                    editArgs.wrapper = formWrapper;

                    // When the key query finds no stored row, formOld falls back to an empty
                    // JObject. That exact type is what marks the form as new below.
                    editArgs.formOld = GetDynamic(formWrapper.SetRequestData(editArgs.form).ToParamQuery()) ?? new JObject();

                    var continueExecute = OnBeforEdit(editArgs);
                    if (!continueExecute) return;

                    if (editArgs.formOld.GetType() == typeof(JObject))
                    {
                        editArgs.formIsNew = true;
                    }
                    continueExecute = OnBeforEditMaster(editArgs);
                    if (!continueExecute) return;
                    // The form is loaded into the wrapper again because the master hook may have
                    // set DJBH and BYZD13 after the first load.
                    formWrapper.SetRequestData(editArgs.form);
                    if (editArgs.formIsNew)
                        rowsAffected = BuilderParse(formWrapper.ToParamInsert()).Execute();
                    else
                        rowsAffected = BuilderParse(formWrapper.ToParamUpdate()).Execute();
                    editArgs.executeValue = rowsAffected;
                    OnAfterEditMaster(editArgs);


                    // For an existing bill, form fields missing from the request are filled from
                    // the stored row, with null stored as an empty string. This lets settlement
                    // read values such as YSJE or DM2 that the client did not send.
                    if (editArgs.formOld != null && editArgs.formOld.GetType() != typeof(JObject))
                        EachHelper.EachObjectProperty(editArgs.formOld, (i, name, value) =>
                        {
                            if (editArgs.form[name] == null)
                                editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                        });
                }

                if (data["list"] != null && listWrapper != null)
                {
                    editArgs.wrapper = listWrapper;
                    foreach (JProperty p in data["list"].Children())
                    {
                        // Properties of "list" other than deleted, updated and inserted are
                        // skipped.
                        if (!handles.ContainsKey(p.Name)) continue;

                        foreach (var row in p.Value.Children())
                        {
                            editArgs.row = row;
                            editArgs.type = types[p.Name];

                            var continueExecute = OnBeforEditDetail(editArgs);
                            // A detail hook returning false skips only that line. The other lines
                            // are still written.
                            if (!continueExecute) continue;

                            editArgs.executeValue = handles[p.Name](listWrapper.SetRequestData(row));
                            rowsAffected += (int)editArgs.executeValue;

                            OnAfterEditDetail(editArgs);
                        }
                    }
                }

                // Receipt rows are replaced by deleting every PFTHD_SK row of the bill and
                // inserting the sent rows. Their counts do not add to rowsAffected.
                if (data["receipt"] != null && receiptWrapper != null)
                {
                    //删除旧数据
                    ParamDelete deleteParam = ParamDelete.Instance().From("PFTHD_SK").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(deleteParam).Execute();

                    foreach (var row in data["receipt"].Children())
                    {
                        // Each row is stamped with the form's DJBH, which for a new bill is the
                        // number assigned earlier in this call.
                        row["DJBH"] = data["form"].Value<string>("DJBH");

                        handles["inserted"](receiptWrapper.SetRequestData(row));
                    }
                }

                if (data["cost"] != null && costWrapper != null)
                {
                    ParamDelete deleteParam = ParamDelete.Instance().From("PFTHD_FY").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(deleteParam).Execute();
                    foreach (var row in data["cost"].Children())
                    {
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](costWrapper.SetRequestData(row));
                    }
                }
                editArgs.executeValue = rowsAffected;
                editArgs.wrapper = formWrapper;
                // OnAfterEdit runs before commit, so an exception from settlement reaches the
                // error callback, which rolls back the master, lines and receipt and cost rows
                // together.
                OnAfterEdit(editArgs);
                // Commit and the success message happen only when the master or the lines wrote at
                // least one row.
                if (rowsAffected > 0)
                {
                    db.Commit();
                    Msg.Set(MsgType.OK, APP.MSG_SAVE_SUCCESS);
                }
            }, (e) =>
            {
                db.Rollback();
                Msg.Set(MsgType.Error, APP.MSG_SAVE_ERROR);
            });

            return rowsAffected;
        }

        /// <summary>
        /// 批量复制
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditBatchCopy(JObject data)
        {
            // Copies the bill "DJBH" once for every entry in "khArr", giving each copy a new
            // number and that entry's KHDM as customer. It returns 1 only after the single commit
            // at the end.
            var ret = 0;
            var khArr = data["khArr"];
            var ydjh = data.Value<string>("DJBH");
            Logger("批量复制", () =>
            {
                string sql = "";
                db.UseTransaction();
                // An empty khArr copies nothing, yet still commits and returns 1.
                foreach (var row in khArr.Children())
                {

                    //生成新的单号
                    var keyObj = GetNewKey("004", "805", "80503003", "PFTHD");
                    if (!keyObj.Item1)
                    {
                        db.Rollback();
                        Msg.Set(MsgType.Error, keyObj.Item2);
                        // On a numbering clash the copies made earlier in the loop are rolled back.
                        return;
                    }
                    var djbh = keyObj.Item2;
                    var khdm = row.Value<string>("KHDM");
                    // The copy resets YS, JZ, JS, SH, SP and LL to '0' and sets RQ and RQ_4 to the
                    // current date. All other columns, including YSJE and SKBZ, are copied from
                    // the source bill.
                    sql = @"INSERT INTO dbo.PFTHD (DJBH, RQ, FPLX, LYLX, DAYS, DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, YS, JZ, JS, SH, SP, LL, LLR, ZS ,ZSR, ZDR, RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12, BYZD13, SKBZ, YSJE, BZ)
                    SELECT @0 AS DJBH, @1 AS RQ, FPLX, LYLX, DAYS, @2 AS DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, '0' AS YS, '0' AS JZ, '0' AS JS, '0' AS SH, '0' AS SP, '0' AS LL, LLR, ZS, ZSR, ZDR, @1 AS RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12 ,BYZD13, SKBZ, YSJE, BZ FROM PFTHD WHERE DJBH = @3";
                    db.Sql(sql, new object[] { djbh, GDateTime.GetDate(), khdm, ydjh }).Execute();

                    sql = @"INSERT INTO DBO.PFTHDMX (DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13)
                        SELECT @0 AS DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13 FROM PFTHDMX WHERE DJBH = @1";
                    // Lines keep their MXBH, so each copy's line numbers match the source bill.
                    db.Sql(sql, new object[] { djbh, ydjh }).Execute();

                    sql = @"UPDATE PFTHD SET
                                        SL = B.SL,  JE = B.JE, BZJE = B.BZJE
                                        FROM PFTHD A ,
		                                         (SELECT DJBH,SUM(SL) AS SL, SUM(JE) AS JE, SUM(BZJE) AS BZJE FROM PFTHDMX  WHERE DJBH = @0 GROUP BY DJBH) AS B
		                                        WHERE A.DJBH = B.DJBH";
                    // Totals are recomputed from the copied lines, so lines with SL 2 and 3 give
                    // SL 5. When the source has no lines, the subquery is empty and the copied
                    // master totals remain.
                    db.Sql(sql, djbh).Execute();
                }
                db.Commit();
                ret = 1;

            }, (e) => db.Rollback());

            return ret;
        }
    }
}
