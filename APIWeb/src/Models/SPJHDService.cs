/*
 * Serves purchase receipt bills (SPJHD) with their product lines (SPJHDMX), receipt rows
 * (SPJHD_SK) and cost rows (SPJHD_FY): it reads them for display, looks up a product's latest
 * price, latest bill and total quantities for a channel and supplier, and deletes bills or adds to
 * their print count. Saving goes through the private Edit, which opens a transaction, writes the
 * header, then the lines, then replaces the receipt and cost rows, and calls the overridden hooks
 * on the way. OnBeforEditMaster checks the settled flag and gives a new bill its number;
 * OnBeforEditDetail copies that number into inserted lines. When the form's YS is 1, OnAfterEdit
 * runs EditSettlement, which writes stock, linked notices and orders, payables, adjustment, cost
 * and payment bills, before Edit commits. Every reader and the whole save are keyed by the bill
 * number DJBH.
 */
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace API.Web.Models
{
    public class SPJHDService : ServiceBase<SPJHD>
    {
        /// <summary>
        /// Builds one dynamic object with three members, goods, receipt and cost, each filled by
        /// its own query on the bill number in request["djbh"].
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic ret = new ExpandoObject();

            ret.DetailsOfGoods = GetDetailsOfGoods(request);
            ret.DetailsOfReceipt = GetDetailsOfReceipt(request);
            ret.DetailsOfCost = GetDetailsOfCost(request);

            return ret;
        }

        /// <summary>
        /// Returns the bill's lines grouped by product, each group carrying its summed quantity and
        /// amount and its own size and colour lines, with the stock available for each line.
        /// </summary>
        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            List<OrderFirst> orderList = new List<OrderFirst>();

            // DifferenceSL is the line quantity minus SL_1, e.g. SL 10 and SL_1 3 give 7; the
            // inner joins drop any line whose product or spec code has no row in SHANGPIN, GuiGe1
            // or GuiGe2.
            string sql = @"select SPJHDMX.DJBH, SPJHDMX.MXBH, Isnull(SPJHDMX.HH,0) as HH,SPJHDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        SPJHDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, SPJHDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        SPJHDMX.BYZD12, SPJHDMX.CKJ, SPJHDMX.ZK, SPJHDMX.DJ, SPJHDMX.SL, isnull(SPJHDMX.SL_1,0) AS SL_1, isnull(SPJHDMX.SL_2,0) AS SL_2, (SPJHDMX.SL - isnull(SPJHDMX.SL_1,0)) as DifferenceSL, SPJHDMX.JE,
                        SPJHDMX.BZ,isnull(SPJHDMX.BYZD1,0) as BYZD1 from SPJHDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON SPJHDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON SPJHDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON SPJHDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE SPJHDMX.DJBH = @0 
                        Order By SPJHDMX.HH,SPJHDMX.SPDM,SPJHDMX.GG1DM,SPJHDMX.GG2DM";

            List<OrderDetails> details = (List<OrderDetails>)db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            //获取仓库
            sql = "SELECT DM2 FROM SPJHD WITH (NOLOCK) WHERE DJBH = @0";
            // The warehouse code DM2 from the header picks which stock row each line is checked
            // against below.
            string cangku = db.Sql(sql, request["djbh"]).QuerySingle<string>();

            foreach (var item in details)
            {
                // One query per line; available stock is that stock row's SL minus SL_1, e.g. 20
                // and 5 give 15.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = (Decimal?)db.Sql(sql, item.SPDM, item.GG1DM, item.GG2DM, cangku).QuerySingle<Decimal>();
            }

            // Grouping key includes name and ZJF as well as product code, so those come along to
            // the group without another lookup; SL and JE are summed across all of a product's
            // lines.
            var grouping = details.GroupBy(details2 => new { details2.SPDM, details2.SPMC, details2.ZJF }).Select(grouping2 => new
            {
                SPDM = grouping2.Key.SPDM,
                SPMC = grouping2.Key.SPMC,
                ZJF = grouping2.Key.ZJF,
                SL = grouping2.Sum(details2 => details2.SL),
                JE = grouping2.Sum(details2 => details2.JE)
            });

            foreach (var row in grouping)
            {
                OrderFirst of = new OrderFirst()
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };

                // Lines are matched to their group by product code only and re-sorted by spec
                // codes, overriding the SQL order that started with HH.
                of.Details = details.Where(details2 => details2.SPDM.Equals(row.SPDM)).OrderBy(details2 => details2.GG1DM).ThenBy(details2 => details2.GG2DM).ToList();

                orderList.Add(of);
            }

            return orderList;
        }

        private dynamic GetDetailsOfReceipt(RequestWrapper request)
        {
            var query = ParamQuery.Instance().Select("DJBH,MXBH,KMDM,JE,BZ").From("SPJHD_SK").AndWhere("DJBH", request["djbh"]).OrderBy("MXBH Asc");
            // The empty list fallback makes the client get an empty array rather than null when
            // GetDynamicList returns null.
            var result = base.GetDynamicList(query) ?? new List<dynamic>();

            return result;
        }

        private dynamic GetDetailsOfCost(RequestWrapper request)
        {
            var query = ParamQuery.Instance().Select("DJBH,MXBH,KMDM,JE,BZ").From("SPJHD_FY").AndWhere("DJBH", request["djbh"]).OrderBy("MXBH Asc");
            var result = base.GetDynamicList(query) ?? new List<dynamic>();

            return result;
        }

        /// <summary>
        /// Returns the unit price from the newest accepted (YS = '1') bill of this channel,
        /// supplier and product, newest by date and then by bill number.
        /// </summary>
        public dynamic GetLatestPrice(RequestWrapper request)
        {
            string sql = @"SELECT TOP 1 B.DJ FROM SPJHD A
                        INNER JOIN dbo.SPJHDMX B ON A.DJBH = B.DJBH
                        WHERE QDDM = @0 AND DM1 = @1 AND SPDM = @2 AND ISNULL(YS,'0') = '1' ORDER BY A.RQ DESC,A.DJBH DESC";
            var result = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<decimal>();
            return result;
        }
        /// <summary>
        /// Looks up the highest-numbered accepted bill holding this product for the channel and
        /// supplier, then returns that bill's details for the product; null when there is none.
        /// </summary>
        public dynamic GetLatestSale(RequestWrapper request)
        {
            string sql = @"SELECT TOP 1 A.DJBH FROM dbo.SPJHD A
                        INNER JOIN dbo.SPJHDMX B ON A.DJBH = B.DJBH 
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' ORDER BY A.DJBH DESC";
            var djbh = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<string>();

            if (string.IsNullOrEmpty(djbh)) 
                return null;

            // Lines of the product in that bill are summed per price and remark; TOP 1 keeps only
            // one such group when the bill holds several.
            sql = @"SELECT TOP 1 A.DJBH,A.RQ,A.YGDM,YUANGONG.YGMC,B.DJ,SUM(B.SL) AS SL,SUM(B.JE) AS JE,B.BZ FROM SPJHD A
                        INNER JOIN dbo.SPJHDMX B ON A.DJBH = B.DJBH 
                        left join YUANGONG on A.YGDM = YUANGONG.YGDM
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' AND A.DJBH = @3
                        GROUP BY A.DJBH,A.RQ,A.YGDM,YGMC,B.DJ,B.BZ";
            var result = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"], djbh).QuerySingle<dynamic>();
            return result;
        }

        /// <summary>
        /// Sums accepted quantities for a product, channel and supplier in two passes: zz holds
        /// rows with SL above zero and th rows below zero, so th is negative or zero.
        /// </summary>
        public dynamic GeTotalSale(RequestWrapper request)
        {
            string sql = @"SELECT SUM(SL) FROM VW_SPJHMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND ISNULL(YS,'0') = '1' AND SL > 0";

            var res1 = db.Sql(sql, request["spdm"], request["qddm"], request["khdm"]).QuerySingle<int>();

            sql = @"SELECT SUM(SL) FROM VW_SPJHMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND ISNULL(YS,'0') = '1' AND SL < 0";

            var res2 = db.Sql(sql, request["spdm"], request["qddm"], request["khdm"]).QuerySingle<int>();

            return new
            {
                zz = res1,
                th = res2
            };
        }

        /// <summary>
        /// Deletes the bill's lines, receipt rows and header in one batch inside Logger; the
        /// returned count is whatever Execute reports for that batch.
        /// </summary>
        public Int32 EditDelete(JObject data)
        {
            int result = 0;
            Logger("商品进货单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                string sql = "delete from SPJHDMX where djbh=@0;delete from SPJHD_SK where djbh=@0;delete from SPJHD where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Adds the posted count to PrintCount, e.g. count 2 on a bill printed 3 times gives 5;
        /// returns the rows updated.
        /// </summary>
        public Int32 EditPrint(JObject data)
        {
            int result = 0;
            Logger("进货单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                string sql = "update SPJHD set PrintCount = PrintCount + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// Entry point for saving a bill: builds the four table settings and passes them with the
        /// posted data to the private Edit.
        /// </summary>
        public dynamic Edit(JObject data)
        {
            // Rows are matched by DJBH alone for the header, and by DJBH plus numeric MXBH for
            // lines, receipt rows and cost rows.
            string formSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SPJHD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            // The ignored names are the columns GetDetailsOfGoods takes from SHANGPIN, GuiGe1 and
            // GuiGe2 rather than SPJHDMX, so posted line rows can carry them without their being
            // written to SPJHDMX.
            string listSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SPJHDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            string receiptSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SPJHD_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            string costSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SPJHD_FY</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            RequestWrapper formWrapper = RequestWrapper.Instance().LoadSettingXmlString(formSetting);
            RequestWrapper listWrapper = RequestWrapper.Instance().LoadSettingXmlString(listSetting);
            RequestWrapper receiptWrapper = RequestWrapper.Instance().LoadSettingXmlString(receiptSetting);
            RequestWrapper costWrapper = RequestWrapper.Instance().LoadSettingXmlString(costSetting);

            var result = this.Edit(formWrapper, listWrapper, receiptWrapper, costWrapper, data);
            // Read after Edit, because OnBeforEditMaster writes a new bill's generated number into
            // this same form object.
            var ret = new { DJBH = data["form"].Value<string>("DJBH") };

            return GenRet.Msg(this.Msg, ret);
        }

        /// <summary>
        /// Asks BillCodingRuleService for the next number under the given codes and checks that no
        /// row in tableName already has it; returns (true, number) or (false, a duplicate-number
        /// message).
        /// </summary>
        Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            // 编码规则
            var ruleSvr = new BillCodingRuleService();
            var key = ruleSvr.GetNewKey(listID, moduleID, funcID);

            // The table name is formatted into the SQL text; the callers here pass only fixed
            // table names.
            var sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            int res = db.Sql(sql, key).QuerySingle<int>();

            if (res == 0)
                return Tuple.Create(true, key);
            else
                return Tuple.Create(false, string.Format("单号:{0}重复", key));
        }

        /// <summary>
        /// Runs before the header is written: fills the accepted date, refuses a bill that is
        /// already settled, and for a new bill sets its number and BYZD13.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            int ys = arg.form.Value<int>("YS");
            if (ys == 1)
            {
                if (string.IsNullOrEmpty(arg.form.Value<string>("YSRQ")))
                {
                    arg.form["YSRQ"] = GDateTime.GetDate(); // 验收日期           
                }
            }

            Tuple<bool, string> keyinfo;

            if (ys == 1)
            {
                // The settled check runs for updates as well as inserts, before the new-bill test
                // below returns early.
                bool ret = VerifyStatus(arg);
                if (!ret)
                    return false;
            }

            // 这个操作只有是新增时才生成新的单号
            if (!arg.formIsNew)
                return true;

            // The three codes select the numbering rule and SPJHD is the table checked for a
            // clash.
            keyinfo = GetNewKey("002", "803", "80303003", "SPJHD");

            if (!keyinfo.Item1)
            {
                base.Msg.Set(MsgType.WARN, keyinfo.Item2);
                return false;
            }

            // Replaces any number the client sent; Edit calls SetRequestData after this hook, so
            // the insert uses this value.
            arg.form["DJBH"] = keyinfo.Item2; // 单据编号
            arg.form["BYZD13"] = 4; //进货单禁用

            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // Only inserted lines take the header's number, which for a new bill is the one
            // generated in OnBeforEditMaster.
            if (arg.type == OptType.Insert)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH"); // 单据编号
            }

            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Runs inside Edit's transaction before the commit; throwing here puts the save on Edit's
        /// error callback, which rolls back and sets the failure message.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            int ys = arg.form.Value<int>("YS");
            if (ys == 0) return;   // 这个是为  “pad直接结算” 时加
            var settled = EditSettlement(arg);
            if (!settled.Item1)
                throw new Exception(settled.Item2);
        }

        /// <summary>
        /// Posts an accepted bill: the steps run in a fixed order because later ones read what
        /// earlier ones wrote (the payables balance, the adjustment and cost bills, the payment's
        /// detail rows). Returns (false, message) only when a new bill number clashes.
        /// </summary>
        Tuple<bool, string> EditSettlement(EditEventArgs arg)
        {
            #region JS：结算
            #region 0.生成进货SPKCB记录
            string sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            // The first two arguments are passed as 0; the proc is given the line table name, the
            // bill number and the warehouse DM2.
            db.Sql(sql, 0, 0, "SPJHDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM2")).Execute();
            #endregion
            #region 1.回写采购入库通知单
            #region 1.1 回写采购商品入库通知单
            // Adds each received line quantity to the matching notice line's SL_2, matched on
            // product and both spec codes, then adds the header SL to the notice header; the
            // notice is the one named in BYZD3.
            sql = @"update JSENDMX set SL_2 = SD.SL+DD.SL_2 from SPJHD as SM, SPJHDMX as SD, JSEND as DM, JSENDMX as DD 
                    where SM.DJBH=@0 and SM.DJBH = SD.DJBH and SM.BYZD3=DM.DJBH and DM.DJBH=DD.DJBH and SD.SPDM=DD.SPDM and SD.GG1DM=DD.GG1DM and SD.GG2DM=DD.GG2DM;
                    update JSEND set SL_2 = isnull(SM.SL, 0)+isnull(DM.SL_2, 0) from SPJHD as SM, JSEND as DM where SM.DJBH=@0 and SM.BYZD3=DM.DJBH";

            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();
            #endregion
            #region 1.2 回写采购商品入库通知单结清
            // JS is set before SP: both updates require SP not yet '1', so swapping them would
            // leave JS unset.
            sql = @"update JSEND set JS='1', JSR=@1, JSRQ=@2 where DJBH=(select BYZD3 from SPJHD where DJBH= @0) and isnull(SP,'0')<>'1'";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();
            sql = @"update JSEND set SP='1', SPR=@1, SPRQ=@2 where DJBH=(select BYZD3 from SPJHD where DJBH= @0) and isnull(SP,'0')<>'1'";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();
            #endregion
            #endregion
            #region 2.回写采购订货单
            #region 2.1 回写采购商品订货单
            // Same write-back against the purchase order named in LXDJ.
            sql = @"update JORDERMX set SL_2 = SD.SL+DD.SL_2 from SPJHD as SM, SPJHDMX as SD, JORDER as DM, JORDERMX as DD 
                    where SM.DJBH=@0 and SM.DJBH = SD.DJBH and SM.LXDJ=DM.DJBH and DM.DJBH=DD.DJBH and SD.SPDM=DD.SPDM and SD.GG1DM=DD.GG1DM and SD.GG2DM=DD.GG2DM;
                    update JORDER set SL_2 = isnull(SM.SL, 0)+isnull(DM.SL_2, 0) from SPJHD as SM, JORDER as DM where SM.DJBH=@0 and SM.LXDJ=DM.DJBH";
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();
            #endregion
            #region 2.2 回写采购商品订货单结清
            // The order is closed only when no line still has SL minus SL_3 above SL_2; e.g. SL
            // 10, SL_3 2, SL_2 8 counts as fully received.
            sql = @"update JORDER set JS='1', JSR=@1, JSRQ=@2 where DJBH= (select LXDJ from SPJHD where DJBH= @0) and isnull(SP, '0')<>'1' and not exists(select 1 from JORDERMX where DJBH=JORDER.DJBH and isnull(SL, 0)-isnull(SL_3, 0) > isnull(SL_2, 0))";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();
            sql = @"update JORDER set SP='1', SPR=@1, SPRQ=@2 where DJBH= (select LXDJ from SPJHD where DJBH= @0) and isnull(SP, '0')<>'1' and not exists(select 1 from JORDERMX where DJBH=JORDER.DJBH and isnull(SL, 0)-isnull(SL_3, 0) > isnull(SL_2, 0))";
            db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();
            #endregion
            #endregion
            #region 3.一般管理
            #region 3.1 回写进货单验收结清信息
            sql = @"update SPJHD set YSRQ=@1,JZ='1',JZRQ=@1,JZR=@2 where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH"), GDateTime.GetDate(), arg.form.Value<string>("YSR")).Execute();
            #endregion
            #region 3.2 回写应收应付应付
            sql = "select count(1) from YSYF where DM=@0 and SFLX='0'";
            // One payables row per supplier with SFLX '0': an existing row has the bill's YSJE
            // added, otherwise a row is created starting at YSJE.
            int count = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
            if (count > 0)
                sql = "update YSYF set JE=isnull(YSYF.JE, 0)+ A.YSJE from SPJHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='0'";
            else
                sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '0' AS SFLX, @0 AS DM, isnull(+A.YSJE, 0) AS JE, 0 AS JE1, 0 AS JE2 from SPJHD as A where A.DJBH=@1";
            db.Sql(sql, arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH")).Execute();
            #endregion
            #region 3.3 发生费用处理,冲账处理,付款处理
            sql = "select BYZD1 from GONGHUOSHANG where GHSDM=@0";
            // Supplier flag BYZD1; 0 skips the adjustment, cost and payment steps that follow.
            int isChange = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();

            if (isChange == 0)
                return Tuple.Create(true, "");  // 如果无需处理，提前退出

            // 冲账处理
            string billno = "";
            if (arg.form.Value<decimal>("ZRJE") != 0) // 当转入金额不为0时才处理
            {
                // A clash in the number aborts here, after the writes above; OnAfterEdit turns the
                // false result into an exception.
                var temp = GetNewKey("010", "81102", "81102001", "YFTZD");  // 应付调整单
                if (!temp.Item1) return temp;
                billno = temp.Item2;

                // 插入应付调整单
                sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX='0' and DM=@0";
                // Supplier balance JE minus JE1, read after the payables update above so it
                // includes this bill.
                decimal YSJE = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();

                // The adjustment stores minus ZRJE as its amount, e.g. a transfer of 50 gives -50,
                // and records the balance read above in JE_3.
                sql = @"insert into YFTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,JE_3,ZDR,FPLX,DAYS,BZ,JZ,JZRQ,JZR)
                       select @0, @1, @1, DJBH,QDDM,'000',DM1,(-1)*ZRJE,0 AS JE_1,@2 AS JE_3,ZDR,'0' AS FPLX,BYZD13 AS DAYS,'ipad结算生成' AS BZ,'1' AS JZ,@1 AS JZRQ,YSR AS JZR from SPJHD where DJBH=@3";
                db.Sql(sql, billno, arg.form.Value<string>("YSRQ"), YSJE, arg.form.Value<string>("DJBH")).Execute();
            }
            // 发生费用处理
            string fyBillno = "";  // 费用单号
            if (arg.form.Value<decimal>("FYJE") != 0) // 当费用金额不为0时才处理
            {
                var temp = GetNewKey("010", "81102", "81102002", "JHFYD");  // 进货费用单
                if (!temp.Item1) return temp;
                fyBillno = temp.Item2;

                // The cost bill copies header fields from SPJHD and its lines from SPJHD_FY, each
                // line tagged with the form's ZSR.
                sql = @"insert into dbo.JHFYD(DJBH,RQ,YDJH,FPLX,FFXZ,DAYS,DM2,QDDM,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 AS DJBH, @1 RQ, DJBH AS YDJH,FPLX,0 AS FFXZ,BYZD13 AS DAYS,DM1 AS DM2,QDDM,YGDM,FYJE AS JE,0 AS JE_1,LL,ZDR,@1 AS RQ_4,'ipad结算生成' AS BZ,'1' AS JZ,@1 AS JZRQ,YSR AS JZR from SPJHD where DJBH=@2";
                db.Sql(sql, fyBillno, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DJBH")).Execute();

                sql = @"insert into JHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                        select @0 AS DJBH,MXBH,KMDM,JE,@1 as BYZD3,BZ from SPJHD_FY where DJBH=@2";
                db.Sql(sql, fyBillno, arg.form.Value<string>("ZSR"), arg.form.Value<string>("DJBH")).Execute();
            }

            // BYZD8 is the amount actually paid; 0 means no payment bill is made.
            if (arg.form.Value<decimal>("BYZD8") == 0)
                return Tuple.Create(true, "");  // 如果无需处理，提前退出

            #region 付款处理
            var t1 = GetNewKey("010", "81102", "81102004", "JHFKD");  // 进货付款单
            if (!t1.Item1) return t1;
            var fkBillno = t1.Item2;

            // The payment amount is capped at the outstanding JE minus JE_1: e.g. JE 500, JE_1
            // 100, BYZD8 300 gives 300, while BYZD8 450 gives 400.
            sql = @"insert into JHFKD(DJBH,RQ,QDDM,DM1,FPLX,DM2,SJJE,JYJE,JE_1,JE_2,JE_3,JE,RQ_4,SYJY,ZDR,YGDM,BZ) 
                    select @0 AS DJBH, @1 AS RQ, QDDM, @2 as DM1, '0' AS FPLX, ISNULL(ZSR,'000') as DM2, BYZD8 AS SJJE,0 AS JYJE, JE AS JE_1,JE_1 AS JE_2,0 AS JE_3,
                           (case when isnull(BYZD8, 0)> (isnull(JE, 0)-isnull(JE_1, 0)) then (isnull(JE, 0)-isnull(JE_1, 0)) else isnull(BYZD8, 0) end) AS JE, 
                           @1 AS RQ_4, '0' AS SYJY, ZDR,YGDM,'ipad端结算生成' AS BZ from SPJHD where DJBH=@3;";
            db.Sql(sql, fkBillno, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH")).Execute();

            // 付款明细处理,--1.商品验收单
            sql = @"insert into JHFKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                select @0 AS DJBH, 1 AS MXBH, '0' AS DJXZ, DJBH AS LXDJ, RQ, JE AS JE_1, JE_1 AS JE_2,(CASE WHEN isnull(BYZD8, 0) > (isnull(JE, 0)-isnull(JE_1, 0)) THEN (isnull(JE, 0)-isnull(JE_1, 0)) ELSE isnull(BYZD8, 0) END) AS JE, '' AS BZ  from SPJHD where DJBH=@1";
            db.Sql(sql, fkBillno, arg.form.Value<string>("DJBH")).Execute();

            // Detail 2 links the adjustment bill; billno stays empty when ZRJE was 0.
            if (!string.IsNullOrEmpty(billno))
            {
                // 付款明细处理，--2.插入应付调整单
                sql = @"insert into JHFKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE, JE_1, JE_2, BZ) 
                        select @0 AS DJBH, 2 AS MXBH, 'A' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE, JE AS JE_1, 0 AS JE_2,BZ from YFTZD where DJBH=@1";
                db.Sql(sql, fkBillno, billno).Execute();
            }

            // Detail 3 links the cost bill; fyBillno stays empty when FYJE was 0.
            if (!string.IsNullOrEmpty(fyBillno))
            {
                // 付款明细处理，--3.插入发生费用单
                sql = @"insert into JHFKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 AS DJBH, 3 AS MXBH, 'B' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE,JE AS JE_1, 0 AS JE_2,BZ from JHFYD where DJBH=@1";
                db.Sql(sql, fkBillno, fyBillno).Execute();
            }

            // The bill's receipt rows are copied as the payment's account lines.
            sql = @"insert into JHFKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0, MXBH, KMDM,JE,BZ from SPJHD_SK where DJBH=@1";
            db.Sql(sql, fkBillno, arg.form.Value<string>("DJBH")).Execute();

            // Runs after every detail row is in, so JE_1 totals details 1 to 3.
            sql = "UPDATE JHFKD SET JE_1=(SELECT SUM(JE_1) FROM JHFKDMX WHERE DJBH=@0) WHERE DJBH=@0";
            db.Sql(sql, fkBillno).Execute();

            sql = "SELECT BFLT5 FROM dbo.MAIN2 WHERE ID = '0'";
            // The two procs below run only when this setting equals 2.
            int BFLT5 = base.db.Sql(sql).QuerySingle<int>();
            if (BFLT5 != 2)
                return Tuple.Create(true, "");
            // ************将相反的数字变成正数**************************
            sql = "EXEC Pro_UpdateXJYH @0,@1,@2";
            db.Sql(sql, fkBillno, 0, 0).Execute();

            // ***********生成付款明细处理 -- 1.商品进货单***************
            sql = "EXEC Pro_JzYsYfBill @0,@1,@2,@3";
            db.Sql(sql, fkBillno, 1, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ")).Execute();

            #endregion
            #endregion
            #endregion
            #endregion
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// True unless a row with this number is already marked accepted, in which case a warning
        /// is set; a bill not yet saved has no row and passes.
        /// </summary>
        private bool VerifyStatus(EditEventArgs arg)
        {
            string sql = "select count(1) from SPJHD where DJBH = @0 and Isnull(YS,'0')='1'";
            int count = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                base.Msg.Set(MsgType.WARN, "对不起,该单据已结算不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Saves header, lines, receipt and cost rows in one transaction; returns the header plus
        /// line rows affected, and commits only when that count is above zero.
        /// </summary>
        private int Edit(RequestWrapper formWrapper, RequestWrapper listWrapper, RequestWrapper receiptWrapper, RequestWrapper costWrapper, JObject data)
        {
            // Maps the client's change groups to operation types; any other group name is skipped.
            Dictionary<string, OptType> types = new Dictionary<string, OptType>() {
                {"deleted", OptType.Delete},
                {"updated", OptType.Update},
                {"inserted", OptType.Insert}
            };

            Dictionary<string, Func<RequestWrapper, Int32>> handles = new Dictionary<string, Func<RequestWrapper, Int32>>()
            {
                {"deleted", (x) => base.BuilderParse(x.ToParamDelete()).Execute() },
                {"updated", (x) => base.BuilderParse(x.ToParamUpdate()).Execute() },
                {"inserted", (x) => base.BuilderParse(x.ToParamInsert()).Execute()}
            };

            var rowsAffected = 0;

            Logger("编辑记录", () =>
            {
                db.UseTransaction(true);

                EditEventArgs editArgs = new EditEventArgs
                {
                    db = db,
                    form = data["form"],
                    list = data["list"]
                };

                // 表单
                if (data["form"] != null && formWrapper != null)
                {
                    editArgs.wrapper = formWrapper;
                    // Loads the current header by the posted key; a null result falls back to an
                    // empty JObject, which is then taken to mean a new bill.
                    editArgs.formOld = GetDynamic(formWrapper.SetRequestData(editArgs.form).ToParamQuery()) ?? new JObject();

                    bool a = OnBeforEdit(editArgs);
                    // A false hook ends the save with rowsAffected 0, so nothing is committed.
                    if (!a)
                        return;

                    if (editArgs.formOld.GetType() == typeof(JObject))
                    {
                        //原记录不存在时，按新增处理
                        editArgs.formIsNew = true;
                    }

                    a = OnBeforEditMaster(editArgs);
                    if (!a)
                        return;

                    // Reloaded here because OnBeforEditMaster may have changed the form, e.g. set
                    // DJBH or YSRQ.
                    formWrapper.SetRequestData(editArgs.form);

                    if (editArgs.formIsNew)
                        rowsAffected = base.BuilderParse(formWrapper.ToParamInsert()).Execute();
                    else
                        rowsAffected = base.BuilderParse(formWrapper.ToParamUpdate()).Execute();

                    // For an insert or update this is the header count; line counts are added to
                    // it below.
                    editArgs.executeValue = rowsAffected;    // 影响行数

                    OnAfterEditMaster(editArgs);

                    // 如果客户端没有传此参数过来，则使用数据中的默认值
                    if (editArgs.formOld != null && editArgs.formOld.GetType() != typeof(JObject))
                        Bralalia.Utils.EachHelper.EachObjectProperty(editArgs.formOld, (i, name, value) =>
                        {
                            if (editArgs.form[name] == null)
                                editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                        });
                }

                // 列表
                if (data["list"] != null && listWrapper != null)
                {
                    editArgs.wrapper = listWrapper;

                    foreach (JProperty type in data["list"].Children())
                    {
                        if (!handles.ContainsKey(type.Name))
                            continue;

                        foreach (JToken row in type.Value.Children())
                        {
                            editArgs.row = row;
                            editArgs.type = types[type.Name];

                            // A false result skips that line only; the other lines still save.
                            bool a = OnBeforEditDetail(editArgs);
                            if (!a)
                                continue;

                            // The wrapper is reloaded with each row before its delete, update or
                            // insert is built.
                            editArgs.executeValue = handles[type.Name](listWrapper.SetRequestData(row));
                            rowsAffected += (int)editArgs.executeValue;

                            OnAfterEditDetail(editArgs);
                        }
                    }
                }

                // 收款情况
                if (data["receipt"] != null && receiptWrapper != null)
                {
                    // 删除，再插入
                    var deleteParam = ParamDelete.Instance().From("SPJHD_SK").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    // Receipt rows are replaced as a whole: every stored row for the bill is
                    // deleted, then each posted row is inserted, so an empty array clears them;
                    // these counts are not added to rowsAffected.
                    base.BuilderParse(deleteParam).Execute();

                    foreach (var row in data["receipt"].Children())
                    {
                        // Rows take the form's DJBH, which for a new bill is the generated number.
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](receiptWrapper.SetRequestData(row));
                    }
                }

                // 费用情况
                if (data["cost"] != null && costWrapper != null)
                {
                    // 删除，再插入
                    var deleteParam = ParamDelete.Instance().From("SPJHD_FY").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    // Cost rows are replaced the same way as receipt rows.
                    base.BuilderParse(deleteParam).Execute();

                    foreach (var row in data["cost"].Children())
                    {
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](costWrapper.SetRequestData(row));
                    }
                }

                editArgs.executeValue = rowsAffected;
                editArgs.wrapper = formWrapper;

                // Settlement runs on the same db before the commit, so its writes share the
                // transaction.
                OnAfterEdit(editArgs);

                if (rowsAffected > 0)
                {
                    // With no header or line rows affected there is no commit and no success
                    // message.
                    db.Commit();
                    base.Msg.Set(MsgType.SUCCESS, APP.MSG_SAVE_SUCCESS);
                }
            }, (e) =>
            {
                // 捕捉事务过程中的异常
                db.Rollback();
                // Error callback of Logger: rolls the transaction back and sets the failure
                // message.
                base.Msg.Set(MsgType.FAIL, APP.MSG_SAVE_ERROR);
            });

            return rowsAffected;
        }
    }
}
