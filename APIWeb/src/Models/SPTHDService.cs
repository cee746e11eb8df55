/*
 * Reads and saves a document held in SPTHD, with its SPTHDMX line rows and its SPTHD_SK and
 * SPTHD_FY rows, using the db connection, Msg and edit hooks inherited from ServiceBase.
 * GetDetails gathers everything for one request["djbh"]: the lines grouped by SPDM, each line
 * carrying stock read from SPKCB, plus the two side lists. Edit builds three XML-configured
 * RequestWrappers and runs one transaction. It writes the header through OnBeforEditMaster, which
 * may allocate a new DJBH, then applies the deleted, updated and inserted line groups, then
 * replaces all SPTHD_SK rows. When the form's YS is not 0, OnAfterEdit runs EditSettlement, a
 * chain of stock, linked-document, balance and generated-document statements, and a failure there
 * makes Edit roll back.
 */
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
namespace API.Web.Models
{
    /// <summary>
    /// Each statement here goes through the inherited db object, including those in the hooks,
    /// which is the same object on which Edit turns on its transaction.
    /// </summary>
    public class SPTHDService : ServiceBase<SPTHD>
    {
        /// <summary>
        /// The three parts come from separate queries on the same request["djbh"], not from one
        /// combined read.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic results = new System.Dynamic.ExpandoObject();
            results.DetailsOfGoods = GetDetailsOfGoods(request);
            results.DetailsOfReceipt = GetDetailsOfReceipt(request);
            results.DetailsOfCost = GetDetailsOfCost(request);
            return results;
        }

        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            var returns = new List<OrderFirst>();
            // The inner joins drop any line whose SPDM, GG1DM or GG2DM has no match in SHANGPIN,
            // GuiGe1 or GuiGe2. DifferenceSL treats a null SL_1 as 0, so SL 10 with SL_1 null
            // gives 10.
            var sql = @"select SPTHDMX.DJBH, SPTHDMX.MXBH, Isnull(SPTHDMX.HH,0) as HH,SPTHDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        SPTHDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, SPTHDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        SPTHDMX.BYZD12, SPTHDMX.CKJ, SPTHDMX.ZK, SPTHDMX.DJ, SPTHDMX.SL, isnull(SPTHDMX.SL_1,0) AS SL_1, isnull(SPTHDMX.SL_2,0) AS SL_2, (SPTHDMX.SL - isnull(SPTHDMX.SL_1,0)) as DifferenceSL, SPTHDMX.JE,
                        SPTHDMX.BZ,isnull(SPTHDMX.BYZD1,0) as BYZD1 from SPTHDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON SPTHDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON SPTHDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON SPTHDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE SPTHDMX.DJBH = @0 
                        Order By SPTHDMX.HH,SPTHDMX.SPDM,SPTHDMX.GG1DM,SPTHDMX.GG2DM";
            var dataList = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>(); //单据明细
            sql = "SELECT DM2 FROM SPTHD WITH (NOLOCK) WHERE DJBH = @0";
            // The header's DM2 is read once and used as CKDM in every line's stock lookup below.
            var warehouse = db.Sql(sql, request["djbh"]).QuerySingle<string>(); //得到仓库代码

            foreach (var details in dataList)
            {
                // This runs one query per line. AvailableSL is SL minus SL_1 of the SPKCB row for
                // the same SPDM, GG1DM, GG2DM and warehouse, so SL 50 with SL_1 12 gives 38.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                details.AvailableSL = db.Sql(sql, details.SPDM, details.GG1DM, details.GG2DM, warehouse)
                                        .QuerySingle<decimal>();
            }

            // SPMC and ZJF come from the SHANGPIN join on SPDM, so they ride along in the key. The
            // sums add over the lines of one SPDM: lines with SL 3 and 5 and JE 30 and 50 give SL
            // 8 and JE 80. GroupBy yields groups in order of first appearance, so the groups
            // follow the SQL ordering.
            var secondLevelGroupData = 
                from details in dataList 
                group details by new { details.SPDM, details.SPMC, details.ZJF } into grouping
                select new { grouping.Key.SPDM, grouping.Key.SPMC, grouping.Key.ZJF,
                             SL = grouping.Sum(details => details.SL),
                             JE = grouping.Sum(details => details.JE) };

            foreach (var row in secondLevelGroupData)
            {
                var firstLevelEntity = new OrderFirst
                {
                    SPDM = row.SPDM, 
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF,
                };
                // Lines are picked again by SPDM alone and sorted by GG1DM, then GG2DM. This
                // replaces the HH order inside each group, though the stable sort keeps HH order
                // among ties.
                firstLevelEntity.Details = dataList.Where(details => details.SPDM.Equals(row.SPDM))
                                                  .OrderBy(details => details.GG1DM)
                                                  .ThenBy(details => details.GG2DM).ToList();
                returns.Add(firstLevelEntity);
            }
            return returns;
        }

        private dynamic GetDetailsOfReceipt(RequestWrapper request)
        {
            ParamQuery selectQuery = ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("SPTHD_SK")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");
            // A null result becomes an empty list, so callers always get a list.
            return GetDynamicList(selectQuery) ?? new List<dynamic>();
        }

        private dynamic GetDetailsOfCost(RequestWrapper request)
        {
            ParamQuery selectQuery = ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("SPTHD_FY")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");
            // Same as GetDetailsOfReceipt except that it reads SPTHD_FY.
            return GetDynamicList(selectQuery) ?? new List<dynamic>();
        }

        /// <summary>
        /// The three deletes go in one batch: lines first, then SPTHD_SK, then the header. result
        /// holds whatever Execute reports for the batch, and stays 0 unless the action reaches the
        /// assignment.
        /// </summary>
        public int EditDelete(JObject data)
        {
            int result = 0;
            Action handle = () => {
                var djbh = data.Value<string>("djbh");
                var sql = "delete from SPTHDMX where djbh=@0;delete from SPTHD_SK where djbh=@0;delete from SPTHD where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            };
            Logger("商品进货单删除", handle);
            return result;
        }

        /// <summary>
        /// The stored PrintCount is raised by count rather than set to it, so PrintCount 2 with
        /// count 3 becomes 5.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int result = 0;
            Action handle = () =>
            {
                var djbh = data.Value<string>("djbh");
                var count = data.Value<int>("count");
                var sql = @"update SPTHD set PrintCount = PrintCount + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            };
            Logger("商品退货单打印", handle);
            return result;
        }

        public object Edit(JObject data)
        {
            // Each settings block names the table, the key fields used in the where clause and,
            // through columns ignore, the fields to leave out. For the lines, these are the joined
            // display fields that GetDetailsOfGoods adds.
            string idx0 =
@"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SPTHD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            string idx1 =
@"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SPTHDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            // SPTHD_SK rows have no ignore list.
            string idx2 =
@"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SPTHD_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";
            var requestOfForm = RequestWrapper.Instance().LoadSettingXmlString(idx0);
            var requestOfList = RequestWrapper.Instance().LoadSettingXmlString(idx1);
            var requestOfReceipt = RequestWrapper.Instance().LoadSettingXmlString(idx2);
            var result = Edit(requestOfForm, requestOfList, requestOfReceipt, data);
            // arg.form is the same JToken as data["form"], so for a new document the DJBH written
            // by OnBeforEditMaster is the one returned here, together with the Msg set during the
            // inner Edit.
            return GenRet.Msg(Msg, new { ID = data["form"].Value<string>("DJBH") });
        }
        /// <summary>
        /// The next number comes from BillCodingRuleService and is then looked up in tableName. The
        /// code treats a 0 result as no row holding that number and returns it with true. Otherwise
        /// it returns false and a message naming the number.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var service = new BillCodingRuleService();
            var newDjbh = service.GetNewKey(listID, moduleID, funcID, true);
            var sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var rows = db.Sql(sql, newDjbh).QuerySingle<int>();
            if (rows == 0) return Tuple.Create<bool, string>(true, newDjbh);
            return Tuple.Create<bool, string>(false, string.Format("单号:{0}重复", newDjbh));
        }

        /// <summary>
        /// YS 1 asks for settlement. An empty YSRQ is filled with today's date first, and
        /// VerifyStatus then rejects a document whose stored row already has YS '1'. That check
        /// reads the stored row, so it sees the state from before this save.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            var status = arg.form.Value<int>("YS");
            if (status == 1 && string.IsNullOrEmpty(arg.form.Value<string>("YSRQ")))
            {
                arg.form["YSRQ"] = GDateTime.GetDate();
            }
            if (status == 1)
            {
                var result = VerifyStatus(arg);
                if (!result) return false;
            }
            // Existing documents stop here with true and do not reach the base hook. Only new ones
            // get a number.
            if (!arg.formIsNew) return true;
            //获取新单号
            var newDjbh = GetNewKey("002", "803", "80304003", "SPTHD");
            // A number that already exists in SPTHD aborts the whole save before any write, with
            // the duplicate message in Msg.
            if (!newDjbh.Item1)
            {
                this.Msg.Set(MsgType.Error, newDjbh.Item2);
                return false;
            }
            arg.form["DJBH"] = newDjbh.Item2;
            // BYZD13 is later copied as DAYS into YFTZD and JHFYD by EditSettlement.
            arg.form["BYZD13"] = 4;
            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Inserted)
            {
                // This works because Edit runs the master hook before the lines, so a new
                // document's DJBH is already in the form.
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Any YS other than 0 runs settlement. On failure, executeValue is set to 0, and Edit uses
        /// that to roll back.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            // 判断单据是否结算，如果结算则执行结算逻辑
            var status = arg.form.Value<int>("YS");
            if (status == 0) return;
            var settlement = EditSettlement(arg);
            if (!settlement.Item1)
            {
                this.Msg.Set(MsgType.Error, settlement.Item2);
                arg.executeValue = 0;
            }
        }
        /// <summary>
        /// The statements run in a fixed order, each seeing the results of those before it. The
        /// method returns early with success when the supplier's BYZD1 is 0, when BYZD8 is 0, or
        /// when BFLT5 is not 2. It fails only when a generated number already exists. Statements
        /// already run are then undone only by Edit's rollback.
        /// </summary>
        private Tuple<bool, string> EditSettlement(EditEventArgs arg)
        {
            // 更新商品出入库
            var sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            db.Sql(sql, 0, 1, "SPTHDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM2")).Execute();
            // 更新进货单的已生成协议量
            sql = @"update JTSNDMX set SL_2 = SD.SL+DD.SL_2 from SPTHD as SM, SPTHDMX as SD, JTSND as DM, JTSNDMX as DD 
                    where SM.DJBH=@0 and SM.DJBH = SD.DJBH and SM.BYZD3=DM.DJBH and DM.DJBH=DD.DJBH and SD.SPDM=DD.SPDM and SD.GG1DM=DD.GG1DM and SD.GG2DM=DD.GG2DM;
                    update JTSND set SL_2 = ISNULL(SM.SL, 0)+ISNULL(DM.SL_2, 0) from SPTHD as SM, JTSND as DM where SM.DJBH=@0 and SM.BYZD3=DM.DJBH";
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();
            // Both this update and the next require SP not to be '1'. JS must be set first,
            // because once the next statement sets SP to '1', this one would match nothing.
            sql = @"UPDATE JTSND SET JS='1', JSR=@1, JSRQ=@2 WHERE DJBH=(SELECT BYZD3 FROM SPTHD WHERE DJBH= @0) AND ISNULL(SP,'0')<>'1'";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();
            sql = @"UPDATE JTSND SET SP='1', SPR=@1, SPRQ=@2 WHERE DJBH=(SELECT BYZD3 FROM SPTHD WHERE DJBH= @0) AND ISNULL(SP,'0')<>'1'";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();
            // 更新采购申请单的已生成的单据量
            sql = @"update JTSQDMX set SL_2 = SD.SL+DD.SL_2 from SPTHD as SM, SPTHDMX as SD, JTSQD as DM, JTSQDMX as DD 
                    where SM.DJBH=@0 and SM.DJBH = SD.DJBH and SM.LXDJ=DM.DJBH and DM.DJBH=DD.DJBH and SD.SPDM=DD.SPDM and SD.GG1DM=DD.GG1DM and SD.GG2DM=DD.GG2DM;
                    update JTSQD set SL_2 = ISNULL(SM.SL, 0)+ISNULL(DM.SL_2, 0) from SPTHD as SM, JTSQD as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH";
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();
            // JTSQD is flagged only when no JTSQDMX line still has SL minus SL_3 above SL_2. For
            // example, SL 10, SL_3 2 and SL_2 7 gives 8, which is above 7, so the flag is blocked.
            // The JS update again has to run before the SP one.
            sql = @"UPDATE JTSQD SET JS='1', JSR=@1, JSRQ=@2 WHERE DJBH= (SELECT LXDJ FROM SPTHD WHERE DJBH= @0) AND ISNULL(SP, '0')<>'1' AND NOT EXISTS(SELECT 1 FROM JTSQDMX WHERE DJBH=JTSQD.DJBH AND ISNULL(SL, 0)-ISNULL(SL_3, 0) > ISNULL(SL_2, 0))";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();
            sql = @"UPDATE JTSQD SET SP='1', SPR=@1, SPRQ=@2 WHERE DJBH= (SELECT LXDJ FROM SPTHD WHERE DJBH= @0) AND ISNULL(SP, '0')<>'1' AND NOT EXISTS(SELECT 1 FROM JTSQDMX WHERE DJBH=JTSQD.DJBH AND ISNULL(SL, 0)-ISNULL(SL_3, 0) > ISNULL(SL_2, 0))";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();
            // 更新单据状态
            sql = "update SPTHD set YSRQ=@1,JZ='1',JZRQ=@1,JZR=@2 where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH"), GDateTime.GetDate(), arg.form.Value<string>("YSR")).Execute();
            // 生成客商余额表
            sql = "select count(1) from YSYF where DM=@0 and SFLX='0'";
            int haveCount = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
            if (haveCount > 0) sql = "update YSYF set JE=ISNULL(YSYF.JE, 0) - A.YSJE from SPTHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='0'";
            else sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '0' as SFLX, @0 as DM, ISNULL(-A.YSJE, 0) as JE, 0 as JE1, 0 as JE2 from SPTHD as A where A.DJBH=@1";
            db.Sql(sql, arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH")).Execute();
            // 合同逻辑
            sql = @"select BYZD1 from GONGHUOSHANG where GHSDM=@0";
            var CTFLAG = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
            // When GONGHUOSHANG.BYZD1 for DM1 is 0, settlement ends successfully and no further
            // documents are generated.
            if (CTFLAG == 0) return Tuple.Create<bool, string>(true, "");
            // 生成往来调整
            string newDjbh = "";
            // A YFTZD is generated only when ZRJE is not 0. totalJE is read from the YSYF row just
            // adjusted above, so it already includes this document's YSJE.
            if (arg.form.Value<decimal>("ZRJE") != 0)
            {
                var request1 = GetNewKey("010", "81102", "81102001", "YFTZD");
                if (!request1.Item1) return request1;
                newDjbh = request1.Item2;
                sql = "select (ISNULL(JE, 0)-ISNULL(JE1, 0)) as JE from YSYF where SFLX='0' and DM=@0";
                var totalJE = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();
                sql = @"insert into YFTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,JE_3,ZDR,FPLX,DAYS,BZ,JZ,JZRQ,JZR)
                       select @0, @1, @1, DJBH,QDDM,'000',DM1,ZRJE as JE,0 as JE_1,@2 as JE_3,ZDR,'0' as FPLX,BYZD13 as DAYS,'抹零' as BZ,'1' as JZ,@1 as JZRQ,YSR as JZR from SPTHD where DJBH=@3";
                db.Sql(sql, newDjbh, arg.form.Value<string>("YSRQ"), totalJE, arg.form.Value<string>("DJBH")).Execute();
            }
            // 生成进货费用单
            string newFYDJBH = "";
            // A nonzero FYJE generates a JHFYD whose JE is -FYJE. Its lines copy SPTHD_FY with JE
            // negated and with the form's ZSR in BYZD3.
            if (arg.form.Value<decimal>("FYJE") != 0)
            {
                var request2 = GetNewKey("010", "81102", "81102002", "JHFYD");
                if (!request2.Item1) return request2;
                newFYDJBH = request2.Item2;
                sql = @"insert into dbo.JHFYD(DJBH,RQ,YDJH,FPLX,FFXZ,DAYS,DM2,QDDM,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 as DJBH, @1 RQ, DJBH as YDJH,FPLX,0 as FFXZ,BYZD13 as DAYS,DM1 as DM2,QDDM,YGDM,-FYJE as JE,0 as JE_1,LL,ZDR,@1 as RQ_4,'费用' as BZ,'1' as JZ,@1 as JZRQ,YSR as JZR from SPTHD where DJBH=@2";
                db.Sql(sql, newFYDJBH, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DJBH")).Execute();
                sql = @"insert into JHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                        select @0 as DJBH,MXBH,KMDM,-JE as JE,@1 as BYZD3,BZ from SPTHD_FY where DJBH=@2";
                db.Sql(sql, newFYDJBH, arg.form.Value<string>("ZSR"), arg.form.Value<string>("DJBH")).Execute();
            }
            // 生成单个进货付款单
            if (arg.form.Value<decimal>("BYZD8") == 0) return Tuple.Create<bool, string>(true, "");
            var request3 = GetNewKey("010", "81102", "81102004", "JHFKD");
            if (!request3.Item1) return request3;
            var newFKDJBH = request3.Item2;
            // JE is BYZD8 capped at JE minus JE_1. For example, BYZD8 300 with JE 1000 and JE_1
            // 800 is capped at 200, while SJJE is still -300. DM2 falls back to '000' when ZSR is
            // null.
            sql = @"insert into JHFKD(DJBH,RQ,QDDM,DM1,FPLX,DM2,SJJE,JYJE,JE_1,JE_2,JE_3,JE,RQ_4,SYJY,ZDR,YGDM,BYZD3,BZ) 
                    select @0 as DJBH, @1 as RQ, QDDM, @2 as DM1, '0' as FPLX, ISNULL(ZSR,'000') as DM2, -BYZD8 as SJJE,0 as JYJE, JE as JE_1,JE_1 as JE_2,0 as JE_3,
                           (case when ISNULL(BYZD8, 0)> (ISNULL(JE, 0)-ISNULL(JE_1, 0)) then (ISNULL(JE, 0)-ISNULL(JE_1, 0)) else ISNULL(BYZD8, 0) end) as JE, 
                           @1 as RQ_4, '0' as SYJY, ZDR,YGDM,DJBH as BYZD3,'ipad端结算生成' as BZ from SPTHD where DJBH=@3;";
            db.Sql(sql, newFKDJBH, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH")).Execute();
            sql = @"insert into JHFKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                select @0 as DJBH, 1 as MXBH, '1' as DJXZ, DJBH as LXDJ, RQ, JE*(-1) as JE_1, JE_1*(-1) as JE_2,(case when ISNULL(BYZD8, 0) > (ISNULL(JE, 0)-ISNULL(JE_1, 0)) then (ISNULL(JE, 0)-ISNULL(JE_1, 0)) else ISNULL(BYZD8, 0) end)*(-1) as JE, '' as BZ  from SPTHD where DJBH=@1";
            db.Sql(sql, newFKDJBH, arg.form.Value<string>("DJBH")).Execute();
            if (!string.IsNullOrEmpty(newDjbh))
            {
                sql = @"insert into JHFKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE, JE_1, JE_2, BZ) 
                                    select @0 as DJBH, 2 as MXBH, 'A' as DJXZ, DJBH as LXDJ, YDJH as BYZD3, RQ, JE, JE as JE_1, 0 as JE_2,BZ from YFTZD where DJBH=@1";
                db.Sql(sql, newFKDJBH, newDjbh).Execute();
            }
            if (!string.IsNullOrEmpty(newFYDJBH))
            {
                sql = @"insert into JHFKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 as DJBH, 3 as MXBH, 'B' as DJXZ, DJBH as LXDJ, YDJH as BYZD3, RQ, JE,JE as JE_1, 0 as JE_2,BZ from JHFYD where DJBH=@1";
                db.Sql(sql, newFKDJBH, newFYDJBH).Execute();
            }
            // These are the SPTHD_SK rows that Edit rewrote just before OnAfterEdit, copied with
            // JE negated.
            sql = @"insert into JHFKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0, MXBH, KMDM,-JE as JE,BZ from SPTHD_SK where DJBH=@1";
            db.Sql(sql, newFKDJBH, arg.form.Value<string>("DJBH")).Execute();
            // JE_1 is recomputed as the sum over the one to three JHFKDMX lines inserted above, so
            // this update must follow them.
            sql = @"UPDATE JHFKD SET JE_1=(SELECT SUM(JE_1) FROM JHFKDMX WHERE DJBH=@0) WHERE DJBH=@0";
            db.Sql(sql, newFKDJBH).Execute();
            // 判断是否为现金银行执行调整
            sql = @"SELECT BFLT5 FROM dbo.MAIN2 WHERE ID = 0";
            var ComputeAmount = db.Sql(sql).QuerySingle<int>();
            // Any BFLT5 other than 2 ends settlement here. The two procedures below run only on
            // the new JHFKD.
            if (ComputeAmount != 2) return Tuple.Create<bool, string>(true, "");
            sql = @"EXEC Pro_UpdateXJYH @0,@1,@2";
            db.Sql(sql, newFKDJBH, 0, 0).Execute();
            sql = @"EXEC Pro_JzYsYfBill @0,@1,@2,@3";
            db.Sql(sql, newFKDJBH, 1, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ")).Execute();
            return Tuple.Create<bool, string>(true, "");
        }
        /// <summary>
        /// 验证单据状态（已结算错误单据不可以继续结算）
        /// </summary>
        private bool VerifyStatus(EditEventArgs arg)
        {
            // A new document has no stored row, so the count is 0 and the check passes.
            var sql = "select count(1) from SPTHD where DJBH = @0 and Isnull(YS,'0')='1'";
            var isCountNumber = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (isCountNumber > 0)
            {
                this.Msg.Set(MsgType.Error, "对不起,该单据已结算不能重复操作");
                return false;
            }
            return true;
        }
        private int Edit(RequestWrapper formWrapper, RequestWrapper listWrapper, RequestWrapper receiptWrapper, JObject data)
        {
            // Both maps share the keys deleted, updated and inserted. Any other property name
            // under list is skipped.
            var types = new Dictionary<string, OptType>()
                {
                    {"deleted",OptType.Deleted},
                    {"updated",OptType.Updated},
                    {"inserted",OptType.Inserted}
                };
            var handles = new Dictionary<string, Func<RequestWrapper, int>>()
                {
                    {"deleted", x => BuilderParse(x.ToParamDelete()).Execute()},
                    {"updated", x => BuilderParse(x.ToParamUpdate()).Execute()},
                    {"inserted", x => BuilderParse(x.ToParamInsert()).Execute()}
                };
            var rowsAffected = 0;
            // On an exception, the callback rolls back and sets the error message. rowsAffected is
            // still returned with whatever had been counted up to then.
            Logger("编辑记录", () =>
            {
                // The transaction starts before any statement, so the header, lines, receipts and
                // all settlement writes commit or roll back together.
                db.UseTransaction(true);
                var editArgs = new EditEventArgs
                {
                    db = this.db,
                    form = data["form"],
                    list = data["list"]
                };
                if (data["form"] != null && formWrapper != null)
                {
                    editArgs.wrapper = formWrapper;
                    // When no stored row is found, an empty JObject takes its place and serves as
                    // the marker for a new document below.
                    editArgs.formOld = (dynamic)GetDynamic(formWrapper.SetRequestData(editArgs.form).ToParamQuery()) ?? new JObject();
                    var ret = OnBeforEdit(editArgs);
                    // A false result returns with rowsAffected 0 and nothing written.
                    if (!ret) return;
                    if ((dynamic)editArgs.formOld.GetType() == typeof(JObject))
                    {
                        editArgs.formIsNew = true;
                    }
                    ret = OnBeforEditMaster(editArgs);
                    if (!ret) return;
                    // The form is loaded into the wrapper again because OnBeforEditMaster may have
                    // changed DJBH, YSRQ or BYZD13.
                    formWrapper.SetRequestData(editArgs.form);
                    if (editArgs.formIsNew) rowsAffected = BuilderParse(formWrapper.ToParamInsert()).Execute();
                    else rowsAffected = BuilderParse(formWrapper.ToParamUpdate()).Execute();
                    editArgs.executeValue = rowsAffected;
                    OnAfterEditMaster(editArgs);
                    // This runs only when a stored row was found, that is, for an existing
                    // document.
                    if ((dynamic)editArgs.formOld != null && (dynamic)editArgs.formOld.GetType() != typeof(JObject))
                        EachHelper.EachObjectProperty(editArgs.formOld, (i,name, value) =>
                        {
                            // Fields the client left out are filled in from the stored row, which the
                            // form settings read as top 1 1, so settlement reads what the client sent.
                            if ((dynamic)editArgs.form[name] == null) editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                        });
                }
                // Each row in a group goes through OnBeforEditDetail. A false result skips only
                // that row, and the rows that are written add to rowsAffected.
                if (data["list"] != null && listWrapper != null)
                {
                    editArgs.wrapper = listWrapper;
                    foreach (JProperty jp in data["list"].Children())
                    {
                        if (!handles.ContainsKey(jp.Name)) continue;
                        foreach (var rowsJTokens in jp.Value.Children())
                        {
                            editArgs.row = rowsJTokens;
                            editArgs.type = types[jp.Name];
                            var ret = OnBeforEditDetail(editArgs);
                            if (!ret) continue;
                            editArgs.executeValue = handles[jp.Name](listWrapper.SetRequestData(rowsJTokens));
                            rowsAffected += editArgs.executeValue;//必须 否则方法里无法获取执行影响行数
                            OnAfterEditDetail(editArgs);
                        }
                    }
                }
                if (data["receipt"] != null && receiptWrapper != null)
                {
                    // Every stored SPTHD_SK row for the document is deleted and the sent rows are
                    // inserted again. These inserts are not added to rowsAffected.
                    ParamDelete pd = ParamDelete.Instance()
                                                .From("SPTHD_SK")
                                                .AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(pd).Execute();
                    foreach (var rowsJTokens in data["receipt"].Children())
                    {

                        rowsJTokens["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](receiptWrapper.SetRequestData(rowsJTokens));
                    }
                }
                // OnAfterEdit sees the total count, and settlement signals failure by setting
                // executeValue to 0.
                editArgs.executeValue = rowsAffected;
                editArgs.wrapper = formWrapper;
                OnAfterEdit(editArgs);
                // For example, a header update plus two lines gives 3. If settlement then fails,
                // everything, including the receipts, is rolled back.
                if (rowsAffected > 0 && editArgs.executeValue == 0)
                {
                    db.Rollback();
                    return;
                }
                // Commit and the success message happen only when the header or lines changed
                // something. When rowsAffected is 0, neither commit nor rollback runs.
                if (rowsAffected > 0)
                {
                    db.Commit();
                    this.Msg.Set(MsgType.OK, APP.MSG_SAVE_SUCCESS);
                }
            }, (e) => {
                db.Rollback();
                this.Msg.Set(MsgType.Error, APP.MSG_SAVE_ERROR);
            });
            return rowsAffected;
        }
    }
}
