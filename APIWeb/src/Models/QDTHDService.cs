/*
 * Reads and saves QDTHD documents keyed by DJBH, together with their QDTHDMX detail rows, QDTHD_SK
 * receipt lines and QDTHD_FY cost lines. GetDetails builds a read model from several parts: a debt
 * figure and credit fields from YSYFService, goods grouped by SPDM with available stock per row,
 * and the receipt and cost lines. Edit(JObject) passes four XML settings to the private Edit,
 * which works inside one transaction. It writes the master, applies detail adds, updates and
 * deletes, replaces the receipt and cost lines, then calls OnAfterEdit before committing. The SH
 * and YS flags on the form decide the path: SH=1 with YS=0 runs EditSettlement, and SH=1 with YS=1
 * runs EditRK. All of this shares the inherited db.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Utils;
using Bralalia.Data;


namespace API.Web.Models {
    /// <summary>
    /// 调拨退货单
    /// </summary>
    public class QDTHDService : ServiceBase<QDTHD> {

        /// <summary>
        /// 获取明细
        /// </summary>
        /// <returns></returns>
        public object GetDetails(RequestWrapper request) {

            // ExpandoObject lets the four sections be attached as dynamic members and returned as
            // a single object.
            dynamic dataSet = new ExpandoObject();

            YSYFService ysyfService = new YSYFService();

            // xyDt is dynamic, so SFZ and XYJE are resolved only at run time from whatever GetXyxx
            // returns for the dm1 value.
            dynamic xyDt = ysyfService.GetXyxx(request["dm1"]);

            // YSL comes from the RequestWrapper overload of GetDebtMoney, which writes a khdm
            // entry into this same request. The later sections read only djbh, so that change does
            // not affect them.
            dataSet.MainInfo = new
            {
                YSL = GetDebtMoney(request),
                SFZ = xyDt.SFZ,
                XYJE = xyDt.XYJE
            };

            dataSet.DetailsOfGoods = GetDetailsOfGoods(request);
            dataSet.DetailsOfReceipt = GetDetailsOfReceipt(request);
            dataSet.DetailsOfCost = GetDetailsOfCost(request);

            return dataSet;
        }

        /// <summary>
        /// Returns one OrderFirst per product, each holding its detail rows, with stock figures for
        /// the warehouse code taken from the master's DM2.
        /// </summary>
        private object GetDetailsOfGoods(RequestWrapper request) {


            List<OrderFirst> orderFirstList = new List<OrderFirst>();
            // NULL HH, SL_1 and BYZD1 read as 0, and DifferenceSL = SL - SL_1 (SL 10 with SL_1
            // NULL gives 10). The INNER JOINs drop any detail row that has no matching SHANGPIN,
            // GuiGe1 or GuiGe2 record. NOLOCK reads without taking shared locks.
            string sql = @"select QDTHDMX.DJBH, QDTHDMX.MXBH, Isnull(QDTHDMX.HH,0) as HH,QDTHDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        QDTHDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, QDTHDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        QDTHDMX.BYZD12,QDTHDMX.CKJ,QDTHDMX.ZK, QDTHDMX.DJ, QDTHDMX.SL, isnull(QDTHDMX.SL_1,0) AS SL_1,(QDTHDMX.SL - isnull(QDTHDMX.SL_1,0)) as DifferenceSL,QDTHDMX.JE,QDTHDMX.BZJE,
                        QDTHDMX.BZ,isnull(QDTHDMX.BYZD1,0) as BYZD1 from QDTHDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON QDTHDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON QDTHDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON QDTHDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE QDTHDMX.DJBH = @0 
                        Order By QDTHDMX.HH,QDTHDMX.SPDM,QDTHDMX.GG1DM,QDTHDMX.GG2DM";

            List<OrderDetails> listDetails = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            // DM2 of the master is used below as the CKDM filter for stock.
            sql = @"SELECT DM2 FROM QDTHD WITH (NOLOCK) WHERE DJBH = @0";
            var DM2 = db.Sql(sql, request["djbh"]).QuerySingle<string>();

            // Runs one SPKCB query per detail row, matched on SPDM, GG1DM, GG2DM and CKDM = DM2,
            // and stores SL - SL_1 from that table as AvailableSL.
            foreach (var item in listDetails) {
                sql = @"SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = db.Sql(sql,item.SPDM,item.GG1DM,item.GG2DM,DM2).QuerySingle<decimal>();
            }

            // The key includes SPMC and ZJF as well as SPDM. Two rows for product A with SL 3 and
            // 2 and JE 30 and 20 become one entry with SL 5 and JE 50.
            var productsObjs = listDetails.GroupBy(details => new { details.SPDM, details.SPMC, details.ZJF })
                .Select(grouping => new
                {
                    SPDM = grouping.Key.SPDM,
                    SPMC = grouping.Key.SPMC,
                    ZJF = grouping.Key.ZJF,
                    SL = grouping.Sum(details => details.SL),
                    JE = grouping.Sum(details => details.JE),
                });

            OrderFirst orderFirst;

            foreach (var row in productsObjs) {

                orderFirst = new OrderFirst() {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF,
                };

                // Rows are picked by SPDM alone and re-sorted by GG1DM and then GG2DM. LINQ
                // OrderBy is stable, so rows with equal sizes keep the HH order from the query.
                orderFirst.Details = listDetails
                    .Where(details => details.SPDM.Equals(row.SPDM))
                    .OrderBy(details => details.GG1DM)
                    .ThenBy(details => details.GG2DM)
                    .ToList();

                orderFirstList.Add(orderFirst);
            }

            return orderFirstList;
        }

        /// <summary>
        /// Loads QDTHD_SK lines for djbh ordered by MXBH. A null result is replaced by an empty
        /// list so the caller gets an empty collection instead of null.
        /// </summary>
        private object GetDetailsOfReceipt(RequestWrapper request) {

            var paramQuery = ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ").From("QDTHD_SK")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            List<dynamic> results = GetDynamicList(paramQuery);
            if (results == null)
                results = new List<dynamic>();
            return results;
        }

        /// <summary>
        /// Same pattern as GetDetailsOfReceipt, but for the QDTHD_FY cost lines.
        /// </summary>
        private object GetDetailsOfCost(RequestWrapper request) {

            var paramQuery = ParamQuery.Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ").From("QDTHD_FY")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            List<dynamic> results = GetDynamicList(paramQuery);
            if (results == null)
                results = new List<dynamic>();
            return results;
        }

        #region 操作
        /// <summary>
        /// Detail rows are deleted before the master in a single batch, both keyed by the djbh from
        /// data. The result is whatever Execute reports for that batch.
        /// </summary>
        public int EditDelete(JObject data) {
            int result = 0;

            Logger("调拨退货单删除", () => {

                string djbh = data.Value<string>("djbh");

                string sql = "delete from QDTHDMX where djbh=@0;delete from QDTHD where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });

            return result;
        }

        public int EditPrint(JObject data) {
            int result = 0;

            Logger("调拨退货单打印", () => {

                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");

                string sql = "update QDTHD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                result = db.Sql(sql, count , djbh).Execute();
            });

            return result;
        }

        /// <summary>
        /// Each settings string names a table, its key fields (DJBH, plus MXBH compared with
        /// numberequal for line tables) and the columns to ignore. For QDTHDMX the ignored columns
        /// include the joined display fields SPMC, SPBM, ZJF, GG1MC and GG2MC that
        /// GetDetailsOfGoods returns.
        /// </summary>
        public object Edit(JObject data) {

            string formSettingXmlString = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>QDTHD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            string listSettingXmlString = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>QDTHDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            string receiptSettingXmlString = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>QDTHD_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";
            string costSettingXmlString = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>QDTHD_FY</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            RequestWrapper formWrapper = RequestWrapper.Instance().LoadSettingXmlString(formSettingXmlString); ;
            RequestWrapper listWrapper = RequestWrapper.Instance().LoadSettingXmlString(listSettingXmlString); ;
            RequestWrapper receiptWrapper = RequestWrapper.Instance().LoadSettingXmlString(receiptSettingXmlString); ;
            RequestWrapper costWrapper = RequestWrapper.Instance().LoadSettingXmlString(costSettingXmlString); ;

            int rowsAffected = Edit(formWrapper, listWrapper, receiptWrapper, costWrapper, data);

            // DJBH is read after Edit. editArgs.form is the same token as data["form"], so a
            // number generated for a new document in OnBeforEditMaster appears here.
            var retObj = new
            {
                DJBH = data["form"].Value<string>("DJBH"),
                YSL = GetDebtMoney(data),
            };

            // Msg holds the success or failure state set during Edit.
            return GenRet.Msg(Msg, retObj);
        }
        #endregion 操作

        /// <summary>
        /// Runs before the master row is written; returning false makes Edit stop before any write.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg) {

            // When YS or SH is 1 and its date field is empty, the current date from
            // GDateTime.GetDate is stored so the later UPDATE statements have a value.
            int YS = arg.form.Value<int>("YS");
            if (YS == 1 && string.IsNullOrEmpty(arg.form.Value<string>("YSRQ"))) {
                arg.form["YSRQ"] = GDateTime.GetDate();
            }

            int SH = arg.form.Value<int>("SH");
            if (SH == 1 && string.IsNullOrEmpty(arg.form.Value<string>("SHRQ"))) {
                arg.form["SHRQ"] = GDateTime.GetDate();
            }

            // SH=1 with YS=0 is rejected if the stored row already has SH='1'. Saving an approved
            // document again with SH=1 therefore fails with a message in Msg.
            if (SH == 1 && YS == 0) {//审核出库
                bool result = VerifyStatusForSH(arg);
                if (!result) return false;
            }

            // SH=1 with YS=1 is rejected if the stored row already has YS='1', so EditRK cannot
            // run twice for one DJBH.
            if (YS == 1 && SH == 1) {//入库
                bool result = VerifyStatusForYS(arg);
                if (!result) return false;
            }

            // Existing documents keep their DJBH; only new ones get a generated number.
            if (!arg.formIsNew)
                return true;

            // 判断单号是否重复
            var getNewKeyResult = GetNewKey("003", "804", "80403003", "QDTHD");
            // A generated number that already exists in QDTHD aborts the save, with the failure
            // text from GetNewKey placed in Msg.
            if (!getNewKeyResult.Item1) {
                Msg.Set(MsgType.Failure, getNewKeyResult.Item2);
                return false;
            }

            // The number is written into the shared form token, so detail, receipt and cost rows
            // saved later in Edit pick it up.
            arg.form["DJBH"] = getNewKeyResult.Item2;//设置单据编号

            arg.form["BYZD13"] = 4;

            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// Only added rows get the form's DJBH. Updated and deleted rows keep the DJBH they came
        /// with, which the where clause on DJBH and MXBH uses.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg) {

            if(arg.type == OptType.Add) {
                 arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            

            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Runs inside Edit's transaction after all rows are written and before the commit.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg) {

            int SH = arg.form.Value<int>("SH");
            int YS = arg.form.Value<int>("YS");

            if(SH == 1 && YS == 0) {//审核时 减库存 增加客户欠款 增加销货收款单
              var result = EditSettlement(arg);
              // This override cannot return a status, so a settlement failure is raised as an
              // exception carrying the message, which ends Edit's action.
              if (!result.Item1) throw new Exception(result.Item2);
            }

            if (YS == 1 && SH == 1) { //入库
                EditRK(arg);
            }
        }

        /// <summary>
        /// 减库存 增加客户欠款 增加销货收款单
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private Tuple<bool, string> EditSettlement(EditEventArgs arg) {

            string sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";

            // Arguments are 0, 1, the detail table name, DJBH and DM1. EditRK calls the same
            // procedure with 0, 0 and DM2 instead.
            db.Sql(sql, 0, 1, "QDTHDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM1")).Execute();

            // Sets the SH and JZ flags together, using SHRQ and SHR for both the audit and JZ
            // fields.
            sql = "update QDTHD set SH='1',SHRQ=@1,SHR=@2,JZ='1',JZRQ=@1,JZR=@2 where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("SHRQ"), arg.form.Value<string>("SHR")).Execute();

            // With LL equal to 0, stock and flags are updated but no YSYF, YSTZD, XHFYD or XHSKD
            // postings are made.
            int LL = arg.form.Value<int>("LL");
            if(LL == 0)
                return Tuple.Create(true, "");

            // Updates or inserts the SFLX '1' YSYF row for DM3. With a stored JE of 500 and a
            // document JE of 120, the result is 380. With no row, one is inserted with JE -120.
            sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
            var n4 = db.Sql(sql, arg.form.Value<string>("DM3")).QuerySingle<int>();
            if (n4 > 0)
                sql = "update YSYF set JE=isnull(YSYF.JE, 0) - A.JE from QDTHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
            else
                sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(-A.JE, 0), 0, 0 from QDTHD as A where A.DJBH=@1";
            db.Sql(sql, arg.form.Value<string>("DM3"), arg.form.Value<string>("DJBH")).Execute();

            // YSL1 is JE - JE1 read after that posting. It is written as JE_3 on the YSTZD and
            // XHSKD documents created below.
            sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX='1' and DM=@0";
            var YSL1 = db.Sql(sql, arg.form.Value<string>("DM3")).QuerySingle<decimal>();

            //抹零
            string YSTZDID = "";
            // A non-zero ZRJE creates a YSTZD document with JE = ZRJE, DM1 '000' and DM2 = DM3,
            // then adds that JE to YSYF (380 with ZRJE 5 gives 385).
            if (arg.form.Value<decimal>("ZRJE") != 0) {

                var getNewKeyResult = GetNewKey("011", "81103", "81103001", "YSTZD");
                // A failed number lookup returns its tuple, and OnAfterEdit turns that into an
                // exception.
                if (!getNewKeyResult.Item1) return getNewKeyResult;

                YSTZDID = getNewKeyResult.Item2;

                sql = @"insert into YSTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,ZDR,FPLX,DAYS,JE_3,JZ,JZRQ,JZR,BZ) 
                       select @0 AS DJBH,@1 AS RQ,CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,DJBH AS YDJH,QDDM,'000' AS DM1,DM3 AS DM2,ZRJE AS JE,0 AS JE_1,ZDR,FPLX,4 AS DAYS,@2 AS JE_3,'1' AS JZ,SHRQ AS JZRQ,SHR AS JZR,'抹零' AS BZ from QDTHD where DJBH=@3";
                db.Sql(sql, YSTZDID, arg.form.Value<string>("SHRQ"), YSL1, arg.form.Value<string>("DJBH")).Execute();

                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                n4 = db.Sql(sql, arg.form.Value<string>("DM3")).QuerySingle<int>();
                if (n4 > 0)
                    sql = "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from YSTZD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from YSTZD as A where A.DJBH=@1";
                db.Sql(sql, arg.form.Value<string>("DM3"), YSTZDID).Execute();
            }

            //费用
            string XHFYDID = "";
            // A non-zero FYJE creates an XHFYD document with JE = -FYJE, copies the QDTHD_FY lines
            // with BYZD3 = ZSR, and adds its JE to YSYF (385 with FYJE 20 gives 365).
            if (arg.form.Value<decimal>("FYJE") != 0) {

                var getNewKeyResult = GetNewKey("011", "81103", "81103002", "XHFYD");
                if (!getNewKeyResult.Item1) return getNewKeyResult;

                XHFYDID = getNewKeyResult.Item2;
                sql = @"insert into dbo.XHFYD(DJBH,RQ,YDJH,LXDJ,QDDM,DM2,FFXZ,FPLX,DAYS,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 AS DJBH,@1 AS RQ,DJBH AS YDJH,DJBH AS LXDJ,QDDM,DM3 AS DM2,'1' AS FFXZ,0 AS FPLX,4 AS DAYS,YGDM,-FYJE AS JE,0 AS JE_1,LL,ZDR,CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,'费用' AS BZ,'1' AS JZ,SHRQ AS JZRQ,SHR AS JZR from QDTHD where DJBH=@2";
                db.Sql(sql, XHFYDID, arg.form.Value<string>("SHRQ"), arg.form.Value<string>("DJBH")).Execute();

                sql = @"insert into XHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                        select @0 AS DJBH,MXBH,KMDM,JE,@1 AS BYZD3,BZ from QDTHD_FY where DJBH=@2";
                db.Sql(sql, XHFYDID, arg.form.Value<string>("ZSR"), arg.form.Value<string>("DJBH")).Execute();

                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                n4 = db.Sql(sql, arg.form.Value<string>("DM3")).QuerySingle<int>();
                if (n4 > 0)
                    sql = "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from XHFYD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from XHFYD as A where A.DJBH=@1";
                db.Sql(sql, arg.form.Value<string>("DM3"), XHFYDID).Execute();
            }

            //收款
            if (arg.form.Value<decimal>("SSJE") == 0)
                return Tuple.Create(true, "");

            // Reached only when SSJE is non-zero; a new XHSKD number is taken for the receipt
            // document.
            var newKeyResult = GetNewKey("011", "81103", "81103004", "XHSKD");
            if (!newKeyResult.Item1) return newKeyResult;
            string ID = newKeyResult.Item2;

            string FPLX = "0";
            decimal SL = arg.form.Value<decimal>("SL");

            // FPLX becomes "1" only when SL is 0 and neither a YSTZD nor an XHFYD document was
            // created above.
            if (SL == 0 && string.IsNullOrEmpty(YSTZDID) && string.IsNullOrEmpty(XHFYDID)) FPLX = "1";

            // SJJE is -SSJE and DM2 falls back to '000' when ZSR is NULL. JE and JE_1 start at 0
            // and are recalculated from the detail lines further down.
            sql = @"insert into XHSKD(DJBH,RQ,QDDM,DM1,FPLX,DM2,SJJE,JE,JE_1,JE_3,BYZD3,RQ_4,SYJY,ZDR,YGDM,BZ) 
                    select @0 AS DJBH,@1 AS RQ,QDDM,@2 AS DM1,@5 AS FPLX,ISNULL(ZSR,'000') AS DM2,-SSJE AS SJJE,0 AS JE,0 AS JE_1,@6 AS JE_3,DJBH AS BYZD3,CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,'0' AS SYJY,ZDR,YGDM,@4 AS BZ from QDTHD where DJBH=@3";
            db.Sql(sql, ID, arg.form.Value<string>("SHRQ"), arg.form.Value<string>("DM3"), arg.form.Value<string>("DJBH"), arg.form.Value<string>("SKBZ"), FPLX, YSL1).Execute();

            sql = @"insert into XHSKDMX(DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                   select @0 AS DJBH, 1 AS MXBH, '5' AS DJXZ, DJBH AS LXDJ, RQ, -JE AS JE_1, JE_1 AS JE_2, -(CASE WHEN isnull(SSJE, 0) > (isnull(JE, 0)-isnull(JE_1, 0)) THEN (isnull(JE, 0)-isnull(JE_1, 0)) ELSE isnull(SSJE, 0) END) AS JE, BZ from QDTHD where DJBH=@1";
            db.Sql(sql, ID, arg.form.Value<string>("DJBH")).Execute();

            if (!string.IsNullOrEmpty(YSTZDID)) {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE, JE_1, JE_2, BZ) 
                        select @0 AS DJBH, 3 AS MXBH, 'A' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE, JE AS JE_1, 0 AS JE_2, BZ from YSTZD where YDJH=@1";
                db.Sql(sql, ID, arg.form.Value<string>("DJBH")).Execute();
            }

            if (!string.IsNullOrEmpty(XHFYDID)) {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 AS DJBH, 4 AS MXBH, 'B' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE,JE AS JE_1, 0 AS JE_2,BZ from XHFYD where DJBH=@1";
                db.Sql(sql, ID, XHFYDID).Execute();
            }

            // Copies the QDTHD_SK lines into XHSKDMX1 with JE negated.
            sql = @"insert into XHSKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0, MXBH, KMDM,-JE,BZ from QDTHD_SK where DJBH=@1";
            db.Sql(sql, ID, arg.form.Value<string>("DJBH")).Execute();

            // Totals the XHSKDMX lines into the header. Lines of -200, 5 and -20 give JE -215.
            sql = "UPDATE XHSKD SET JE=(SELECT Isnull(SUM(JE),0) FROM XHSKDMX WHERE DJBH=@0),JE_1=(SELECT Isnull(SUM(JE_1),0) FROM XHSKDMX WHERE DJBH=@0) WHERE DJBH=@0";
            db.Sql(sql, ID).Execute();

            // Only a BFLT5 value of 2 in the MAIN2 row with ID '0' leads to the two procedure
            // calls below.
            sql = "SELECT BFLT5 FROM dbo.MAIN2 WHERE ID = '0'";
            int BFLT5 = db.Sql(sql).QuerySingle<int>();
            if (BFLT5 != 2)
                return Tuple.Create(true, "");

            // Both procedures take the new XHSKD number. Pro_JzYsYfBill also receives SHR and SHRQ
            // from the form.
            sql = "EXEC Pro_UpdateXJYH @0,@1,@2";
            var ret = db.Sql(sql, ID, 1, 0).Execute();

            sql = "EXEC Pro_JzYsYfBill @0,@1,@2,@3";
            ret = db.Sql(sql, ID, 0, arg.form.Value<string>("SHR"), arg.form.Value<string>("SHRQ")).Execute();

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 单据入库
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private Tuple<bool, string> EditRK(EditEventArgs arg) {

            // Calls Pro_UpdateSpKc with second argument 0 and DM2, then sets YS, YSRQ and YSR on
            // the document.
            string sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            db.Sql(sql, 0, 0, "QDTHDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM2")).Execute();

            sql = "update QDTHD set YS='1',YSRQ=@1,YSR=@2 where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSRQ"), arg.form.Value<string>("YSR")).Execute();
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 判断单据时是否已经被使用了
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool VerifyStatusForYS(EditEventArgs arg) {

            // A NULL YS counts as '0'. A DJBH that does not exist yet gives a count of 0 and
            // passes.
            string sql = "select count(1) from QDTHD where DJBH = @0 and Isnull(YS,'0')='1'";

            int result = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();

            if (result > 0) {
                Msg.Set(MsgType.Failure, "对不起,该单据已出库不能重复操作");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 判断单据时是否已经被使用了
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool VerifyStatusForSH(EditEventArgs arg) {

            // Same check as VerifyStatusForYS, but on the SH flag; a NULL SH counts as '0'.
            string sql = "select count(1) from QDTHD where DJBH = @0 and Isnull(SH,'0')='1'";

            int result = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();

            if (result > 0) {
                Msg.Set(MsgType.Failure, "对不起,该单据已入库不能重复操作");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 获取该销售准备退的欠款
        /// </summary>
        /// <returns></returns>
        private decimal GetDebtMoney(JObject data) {

            // Builds a fresh RequestWrapper with khdm set to the form's DM3 and converts DebtMoney
            // through GConvert.ToDecimal. Edit(JObject) calls it after the transaction has ended.
            decimal amount = 0.0M;

            var ysyfService = new YSYFService();
            var arg = RequestWrapper.Instance().SetRequestData("khdm", data["form"].Value<string>("DM3"));
            var debtSource = ysyfService.GetDebtMoney(arg, 1);
            amount = GConvert.ToDecimal(debtSource.DebtMoney);

            return amount;
        }

        /// <summary>
        /// 销售退货准备退，此时会计算该销售的欠款并显示，编辑销售退货时使用
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private decimal GetDebtMoney(RequestWrapper request) {

            // Takes khdm from the dm1 entry and writes it into the caller's request before passing
            // that request to YSYFService.
            decimal amount = 0.0M;

            var ysyfService = new YSYFService();

            request.SetRequestData("khdm", request["dm1"]);

            var debtSource = ysyfService.GetDebtMoney(request, 1);

            amount = GConvert.ToDecimal(debtSource.DebtMoney);

            return amount;
        }

        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName) {
            string key = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);

            string sql = $"select top 1 1 from {tableName} where DJBH = @0";
            int result = db.Sql(sql, key).QuerySingle<int>();
            if (result == 0)
                return Tuple.Create(true, key);
            else
                return Tuple.Create(false, $"单号:{key}重复");
        }

        private int Edit(RequestWrapper formWrapper, RequestWrapper listWrapper, RequestWrapper receiptWrapper, RequestWrapper costWrapper, JObject data) {

            // Both maps use the property names inside data["list"]. Other property names are
            // skipped by the detail loop.
            Dictionary<string, OptType> types = new Dictionary<string, OptType> {
                {"deleted",OptType.Delete},
                {"updated",OptType.Update},
                {"inserted", OptType.Add}
            };

            Dictionary<string, Func<RequestWrapper, int>> handles = new Dictionary<string, Func<RequestWrapper, int>>{
                {"deleted",x=>BuilderParse(x.ToParamDelete()).Execute()},
                {"updated",x=>BuilderParse(x.ToParamUpdate()).Execute()},
                {"inserted",x=>BuilderParse(x.ToParamInsert()).Execute()}
            };

            int rowsAffected = 0;

            Logger("编辑记录", () => {
                // The transaction starts before the first read or write, so the master, detail,
                // receipt, cost and settlement writes all share it.
                db.UseTransaction(true);

                EditEventArgs editArgs = new EditEventArgs {
                    db = db,
                    form = data["form"],
                    list = data["list"],
                };

                if (data["form"] != null && formWrapper != null) {
                    editArgs.wrapper = formWrapper;
                    // formOld is the stored master found through the form's DJBH, or an empty
                    // JObject when the query returns null.
                    editArgs.formOld = GetDynamic(
                        formWrapper.SetRequestData(editArgs.form).ToParamQuery()
                    ) ?? new JObject();

                    #region 初始化单据默认值
                    // A false from either hook returns before any write, leaving rowsAffected at 0
                    // and nothing committed.
                    bool result = OnBeforEdit(editArgs);
                    if (!result)
                        return;
                    // An empty JObject here means no stored master was found, so the document is
                    // treated as new.
                    if (editArgs.formOld.GetType() == typeof(JObject)) {
                        editArgs.formIsNew = true;
                    }
                    result = OnBeforEditMaster(editArgs);
                    if (!result)
                        return;
                    #endregion region

                    // The form is loaded again because OnBeforEditMaster may have changed DJBH,
                    // the date fields and BYZD13.
                    formWrapper.SetRequestData(editArgs.form);
                    if (editArgs.formIsNew)
                        rowsAffected = BuilderParse(formWrapper.ToParamInsert()).Execute();
                    else
                        rowsAffected = BuilderParse(formWrapper.ToParamUpdate()).Execute();

                    editArgs.executeValue = rowsAffected;
                    OnAfterEditMaster(editArgs);


                    #region 实现undefined赋值 页面显示使用 form.Value<string>("BillTypeName")不会报错
                    // Copies fields that are missing from the form out of the stored row, with
                    // null turned into an empty string, so later Value<string> reads find a token.
                    if (editArgs.formOld != null && editArgs.formOld.GetType() != typeof(JObject))
                        EachHelper.EachObjectProperty(editArgs.formOld, (i, name, value) => {
                            if (editArgs.form[name] == null)
                                editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                        });
                    #endregion

                }

                if (data["list"] != null && listWrapper != null) {

                    editArgs.wrapper = listWrapper;

                    var properties = data["list"].Children();

                    foreach (JProperty prop in properties) {
                        if (!handles.ContainsKey(prop.Name))
                            continue;
                        foreach (var source in prop.Value.Children()) {
                            editArgs.row = source;
                            editArgs.type = types[prop.Name];

                            // A false from OnBeforEditDetail skips only that row.
                            bool result = OnBeforEditDetail(editArgs);
                            if (!result)
                                continue;

                            editArgs.executeValue = handles[prop.Name](
                                listWrapper.SetRequestData(source)
                             );
                            // Each detail result is added to the master count, which decides the
                            // commit below.
                            rowsAffected += (int)editArgs.executeValue;

                            OnAfterEditDetail(editArgs);
                        }
                    }
                }


                #region 保存销货收款单
                // Receipt lines are replaced as a whole: all QDTHD_SK rows for the DJBH are
                // deleted, then each incoming line is inserted with the form's DJBH. These inserts
                // do not add to rowsAffected.
                if (data["receipt"] != null && receiptWrapper != null) {

                    var paramDelete = ParamDelete.Instance().From("QDTHD_SK").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(paramDelete).Execute();

                    foreach (var source in data["receipt"].Children()) {

                        source["DJBH"] = data["form"].Value<string>("DJBH");

                        handles["inserted"](
                                receiptWrapper.SetRequestData(source)
                            );

                    }
                }
                #endregion

                #region 保存销货费用明细
                // Cost lines follow the same delete-then-insert pattern on QDTHD_FY.
                if (data["cost"] != null && costWrapper != null) {

                    var paramDelete = ParamDelete.Instance().From("QDTHD_FY").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(paramDelete).Execute();

                    foreach (var source in data["cost"].Children()) {
                        source["DJBH"] = data["form"].Value<string>("DJBH");

                        handles["inserted"](
                                costWrapper.SetRequestData(source)
                            );
                    }

                }
                #endregion

                editArgs.executeValue = rowsAffected;
                editArgs.wrapper = formWrapper;

                // OnAfterEdit runs before the commit, so settlement and EditRK writes share the
                // transaction.
                OnAfterEdit(editArgs);

                // The commit and the success message happen only when the master and detail writes
                // report more than 0 rows.
                if (rowsAffected > 0) {
                    db.Commit();
                    Msg.Set(MsgType.Success, APP.MSG_SAVE_SUCCESS);
                }


            }, e => {
                // The error callback given to Logger rolls back and sets the failure message.
                db.Rollback();
                Msg.Set(MsgType.Failure, APP.MSG_SAVE_ERROR);
            });

            // The count covers only master and detail writes, not receipt, cost or settlement
            // rows.
            return rowsAffected;
        }
    }
}
