/*
 * Serves a sales bill held as an SDTHD header with SDTHDMX lines plus receipt rows in WangPuPH_SK
 * and cost rows in WangPuPH_FY. GetDetails assembles the read view: the customer's debt and credit
 * figures, the lines grouped by product with available stock, and the receipt and cost rows.
 * Edit(JObject) builds four XML-configured wrappers and hands them to the private Edit. That
 * method saves the header, the lines and the replaced receipt and cost rows inside one transaction
 * on the inherited db, and the overridden hooks run at fixed points along the way.
 * OnBeforEditMaster rejects settled bills and numbers new ones, and OnAfterEdit runs
 * EditSettlement, which updates stock and the YSYF balance and writes YSTZD, XHFYD and XHSKD
 * vouchers. The other public methods change print count, memo and deletion, or copy one bill to
 * several customers.
 */
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Linq;

namespace API.Web.Models
{
    public partial class SDTHDService : ServiceBase<SDTHD>
    {
        /// <summary>
        /// 获取配货明细及明细商品和收款信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetDetails(RequestWrapper request)
        {
             // The result is an ExpandoObject with four members. The customer lookup and both debt
             // figures use the request key "dm1", while goods, receipt and cost use "djbh".
             dynamic details = new System.Dynamic.ExpandoObject();
            //设置信息
            YSYFService ysService = new YSYFService();
            // GetXyxx supplies the customer record; its SFZ and XYJE fields are passed on as
            // performance and quota.
            var customer = ysService.GetXyxx(request["dm1"]);
            details.MainInfo = new
            {
                debtMoney = GetDebtMoney(request),
                performance = customer.SFZ,
                quota = customer.XYJE
            };
            //物品信息
            details.DetailsOfGoods = GetDetailsOfGoods(request);
            //收款信息
            details.DetailsOfReceipt = GetDetailsOfReceipt(request);

            //费用信息
            details.DetailsOfCost = GetDetailsOfCost(request);
            return details;
        }
        /// <summary>
        /// 销货单物品信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            // Builds a two-level list: one OrderFirst per product carrying summed quantity and
            // amount, each holding that product's own lines.
            List<OrderFirst> firstList = new List<OrderFirst>();
            //配货单明细
            string sql = @"select SDTHDMX.DJBH, SDTHDMX.MXBH, Isnull(SDTHDMX.HH,0) as HH,0 AS BillType,SDTHDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM,
                        SDTHDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, SDTHDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        SDTHDMX.CKJ, SDTHDMX.ZK, SDTHDMX.DJ, SDTHDMX.SL, SDTHDMX.JE, SDTHDMX.BYZD12,
                        SDTHDMX.BZ,isnull(SDTHDMX.BYZD1,0) as BYZD1 from SDTHDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON SDTHDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON SDTHDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON SDTHDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE SDTHDMX.DJBH = @0
                        Order By SDTHDMX.HH,SDTHDMX.SPDM,SDTHDMX.GG1DM,SDTHDMX.GG2DM";
            // The inner joins to SHANGPIN, GuiGe1 and GuiGe2 mean a line whose product or size
            // codes have no match in those tables is not returned. BillType is the constant 0, and
            // HH and BYZD1 come back as 0 when null.
            var detailList = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            //订单仓库->库存数量
            sql = @"SELECT DM2 FROM SDTHD WITH (NOLOCK) WHERE DJBH = @0";
            // The warehouse is the header's DM2. It is read once and reused for every line's stock
            // lookup below.
            var ckdm = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            foreach (var item in detailList)
            {
                // This runs one query per line. Available quantity is SL minus SL_1 of the SPKCB
                // row for that product, both size codes and the bill's warehouse.
                sql = @"SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = db.Sql(sql, item.SPDM, item.GG1DM, item.GG2DM, ckdm).QuerySingle<decimal>();
            }
           // Lines are grouped by product code, name and ZJF, with SL and JE summed. For example,
           // two lines of one product with SL 2 and 3 and JE 20 and 30 give one group with SL 5
           // and JE 50.
           var grouped =  detailList.GroupBy(
                    details => new { details.SPDM, details.SPMC, details.ZJF },
                    details => new { details.SL, details.JE },
                    (grouping, items) => new { SPDM = grouping.SPDM, SPMC = grouping.SPMC, ZJF = grouping.ZJF, SL = items.Sum(d => d.SL), JE = items.Sum(d => d.JE) });

            foreach (var row in grouped)
            {
                OrderFirst orderFirst = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF,
                    Details = detailList.Where(
                        details => details.SPDM.Equals(row.SPDM))
                    .OrderBy(details => details.GG1DM)
                    .ThenBy(details => details.GG2DM)
                    .ThenBy(details => details.BillType)
                    .ToList()
                };
                firstList.Add(orderFirst);
            }
            return firstList;
        }
        
        /// <summary>
        /// 配货单收款信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsOfReceipt(RequestWrapper request)
        {
            // Receipt rows for the bill come back in MXBH order. A null result is replaced by an
            // empty list so the caller always receives a list.
            var pq = ParamQuery.Instance().Select("DJBH,MXBH,KMDM,JE,BZ").From("WangPuPH_SK").AndWhere("DJBH", request["djbh"]).OrderBy("MXBH Asc");
            var items = GetDynamicList(pq);
            if (items == null)
                items = new List<dynamic>();
            return items;
        }

        /// <summary>
        /// 配货单费用信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsOfCost(RequestWrapper request)
        {
            // Cost rows share the receipt rows' column shape. Settlement later copies these same
            // WangPuPH_FY rows, negated, into XHFYDMX.
            var pq = ParamQuery.Instance().Select("DJBH,MXBH,KMDM,JE,BZ").From("WangPuPH_FY").AndWhere("DJBH", request["djbh"]).OrderBy("MXBH Asc");
            var items = GetDynamicList(pq);
            if (items == null)
                items = new List<dynamic>();
            return items;
        }

        /// <summary>
        /// 配货入库单编辑
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public dynamic Edit(JObject data)
        {

 // The header is matched on DJBH alone. The columns element marks BillType as ignored.
 string xmlTemplateMaster = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SDTHD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            // Lines are keyed by DJBH plus a numeric MXBH. The ignored columns are exactly the
            // display fields the goods query joins in from SHANGPIN and the size tables, not
            // SDTHDMX's own columns.
            string xmlTemplateDetail = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SDTHDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            // The receipt and cost templates use the same DJBH and MXBH key. In the private Edit
            // they are only used for inserts, after all existing rows for the bill have been
            // deleted.
            string xmlTemplateReceipt = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>WangPuPH_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            string xmlTemplateCost = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>WangPuPH_FY</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            // Each wrapper is loaded from its own template and passed positionally as master,
            // detail, receipt and cost.
            RequestWrapper formWrapper = RequestWrapper.Instance().LoadSettingXmlString(xmlTemplateMaster);
            RequestWrapper listWrapper = RequestWrapper.Instance().LoadSettingXmlString(xmlTemplateDetail);
            RequestWrapper receiptWrapper = RequestWrapper.Instance().LoadSettingXmlString(xmlTemplateReceipt);
            RequestWrapper costWrapper = RequestWrapper.Instance().LoadSettingXmlString(xmlTemplateCost);

            int rowsAffected = Edit(formWrapper, listWrapper, receiptWrapper, costWrapper, data);
            // Both values are read from data["form"] after the save. For a new bill,
            // OnBeforEditMaster writes the generated number into that same form token, so the
            // returned djbh is the new number.
            var additionalData = new { djbh = data["form"].Value<string>("DJBH"), debtMoney = GetDebtMoney(data) };
            return GenRet.Msg(Msg, additionalData);
        }

        /// <summary>
        /// 保存主表之前(错误信息会返回给前端)
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            int status = arg.form.Value<int>("YS");
            //修改状态校验
            bool verifyStatus = VerifyStatus(arg);
            if (!verifyStatus)
                return false;
            // Existing headers return here without reaching the base hook. Only new headers get a
            // number.
            if (!arg.formIsNew)
                return true;
            //生成单号
            var tuple = GetNewKey("005", "806", "80603003", "SDTHD");
            if (!tuple.Item1)
            {
                Msg.Set(MsgType.Error, tuple.Item2);
                return false;
            }
            // arg.form is the same JToken as data["form"]. Later detail stamping, receipt and cost
            // rows, and the returned djbh all read the number from here.
            arg.form["DJBH"] = tuple.Item2;
            
            return base.OnBeforEditMaster(arg);

        }

        /// <summary>
        /// 编辑
        /// </summary>
        /// <param name="formWrapper"></param>
        /// <param name="listWrapper"></param>
        /// <param name="data"></param>
        private int Edit(RequestWrapper formWrapper, RequestWrapper listWrapper, RequestWrapper receiptWrapper, RequestWrapper costWrapper, JObject data)
        {
            //根据checkstate选择操作类型
            Dictionary<string, OptType> types = new Dictionary<string, OptType>() {
                        { "deleted", OptType.Delete },
                        { "updated", OptType.Update },
                        { "inserted", OptType.Insert }
                };
            //操作类型->数据包装
            Dictionary<string, Func<RequestWrapper, int>> handles = new Dictionary<string, Func<RequestWrapper, int>>() {
                        { "deleted", (x) => { return  BuilderParse(x.ToParamDelete()).Execute(); } },
                        { "updated", (x) => { return  BuilderParse(x.ToParamUpdate()).Execute(); } },
                        { "inserted", (x) => { return  BuilderParse(x.ToParamInsert()).Execute(); } }
                };
            // Only header and line writes are counted. Receipt and cost inserts do not add to this
            // total.
            int rowsAffected = 0;
            Logger($"编辑记录", () =>
            {
                //打开事务
                db.UseTransaction(true);
                //编辑参数
                var editArgs = new EditEventArgs { db = this.db, form = data["form"], list = data["list"] };
                //保存主表
                if (data["form"] != null && formWrapper != null)
                {
                    editArgs.wrapper = formWrapper;
                    //获得旧的主表记录
                    editArgs.formOld = GetDynamic(formWrapper.SetRequestData(editArgs.form).ToParamQuery()) ?? new JObject();
                    bool isContinue = OnBeforEdit(editArgs);
                    // Leaving here skips all writes. rowsAffected stays 0, so nothing is
                    // committed.
                    if (!isContinue)
                        return;
                    //旧的主表记录不存在，则标记成新单头，当做insert来保存
                    if (editArgs.formOld.GetType() == typeof(JObject))
                    {
                        editArgs.formIsNew = true;
                    }
                    // OnBeforEditMaster runs after formIsNew is known, because it only generates a
                    // number for new headers.
                    isContinue = OnBeforEditMaster(editArgs);
                    if (!isContinue)
                        return;
                    //根据表头数据的单据状态调用相应的操作
                    formWrapper.SetRequestData(editArgs.form);
                    if (editArgs.formIsNew)
                        rowsAffected = BuilderParse(formWrapper.ToParamInsert()).Execute();
                    else
                        rowsAffected = BuilderParse(formWrapper.ToParamUpdate()).Execute();

                    editArgs.executeValue = rowsAffected;

                    OnAfterEditMaster(editArgs);

                    //如果旧的主表记录存在则使用旧表头数据赋值新表头
                    if (editArgs.formOld != null && editArgs.formOld.GetType() != typeof(JObject))
                        EachHelper.EachObjectProperty(editArgs.formOld, (i, name, value) =>
                        {
                            if (editArgs.form[name] == null)
                                editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                        });
                }

                //保存明细
                if (data["list"] != null && listWrapper != null)
                {
                    editArgs.wrapper = listWrapper;
                    // Each child of list is a property named deleted, updated or inserted holding
                    // an array of rows. Other names are skipped, and the arrays are processed in
                    // the order they appear in the JSON.
                    foreach (JProperty jpDetail in data["list"].Children())
                    {
                        //如果包含状态操作类型,调用相应的操作
                        if (!handles.ContainsKey(jpDetail.Name))
                            continue;
                        //保存明细子项
                        foreach (var row in jpDetail.Value.Children())
                        {
                            editArgs.row = row;
                            editArgs.type = types[jpDetail.Name];
                            bool isContinue = OnBeforEditDetail(editArgs);
                            // A row refused by OnBeforEditDetail is skipped; the remaining rows
                            // still go through.
                            if (!isContinue)
                                continue;
                            // The shared listWrapper is reloaded with each row before the matching
                            // delete, update or insert runs.
                            editArgs.executeValue = handles[jpDetail.Name](listWrapper.SetRequestData(row));
                            rowsAffected += editArgs.executeValue;
                            OnAfterEditDetail(editArgs);
                        }
                    }
                }
                //保存收款
                if (data["receipt"] != null && receiptWrapper != null)
                {
                    // Receipt rows are replaced wholesale: every stored row for the bill is
                    // deleted, then each submitted row is inserted. An empty receipt array
                    // therefore clears them all.
                    ParamDelete pd = ParamDelete.Instance().From("WangPuPH_SK").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(pd).Execute();
                    foreach (var row in data["receipt"].Children())
                    {
                        // The header number is written into each row before insert, so rows for a
                        // new bill carry the generated DJBH.
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles[ "inserted" ](receiptWrapper.SetRequestData(row));
                    }
                }

                //保存费用
                if (data["cost"] != null && costWrapper != null)
                {
                    // Cost rows follow the same delete-then-reinsert replacement as the receipt
                    // rows.
                    ParamDelete pd = ParamDelete.Instance().From("WangPuPH_FY").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(pd).Execute();
                    foreach (var row in data["cost"].Children())
                    {
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](costWrapper.SetRequestData(row));
                    }
                }
                editArgs.executeValue = rowsAffected;
                // The hook gets the header wrapper back, and executeValue holds the
                // header-plus-lines total.
                editArgs.wrapper = formWrapper;
                OnAfterEdit(editArgs);

                // The commit and success message happen only when at least one header or line row
                // was counted.
                if (rowsAffected > 0)
                {
                    db.Commit();
                    Msg.Set(MsgType.Success, APP.MSG_SAVE_SUCCESS);
                }

            }, (e) =>
            {
                // This is the error delegate given to Logger. It undoes the transaction, including
                // any settlement work that threw in OnAfterEdit.
                db.Rollback();
                Msg.Set(MsgType.Error, APP.MSG_SAVE_ERROR);
            });
            return rowsAffected;
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // Only inserted rows get the header number; updated and deleted rows keep the DJBH
            // they were sent with.
            if (arg.type == OptType.Insert)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        protected override void OnAfterEdit(EditEventArgs arg)
        {
            // A YS of 0 in the form means the save stops here. Any other value runs settlement
            // inside the same transaction.
            int status = arg.form.Value<int>("YS");
            if (status == 0)
                return;
            // A failed settlement is turned into an exception so it escapes the Logger body in
            // Edit instead of being returned.
            var tuple = EditSettlement(arg);
            if (!tuple.Item1)
                throw new Exception(tuple.Item2);
        }

        /// <summary>
        /// 记账
        /// </summary>
        /// <returns></returns>
        private Tuple<bool, string> EditJZ(EditEventArgs arg)
        {
            // Sets YS and JZ on the SDPHD row, using the same date and user for both flag pairs.
            // It then returns a false tuple carrying a message.
            String sql_Update = @"update SDPHD set YS='1',YSRQ=@1,YSR=@2,JZ='1',JZRQ=@1,JZR=@2 where DJBH=@0";
            db.Sql(sql_Update,
                    arg.form.Value<string>("DJBH")
                    , arg.form.Value<string>("YSRQ")
                    , arg.form.Value<string>("YSR")
            ).Execute();
            return Tuple.Create(false, "当前客户性质不允许结算，已记账");
        }

        /// <summary>
        /// 结算
        /// </summary>
        /// <returns></returns>
        private Tuple<bool, string> EditSettlement(EditEventArgs arg)
        {
            //审核
            //更新库存
            string sql = "EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            // The stock procedure receives 0, 0, the line table name SDTHDMX, the bill number and
            // the warehouse DM2.
            db.Sql(sql, 0, 0, "SDTHDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM2")).Execute();

            sql = "select AutoJZForPH from WangPu_ParamSetting WHERE ID = 1";
            // This setting, read from WangPu_ParamSetting row 1, chooses whether the bill is
            // posted here. It also decides further down whether settlement stops after the
            // vouchers.
            int BFLT5 = db.Sql(sql).QuerySingle<int>();

            int lltest = arg.form.Value<int>("LL");
            if (BFLT5 == 1)
            {
                // YSRQ and YSR fill the date and user columns of the YS, JZ and SH flags alike.
                sql =
                @"update SDTHD set YS='1',YSRQ=@1,YSR=@2,JZ='1',JZRQ=@1,JZR=@2,SH='1',SHRQ=@1,SHR=@2 where DJBH=@0";
                db.Sql(sql,
                    arg.form.Value<string>("DJBH"),
                    arg.form.Value<string>("YSRQ")
                    , arg.form.Value<string>("YSR")
                ).Execute();
                if (arg.form.Value<int>("LL") == 1)
                {
                    // When LL is 1, the bill amount is taken off the customer's SFLX '1' balance.
                    // For example, a balance of 500 with bill JE 120 becomes 380; with no row, one
                    // is inserted holding -120.
                    sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                    int exists = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                    if (exists > 0)
                        sql = "update YSYF set JE=isnull(YSYF.JE, 0)-A.JE from SDTHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                    else
                        sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(-A.JE, 0), 0, 0 from SDTHD as A where A.DJBH=@1";

                    db.Sql(sql, arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH")).Execute();
                }
            }
            //抹零
            string ZRYDJH = "";
            // A non-zero ZRJE creates a YSTZD voucher whose JE is -ZRJE.
            if (arg.form.Value<decimal>("ZRJE") != 0)
            {
                var tuple = GetNewKey("011", "81103", "81103001", "YSTZD");
                if (!tuple.Item1)
                    return tuple;
                ZRYDJH = tuple.Item2;
                // This balance (JE minus JE1) is read before the voucher is added to YSYF, and it
                // is stored in the voucher's JE_3.
                sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                decimal JE = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();
                sql =
                @"insert into YSTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,ZDR,FPLX,DAYS,JE_3,JZ,JZRQ,JZR,BZ) 
                       select @0 AS DJBH, @1 AS RQ, CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,DJBH,QDDM,'000' AS DM1,DM1 AS DM2,(-1)*ZRJE AS JE,0 AS JE_1,ZDR,'0' AS FPLX,4 AS DAYS,@2 AS JE_3,'1' AS JZ,@1 AS JZRQ,YSR AS JZR,'抹零' AS BZ from SDTHD where DJBH=@3";
                // The parameters are the voucher number, YSRQ, the balance read above and the bill
                // number. YDJH in the voucher holds the bill's DJBH.
                db.Sql(sql, ZRYDJH,
                            arg.form.Value<string>("YSRQ")
                            , JE
                            , arg.form.Value<string>("DJBH")
                ).Execute();
                // The voucher JE is added to the balance. For example, ZRJE 3 gives JE -3, which
                // turns a balance of 500 into 497.
                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                int exists = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                if (exists > 0)
                    sql = "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from YSTZD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from YSTZD as A where A.DJBH=@1";

                db.Sql(sql, arg.form.Value<string>("DM1"), ZRYDJH).Execute();
            }
            //费用
            string YDJH = "";
            if (arg.form.Value<decimal>("FYJE") != 0)
            {
                // A non-zero FYJE creates an XHFYD voucher with JE equal to -FYJE. Both YDJH and
                // LXDJ point back to the bill.
                var tuple = GetNewKey("011", "81103", "81103002", "XHFYD");
                if (!tuple.Item1)
                    return tuple;
                YDJH = tuple.Item2;
                sql =
                @"insert into dbo.XHFYD(DJBH,RQ,YDJH,LXDJ,QDDM,DM2,FFXZ,FPLX,DAYS,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 AS DJBH, @1 AS RQ, DJBH AS YDJH,DJBH AS LXDJ,QDDM,DM1 AS DM2,'1' AS FFXZ,0 AS FPLX,4 AS DAYS,YGDM,-FYJE AS JE,0 AS JE_1,LL,ZDR,@1 AS RQ_4,'费用' AS BZ,'1' AS JZ,@1 AS JZRQ,YSR AS JZR from SDTHD where DJBH=@2";
                db.Sql(sql, YDJH,
                            arg.form.Value<string>("YSRQ")
                            , arg.form.Value<string>("DJBH")
                ).Execute();
                // Every WangPuPH_FY row of the bill is copied into the voucher's lines with its
                // amount negated and ZSR placed in BYZD3.
                sql =
                @"insert into XHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                        select @0 AS DJBH,MXBH,KMDM,-JE AS JE,@1 as BYZD3,BZ from WangPuPH_FY where DJBH=@2";
                db.Sql(sql, YDJH,
                            arg.form.Value<string>("ZSR"),
                            arg.form.Value<string>("DJBH")
                ).Execute();
                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                int exists = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                // An existing balance is reduced by the voucher JE (so raised by FYJE), and a
                // missing row is created holding -JE; both branches apply the same sign.
                if (exists > 0)
                    sql = "update YSYF set JE=isnull(YSYF.JE, 0) - A.JE from XHFYD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql = "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(-A.JE, 0), 0, 0 from XHFYD as A where A.DJBH=@1";

                db.Sql(sql, arg.form.Value<string>("DM1"), YDJH).Execute();
            }
            // Without automatic posting, settlement ends after stock, rounding and cost, and no
            // collection voucher is made.
            if (BFLT5 == 0)
                return Tuple.Create(true, "");
            //更新现金银行
            sql = "select JSXZ from KEHU where KHDM=@0";
            // Customers with a positive JSXZ stop here without a collection voucher.
            int JSXZ = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
            if (JSXZ > 0)
                return Tuple.Create(true, "");
            //单据填写的金额
            if (arg.form.Value<decimal>("BYZD8") == 0)
                return Tuple.Create(true, "");
            var collectionTuple = GetNewKey("011", "81103", "81103004", "XHSKD");
            if (!collectionTuple.Item1)
                return collectionTuple;
            string SKDJBH = collectionTuple.Item2;

            //单据已经结算 
            string FPLX = "0";
            //x销货单据
            decimal SL = arg.form.Value<decimal>("SL");
            // FPLX becomes "1" only when the bill quantity is 0 and neither a rounding nor a cost
            // voucher was made in this run.
            if (SL == 0 && string.IsNullOrEmpty(ZRYDJH) && string.IsNullOrEmpty(YDJH))
                FPLX = "1";

            // The parameters are positional: @0 voucher number, @1 YSRQ, @2 DM1, @3 bill number,
            // @4 FPLX. SJJE is the negated BYZD8.
            sql =
            @"insert into XHSKD(DJBH, RQ, QDDM, DM1, FPLX, DM2, SJJE, JE, JE_1, BYZD3, RQ_4, SYJY, ZDR,YGDM,BZ) 
                    select @0, @1, QDDM, @2 as DM1, @4 AS FPLX, ISNULL(ZSR,'000') as DM2, -BYZD8 AS SJJE, 0 AS JE, 0 as JE_1, DJBH AS BYZD3, @1 AS RQ_4, '0' AS SYJY, '系统管理员' AS ZDR,YGDM,'ipad端结算生成' AS BZ from SDTHD where DJBH=@3;";
            db.Sql(sql, SKDJBH,
                        arg.form.Value<string>("YSRQ"),
                        arg.form.Value<string>("DM1"),
                        arg.form.Value<string>("DJBH"),
                        FPLX
            ).Execute();
            sql =
                @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                   select @0 AS DJBH, 1 AS MXBH, '3' AS DJXZ, DJBH AS LXDJ, RQ, JE AS JE_1, JE_1 AS JE_2, (CASE WHEN isnull(BYZD8, 0) > (isnull(JE, 0)-isnull(JE_1, 0)) THEN (isnull(JE, 0)-isnull(JE_1, 0)) ELSE isnull(BYZD8, 0) END) AS JE, BZ from SDTHD where DJBH=@1";
            db.Sql(sql, SKDJBH, arg.form.Value<string>("DJBH")).Execute();

            if (!string.IsNullOrEmpty(ZRYDJH))
            {
                sql =
                @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                        select @0 AS DJBH, 3 AS MXBH, 'A' AS DJXZ, DJBH, RQ, JE, 0, JE, BZ from YSTZD where YDJH=@1";
                db.Sql(sql, SKDJBH, arg.form.Value<string>("DJBH")).Execute();
            }

            if (!string.IsNullOrEmpty(YDJH))
            {
                sql =
                @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 AS DJBH, 4 AS MXBH, 'B' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE,JE AS JE_1, 0 AS JE_2,BZ from XHFYD where DJBH=@1";
                db.Sql(sql, SKDJBH, YDJH).Execute();
            }

            // The bill's receipt rows become XHSKDMX1 rows with their amounts negated.
            sql =
            @"insert into XHSKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0, MXBH, KMDM,-JE,BZ from WangPuPH_SK  where DJBH=@1";
            db.Sql(sql, SKDJBH, arg.form.Value<string>("DJBH")).Execute();

            //更新表头汇总
            if (arg.form.Value<int>("JE") > 0)
            {
                sql =
                @"UPDATE XHSKD SET JE=(SELECT Isnull(SUM(JE),0) FROM XHSKDMX WHERE DJBH=@0),JE_1=(SELECT Isnull(SUM(JE_1),0) FROM XHSKDMX WHERE DJBH=@0) WHERE DJBH=@0";
                db.Sql(sql, SKDJBH).Execute();
            }

            sql = "SELECT BFLT5 FROM dbo.MAIN2 WHERE ID = '0'";
            int flag = db.Sql(sql).QuerySingle<int>();
            // BFLT5 is non-zero at this point. Posting runs when it is 1 or when MAIN2 row '0'
            // holds 2; both branches report success.
            if (flag == 2 || BFLT5 == 1)
            {
                //买断型审核+记账
                sql = "EXEC Pro_UpdateXJYH @0,@1,@2";
                db.Sql(sql, SKDJBH, 1, 0).Execute();
                sql = "EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                db.Sql(sql, SKDJBH, 0, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ")).Execute();

                // The customer's balance after posting is stored in the collection voucher's JE_3.
                sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                decimal JE = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();
                sql = "update XHSKD set JE_3=@0 where DJBH=@1";
                db.Sql(sql, JE, SKDJBH).Execute();
                return Tuple.Create(true, "");

            }
            else
            {
                return Tuple.Create(true, "");
            }
        }

        /// <summary>
        /// 打印次数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditPrint(JObject data)
        {
            var result = 0;
            Logger($"配货单打印", () =>
            {
                // Adds count to the bill's BYZD9 and returns the affected row count, which stays 0
                // when the body does not run to completion.
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                string sql = "update SDTHD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                result = db.Sql(sql, count, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// 配货入库单删除
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditDelete(JObject data)
        {
            var result = 0;
            Logger($"配货入库单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                // Removes lines, header, and the WangPuPH_FY and WangPuPH_SK rows in one batch;
                // the return value is the driver's reported row count for that batch.
                string sql = "delete from SDTHDMX where djbh=@0;delete from SDTHD where djbh=@0;delete from WangPuPH_FY where djbh=@0;delete from WangPuPH_SK where djbh=@0";
                result = db.Sql(sql, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// 配货单更新备注
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditBZ(JObject data)
        {
            var result = 0;
            Logger($"配货单备注更新", () =>
            {
                // The table name is concatenated into the SQL, but only one of three fixed names
                // can be chosen. Any other or missing value falls back to SDTHD.
                string table = data.Value<string>("table");
                if (string.Equals(table, "PHOrderDetail"))
                {
                   table = "PTSQD";
                } else if (string.Equals(table, "BillPSendDetail"))
                {
                    table = "PTSND";
                } else
                {
                    table = "SDTHD";
                }

                string djbh = data.Value<string>("djbh");
                string memo = data.Value<string>("memo");
                string sql = "UPDATE " + table + " SET BZ = @0 where djbh=@1";
                result = db.Sql(sql, memo, djbh).Execute();
            });
            return result;
        }

        #region 审核、结算验证

        /// <summary>
        /// 修改状态校验
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool VerifyStatus(EditEventArgs arg)
        {
            // A bill counts as settled when its stored YS is '1', with null treated as '0'. A
            // number with no stored row passes.
            string sql = "select count(1) from SDTHD where DJBH = @0 and Isnull(YS,'0')='1'";
            int exists = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (exists > 0)
            {
                Msg.Set(MsgType.Error, $"对不起,该单据已结算不能重复操作");
                return false;
            }

            return true;
        }

        /// <summary>
        /// 结余
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private decimal GetDebtMoney(JObject data)
        {
            decimal debtMoney = 0;
            YSYFService ysService = new YSYFService();
            // The customer code comes from the form's DM1. The second argument 1 and the DebtMoney
            // member are whatever YSYFService.GetDebtMoney uses, converted to decimal here.
            RequestWrapper request = RequestWrapper.Instance().SetRequestData("khdm", data["form"].Value<string>("DM1"));
            dynamic debt = ysService.GetDebtMoney(request, 1);
            debtMoney = GConvert.ToDecimal(debt.DebtMoney);
            return debtMoney;
        }

        /// <summary>
        /// 结余
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            decimal debtMoney = 0;
            YSYFService ysService = new YSYFService();
            // This is the request-based twin of the method above; it reads the customer code from
            // the "dm1" key.
            RequestWrapper request = RequestWrapper.Instance().SetRequestData("khdm", data["dm1"]);
            dynamic debt = ysService.GetDebtMoney(request, 1);
            debtMoney = GConvert.ToDecimal(debt.DebtMoney);
            return debtMoney;
        }

        /// <summary>
        /// 获取单号
        /// </summary>
        /// <param name="listID"></param>
        /// <param name="funcID"></param>
        /// <returns></returns>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            BillCodingRuleService service = new BillCodingRuleService();
            // The service's number is only accepted if no row in tableName already has it. The
            // table name is interpolated, and every call here passes a fixed literal.
            string djbh = service.GetNewKey(listID, moduleID, funcID, true);
            string sql = $"select top 1 1 from {tableName} where DJBH = @0";
            int exists = db.Sql(sql, djbh).QuerySingle<int>();
            if (exists == 0)
                return Tuple.Create(true, djbh);
            return Tuple.Create(false, $"单号:{djbh}重复");
        }

        #endregion

        #region 负库存验证

        /// <summary>
        /// 验证库存
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Tuple<bool, List<object>> VerifyInventory(JObject data)
        {
            // Returns true with an empty list when there is nothing to check or checking is
            // switched off. Otherwise it returns false together with each failing product code,
            // listed once.
            List<object> result = new List<object>();
            Dictionary<string, dynamic> dicBill = new Dictionary<string, dynamic>();
            if (data["list"] == null)
                return Tuple.Create(true, result);
            //是否验证负库存
            string sql = @"SELECT Isnull(FLAG16,'0') as CanNotSaveForPF FROM ZXMAIN WHERE ID = '5'";
            // The ZXMAIN row '5' flag switches the whole check on or off; the value 0 means no
            // check.
            int exists = db.Sql(sql).QuerySingle<int>();
            if (exists == 0)
                return Tuple.Create(true, result);
            sql = @"SELECT isnull(BYZD10,'0') as KCVerifyFlagForFHD FROM dbo.MAIN WHERE ID = '0'";
            // This MAIN flag picks which stock column GetInventoryOfSKU compares against.
            int KCVerifyFlagForFHD = db.Sql(sql).QuerySingle<int>();

            string ckdm = data["form"].Value<string>("DM2");
            sql = @"SELECT BYZD8 FROM CANGKU WHERE CKDM = @0";
            // Warehouses whose CANGKU BYZD8 is 0 are not checked.
            int CKFH = db.Sql(sql, ckdm).QuerySingle<int>();
            if (CKFH == 0)
                return Tuple.Create(true, result);
            //SPKCB商品库存
            Dictionary<string, object> dicSPKCB = new Dictionary<string, object>();
            foreach (JProperty jpDetail in data["list"].Children())
            {
                //删除目前不需要验证库存
                if (jpDetail.Name.Equals("deleted"))
                {
                    continue;
                }
                foreach (JToken jo in jpDetail.Value.Children())
                {
                    // dicSPKCB is shared across all rows, so each product's stock is fetched at
                    // most once per call.
                    var tuple = GetInventoryOfSKU(dicSPKCB, jo, ckdm, KCVerifyFlagForFHD);
                    if (!tuple.Item1)
                    {
                        //sku
                        string spdm = jo.Value<string>("SPDM");
                        // dicBill only exists to keep each failing product code from appearing
                        // twice in the result.
                        if (!dicBill.Keys.Contains(spdm))
                        {
                            result.Add(new { spdm });
                            dicBill.Add(spdm, jo);
                        }
                    }
                }
            }
            if (result.Count > 0)
                return Tuple.Create(false, result);
            return Tuple.Create(true, result);
        }

        /// <summary>
        /// 得到sku的库存
        /// </summary>
        /// <param name="row"></param>
        /// <param name="ckdm"></param>
        /// <returns></returns>
        private Tuple<bool, string> GetInventoryOfSKU(Dictionary<string, object> dicSPKCB, JToken row, string ckdm, int kcverifyflagforfhd)
        {
            string spdm = row.Value<string>("SPDM");
            string gg1dm = row.Value<string>("GG1DM");
            string gg2dm = row.Value<string>("GG2DM");
            decimal SL = row.Value<decimal>("SL");
            List<SPKCB> lstSPKCB = null;
            // The cache holds the product's SPKCB rows for the warehouse. On a miss, the rows are
            // loaded from SPKCBService and stored.
            if (dicSPKCB.Keys.Contains(spdm))
                lstSPKCB = (List<SPKCB>)dicSPKCB[spdm];
            if (lstSPKCB == null)
            {
                lstSPKCB = new SPKCBService().GetInventory(ckdm, spdm);
                dicSPKCB.Add(spdm, lstSPKCB);
            }
            //list not exists
            if (lstSPKCB == null)
            {
                string message = $"商品:{spdm}存在负库存";
                return Tuple.Create(false, message);
            }

            //商品库存
            //A|引用库存 1|物理库存
            decimal currSPKC = 0;
            // Flag 0 compares against SL and any other value against SL_1. A size pair with no
            // stock row yields 0 through FirstOrDefault.
            if (kcverifyflagforfhd == 0)
                currSPKC = lstSPKCB.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm)).Select(q => q.SL).FirstOrDefault();
            else
                   currSPKC = lstSPKCB.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm)).Select(q => q.SL_1).FirstOrDefault();
            // The check fails when stock is below the requested quantity. For example, stock 5
            // against SL 6 fails, while 6 against 6 passes.
            if (currSPKC < SL)
            {
                string message = $"商品:{spdm}存在负库存";
                return Tuple.Create(false, message);
            }
            return Tuple.Create(true, "");
        }

        #endregion

        /// <summary>
        /// 配货单批量复制
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns> 
        public int EditBatchCopy(JObject data)
        {
            // The result stays 0 unless every copy is made and committed.
            var result = 0;
            //加载前台传来的行表数据
            JToken list = data["khArr"];
            //获取配货单单号
            string YDJH = data.Value<string>("DJBH");
            Logger($"批量复制", () =>
            {
                //打开事务
                string sql = "";
                db.UseTransaction(true);

                // Each target customer gets a new number and copied header and lines; a duplicate
                // number aborts the loop and rolls back the copies made so far.
                foreach (JToken jt in list.Children())
                {
                    //生成新单号
                    var tuple = GetNewKey("005", "806", "80603003", "SDTHD");
                    if (!tuple.Item1)
                    {
                        db.Rollback();
                        Msg.Set(MsgType.Error, tuple.Item2);
                        return;
                    }
                    //单号
                    string DJBH = tuple.Item2;
                    //客户代码
                    string DM1 = jt.Value<string>("KHDM");

                    //根据原单号生成新单号后复制sdthd主表数据 
                    sql = @"INSERT INTO dbo.SDTHD (DJBH, RQ, FPLX, LYLX, DAYS, DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, YS, JZ, JS, SH, SP, LL, LLR, ZS ,ZSR, ZDR, RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12, BYZD13, YSJE, BZ) SELECT @0 AS DJBH, @1 AS RQ, FPLX, LYLX, DAYS, @2 AS DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, '0' AS YS, '0' AS JZ, '0' AS JS, '0' AS SH, '0' AS SP, '0' AS LL, LLR, ZS, ZSR, ZDR, @1 AS RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12 ,BYZD13, YSJE, BZ FROM SDTHD WHERE DJBH = @3";
                    // The header is copied with the new number, today's date as RQ and RQ_4, and
                    // the target customer. YS, JZ, JS, SH, SP and LL are reset to '0', so each
                    // copy starts unsettled.
                    db.Sql(sql, DJBH, Bralalia.Utils.GDateTime.GetDate(), DM1, YDJH).Execute();
                    //根据原单号生成新单号后复制sdthdmx明细表数据
                    sql = @"INSERT INTO DBO.SDTHDMX (DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13) SELECT @0 AS DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13 FROM SDTHDMX WHERE DJBH = @1";
                    // All lines are copied unchanged except for the new DJBH, so MXBH values match
                    // the source.
                    db.Sql(sql, DJBH, YDJH).Execute();
                    //按照数量、应收金额及备注金额更新汇总
                    sql = @"UPDATE SDTHD SET SL = B.SL, JE = B.JE, BZJE = B.BZJE FROM SDTHD A , (SELECT DJBH,SUM(SL) AS SL, SUM(JE) AS JE, SUM(BZJE) AS BZJE FROM SDTHDMX WHERE DJBH = @0 GROUP BY DJBH) AS B WHERE A.DJBH = B.DJBH";
                    // The copy's SL, JE and BZJE are re-summed from its copied lines. A source
                    // with no lines leaves the copied header values as they were.
                    db.Sql(sql, DJBH).Execute();
                }
                //事务提交
                db.Commit();
                // Set only after the commit, so a duplicate number or an error keeps the result at
                // 0.
                result = 1;
            }, (e) => db.Rollback());
            return result;
        }
    }
}
