/*
 * Loads, saves, settles, copies and deletes wholesale outbound bills. The data sits in header
 * table PFXHD, line table PFXHDMX, receipt lines PFXHD_SK and cost lines PFXHD_FY. GetDetails
 * builds the read view: customer balances, lines grouped by product with available stock, and the
 * receipt and cost rows. Edit first checks stock and the customer, then runs the private Edit
 * inside one transaction. That method saves the header (OnBeforEditMaster gives new bills a
 * number), applies line changes through OnBeforEditDetail, and replaces the receipt and cost rows.
 * It then calls OnAfterEdit, which settles bills whose YS is nonzero through EditSettlement before
 * the commit. The other methods serve price and sales lookups, paged reports through temporary
 * tables, and batch copies.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Web;
using System.Dynamic;

using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;

namespace API.Web.Models
{
    /// <summary>
    /// 批发出库模块业务层
    /// </summary>
    public class PFXHDService : ServiceBase<PFXHD>
    {


        /// <summary>
        /// Reads "dm1" as the customer and "djbh" as the bill. It returns an ExpandoObject with
        /// MainInfo (debt from YSYFService plus SFZ and XYJE from GetXyxx), grouped goods, receipt
        /// rows and cost rows.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic tmp = new ExpandoObject();
            var service = new YSYFService();
            var data = service.GetXyxx(request["dm1"]);
            tmp.MainInfo = new
            {
                DebtMoney = GetDebtMoney(request),
                SFZ = data.SFZ,
                XYJE = data.XYJE
            };

            tmp.DetailsOfGoods = GetDetailsOfGoods(request);
            tmp.DetailsOfReceipt = GetDetailsOfReceipt(request);
            tmp.DetailsOfCost = GetDetailsOfCost(request);
            return tmp;
        }

        /// <summary>
        /// Lines are inner-joined to SHANGPIN, GuiGe1, GuiGe2 and DANWEI, so a line with no match
        /// in any of these tables is left out. Each line then gets its available stock in the
        /// header's warehouse. The lines are grouped per product into OrderFirst entries that carry
        /// summed SL and JE and the product's own lines.
        /// </summary>
        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            var list = new List<OrderFirst>();
            var sql = @"select PFXHDMX.DJBH, PFXHDMX.MXBH, Isnull(PFXHDMX.HH,0) as HH,PFXHDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM, DANWEI.DWMC,
                        PFXHDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, PFXHDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        PFXHDMX.BYZD12,PFXHDMX.CKJ,PFXHDMX.ZK, PFXHDMX.DJ, PFXHDMX.SL, isnull(PFXHDMX.SL_1,0) AS SL_1,(PFXHDMX.SL - isnull(PFXHDMX.SL_1,0)) as DifferenceSL,PFXHDMX.JE,PFXHDMX.BZJE,
                        PFXHDMX.BZ,isnull(PFXHDMX.BYZD1,0) as BYZD1 from PFXHDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON PFXHDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON PFXHDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON PFXHDMX.GG2DM = dbo.GuiGe2.GGDM 
                        INNER JOIN DANWEI ON SHANGPIN.DWMC = DANWEI.DWDM 
                        WHERE PFXHDMX.DJBH = @0 
                        Order By PFXHDMX.HH,PFXHDMX.SPDM,PFXHDMX.GG1DM,PFXHDMX.GG2DM";
            // DifferenceSL is SL minus SL_1, with a null SL_1 counted as 0. Example: SL 10 and
            // SL_1 null give 4 columns of values including DifferenceSL 10.
            var details = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            sql = "SELECT DM2 FROM PFXHD WITH (NOLOCK) WHERE DJBH = @0";
            // DM2 of the header is the warehouse code that the stock lookups below filter on.
            string CKDM = db.Sql(sql, request["djbh"]).QuerySingle<string>();

            //获取可用库存数
            foreach (var detail in details)
            {
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                // Runs one query per line. It stores SPKCB.SL minus SL_1 for the line's product,
                // both specs and the bill's warehouse.
                detail.AvailableSL = db.Sql(sql, detail.SPDM, detail.GG1DM, detail.GG2DM, CKDM).QuerySingle<decimal>();
            }

            // Groups by SPDM, SPMC, DWMC and ZJF and sums SL and JE. Example: two lines of product
            // A with SL 2 and 3 and JE 20 and 30 give one group with SL 5 and JE 50. The groups
            // follow the order in which each key first appears in the SQL ordering.
            var caculate = details.GroupBy(d => new { d.SPDM, d.SPMC, d.DWMC, d.ZJF })
                 .Select(grouping => new { grouping.Key.SPDM, grouping.Key.SPMC, grouping.Key.ZJF, grouping.Key.DWMC, SL = grouping.Sum(d => d.SL), JE = grouping.Sum(d => d.JE) });
            foreach (var row in caculate)
            {
                var f = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    DWMC = row.DWMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF,
                    Details = details.Where(d 
                        => d.SPDM.Equals(row.SPDM))
                        .OrderBy(d => d.GG1DM).ThenBy(d => d.GG2DM)
                        .ToList()
                };
                list.Add(f);
                
            }
            return list;
        }

        private dynamic GetDetailsOfReceipt(RequestWrapper request)
        {
            // Receipt rows of the bill, ordered by MXBH.
            var p = ParamQuery
                .Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("PFXHD_SK")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var list = GetDynamicList(p);
            // A null result becomes an empty list, so the caller gets an empty array instead of
            // null.
            if (list == null) list = new List<dynamic>();
            return list;
        }

        private dynamic GetDetailsOfCost(RequestWrapper request)
        {
            // Cost rows of the bill come from PFXHD_FY in the same shape and order as the receipt
            // rows.
            var p = ParamQuery
                .Instance()
                .Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("PFXHD_FY")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var list = GetDynamicList(p);
            if (list == null) list = new List<dynamic>();
            return list;
        }

        /// <summary>
        /// 客户商品最近售价
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetLatestPrice(RequestWrapper request)
        {
            // Request keys map to columns: qddm to QDDM, khdm to DM1, spdm to SPDM. The query
            // considers only bills with YS = '1' (a null YS counts as '0'). It takes the unit
            // price DJ from the newest one, by RQ and then DJBH.
            var sql = @"SELECT TOP 1 B.DJ FROM PFXHD A
                        INNER JOIN dbo.PFXHDMX B ON A.DJBH = B.DJBH
                        WHERE QDDM = @0 AND DM1 = @1 AND SPDM = @2 AND ISNULL(YS,'0') = '1' ORDER BY A.RQ DESC,A.DJBH DESC";
            decimal data = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<decimal>();
            return data;
        }

        /// <summary>
        /// 商品最近销售
        /// </summary>
        public dynamic GetLatestSale(RequestWrapper request)
        {
            // Step one finds the settled bill with the highest DJBH that holds the product. This
            // query orders by DJBH alone, not by RQ as GetLatestPrice does.
            var sql = @"SELECT TOP 1 A.DJBH FROM dbo.PFXHD A
                        INNER JOIN dbo.PFXHDMX B ON A.DJBH = B.DJBH 
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' ORDER BY A.DJBH DESC";
            string latestId = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<string>();

            // No matching bill gives a null result, and the second query is skipped.
            if (string.IsNullOrEmpty(latestId)) return null;
            // Inside that bill, the product's lines are summed per combination of DJ and BZ. TOP 1
            // keeps one such group, together with the staff name from YUANGONG. The left join
            // keeps the row when YGDM has no match.
            sql = @"SELECT TOP 1 A.DJBH,A.RQ,A.YGDM,YUANGONG.YGMC,B.DJ,SUM(B.SL) AS SL,SUM(B.JE) AS JE,B.BZ FROM PFXHD A
                        INNER JOIN dbo.PFXHDMX B ON A.DJBH = B.DJBH 
                        left join YUANGONG on A.YGDM = YUANGONG.YGDM
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' AND A.DJBH=@3 
                        GROUP BY A.DJBH,A.RQ,A.YGDM,YGMC,B.DJ,B.BZ";
            var data = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"], latestId).QuerySingle<dynamic>();
            return data;
        }

        /// <summary>
        /// 删除批发销货出库单
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditDelete(JObject data)
        {
            // One batch removes the lines and then the header for the "djbh" value, both using
            // parameter @0. The batch's Execute result is returned.
            int result = 0;
            // The second argument of Logger is null here, so no error callback of this method
            // rolls anything back.
            Logger("批发销货出库单删除", () =>
            {
                var dJBH = data.Value<string>("djbh");

                string sql = @"delete from PFXHDMX where djbh=@0;delete from PFXHD where djbh=@0";
                result = db.Sql(sql, dJBH).Execute();
            }, null);

            return result;
        }

        /// <summary>
        /// 批发销货出库单打印计数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditPrint(JObject data)
        {
            // Adds "count" to the header's byzd9 column. Example: byzd9 = 2 and count = 1 leave 3.
            // A negative count lowers it.
            int result = 0;
            Logger("批发销货出库单打印", () =>
            {
                var dJBH = data.Value<string>("djbh");
                var count = data.Value<int>("count");

                string sql = @"update pfxhd set byzd9 = byzd9 + @0 where djbh = @1";
                result = db.Sql(sql, count, dJBH).Execute();
            }, null);

            return result;
        }

        /// <summary>
        /// 保存（新增或修改）批发销货出库单
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public dynamic Edit(JObject data)
        {
            // Stock is checked first. On failure, Item2 carries one { errorMsg = SPDM } entry per
            // product that fails.
            var verifyInventoryResult = VerifyInventory(data);
            if (!verifyInventoryResult.Item1) return GenRet.Error("存在负库存,不能保存",verifyInventoryResult.Item2);

            // The form's DM1 must exist as KHDM in KeHu before anything is written.
            bool verifyKehuResult = VerifyKehu(data);
            if (!verifyKehuResult) return GenRet.Error("对不起,客户不存在", null);

            // The header wrapper is keyed on DJBH. The private Edit uses it to load the stored
            // header. BillType, BCQK and LJQK are listed as ignored columns.
            string settlementSettings = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFXHD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType,BCQK,LJQK'></columns>
                         </settings>";

            // Lines are keyed on DJBH plus numeric MXBH. The ignored names are the display columns
            // that GetDetailsOfGoods reads from joined tables, so rows sent back unchanged still
            // carry them.
            string listSettings = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFXHDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            // Receipt rows use the same DJBH plus MXBH key and ignore no columns.
            string receiptSettings = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFXHD_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            // Cost rows are configured the same way as receipt rows, but for table PFXHD_FY.
            string costSettings = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>PFXHD_FY</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";
            var formWrapper = RequestWrapper.Instance().LoadSettingXmlString(settlementSettings);
            var listWrapper = RequestWrapper.Instance().LoadSettingXmlString(listSettings);
            var receiptWrapper = RequestWrapper.Instance().LoadSettingXmlString(receiptSettings);
            var costWrapper = RequestWrapper.Instance().LoadSettingXmlString(costSettings);
            // The save's outcome is reported through Msg, which the private Edit and its hooks
            // set.
            var rowsAffected = Edit(formWrapper, listWrapper, receiptWrapper, costWrapper, data);

            // data["form"] is the same token that the hooks changed. For a new bill, DJBH here is
            // therefore the number that OnBeforEditMaster generated. SFZ is the customer's debt
            // read after the save.
            var ret = new {
                DJBH = data["form"].Value<string>("DJBH"),
                SFZ = GetDebtMoney(data)
            };

            // Returns whatever message the save left in Msg, with the bill number and debt
            // attached.
            return GenRet.Msg(Msg, ret);
        }

        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            //是否结算
            var ys = arg.form.Value<int>("YS");
            // A bill already stored with YS = '1' cannot be saved again. VerifyStatus sets the
            // error message.
            var result = VerifyStatus(arg);
            if (result == false) return false;

            // Existing bills return here, so they keep their DJBH and skip the base hook.
            if (!arg.formIsNew) return true;

            // Gets the next PFXHD number with the same arguments EditBatchCopy uses. A failure
            // cancels the save with the duplicate message.
            var newKey = GetNewKey("004", "805", "80502003", "PFXHD");
            if (!newKey.Item1)
            {
                Msg.Set(MsgType.ERROR, newKey.Item2);
                return false;
            }

            // Writing into arg.form matters: the private Edit reloads formWrapper from it, and
            // inserted lines, receipt rows and cost rows take DJBH from it.
            arg.form["DJBH"] = newKey.Item2;
            arg.form["BYZD13"] = 4;
            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // Only inserted rows get the header's DJBH, which for a new bill is the freshly
            // generated number. Updated and deleted rows keep their own.
            if (arg.type == OptType.INSERT)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }

            return base.OnBeforEditDetail(arg);
        }

        protected override void OnAfterEdit(EditEventArgs arg)
        {
            //是否结算
            var ys = arg.form.Value<int>("YS");
            // Runs inside the private Edit's transaction, before the commit. A YS of 0 means the
            // bill is saved but not settled.
            if (ys == 0) return;

            //销售确认生成出库单
            var settlementResult = EditSettlement(arg);
            // A failed settlement throws, which leaves the private Edit's lambda before Commit.
            // The error callback passed to Logger there calls Rollback and sets the save-error
            // message.
            if (!settlementResult.Item1) throw new Exception(settlementResult.Item2);
        }

        /// <summary>
        /// Settles a saved bill in a fixed order: stock, source notices, header status, receivable
        /// balance, then optional adjustment, fee and receipt documents. It returns false only when
        /// a document number cannot be generated. The caller turns that into an exception.
        /// </summary>
        private Tuple<bool, string> EditSettlement(EditEventArgs arg)
        {
            //计算库存
            string sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            // The stock procedure gets the line table name, the bill number and the warehouse DM2.
            db.Sql(sql, 0, 1, "PFXHDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM2")).Execute();

            //回写出库发货通知的完成出库数量
            sql = @"update FSENDMX set SL_2 = SD.SL+DD.SL_2 from PFXHD as SM, PFXHDMX as SD, FSEND as DM, FSENDMX as DD  where SM.DJBH=@0 and SM.DJBH = SD.DJBH and SM.BYZD3=DM.DJBH and DM.DJBH=DD.DJBH and SD.SPDM=DD.SPDM and SD.GG1DM=DD.GG1DM and SD.GG2DM=DD.GG2DM;
                    update FSEND set SL_2 = isnull(SM.SL, 0)+isnull(DM.SL_2, 0) from PFXHD as SM, FSEND as DM where SM.DJBH=@0 and SM.BYZD3=DM.DJBH";
            // The header's BYZD3 names the FSEND notice. Each FSENDMX row matching product, GG1DM
            // and GG2DM gets this bill's SL added to SL_2. The FSEND header gets PFXHD.SL added.
            // Example: SL_2 = 5 plus a line SL of 3 gives 8.
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();

            //出库发货通知单
            sql = "update FSEND set JS='1', JSR=@1, JSRQ=@2 where DJBH=(select BYZD3 from PFXHD where DJBH= @0) and isnull(SP,'0')<>'1'";
            // JS is set before SP on purpose. Both updates require SP to be other than '1', so
            // running the SP update first would stop this one.
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();

            sql = "update FSEND set SP='1', SPR=@1, SPRQ=@2 where DJBH=(select BYZD3 from PFXHD where DJBH= @0) and isnull(SP,'0')<>'1'";
            // Stamps SP with YSR and the current date, only if it was not set already.
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();

            //回写批发发货通知的完成出库数量
            sql = @"update PFJRDMX set SL_2 = SD.SL+DD.SL_2 from PFXHD as SM, PFXHDMX as SD, PFJRD as DM, PFJRDMX as DD  where SM.DJBH=@0 and SM.DJBH = SD.DJBH and SM.LXDJ=DM.DJBH and DM.DJBH=DD.DJBH and SD.SPDM=DD.SPDM and SD.GG1DM=DD.GG1DM and SD.GG2DM=DD.GG2DM;
                    update PFJRD set SL_2 = isnull(SM.SL, 0)+isnull(DM.SL_2, 0) from PFXHD as SM, PFJRD as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH";
            // The same write-back as for FSEND, applied to the PFJRD notice named by the header's
            // LXDJ.
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();

            //批发发货通知单
            sql = @"update PFJRD set JS='1', JSR=@1, JSRQ=@2 where DJBH= (select LXDJ from PFXHD where DJBH= @0) and isnull(SP, '0')<>'1' and not exists(select 1 from PFJRDMX where DJBH=PFJRD.DJBH and isnull(SL, 0)-isnull(SL_3, 0) > isnull(SL_2, 0))";
            // PFJRD is closed only when no line is still open. A line is open when SL - SL_3 >
            // SL_2. Example: SL 10, SL_3 2 and SL_2 8 give 8 > 8, which is false, so that line
            // counts as done.
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();

            sql = @"update PFJRD set SP='1', SPR=@1, SPRQ=@2 where DJBH= (select LXDJ from PFXHD where DJBH= @0) and isnull(SP, '0')<>'1' and not exists(select 1 from PFJRDMX where DJBH=PFJRD.DJBH and isnull(SL, 0)-isnull(SL_3, 0) > isnull(SL_2, 0))";
            // Must follow the JS update above, for the same reason as with FSEND.
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();

            sql = "select AutoJZForPF from WangPu_ParamSetting WHERE ID = 1";
            // AutoJZForPF in WangPu_ParamSetting row 1 decides whether the bill is also marked JZ
            // = '1'. It decides later whether the receipt is posted.
            int checkJZ = db.Sql(sql).QuerySingle<int>();

            double ysValue = arg.form.Value<double>("YSJE");
            double bzjeValue = arg.form.Value<double>("BYZD8");

            //更新单据状态
            if (checkJZ == 1)
            {
                string jz = "1";
                // Both branches set YS = '1' and copy YSRQ and YSR into JZRQ and JZR. Only the JZ
                // value differs.
                sql = "update PFXHD set YS='1',YSRQ=@1,YSR=@2,JZ=@3,JZRQ=@1,JZR=@2 where DJBH=@0";
                db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSRQ"), arg.form.Value<string>("YSR"), jz).Execute();
            }
            else
            {
                sql = "update PFXHD set YS='1',YSRQ=@1,YSR=@2,JZ='0',JZRQ=@1,JZR=@2 where DJBH=@0";
                db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSRQ"), arg.form.Value<string>("YSR")).Execute();
            }

            //回写应收余额
            sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
            // The customer has at most one YSYF row with SFLX '1', located by DM. Its existence
            // decides between adding to it and inserting it.
            int ysyfCount = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
            // Adds the bill's JE to the balance, or creates the row with JE1 and JE2 set to 0.
            // Example: a YSYF.JE of 100 plus a bill JE of 40 gives 140.
            if (ysyfCount > 0) sql = "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from PFXHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
            else sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from PFXHD as A where A.DJBH=@1";
            db.Sql(sql, arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH")).Execute();

            //应收抹零生成调整单
            string ystzd = "";
            // A nonzero ZRJE creates a YSTZD adjustment with JE = -ZRJE. Example: ZRJE 5 lowers a
            // balance of 140 to 135.
            if (arg.form.Value<decimal>("ZRJE") != 0)
            {
                var key = GetNewKey("011", "81103", "81103001", "YSTZD");
                // Returning the failed key tuple makes OnAfterEdit throw with its duplicate
                // message.
                if (!key.Item1) return key;
                ystzd = key.Item2;
                sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                // Read after the bill's JE was added, so the JE_3 stored below is the JE - JE1
                // balance that includes this bill.
                var okMoney = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();

                sql = @"insert into YSTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,ZDR,FPLX,DAYS,JE_3,JZ,JZRQ,JZR,BZ) 
                       select @0 AS DJBH, @1 AS RQ, CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,DJBH,QDDM,'000' AS DM1,DM1 AS DM2,(-1)*ZRJE AS JE,0 AS JE_1,ZDR,'0' AS FPLX,4 AS DAYS,@2 AS JE_3,'1' AS JZ,@1 AS JZRQ,YSR AS JZR,'抹零' AS BZ from PFXHD where DJBH=@3";
                // The adjustment gets DM1 '000' and DM2 set to the customer. Its YDJH links back
                // to the bill, and it is marked JZ '1' with the bill's YSR.
                db.Sql(sql, ystzd, arg.form.Value<string>("YSRQ"), okMoney, arg.form.Value<string>("DJBH")).Execute();

                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                ysyfCount = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                // Counted again instead of reusing ysyfCount, because the step above may have
                // inserted the row.
                if (ysyfCount > 0) sql = "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from YSTZD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from YSTZD as A where A.DJBH=@1";
                db.Sql(sql, arg.form.Value<string>("DM1"), ystzd).Execute();
            }

            //应收费用生成费用单
            string xhfyd = "";
            // A nonzero FYJE creates an XHFYD fee bill. Its header comes from PFXHD with JE =
            // FYJE. Its lines are copied from PFXHD_FY, which the private Edit saved before this
            // hook ran.
            if (arg.form.Value<decimal>("FYJE") != 0)
            {
                var key = GetNewKey("011", "81103", "81103002", "XHFYD");
                if (!key.Item1) return key;
                xhfyd = key.Item2;
                sql = @"insert into dbo.XHFYD(DJBH,RQ,YDJH,LXDJ,QDDM,DM2,FFXZ,FPLX,DAYS,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 AS DJBH, @1 AS RQ, DJBH AS YDJH,DJBH AS LXDJ,QDDM,DM1 AS DM2,'1' AS FFXZ,0 AS FPLX,4 AS DAYS,YGDM,FYJE AS JE,0 AS JE_1,LL,ZDR,CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,'费用' AS BZ,'1' AS JZ,@1 AS JZRQ,YSR AS JZR from PFXHD where DJBH=@2";
                db.Sql(sql, xhfyd, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DJBH")).Execute();

                sql = "insert into XHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) "
                    + "select @0 AS DJBH,MXBH,KMDM,JE,@1 as BYZD3,BZ from PFXHD_FY where DJBH=@2";
                // BYZD3 on each fee line is set to the form's ZSR.
                db.Sql(sql, xhfyd, arg.form.Value<string>("ZSR"), arg.form.Value<string>("DJBH")).Execute();

                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                ysyfCount = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                // The fee amount is added to the customer's receivable balance in the same way as
                // the bill and the adjustment.
                if (ysyfCount > 0) sql = "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from XHFYD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from XHFYD as A where A.DJBH=@1";
                db.Sql(sql, arg.form.Value<string>("DM1"), xhfyd).Execute();
            }

            //应收本次收款生成收款单
            if (arg.form.Value<decimal>("BYZD11") == 0) return Tuple.Create(true, "");

            // Reached only when BYZD11 is nonzero. The receipt XHSKD and its lines are built from
            // the bill and from the documents created above.
            var key1 = GetNewKey("011", "81103", "81103004", "XHSKD");
            if (!key1.Item1) return key1;
            var xhsk = key1.Item2;
            string jzFlag = "0";
            decimal sl = arg.form.Value<decimal>("SL");
            // The flag becomes '1' only when SL is 0 and neither an adjustment nor a fee bill was
            // made. It is passed as @5, which fills the FPLX column.
            if (sl == 0 && string.IsNullOrEmpty(ystzd) && string.IsNullOrEmpty(xhfyd)) jzFlag = "1";


            // SJJE takes BYZD8, JE and JE_1 start at 0, DM2 falls back to '000' when ZSR is null,
            // and BYZD3 holds the bill number.
            sql = @"insert into XHSKD(DJBH, RQ, QDDM, DM1, FPLX, DM2, SJJE, JE, JE_1, BYZD3, RQ_4, SYJY, ZDR,YGDM,BZ) 
                    select @0 AS DJBH, @1 AS RQ, QDDM, @2 AS DM1, @5 AS FPLX, ISNULL(ZSR,'000') AS DM2, BYZD8 AS SJJE, 0 AS JE, 0 AS JE_1, DJBH, CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4, '0' AS SYJY, ZDR,YGDM,@4 AS BZ  from PFXHD where DJBH=@3";
            db.Sql(sql, xhsk, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH"), arg.form.Value<string>("SKBZ"), jzFlag).Execute();

            sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                   select @0 AS DJBH, 1 AS MXBH, '0' AS DJXZ, DJBH AS LXDJ, RQ, JE AS JE_1, JE_1 AS JE_2, (CASE WHEN isnull(BYZD8, 0) > (isnull(JE, 0)-isnull(JE_1, 0)) THEN (isnull(JE, 0)-isnull(JE_1, 0)) ELSE isnull(BYZD8, 0) END) AS JE, BZ from PFXHD where DJBH=@1";
            db.Sql(sql, xhsk, arg.form.Value<string>("DJBH")).Execute();

            if (!string.IsNullOrEmpty(ystzd))
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                        select @0 AS DJBH, 3 AS MXBH, 'A' AS DJXZ, DJBH, RQ, JE, 0, JE, BZ from YSTZD where YDJH=@1";
                db.Sql(sql, xhsk, arg.form.Value<string>("DJBH")).Execute();
            }

            if (!string.IsNullOrEmpty(xhfyd))
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 AS DJBH, 4 AS MXBH, 'B' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE,JE AS JE_1, 0 AS JE_2,BZ from XHFYD where DJBH=@1";
                db.Sql(sql, xhsk, xhfyd).Execute();
            }

            // Copies every PFXHD_SK row as a receipt line in XHSKDMX1.
            sql = @"insert into XHSKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0, MXBH, KMDM,JE,BZ from PFXHD_SK where DJBH=@1";
            db.Sql(sql, xhsk, arg.form.Value<string>("DJBH")).Execute();

            //更新XHSKD改为本次收款>0才执行
            if (arg.form.Value<int>("JE") > 0)
            {
                // Header totals are rebuilt as sums over XHSKDMX, only when the form's JE read as
                // int is above 0. Example: lines with JE 40 and -5 give 35.
                sql = @"UPDATE XHSKD SET JE=(SELECT Isnull(SUM(JE),0) FROM XHSKDMX WHERE DJBH=@0),JE_1=(SELECT Isnull(SUM(JE_1),0) FROM XHSKDMX WHERE DJBH=@0) WHERE DJBH=@0";
                db.Sql(sql, xhsk).Execute();
            }

            sql = "SELECT BFLT5 FROM dbo.MAIN2 WHERE ID = '0'";
            // BFLT5 in MAIN2 row '0' chooses the posting path. A value of 2 posts the receipt
            // whatever AutoJZForPF says. Other values post only when checkJZ is 1.
            var xjrq = db.Sql(sql).QuerySingle<int>();

            switch (xjrq)
            {
                case 2:
                    {
                        sql = "EXEC Pro_UpdateXJYH @0,@1,@2";
                        // Posts the receipt, then the receivable, then stores the customer's
                        // remaining JE - JE1 balance in XHSKD.JE_3.
                        db.Sql(sql, xhsk, 1, 0).Execute();

                        //更新应收应付
                        sql = "EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                        db.Sql(sql, xhsk, 0, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ")).Execute();

                        sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                        var ffw = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();

                        sql = "update XHSKD set JE_3=@0 where DJBH=@1";
                        db.Sql(sql, ffw, xhsk).Execute();

                        return Tuple.Create(true, "");
                    }
                default:
                    {
                        // Same three steps as case 2, run only when the parameter setting turned
                        // JZ on above.
                        if (checkJZ == 1)
                        {
                            //更新应付应收账目信息
                            sql = "EXEC Pro_UpdateXJYH @0,@1,@2";
                            db.Sql(sql, xhsk, 1, 0).Execute();

                            //更新应收应付
                            sql = "EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                            db.Sql(sql, xhsk, 0, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ")).Execute();

                            sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                            var ffx = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();

                            sql = "update XHSKD set JE_3=@0 where DJBH=@1";
                            db.Sql(sql, ffx, xhsk).Execute();

                            return Tuple.Create(true, "");
                        }
                        else
                        {
                            // The receipt stays as inserted, and the two procedures do not run.
                            return Tuple.Create(true, "");
                        }
                    }
            }
        }

        /// <summary>
        /// Request keys: page (0-based), time, khdm, qddm. Results go through a global temporary
        /// table whose name is built from an uppercased hex GUID, so parallel calls do not share
        /// one.
        /// </summary>
        public dynamic GetSells(RequestWrapper data)
        {
            string page = data["page"];
            string time = data["time"];
            string khdm = data["khdm"];
            string qddm = data["qddm"];
            string guid = string.Format("##BSSellsTableName{0}", Guid.NewGuid().ToString("N").ToUpper());

            string sql = "EXEC Pro_CreateTJ '',@0";
            // Pro_CreateTJ gets an empty first argument and the table name.
            db.Sql(sql, guid).Execute();

            // The table name is written into the text because an identifier cannot be a parameter.
            // Parameters map as @0 "PF", @2 khdm, @3 qddm, @4 time.
            sql = "CREATE TABLE " + guid + @"(
                        GoodsCode varchar(50),GoodsName varchar(100),GoodsImage varchar(100),Quantity numeric(18, 6),Money numeric(18, 6),UnitPrice numeric(18, 6)
                      );
                  exec Wangpu_Pro_GetSellGoods @0, " + guid + @",@2,@3,@4";

            // Returns six rows per page, by Quantity descending. Example: page 0 gives rows 1-6,
            // page 2 gives rows 13-18.
            sql += ";select A.GoodsCode,A.GoodsName,isnull(A.GoodsImage,'') as GoodsImage,A.Quantity,A.Money,A.UnitPrice from (select  ROW_NUMBER() OVER(ORDER BY Quantity DESC) AS rowIndex,* from " + guid + @") A where A.rowIndex between @1*6+1 and (@1+1)*6";

            var list = db.Sql(sql, "PF", page, khdm, qddm, time).QueryMany<dynamic>();

            return GenRet.Success("获取成功", list);
        }

        public dynamic GetSellRecord(RequestWrapper data)
        {
            string page = data["page"];
            string time = data["time"];
            string khdm = data["khdm"];
            string qddm = data["qddm"];
            string type = data["type"];
            string guid = string.Format("##SELLRECORDSTableName{0}", Guid.NewGuid().ToString("N").ToUpper());

            string sql = "EXEC Pro_CreateTJ '',@0";
            db.Sql(sql, guid).Execute();

            sql = "CREATE TABLE " + guid + @"(
                        GoodsCode varchar(50),GoodsName varchar(100),GoodsImage varchar(100),UnitPrice numeric(18, 6)
                      );
                  exec Wangpu_Pro_GetSellRecord @0, @2,'" + guid + @"',@3,@4,@5";

            // Ten rows per page. ORDER BY (SELECT 0) numbers the rows without any defined order.
            // Example: page 1 gives rows 11-20.
            sql += ";select A.GoodsCode,A.GoodsName,isnull(A.GoodsImage,'') as GoodsImage,A.UnitPrice from (select  ROW_NUMBER() OVER(ORDER BY (SELECT 0)) AS rowIndex,* from " + guid + @") A where A.rowIndex between @1*10+1 and (@1+1)*10";

            var list = db.Sql(sql, "PF", page, type, khdm, qddm, time).QueryMany<dynamic>();

            return GenRet.Success("获取成功", list);
        }

        #region 私有方法

        /// <summary>
        /// 库存效验，如果结果中Item1为True，则验证成功
        /// 否则验证失败，Item2中包含了出错的商品信息
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Tuple<bool, List<dynamic>> VerifyInventory(JObject data)
        {
            //返回的Error列表
            List<dynamic> errorList = new List<dynamic>();
            //保存(SPDM)已报错的商品信息，同一商品只报错一次
            Dictionary<string, dynamic> dicCheckedSPIds = new Dictionary<string, dynamic>();

            // With no list section there is nothing to check, and the method passes.
            if (data["list"] == null) return Tuple.Create(true, errorList);

            string sql = "SELECT Isnull(FLAG16,'0') as CanNotSaveForPF FROM ZXMAIN WHERE ID = '5'";
            // FLAG16 of ZXMAIN row '5' set to 0 turns the negative-stock check off.
            int canNotSaveForPF = db.Sql(sql).QuerySingle<int>();

            //不允许负库存
            if (canNotSaveForPF == 0) return Tuple.Create(true, errorList);

            //检测库存对不对.............
            sql = "SELECT isnull(BYZD10,'0') as KCVerifyFlagForFHD FROM dbo.MAIN WHERE ID = '0'";
            // BYZD10 of MAIN row '0' chooses the stock column: 0 compares against SPKCB SL,
            // anything else against SL_1.
            int kcverifyflagforfhd = db.Sql(sql).QuerySingle<int>();

            string ckdm = data["form"].Value<string>("DM2");

            //获取系统是否进行借货检测
            sql = "SELECT BYZD8 FROM CANGKU WHERE CKDM = @0";
            // A BYZD8 of 0 on the form's warehouse (DM2) skips the check for that warehouse.
            int isCheckBorrow = db.Sql(sql, ckdm).QuerySingle<int>();
            if (isCheckBorrow == 0) return Tuple.Create(true, errorList);
            // Caches each product's stock rows by SPDM across both loops, so every product is
            // fetched once.
            Dictionary<string, dynamic> dicSPKCB = new Dictionary<string, dynamic>();
            foreach (JProperty field in data["list"].Children())
            {
                // Deleted rows are not checked. Updated and inserted rows are.
                if (field.Name.Equals("deleted")) continue;

                foreach (JObject row in field.Value.Children())
                {
                    Tuple<bool, string> result = GetInventoryOfSKU(dicSPKCB, row, ckdm, kcverifyflagforfhd);
                    if (!result.Item1)
                    {
                        string spid = row.Value<string>("SPDM");
                        // Each SPDM is reported once, however many of its specs fail.
                        if (!dicCheckedSPIds.Keys.Contains(spid))
                        {
                            errorList.Add(new { errorMsg = spid });
                            dicCheckedSPIds.Add(spid, row);
                        }
                    }
                }
            }
            string ydjh = data["form"].Value<string>("DJBH");
            sql = "select spdm,gg1dm,gg2dm,sl from pfxhdmx where djbh = @0";
            // Lines already stored under the form's DJBH are checked as well. A new bill has none.
            List<dynamic> details = db.Sql(sql, ydjh).QueryMany<dynamic>();
            //修改时需要考虑以前的数量
            if (details.Count > 0)
            {
                foreach (var detail in details)
                {
                    // Each stored line is compared on its own against the same cached stock. It is
                    // not combined with the posted rows.
                    var result = GetInventoryOfSKUs(dicSPKCB, detail, ckdm, kcverifyflagforfhd);
                    if (!result.Item1)
                    {
                        string spid = detail.spdm;
                        if (!dicCheckedSPIds.Keys.Contains(spid))
                        {
                            errorList.Add(new { errorMsg = spid });
                            dicCheckedSPIds.Add(spid, detail);
                        }
                    }
                }
            }

            if (errorList.Count > 0) return Tuple.Create(false, errorList);

            return Tuple.Create(true, errorList);
        }


        /// <summary>
        /// Checks one posted row against its product's stock in warehouse ckdm. It fails when there
        /// is no stock list or the available quantity is below SL.
        /// </summary>
        private Tuple<bool, string> GetInventoryOfSKU(Dictionary<string, dynamic> dicSPKCB, JToken row, string ckdm, int kcverifyflagforfhd)
        {
            string spdm = row.Value<string>("SPDM");
            string gg1dm = row.Value<string>("GG1DM");
            string gg2dm = row.Value<string>("GG2DM");
            decimal sl = row.Value<decimal>("SL");
            List<SPKCB> SpkcbList = null;
            // A null cached entry is fetched again, since the null check below also runs for cache
            // hits.
            if (dicSPKCB.Keys.Contains(spdm)) SpkcbList = dicSPKCB[spdm];
            if (SpkcbList == null)
            {
                SpkcbList = new SPKCBService().GetInventory(ckdm, spdm);
                dicSPKCB[spdm] = SpkcbList;
            }
            if (SpkcbList == null) //没有库存数据
            {
                string msg = string.Format("商品:{0}存在负库存", spdm);
                return Tuple.Create(false, msg);
            }
            decimal ky;
            // No matching GG1DM and GG2DM gives 0 through FirstOrDefault, so any positive SL
            // fails. Example: flag 1, SL_1 = 4 and row SL = 5 fail.
            if (kcverifyflagforfhd == 0) ky = SpkcbList.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm)).Select(q => q.SL).FirstOrDefault();
            else ky = SpkcbList.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm)).Select(q => q.SL_1).FirstOrDefault();
            if (ky < sl)
            {
                string msg = string.Format("商品:{0}存在负库存", spdm);
                //存在负库存
                return Tuple.Create(false, msg);
            }
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Same check as GetInventoryOfSKU, for the dynamic rows read back from pfxhdmx, whose
        /// columns are lowercase.
        /// </summary>
        private Tuple<bool, string> GetInventoryOfSKUs(Dictionary<string, dynamic> dicSPKCB, dynamic row, string ckdm, int kcverifyflagforfhd)
        {
            string spdm = row.spdm.ToString();
            object gg1dm = row.gg1dm;
            object gg2dm = row.gg2dm;
            // The quantity is boxed as object here and unboxed back to decimal for the comparison.
            object sl = Convert.ToDecimal(row.sl);

            List<SPKCB> SpkcbList = null;
            if (dicSPKCB.Keys.Contains(spdm)) SpkcbList = dicSPKCB[spdm];
            if (SpkcbList == null)
            {
                SpkcbList = new SPKCBService().GetInventory(ckdm, spdm);
                dicSPKCB[spdm] = SpkcbList;
            }
            if (SpkcbList == null) //没有库存数据
            {
                string msg = string.Format("商品:{0}存在负库存", spdm);
                return Tuple.Create(false, msg);
            }
            decimal ky;
            if (kcverifyflagforfhd == 0) ky = SpkcbList.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm)).Select(q => q.SL).FirstOrDefault();
            else ky = SpkcbList.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm)).Select(q => q.SL_1).FirstOrDefault();
            if (ky < (decimal)sl)
            {
                string msg = string.Format("商品:{0}存在负库存", spdm);
                //存在负库存
                return Tuple.Create(false, msg);
            }
            return Tuple.Create(true, "");
        }


        /// <summary>
        /// 效验客户是否已经存在
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private bool VerifyKehu(JObject data)
        {
            string sql = "select count(1) from KeHu where KHDM = @0";
            // The form's DM1 is counted as KHDM in KeHu. Zero matches means the customer is
            // unknown.
            int num = db.Sql(sql, data["form"].Value<string>("DM1")).QuerySingle<int>();
            if (num == 0)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// 效验是否已经结算，如果已结算返回FAlSE
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool VerifyStatus(EditEventArgs arg)
        {
            // Checks the stored row, not the posted YS. An unsaved bill has no stored row and
            // passes.
            string sql = "select count(1) from PFXHD where DJBH = @0 and Isnull(YS,'0')='1'";
            int num = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (num > 0)
            {
                Msg.Set(MsgType.ERROR, "对不起,该单据已结算不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// 获取客户结余
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private decimal GetDebtMoney(JObject data)
        {
            // Builds a request with khdm taken from the form's DM1 and asks YSYFService for the
            // customer's debt, converting DebtMoney to decimal.
            decimal result = 0;
            var service = new YSYFService();
            //获取线上的批发出库单的欠款余额
            RequestWrapper request = RequestWrapper.Instance().SetRequestData("khdm", data["form"].Value<string>("DM1"));
            var settlement = service.GetDebtMoney(request, 1);

            result = GConvert.ToDecimal(settlement.DebtMoney);

            return result;
        }
        private decimal GetDebtMoney(RequestWrapper data)
        {
            // Same lookup as the JObject overload, with the customer read from the request's
            // "dm1".
            decimal result = 0;
            var service = new YSYFService();
            //获取线上的批发出库单的欠款余额
            RequestWrapper request = RequestWrapper.Instance().SetRequestData("khdm", data["dm1"]);
            var settlement = service.GetDebtMoney(request, 1);

            result = GConvert.ToDecimal(settlement.DebtMoney);

            return result;
        }

        /// <summary>
        /// 获得主表的KEY
        /// </summary>
        /// <param name="listID"></param>
        /// <param name="moduleID"></param>
        /// <param name="funcID"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            // BillCodingRuleService proposes the next number. The table named by the caller is
            // then checked for a row with that DJBH.
            string key = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);

            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var ret = db.Sql(sql, key).QuerySingle<int>();
            // A 0 result means the number is free. Any other value reports it as a duplicate.
            if (ret == 0) return Tuple.Create(true, key);
            else return Tuple.Create(false, string.Format("单号:{0}重复", key));
        }

        /// <summary>
        /// 保存批发销货出库单
        /// </summary>
        /// <param name="formWrapper"></param>
        /// <param name="listWrapper"></param>
        /// <param name="receiptWrapper"></param>
        /// <param name="costWrapper"></param>
        /// <param name="data"></param>
        /// <returns></returns>
        private int Edit(
            RequestWrapper formWrapper,
            RequestWrapper listWrapper,
            RequestWrapper receiptWrapper,
            RequestWrapper costWrapper,
            JObject data)
        {
            // Maps the three list section names to the operation type given to the detail hooks.
            var types = new Dictionary<string, OptType> {
                {"deleted",OptType.DELETE},
                {"updated",OptType.UPDATE},
                {"inserted",OptType.INSERT}
            };

            // Builds and runs a delete, update or insert statement from the wrapper loaded with
            // one row.
            var handles = new Dictionary<string, Func<RequestWrapper, int>> {
                {"deleted",x=>BuilderParse(x.ToParamDelete()).Execute()},
                {"updated",x=>BuilderParse(x.ToParamUpdate()).Execute()},
                {"inserted",x=>BuilderParse(x.ToParamInsert()).Execute()},
            };

            int rowsAffected = 0;
            // All writes below share one transaction. The error callback rolls it back and sets
            // the save-error message.
            Logger("编辑记录", () =>
            {
                //1-主表数据改变
                //2-事务启用
                db.UseTransaction(true);
                var editArgs = new EditEventArgs
                {
                    db = db,
                    form = data["form"],
                    list = data["list"]
                };
                if (data["form"] != null && formWrapper != null)
                {
                    editArgs.wrapper = formWrapper;

                    // Loads the stored header by the form's key. A missing header becomes an empty
                    // JObject.
                    editArgs.formOld = GetDynamic(formWrapper.SetRequestData(editArgs.form).ToParamQuery()) ?? new JObject();
                    var onBeforEdit = OnBeforEdit(editArgs);
                    // A false OnBeforEdit leaves the lambda without writing or committing, and
                    // rowsAffected stays 0.
                    if (!onBeforEdit) return;

                    // A formOld of exactly type JObject, which the null fallback above produces,
                    // marks the bill as new.
                    if (editArgs.formOld.GetType() == typeof(JObject))
                    {
                        editArgs.formIsNew = true;
                    }

                    //数据保存或修改事件需要抛出，用户处理BeforeEvent
                    var onBeforEditMaster = OnBeforEditMaster(editArgs);
                    if (!onBeforEditMaster) return;

                    // Reloaded because OnBeforEditMaster may have changed the form, for example by
                    // setting DJBH and BYZD13.
                    formWrapper.SetRequestData(editArgs.form);
                    if (editArgs.formIsNew)
                        rowsAffected = BuilderParse(formWrapper.ToParamInsert()).Execute();
                    else
                        rowsAffected = BuilderParse(formWrapper.ToParamUpdate()).Execute();

                    //数据保存或修改事件需要抛出，用户处理AfterEvent
                    editArgs.executeValue = rowsAffected;
                    OnAfterEditMaster(editArgs);

                    // Each property of formOld missing from the form is copied into it, with null
                    // becoming an empty string, so later steps can read it.
                    if (editArgs.formOld != null && editArgs.formOld.GetType() == typeof(JObject))
                        EachHelper.EachObjectProperty((object)editArgs.formOld, (int i, string name, object value) =>
                        {
                            if (editArgs.form[name] == null)
                                editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                        });
                }

                if (data["list"] != null && listWrapper != null)
                {
                    editArgs.wrapper = listWrapper;

                    foreach (JProperty field in data["list"].Children())
                    {
                        // Only the deleted, updated and inserted sections are applied, in the
                        // order they appear in the JSON.
                        if (!handles.ContainsKey(field.Name)) continue;

                        foreach (JObject row in field.Value.Children())
                        {
                            editArgs.row = row;
                            editArgs.type = types[field.Name];
                            var onBeforEditDetail = OnBeforEditDetail(editArgs);
                            // A false hook skips only that row. The rest of the save goes on.
                            if (!onBeforEditDetail) continue;

                            // Each row's affected count is added to the total that decides the
                            // commit.
                            editArgs.executeValue = handles[field.Name](listWrapper.SetRequestData(row));
                            rowsAffected += editArgs.executeValue;

                            OnAfterEditDetail(editArgs);
                        }
                    }
                }

                //收款保存
                if (data["receipt"] != null && receiptWrapper != null)
                {
                    // Receipt rows are replaced wholesale: all stored rows of the bill are
                    // deleted, then every posted row is inserted with the header's DJBH. Example:
                    // 3 stored and 2 posted rows leave 2.
                    var deleteStatment = ParamDelete
                                        .Instance()
                                        .From("PFXHD_SK")
                                        .AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(deleteStatment).Execute();

                    foreach (JObject row in data["receipt"].Children())
                    {
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](receiptWrapper.SetRequestData(row));
                    }
                }

                //费用保存
                if (data["cost"] != null && costWrapper != null)
                {
                    // Cost rows are replaced the same way. Neither step adds to rowsAffected.
                    var deleteStatment = ParamDelete
                                        .Instance()
                                        .From("PFXHD_FY")
                                        .AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(deleteStatment).Execute();

                    foreach (JObject row in data["cost"].Children())
                    {
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](costWrapper.SetRequestData(row));
                    }
                }

                editArgs.executeValue = rowsAffected;
                editArgs.wrapper = formWrapper;
                // Settlement runs here, inside the transaction, after all rows are written.
                OnAfterEdit(editArgs);

                // The commit and the success message happen only if header or line writes touched
                // at least one row.
                if (rowsAffected > 0)
                {
                    //3-提交
                    db.Commit();
                    Msg.Set(MsgType.SUCCESS, APP.MSG_SAVE_SUCCESS);
                }

            }, (Exception e) =>
            {
                //4-事物回滚
                db.Rollback();
                Msg.Set(MsgType.ERROR, APP.MSG_SAVE_ERROR);
            });

            return rowsAffected;
        }

        /// <summary>
        /// 复制批发销货出库单
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditBatchCopy(JObject data)
        {
            // khArr holds objects carrying KHDM, and DJBH names the source bill. Each customer
            // gets a full copy of that bill under a new number, all inside one transaction.
            int result = 0;
            var khArray = data["khArr"];
            var YDJBHValue = data.Value<string>("DJBH");//=>根据前台的传值

            Logger("批量复制", () =>
            {
                string sql = "";
                db.UseTransaction(true);

                foreach (JObject row in khArray.Children())
                {
                    // Checked inside the loop, after the earlier copies were inserted in the same
                    // transaction. A failure rolls back every copy and leaves result at 0.
                    var key = GetNewKey("004", "805", "80502003", "PFXHD");
                    if (!key.Item1)
                    {
                        db.Rollback();
                        Msg.Set(MsgType.ERROR, key.Item2);
                        return;
                    }
                    var KEY = key.Item2;

                    string khdm = row.Value<string>("KHDM");

                    //批发销货出库单头表
                    sql = @"INSERT INTO dbo.PFXHD (DJBH, RQ, FPLX, LYLX, DAYS, DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, YS, JZ, JS, SH, SP, LL, LLR, ZS ,ZSR, ZDR, RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12, BYZD13, SKBZ, YSJE, BZ)
                            SELECT @0 AS DJBH, @1 AS RQ,FPLX, LYLX, DAYS, @2 AS DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, '0' AS YS,'0' AS JZ, '0' AS JS, '0' AS SH, '0' AS SP, '0' AS LL, LLR, ZS ,ZSR, ZDR, @1 AS RQ_4,BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12, BYZD13, SKBZ, YSJE, BZ FROM PFXHD
                            WHERE DJBH = @3";
                    // The copy gets today's date as RQ and RQ_4, the new customer as DM1, and
                    // every status flag (YS, JZ, JS, SH, SP, LL) reset to '0'.
                    db.Sql(sql, KEY, GDateTime.GetDate(), khdm, YDJBHValue).Execute();



                    //批发销货出库单表身
                    sql = @"INSERT INTO DBO.PFXHDMX (DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH,MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13)
                    SELECT @0 AS DJBH,MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1,BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13 FROM PFXHDMX
                    WHERE DJBH = @1";
                    // Lines keep their MXBH and all amounts, under the new number.
                    db.Sql(sql, KEY, YDJBHValue).Execute();


                    //根据表身的每笔商品记录重新计算“表头的单据总数量”和 “表头的单据金额”
                    sql = @"UPDATE PFXHD SET SL = B.SL, JE = B.JE, BZJE = B.BZJE
                     FROM PFXHD A
                        , (SELECT DJBH, SUM(SL) AS SL, SUM(JE) AS JE, SUM(BZJE) AS BZJE FROM PFXHDMX WHERE DJBH = @0 GROUP BY DJBH) AS B
                     WHERE A.DJBH = B.DJBH";
                    // Header totals are recomputed from the copied lines. Example: lines with SL 2
                    // and 3 give a header SL of 5.
                    db.Sql(sql, KEY).Execute();
                }
                db.Commit();
                // Set to 1 after the commit, whatever the number of customers.
                result = 1;


            }, (Exception e) =>
            {
                db.Rollback();
            });

            return result;
        }


        public dynamic GetCount(RequestWrapper request)
        {
            // Counts joined line rows, not bills, for the outlet, customer and product. Bills are
            // counted whatever their YS state.
            string sql = @"SELECT COUNT(*) FROM PFXHD A
                        INNER JOIN dbo.PFXHDMX B ON A.DJBH = B.DJBH
                        WHERE QDDM = @0 AND DM1 = @1 AND SPDM = @2";
            decimal data = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<decimal>();
            return data;
        }
        #endregion
    }
}
