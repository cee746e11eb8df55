/*
 * Reads and saves orders kept in SDPHD, together with their SDPHDMX lines, WangPuPH_SK receipt
 * lines and WangPuPH_FY cost lines. A save from posted JSON first runs VerifyInventory. The
 * private Edit then writes the header, lines, receipts and costs inside one transaction, calling
 * the overridden hooks OnBeforEditMaster, OnBeforEditDetail and OnAfterEdit as it goes. When the
 * header's YS flag is set, OnAfterEdit runs EditSettlement, which writes adjustment, cost and
 * receipt documents and updates the customer's YSYF row. A settlement failure sets executeValue to
 * 0, which makes Edit roll back. Other public methods raise the print count, delete, copy and
 * annotate orders, and page through sales data for a customer.
 */
namespace API.Web.Models
{
    using Bralalia.Core;
    using Bralalia.Data;
    using Bralalia.Utils;
    using Newtonsoft.Json;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Dynamic;
    using System.Linq;
    using System.Web;

    public class SDPHDService : ServiceBase<SDPHD>
    {

        /// <summary>
        /// Builds the response for one order from two request keys. dm1 picks the customer, which
        /// supplies the debt total and the GetXyxx record whose SFZ and XYJE are copied. djbh picks
        /// the order whose goods, receipt and cost lines are loaded. Receipt and cost come back as
        /// empty lists rather than null when nothing is found.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic re = new ExpandoObject();

            YSYFService ysyfService = new YSYFService();

            dynamic dynamicObj = ysyfService.GetXyxx(request["dm1"]);

            re.MainInfo = new
            {
                DebtMoney = GetDebtMoney(request),
                SFZ = dynamicObj.SFZ,
                XYJE = dynamicObj.XYJE
            };
            re.DetailsOfGoods = GetDetailsOfGoods(request);
            re.DetailsOfReceipt = GetDetailsOfReceipt(request);
            re.DetailsOfCost = GetDetailsOfCost(request);

            return re;
        }

        /// <summary>
        /// Returns one OrderFirst per product. Each carries the summed SL and JE of that product's
        /// lines, and its Details hold the lines themselves with available stock filled in.
        /// </summary>
        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            List<OrderFirst> orderFirsts = new List<OrderFirst>();

            // The inner joins to SHANGPIN, GuiGe1 and GuiGe2 leave out any line whose product or
            // either size code has no matching row. BillType is the constant 0, and HH and BYZD1
            // read 0 when null.
            string sql = @"select SDPHDMX.DJBH, SDPHDMX.MXBH, Isnull(SDPHDMX.HH,0) as HH,0 AS BillType,SDPHDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM,
                        SDPHDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, SDPHDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        SDPHDMX.CKJ, SDPHDMX.ZK, SDPHDMX.DJ, SDPHDMX.SL, SDPHDMX.JE, SDPHDMX.BYZD12,
                        SDPHDMX.BZ,isnull(SDPHDMX.BYZD1,0) as BYZD1 from SDPHDMX WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON SDPHDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON SDPHDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON SDPHDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE SDPHDMX.DJBH = @0
                        Order By SDPHDMX.HH,SDPHDMX.SPDM,SDPHDMX.GG1DM,SDPHDMX.GG2DM";

            List<OrderDetails> orderDetails = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            // The header's DM2 is used as the warehouse code for every line's stock lookup below.
            sql = "SELECT DM2 FROM SDPHD WITH (NOLOCK) WHERE DJBH = @0";
            string ckdm = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            foreach (OrderDetails detail in orderDetails)
            {
                // Issues one query per line. The available quantity is SL minus SL_1 for the
                // product, both size codes and the warehouse; a stock row with SL 10 and SL_1 4
                // gives 6.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                detail.AvailableSL = db.Sql(sql, detail.SPDM, detail.GG1DM, detail.GG2DM, ckdm).QuerySingle<decimal>();
            }

            // Groups lines by product. Two lines of one SPDM with SL 2 and 3 and JE 40 and 60
            // become one row with SL 5 and JE 100.
            var rows = from details in orderDetails
                       group details by new { details.SPDM, details.SPMC, details.ZJF } into grouping
                       select new { grouping.Key.SPDM, grouping.Key.SPMC, grouping.Key.ZJF, SL = grouping.Sum(details => details.SL), JE = grouping.Sum(details => details.JE) };

            foreach (var row in rows)
            {
                // Collects the lines of the current product, sorted by the two size codes.
                // BillType is always 0 from the query above, so it does not change the order here.
                var query = from details in orderDetails
                            where details.SPDM.Equals(row.SPDM)
                            orderby details.GG1DM, details.GG2DM, details.BillType
                            select details;

                OrderFirst orderFirst = new OrderFirst { SPDM = row.SPDM, SPMC = row.SPMC, SL = row.SL, JE = row.JE, ZJF = row.ZJF };
                orderFirst.Details = query.ToList();

                orderFirsts.Add(orderFirst);
            }

            return orderFirsts;
        }

        /// <summary>
        /// Loads the order's WangPuPH_SK lines in MXBH order. Edit replaces this same set wholesale
        /// on every save that posts a receipt array.
        /// </summary>
        private dynamic GetDetailsOfReceipt(RequestWrapper request)
        {
            var q = ParamQuery.Instance().Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("WangPuPH_SK")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var re = GetDynamicList(q) ?? new List<object>();

            return re;
        }

        /// <summary>
        /// Same shape as GetDetailsOfReceipt but reads WangPuPH_FY. EditSettlement copies these
        /// lines into XHFYDMX when the order carries a cost amount.
        /// </summary>
        private dynamic GetDetailsOfCost(RequestWrapper request)
        {
            var q = ParamQuery.Instance().Select("DJBH,MXBH,KMDM,JE,BZ")
                .From("WangPuPH_FY")
                .AndWhere("DJBH", request["djbh"])
                .OrderBy("MXBH Asc");

            var re = GetDynamicList(q) ?? new List<object>();

            return re;
        }

        /// <summary>
        /// Checks stock first and refuses the save with the offending products when any row fails.
        /// It then builds one settings wrapper per table and hands the posted data to the private
        /// Edit. The result pairs the message Edit left in Msg with the order number and the
        /// customer's current debt.
        /// </summary>
        public dynamic Edit(JObject data)
        {
            var tuple = VerifyInventory(data);
            if (tuple.Item1 == false)
            {
                return GenRet.Error("存在负库存,不能保存", tuple.Item2);
            }

            // The header is matched on DJBH alone, and BillType is marked as ignored so it is not
            // written to SDPHD.
            string formSet = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SDPHD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            // Lines are keyed by DJBH plus a numeric MXBH. ZJF, SPBM, SPMC, GG1MC and GG2MC, which
            // the goods query reads from joined tables, are marked as ignored so posted rows can
            // carry them.
            string listSet = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>SDPHDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            // Receipt and cost lines use the same DJBH plus MXBH key, but Edit only ever inserts
            // into these tables after deleting the order's existing lines.
            string receiptSet = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>WangPuPH_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            string costSet = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>WangPuPH_FY</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            var formWrapper = RequestWrapper.Instance().LoadSettingXmlString(formSet);
            var listWrapper = RequestWrapper.Instance().LoadSettingXmlString(listSet);
            var receiptWrapper = RequestWrapper.Instance().LoadSettingXmlString(receiptSet);
            var costWrapper = RequestWrapper.Instance().LoadSettingXmlString(costSet);

            var affected = Edit(formWrapper, listWrapper, receiptWrapper, costWrapper, data);
            // DJBH is read after Edit because for a new order OnBeforEditMaster writes the
            // generated number into this same form object. The debt is read after the save so it
            // includes any YSYF change made by settlement.
            var returnValue = new { dh = data["form"].Value<string>("DJBH"), debtMoney = this.GetDebtMoney(data) };
            return GenRet.Msg(Msg, returnValue);
        }

        /// <summary>
        /// Runs for every header save. VerifyStatus blocks orders already settled, whether new or
        /// existing. Existing orders keep their DJBH and return before the base hook. New orders
        /// get a number from GetNewKey, and a duplicate number stops the save with that message.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            int ys = arg.form.Value<int>("YS");

            bool ok = this.VerifyStatus(arg);
            if (ok == false)
            {
                return false;
            }
            if (arg.formIsNew == false)
            {
                return true;
            }
            var tuple = GetNewKey("005", "806", "80602003", "SDPHD");
            if(tuple.Item1 == false)
            {
                Msg.Set(MsgType.Error, tuple.Item2);
                return false;
            }
            arg.form["DJBH"] = tuple.Item2;
            return base.OnBeforEditMaster(arg);
        }
        /// <summary>
        /// Writes one posted order inside a transaction and returns the number of header and line
        /// rows written. The first dictionary maps JSON property names to OptType for the hooks;
        /// the second maps the same names to building and running the matching SQL. The second
        /// delegate passed to Logger runs on an exception, rolls back and sets the save error
        /// message.
        /// </summary>
        private int Edit(RequestWrapper formWrapper, RequestWrapper listWrapper, RequestWrapper receiptWrapper,RequestWrapper costWrapper, JObject data)
        {
            Dictionary<string, OptType> types = new Dictionary<string, OptType>
            {
                { "deleted", OptType.Delete },
                { "updated", OptType.Update },
                { "inserted", OptType.Insert }
            };

            Dictionary<string, Func<RequestWrapper, int>> handles = new Dictionary<string, Func<RequestWrapper, int>>
            {
                { "deleted", x => BuilderParse(x.ToParamDelete()).Execute() },
                { "updated", x => BuilderParse(x.ToParamUpdate()).Execute() },
                { "inserted", x => BuilderParse(x.ToParamInsert()).Execute() }
            };

            int rowsAffected = 0;
            Logger("编辑记录", () =>
            {
                // The transaction is switched on before the header is read, so every write below,
                // including settlement in OnAfterEdit, belongs to it until the commit or rollback
                // at the end.
                db.UseTransaction(true);
                EditEventArgs editArgs = new EditEventArgs
                {
                    db = this.db,
                    form = data["form"],
                    list = data["list"]
                };

                if (data["form"] != null && formWrapper != null)
                {
                    #region 表单

                    editArgs.wrapper = formWrapper;

                    // When the lookup returns null, the empty JObject fallback stands for a header
                    // that is not stored yet.
                    editArgs.formOld = this.GetDynamic(formWrapper.SetRequestData(editArgs.form).ToParamQuery()) ?? new JObject();

                    // A false return from any pre-edit hook ends the whole edit at that point with
                    // rowsAffected still 0.
                    bool beginEditFlag = OnBeforEdit(editArgs);
                    if (beginEditFlag == false)
                    {
                        return;
                    }

                    // Only the JObject fallback marks the form as new, which selects the insert
                    // below. This has to happen before OnBeforEditMaster, because the override
                    // decides on number generation from formIsNew.
                    if (editArgs.formOld.GetType() == typeof(JObject))
                    {
                        editArgs.formIsNew = true;
                    }

                    beginEditFlag = OnBeforEditMaster(editArgs);
                    if (beginEditFlag == false)
                    {
                        return;
                    }

                    // The form is bound again after the hooks, so the insert or update uses the
                    // form as they left it, including a DJBH assigned to a new order.
                    formWrapper.SetRequestData(editArgs.form);

                    if (editArgs.formIsNew)
                    {
                        rowsAffected = BuilderParse(formWrapper.ToParamInsert()).Execute();
                    }
                    else
                    {
                        rowsAffected = BuilderParse(formWrapper.ToParamUpdate()).Execute();
                    }

                    editArgs.executeValue = rowsAffected;

                    OnAfterEditMaster(editArgs);

                    #endregion

                    // Fields missing from the posted form are filled from the stored row, which the
                    // form settings read as top 1 1, so settlement reads the fields the client sent.
                    if (editArgs.formOld != null)
                    {
                        if (editArgs.formOld.GetType() != typeof(JObject))
                        {
                            // Every stored property the posted form lacks is copied in. Null
                            // stored values become empty strings.
                            EachHelper.EachObjectProperty(editArgs.formOld, (i, name, value) =>
                            {
                                if (editArgs.form[name] == null)
                                {
                                    editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                                }
                            });
                        }
                    }
                }

                if (data["list"] != null && listWrapper != null)
                {
                    editArgs.wrapper = listWrapper;

                    // Each property under list is an operation name holding an array of rows.
                    // Names other than deleted, updated and inserted are skipped.
                    foreach (JProperty property in data["list"].Children())
                    {
                        // name = ['deleted', 'updated', 'inserted']
                        // handles[name] = ['delete', 'update', 'insert']
                        if (handles.ContainsKey(property.Name) == false)
                        {
                            continue;
                        }

                        foreach (JToken row in property.Value.Children())
                        {
                            editArgs.row = row;
                            editArgs.type = types[property.Name];

                            // A false hook result skips only that row; the other rows still run.
                            bool beginEditFlag = OnBeforEditDetail(editArgs);
                            if (beginEditFlag == false)
                            {
                                continue;
                            }

                            // Binds the row to the list wrapper and runs the delete, update or
                            // insert for its operation name. The affected count is added to the
                            // running total.
                            editArgs.executeValue = handles[property.Name](listWrapper.SetRequestData(row));
                            rowsAffected += editArgs.executeValue;

                            OnAfterEditDetail(editArgs);
                        }
                    }
                }

                //销货收款明细
                if (data["receipt"] != null && receiptWrapper != null)
                {
                    // Receipt lines are replaced as a whole: every stored WangPuPH_SK line of the
                    // order is deleted, then each posted row is inserted. These counts are not
                    // added to rowsAffected.
                    var deleteQuery = ParamDelete.Instance().From("WangPuPH_SK")
                        .AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    var e = BuilderParse(deleteQuery).Execute();

                    foreach (JToken row in data["receipt"].Children())
                    {
                        // Each row is stamped with the form's DJBH, which for a new order is the
                        // number generated in OnBeforEditMaster.
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](receiptWrapper.SetRequestData(row));
                    }
                }

                //销货费用明细
                if (data["cost"] != null && costWrapper != null)
                {
                    // Cost lines follow the same delete-then-insert pattern against WangPuPH_FY.
                    var deleteQuery = ParamDelete.Instance().From("WangPuPH_FY")
                        .AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    var e = BuilderParse(deleteQuery).Execute();

                    foreach (JToken row in data["cost"].Children())
                    {
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](costWrapper.SetRequestData(row));
                    }
                }

                // executeValue is set to the total before OnAfterEdit. A 0 afterwards can then
                // only mean the settlement in OnAfterEdit failed.
                editArgs.executeValue = rowsAffected;
                editArgs.wrapper = formWrapper;
                OnAfterEdit(editArgs);

                // Rows were written but settlement failed: the whole save, including the header
                // and lines, is rolled back and 0 is returned.
                if (rowsAffected > 0 && editArgs.executeValue == 0)
                {
                    db.Rollback();
                    rowsAffected = 0;
                    return;
                }

                // The commit and success message happen only when header or line rows were
                // written. With nothing written, neither branch runs.
                if (rowsAffected > 0)
                {
                    db.Commit();
                    Msg.Set(MsgType.Info, APP.MSG_SAVE_SUCCESS);
                }
            }
            , e =>
            {
                db.Rollback();
                Msg.Set(MsgType.Error, APP.MSG_SAVE_ERROR);
            });

            return rowsAffected;
        }
        /// <summary>
        /// Only inserted lines are given the header's DJBH. Updated and deleted rows keep whatever
        /// DJBH the client posted.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Insert)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }

            return base.OnBeforEditDetail(arg);
        }
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            // YS 0 leaves the order unsettled and skips all settlement writes.
            int ys = arg.form.Value<int>("YS");
            if (ys == 0)
            {
                return;
            }

            // 结算
            var result = EditSettlement(arg);
            if (result.Item1 == false)
            {
                Msg.Set(MsgType.Error, result.Item2);
                // Setting executeValue to 0 is the signal Edit reads to roll back the transaction.
                arg.executeValue = 0;
            }
        }

        /// <summary>
        /// 结算 -- 业务
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private Tuple<bool, string> EditSettlement(EditEventArgs arg)
        {

            // Settles one order in a fixed sequence. It runs Pro_UpdateSpKc with the line table
            // name, the DJBH and the DM2 code, then reads the AutoJZForPH setting. It writes the
            // rounding-off and cost documents when their amounts are nonzero, and only when the
            // setting is on does it continue to a receipt document and posting procedures. A
            // duplicate number from GetNewKey returns that failure tuple, which makes OnAfterEdit
            // trigger a rollback.
            var sql = @"EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
            db.Sql(sql, 0, -1, "SDPHDMX", arg.form.Value<string>("DJBH"), arg.form.Value<string>("DM2")).Execute();

            sql = "select AutoJZForPH from WangPu_ParamSetting WHERE ID = 1";
            int autoJz = db.Sql(sql).QuerySingle<int>();

            int llfs = arg.form.Value<int>("LL");

            // With the setting at 1, the header's YS, JZ and SH flags are set to '1', each with
            // the YSRQ date and YSR user from the form.
            if (autoJz == 1)
            {
                // update sdph
                sql = @"update SDPHD set YS='1',YSRQ=@1,YSR=@2,JZ='1',JZRQ=@1,JZR=@2,SH='1',SHRQ=@1,SHR=@2 where DJBH=@0";
                db.Sql(sql, arg.form.Value<string>("DJBH"), arg.form.Value<string>("YSRQ"), arg.form.Value<string>("YSR")).Execute();

                // For LL 1, the order's JE is added to the customer's YSYF row with SFLX '1', or a
                // new row is created when none exists. A stored JE of 500 plus an order JE of 120
                // gives 620.
                if (llfs == 1)
                {
                    sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                    int count = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();

                    if (count > 0)
                        sql = @"update YSYF set JE=isnull(YSYF.JE, 0) +A.JE from SDPHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                    else
                        sql = @"insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from SDPHD as A where A.DJBH=@1";

                    db.Sql(sql, arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH")).Execute();
                }
            }
            // 抹零
            string ZRDJBH = "";
            // A nonzero ZRJE produces a YSTZD document under a new number, with its amount negated
            // and booked into YSYF.
            if (arg.form.Value<decimal>("ZRJE") != 0)
            {
                var data = GetNewKey("011", "81103", "81103001", "YSTZD");
                if (data.Item1 == false)
                {
                    return data;
                }
                ZRDJBH = data.Item2;

                // The balance JE minus JE1 is read before the adjustment is booked and is stored
                // as the document's JE_3.
                sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                decimal je = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();

                // Copies channel, customer and user from the order header; JE is -ZRJE. A ZRJE of
                // 3 gives a document JE of -3.
                sql = @"insert into YSTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,ZDR,FPLX,DAYS,JE_3,JZ,JZRQ,JZR,BZ) 
                       select @0 AS DJBH, @1 AS RQ, CONVERT(VARCHAR(10),GETDATE(),120) AS RQ_4,DJBH,QDDM,'000' AS DM1,DM1 AS DM2,(-1)*ZRJE AS JE,0 AS JE_1,ZDR,'0' AS FPLX,4 AS DAYS,@2 AS JE_3,'1' AS JZ,@1 AS JZRQ,YSR AS JZR,'抹零' AS BZ from SDPHD where DJBH=@3";
                db.Sql(sql, ZRDJBH, arg.form.Value<string>("YSRQ"), je, arg.form.Value<string>("DJBH")).Execute();


                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                int count1 = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();

                // Adds the adjustment's negative JE to YSYF. Continuing the example, 620 becomes
                // 617.
                if (count1 > 0)
                    sql = @"update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from YSTZD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql = @"insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from YSTZD as A where A.DJBH=@1";

                db.Sql(sql, arg.form.Value<string>("DM1"), ZRDJBH).Execute();
            }
            //费用
            string FYDDJBH = "";
            // A nonzero FYJE produces an XHFYD header with JE equal to FYJE, plus one XHFYDMX line
            // per WangPuPH_FY line of the order, each with BYZD3 set from the form's ZSR.
            if (arg.form.Value<decimal>("FYJE") != 0)
            {
                var data = GetNewKey("011", "81103", "81103002", "XHFYD");
                if (data.Item1 == false)
                {
                    return data;
                }
                FYDDJBH = data.Item2;
                sql = @"insert into dbo.XHFYD(DJBH,RQ,YDJH,LXDJ,QDDM,DM2,FFXZ,FPLX,DAYS,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 AS DJBH, @1 AS RQ, DJBH AS YDJH,DJBH AS LXDJ,QDDM,DM1 AS DM2,'1' AS FFXZ,0 AS FPLX,4 AS DAYS,YGDM,FYJE AS JE,0 AS JE_1,LL,ZDR,@1 AS RQ_4,'费用' AS BZ,'1' AS JZ,@1 AS JZRQ,YSR AS JZR from SDPHD where DJBH=@2";
                db.Sql(sql, FYDDJBH, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DJBH")).Execute();

                sql = @"insert into XHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                        select @0 AS DJBH,MXBH,KMDM,JE,@1 as BYZD3,BZ from WangPuPH_FY where DJBH=@2";
                db.Sql(sql, FYDDJBH, arg.form.Value<string>("ZSR"), arg.form.Value<string>("DJBH")).Execute();

                sql = "select count(1) from YSYF where DM=@0 and SFLX='1'";
                int count1 = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();

                // Adds the cost document's JE to the customer's YSYF row, or creates that row.
                if (count1 > 0)
                    sql = @"update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from XHFYD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql = @"insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from XHFYD as A where A.DJBH=@1";

                db.Sql(sql, arg.form.Value<string>("DM1"), FYDDJBH).Execute();
            }

            // From here on, AutoJZForPH is nonzero. The receipt document is written only when, in
            // addition, KEHU.JSXZ for the customer is not above 0 and the header's BYZD8 is
            // nonzero.
            if (autoJz == 0)
            {
                return Tuple.Create<bool, string>(true, "");
            }

            // 客户是否可记帐
            sql = @"select JSXZ from KEHU where KHDM=@0";
            int jk = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
            if (jk > 0)
            {
                return Tuple.Create<bool, string>(true, "");
            }

            if (arg.form.Value<decimal>("BYZD8") == 0)
            {
                return Tuple.Create<bool, string>(true, "");
            }

            //部分记帐

            var data1 = GetNewKey("011", "81103", "81103004", "XHSKD");
            if (data1.Item1 == false)
            {
                return data1;
            }
            // The receipt header takes its SJJE from BYZD8, and its DM2 from ZSR, or '000' when
            // that is null.
            string XSSKD = data1.Item2;
            string PDZT = "0";
            // PDZT becomes '1' only when the form's SL is 0 and neither an adjustment nor a cost
            // document was created. It is written into the receipt's FPLX.
            if (arg.form.Value<decimal>("SL") == 0 && string.IsNullOrEmpty(ZRDJBH) == true && string.IsNullOrEmpty(FYDDJBH) == true)
                PDZT = "1";

            sql = @"insert into XHSKD(DJBH, RQ, QDDM, DM1, FPLX, DM2, SJJE, JE, JE_1, BYZD3, RQ_4, SYJY, ZDR,YGDM,BZ) 
                    select @0, @1, QDDM, @2 as DM1, @4 AS FPLX, ISNULL(ZSR,'000') as DM2, BYZD8 AS SJJE, 0 AS JE, 0 as JE_1, DJBH AS BYZD3, @1 AS RQ_4, '0' AS SYJY, '系统管理员' AS ZDR,YGDM,'ipad端结算生成' AS BZ from SDPHD where DJBH=@3;";
            db.Sql(sql, XSSKD, arg.form.Value<string>("YSRQ"), arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH"), PDZT).Execute();

            sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                   select @0 AS DJBH, 1 AS MXBH, '2' AS DJXZ, DJBH AS LXDJ, RQ, JE AS JE_1, JE_1 AS JE_2, (CASE WHEN isnull(BYZD8, 0) > (isnull(JE, 0)-isnull(JE_1, 0)) THEN (isnull(JE, 0)-isnull(JE_1, 0)) ELSE isnull(BYZD8, 0) END) AS JE, BZ from SDPHD where DJBH=@1";
            db.Sql(sql, XSSKD, arg.form.Value<string>("DJBH")).Execute();

            if (string.IsNullOrEmpty(ZRDJBH) == false)
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                        select @0 AS DJBH, 3 AS MXBH, 'A' AS DJXZ, DJBH, RQ, JE, 0, JE, BZ from YSTZD where YDJH=@1";
                db.Sql(sql, XSSKD, arg.form.Value<string>("DJBH")).Execute();
            }

            if (string.IsNullOrEmpty(FYDDJBH) == false)
            {
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 AS DJBH, 4 AS MXBH, 'B' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE,JE AS JE_1, 0 AS JE_2,BZ from XHFYD where DJBH=@1";
                db.Sql(sql, XSSKD, FYDDJBH).Execute();
            }

            // Copies the order's WangPuPH_SK lines into XHSKDMX1 under the receipt number.
            sql = @"insert into XHSKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0, MXBH, KMDM,JE,BZ from WangPuPH_SK  where DJBH=@1";
            db.Sql(sql, XSSKD, arg.form.Value<string>("DJBH")).Execute();

            // When the form's JE is above 0, the receipt header's JE and JE_1 are recomputed as
            // sums over its XHSKDMX lines, with 0 when none exist.
            if (arg.form.Value<int>("JE") > 0)
            {
                sql = "UPDATE XHSKD SET JE=(SELECT Isnull(SUM(JE),0) FROM XHSKDMX WHERE DJBH=@0),JE_1=(SELECT Isnull(SUM(JE_1),0) FROM XHSKDMX WHERE DJBH=@0) WHERE DJBH=@0";
                db.Sql(sql, XSSKD).Execute();
            }

            // MAIN2.BFLT5 decides whether posting depends on AutoJZForPH. At 2, the posting
            // procedures always run here; at any other value, they run only when AutoJZForPH is
            // exactly 1.
            sql = "SELECT BFLT5 FROM dbo.MAIN2 WHERE ID = '0'";
            int ckdesc = db.Sql(sql).QuerySingle<int>();
            if (ckdesc != 2)
            {
                if (autoJz == 1)
                {
                    // Runs Pro_UpdateXJYH and then Pro_JzYsYfBill on the receipt, passing the YSR
                    // user and YSRQ date to the second.
                    sql = @"EXEC Pro_UpdateXJYH @0,@1,@2";
                    db.Sql(sql, XSSKD, 1, 0).Execute();//第一参数标单号

                    sql = @"EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                    db.Sql(sql, XSSKD, 0, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ")).Execute();


                    // After posting, the customer's YSYF balance, JE minus JE1, is stored on the
                    // receipt as JE_3.
                    sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                    decimal yfye = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();

                    sql = "update XHSKD set JE_3=@0 where DJBH=@1";
                    db.Sql(sql, yfye, XSSKD).Execute();

                    return Tuple.Create<bool, string>(true, "");
                }
                else
                {
                    return Tuple.Create<bool, string>(true, "");
                }
            }
            else
            {
                // Same posting steps as above, reached whenever BFLT5 is 2.
                sql = @"EXEC Pro_UpdateXJYH @0,@1,@2";
                db.Sql(sql, XSSKD, 1, 0).Execute();//第一参数标单号

                sql = @"EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                db.Sql(sql, XSSKD, 0, arg.form.Value<string>("YSR"), arg.form.Value<string>("YSRQ")).Execute();


                sql = "select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                decimal yfye = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();

                sql = "update XHSKD set JE_3=@0 where DJBH=@1";
                db.Sql(sql, yfye, XSSKD).Execute();

                return Tuple.Create<bool, string>(true, "");
            }
        }

        //打印
        public int EditPrint(JObject data)
        {
            // Adds the posted count to BYZD9 of the order named by djbh and returns the affected
            // row count. It returns 0 if Logger reports an error before the update finishes.
            int result = 0;
            Logger("批发单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");

                string sql = "update SDPHD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                result = db.Sql(sql, new object[] { count, djbh }).Execute();

            });
            return result;
        }
        //删除
        public int EditDelete(JObject data)
        {
            int result = 0;
            Logger("配货出库单删除", () =>
            {
                // Removes the order and everything keyed by its DJBH from the four tables. This
                // method issues no settlement reversal.
                string djbh = data.Value<string>("djbh");

                // Deletes the order header, its details and its WangPuPH_FY and WangPuPH_SK lines
                // in one batch.
                string sql = "delete from SDPHDMX where djbh=@0;delete from SDPHD where djbh=@0;delete from WangPuPH_FY where djbh=@0;delete from WangPuPH_SK where djbh=@0";

                result = db.Sql(sql, new object[] { djbh }).Execute();

            });
            return result;
        }
        //更新备注
        public int EditBZ(JObject data)
        {
            // Sets the BZ memo of one document. The posted table value selects which table is
            // updated.
            int result = 0;
            Logger("配货单备注更新", () =>
            {
                string table = data.Value<string>("table");

                // Only three table names can reach the SQL: PHOrderDetail maps to PHJRD,
                // BillPSendDetail to PSEND, and any other value, including a missing one, to
                // SDPHD.
                if (string.Equals(table, "PHOrderDetail"))
                {
                    table = "PHJRD";
                }
                else if (string.Equals(table, "BillPSendDetail"))
                {
                    table = "PSEND";
                }
                else
                {
                    table = "SDPHD";
                }

                string djbh = data.Value<string>("djbh");
                string memo = data.Value<string>("memo");

                var sql = "UPDATE " + table + " SET BZ = @0 where djbh=@1";

                result = db.Sql(sql, new object[] { memo, djbh }).Execute();

            });
            return result;
        }
        /// <summary>
        /// 验证状态
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        private bool VerifyStatus(EditEventArgs arg)
        {
            // Counts stored headers with this DJBH whose YS is '1'. A new order without a stored
            // row counts 0 and passes.
            string select = "select count(1) from SDPHD where DJBH = @0 and Isnull(YS,'0')='1'";
            int c = db.Sql(select, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (c > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已结算不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Reads the debt of the customer in the form's DM1 through YSYFService and converts it
        /// with GConvert.ToDecimal. Edit uses this overload for its reply.
        /// </summary>
        private decimal GetDebtMoney(JObject data)
        {
            decimal f;
            f = default(decimal);
            YSYFService service = new YSYFService();
            var request = RequestWrapper.Instance().SetRequestData("khdm", data["form"].Value<string>("DM1"));
            var xx = service.GetDebtMoney(request, 1);

            f = GConvert.ToDecimal(xx.DebtMoney);

            return f;
        }
        /// <summary>
        /// Same lookup as the JObject overload, with the customer code taken from the request's
        /// dm1. GetDetails uses this overload.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper data)
        {
            decimal f;
            f = default(decimal);
            YSYFService service = new YSYFService();
            var request = RequestWrapper.Instance().SetRequestData("khdm", data["dm1"]);

            var xx = service.GetDebtMoney(request, 1);
            f = GConvert.ToDecimal(xx.DebtMoney);

            return f;
        }

        /// <summary>
        /// 获取单据编号
        /// </summary>
        /// <param name="listID"></param>
        /// <param name="moduleID"></param>
        /// <param name="funcID"></param>
        /// <param name="tableName"></param>
        /// <returns></returns>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {

            // Asks BillCodingRuleService for the next number and then checks it against the DJBH
            // column of the given table. The table name is formatted into the SQL, and every
            // caller passes a fixed name.
            var service = new BillCodingRuleService();
            string key = service.GetNewKey(listID, moduleID, funcID, true);

            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            // A result of 0 is read as an unused number. Otherwise the number is reported as a
            // duplicate and nothing is written.
            int c = db.Sql(sql, key).QuerySingle<int>();
            if (c == 0)
            {
                return Tuple.Create<bool, string>(true, key);
            }

            return Tuple.Create<bool, string>(false, string.Format("单号:{0}重复", key));
        }

        private Tuple<bool, List<object>> VerifyInventory(JObject data)
        {
            // Returns true with an empty list when there are no posted lines, when ZXMAIN FLAG16
            // is 0, or when the warehouse's CANGKU.BYZD8 is 0. Otherwise every inserted or updated
            // row is checked, and each failing product appears once in the list, as detailMxbh
            // holding its SPDM.
            List<object> errorList = new List<object>();

            Dictionary<string, object> dic = new Dictionary<string, object>();
            if (data["list"] == null)
            {
                return Tuple.Create(true, errorList);
            }

            string sql = @"SELECT Isnull(FLAG16,'0') as CanNotSaveForPF FROM ZXMAIN WHERE ID = '4'";
            int GZSet = db.Sql(sql).QuerySingle<int>();
            if (GZSet == 0)
            {
                return Tuple.Create(true, errorList);
            }

            // MAIN.BYZD10 chooses which stock column is compared: 0 picks SL, and any other value
            // picks SL_1.
            sql = @"SELECT isnull(BYZD10,'0') as KCVerifyFlagForFHD FROM dbo.MAIN WHERE ID = '0'";
            int KCVerifyFlagForFHD = db.Sql(sql).QuerySingle<int>();

            string ckdm = data["form"].Value<string>("DM2");

            sql = @"SELECT BYZD8 FROM CANGKU WHERE CKDM = @0";
            int XSFHDQRZXQQ = db.Sql(sql, ckdm).QuerySingle<int>();
            if (XSFHDQRZXQQ == 0)
            {
                return Tuple.Create(true, errorList);
            }

            // Caches each product's stock rows, so several rows of one SPDM need only one
            // GetInventory call.
            Dictionary<string, object> dicSPKCB = new Dictionary<string, object>();
            foreach (JProperty property in data["list"].Children())
            {
                // Deleted rows are skipped, since removing a line needs no stock.
                if (property.Name.Equals("deleted"))
                {
                    continue;
                }
                foreach (JToken row in property.Value.Children())
                {
                    Tuple<bool, string> tuple = GetInventoryOfSKU(dicSPKCB, row, ckdm, KCVerifyFlagForFHD);
                    if (tuple.Item1 == false)
                    {
                        string spdm = row.Value<string>("SPDM");
                        // The dictionary keeps a product from being listed twice when several of
                        // its rows fail.
                        if (dic.Keys.Contains(spdm) == false)
                        {
                            errorList.Add(new { detailMxbh = spdm });
                            dic.Add(spdm, row);
                        }
                    }
                }
            }
            if (errorList.Count > 0)
            {
                return Tuple.Create(false, errorList);
            }

            return Tuple.Create(true, errorList);
        }

        private Tuple<bool, string> GetInventoryOfSKU(Dictionary<string, dynamic> dicSPKCB, JToken row, string ckdm, int kcverifyflagforfhd)
        {
            // Compares one row's SL with the stock of the matching size pair in warehouse ckdm.
            // Each row is compared on its own, with no summing across rows.
            string spdm = row.Value<string>("SPDM");
            string gg1dm = row.Value<string>("GG1DM");
            string gg2dm = row.Value<string>("GG2DM");
            decimal sl = row.Value<decimal>("SL");

            List<SPKCB> list = null;
            // Reuses the cached list for this product; a miss loads it and stores it.
            if (dicSPKCB.Keys.Contains(spdm))
            {
                list = dicSPKCB[spdm];
            }
            if (list == null)
            {
                SPKCBService service = new SPKCBService();
                list = service.GetInventory(ckdm, spdm);
                dicSPKCB.Add(spdm, list);
            }

            // No stock list at all counts as a failure for the product.
            if (list == null)
            {
                string str = string.Format("商品:{0}存在负库存", spdm);
                return Tuple.Create(false, str);
            }

            decimal kcsl = 0;
            // A size pair with no stock row yields 0 through FirstOrDefault, so any positive SL
            // fails.
            if (kcverifyflagforfhd == 0)
                kcsl = list.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm)).Select(q => q.SL).FirstOrDefault();
            else
                kcsl = list.Where(q => q.GG1DM.Equals(gg1dm) && q.GG2DM.Equals(gg2dm)).Select(q => q.SL_1).FirstOrDefault();

            // With stock 5 and a row SL of 6, the row fails; with SL 5 it passes.
            if (kcsl < sl)
            {
                string str = string.Format("商品:{0}存在负库存", spdm);
                return Tuple.Create(false, str);
            }
            return Tuple.Create(true, "");
        }

        ///批量复制
        public int EditBatchCopy(JObject data)
        {
            // Copies the order named by DJBH once for each customer in khArr and returns 1 after
            // the commit. A duplicate number, or an error handled through Logger, leaves the
            // result at 0.
            int result = 0;
            JToken list = data["khArr"];
            string ydjh = data.Value<string>("DJBH");

            Logger("批量复制", () =>
            {
                string sql = "";

                // All copies share one transaction; if any new number is a duplicate the loop
                // rolls back the copies made so far and result stays 0.
                db.UseTransaction(true);

                foreach (JToken itemRow in list.Children())
                {

                    var tuple = GetNewKey("005", "806", "80602003", "SDPHD");
                    if (tuple.Item1 == false)
                    {
                        db.Rollback();
                        Msg.Set(MsgType.Error, tuple.Item2);
                        return;
                    }
                    string djbh = tuple.Item2;

                    string khdm = itemRow.Value<string>("KHDM");

                    // The copy takes a new number, today's date as RQ and RQ_4, and the customer's
                    // KHDM as DM1. YS, JZ, JS, SH, SP and LL are reset to '0'; the other columns
                    // come from the source header.
                    sql = "INSERT INTO dbo.SDPHD (DJBH, RQ, FPLX, LYLX, DAYS, DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, YS, JZ, JS, SH, SP, LL, LLR, ZS ,ZSR, ZDR, RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12, BYZD13, YSJE, BZ) SELECT @0 AS DJBH, @1 AS RQ, FPLX, LYLX, DAYS, @2 AS DM1, DM2, DM4, QDDM, YGDM, SL, SL_1, SL_2, SL_3, JE, JE_1, JE_2, JE_3, BZJE, TJ, XC, '0' AS YS, '0' AS JZ, '0' AS JS, '0' AS SH, '0' AS SP, '0' AS LL, LLR, ZS, ZSR, ZDR, @1 AS RQ_4, BYZD1, BYZD4, BYZD5, BYZD6, BYZD9, BYZD10, BYZD12 ,BYZD13, YSJE, BZ FROM SDPHD WHERE DJBH = @3";
                    db.Sql(sql, djbh, GDateTime.GetDate(), khdm, ydjh).Execute();

                    // Copies every line of the source order under the new number, keeping MXBH and
                    // the other line columns.
                    sql = "INSERT INTO DBO.SDPHDMX (DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13) SELECT @0 AS DJBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, SL_2, SL_3, CKJ, ZK, DJ, DJ_3, JE, BZJE, HH, MIH, MXH, MIH_1, MXH_1, BZ, BYZD1, BYZD8, BYZD9, BYZD10, BYZD11, BYZD12, BYZD13 FROM SDPHDMX WHERE DJBH = @1";
                    db.Sql(sql, djbh, ydjh).Execute();

                    // Recomputes the copied header's SL, JE and BZJE as sums over its lines. The
                    // values match the source when the source header agreed with its lines.
                    sql = "UPDATE SDPHD SET SL = B.SL, JE = B.JE, BZJE = B.BZJE FROM SDPHD A , (SELECT DJBH, SUM(SL) AS SL, SUM(JE) AS JE, SUM(BZJE) AS BZJE FROM SDPHDMX WHERE DJBH = @0 GROUP BY DJBH) AS B WHERE A.DJBH = B.DJBH";
                    db.Sql(sql, djbh).Execute();

                }

                db.Commit();

                result = 1;

            }
            , e =>
            {
                db.Rollback();
            });

            return result;

        }

        /// <summary>
        /// 查询此客户可购买的商品
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public dynamic GetSells(RequestWrapper data)
        {
            // Returns one page of goods for a customer and channel. Wangpu_Pro_GetSellGoods fills
            // a temporary table, which is then paged.
            string page = data["page"];
            string time = data["time"];
            string khdm = data["khdm"];
            string qddm = data["qddm"];
            // A global temporary table named with a new GUID keeps concurrent calls from sharing
            // rows.
            string tableName = String.Format("##BSSellsTableName{0}", Guid.NewGuid().ToString("N").ToUpper());

            string sql = "EXEC Pro_CreateTJ '',@0";
            db.Sql(sql, tableName).Execute();

            // The parameter order is fixed: @0 is "PH", @1 the page, @2 khdm, @3 qddm and @4 time.
            // The table name is written into the SQL text.
            sql = "CREATE TABLE " + tableName + "(\r\n" +
                    @"GoodsCode varchar(50),GoodsName varchar(100),GoodsImage varchar(100),Quantity numeric(18, 6),Money numeric(18, 6),UnitPrice numeric(18, 6)
                    );
                  exec Wangpu_Pro_GetSellGoods @0, " + tableName + ",@2,@3,@4";

            // Pages hold 10 rows and the page number starts at 0: page 0 returns rows 1 to 10, and
            // page 2 returns rows 21 to 30. ORDER BY (SELECT 0) numbers the rows in no defined
            // order.
            sql += ";select A.GoodsCode,A.GoodsName,isnull(A.GoodsImage,'') as GoodsImage,A.Quantity,A.Money,A.UnitPrice from " +
                "(select  ROW_NUMBER() OVER(ORDER BY (SELECT 0)) AS rowIndex,* from " + tableName + ") A where A.rowIndex between @1*10+1 and (@1+1)*10";

            var data1 = db.Sql(sql, new object[] { "PH", page, khdm, qddm, time }).QueryMany<dynamic>();

            return GenRet.Success("获取成功", data1);
        }

        public dynamic GetSellRecord(RequestWrapper data)
        {
            // Works like GetSells but calls Wangpu_Pro_GetSellRecord with a type filter. It
            // returns no quantity or amount columns.
            string page = data["page"];
            string time = data["time"];
            string khdm = data["khdm"];
            string qddm = data["qddm"];
            string type = data["type"];
            string tableName = String.Format("##SELLRECORDSTableName{0}", Guid.NewGuid().ToString("N").ToUpper());

            string sql = "EXEC Pro_CreateTJ '',@0";
            db.Sql(sql, tableName).Execute();

            // Parameters here are "PH", the page, type, khdm, qddm and time as @0 to @5. The
            // temporary table name is passed to the procedure as a quoted string.
            sql = "CREATE TABLE " + tableName + "(\r\n" +
                    @"GoodsCode varchar(50),GoodsName varchar(100),GoodsImage varchar(100),UnitPrice numeric(18, 6)
                    );
                  exec Wangpu_Pro_GetSellRecord @0, @2,'" + tableName + "',@3,@4,@5";

            // Rows are numbered by GoodsCode descending, so each 10-row page follows that order.
            sql += ";select A.GoodsCode,A.GoodsName,isnull(A.GoodsImage,'') as GoodsImage,A.UnitPrice from " +
                "(select  ROW_NUMBER() OVER(ORDER BY GoodsCode DESC) AS rowIndex,* from " + tableName + ") A where A.rowIndex between @1*10+1 and (@1+1)*10";

            var data1 = db.Sql(sql, new object[] { "PH", page, type, khdm, qddm, time }).QueryMany<dynamic>();

            return GenRet.Success("获取成功", data1);
        }

        public dynamic GetCount(RequestWrapper request)
        {
            // Counts order lines, not orders, for one channel, customer and product. An order with
            // two lines of that product counts 2.
            string sql = @"SELECT COUNT(*) FROM SDPHD A
                        INNER JOIN dbo.SDPHDMX B ON A.DJBH = B.DJBH
                        WHERE QDDM = @0 AND DM1 = @1 AND SPDM = @2";

            decimal count = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<decimal>();

            return count;
        }
    }
}
