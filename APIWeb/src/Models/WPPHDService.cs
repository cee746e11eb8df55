/*
 * Reads and saves a WangPuPH bill and its four line tables (WangPuPH_FH, WangPuPH_TH, WangPuPH_SK,
 * WangPuPH_FY), and answers lookups of past SDPHD sales and summed quantities. A save enters
 * through Edit(JObject), which checks stock first. It then calls the six-argument Edit, which
 * writes the header and the line change sets inside one transaction and calls the OnBefor/OnAfter
 * hooks. The OnAfterEdit hook rebuilds the linked SDPHD and SDTHD documents from the lines. When
 * YS is set, it also posts stock and balances and may create YSTZD, XHFYD and XHSKD documents. The
 * steps share the inherited db connection and Msg, and a false return or a thrown exception stops
 * the save.
 */
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    /// <summary>
    /// Inherits from ServiceBase&lt;WangPuPH&gt;. The hooks overridden here (OnBeforEditMaster,
    /// OnBeforEditDetail and OnAfterEdit) are called from the six-argument Edit in this class.
    /// </summary>
    public class WPPHDService : ServiceBase<WangPuPH>
    {
        /// <summary>
        /// Builds one object with three lists for the bill in request["djbh"]: goods lines grouped
        /// by product, receipt lines and cost lines. The three reads run one after another and are
        /// not joined in a transaction.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic expandoObject = new ExpandoObject();
            expandoObject.DetailsOfGoods = GetDetailsOfGoods(request);
            expandoObject.DetailsOfReceipt = GetDetailsOfReceipt(request);
            expandoObject.DetailsOfCost = GetDetailsOfCost(request);
            return expandoObject;
        }

        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            List<OrderFirst> firstOrders = new List<OrderFirst>();
            // Sales rows from WangPuPH_FH get BillType 0. Return rows from WangPuPH_TH get
            // BillType 1 with SL and JE negated, so summing a product's rows nets returns against
            // sales. The INNER JOINs drop any line whose SPDM, GG1DM or GG2DM has no match in
            // SHANGPIN, GuiGe1 or GuiGe2. A null HH becomes 0 so the outer ORDER BY can still sort
            // on it.
            var sql = @"SELECT * FROM (
                        select WangPuPH_FH.DJBH, WangPuPH_FH.MXBH, Isnull(WangPuPH_FH.HH,0) as HH,0 AS BillType,WangPuPH_FH.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM,
                        WangPuPH_FH.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, WangPuPH_FH.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        WangPuPH_FH.CKJ, WangPuPH_FH.ZK, WangPuPH_FH.DJ, WangPuPH_FH.SL, WangPuPH_FH.JE, WangPuPH_FH.BYZD12,
                        WangPuPH_FH.BZ,isnull(WangPuPH_FH.BYZD1,0) as BYZD1 from WangPuPH_FH WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON WangPuPH_FH.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON WangPuPH_FH.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON WangPuPH_FH.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE WangPuPH_FH.DJBH = @0
                        UNION ALL 
                        select WangPuPH_TH.DJBH, WangPuPH_TH.MXBH,Isnull(WangPuPH_TH.HH,0) as HH,1 AS BillType,WangPuPH_TH.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM, SHANGPIN.FJSX1 AS PPDM,
                        WangPuPH_TH.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, WangPuPH_TH.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        WangPuPH_TH.CKJ, WangPuPH_TH.ZK, WangPuPH_TH.DJ, WangPuPH_TH.SL * -1, WangPuPH_TH.JE * -1, WangPuPH_TH.BYZD12,
                        WangPuPH_TH.BZ,isnull(WangPuPH_TH.BYZD1,0) as BYZD1 from WangPuPH_TH WITH (NOLOCK) 
                        INNER JOIN SHANGPIN ON WangPuPH_TH.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON WangPuPH_TH.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON WangPuPH_TH.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE WangPuPH_TH.DJBH = @0 ) AS Detials Order By HH,SPDM,GG1DM,GG2DM";
            // The single @0 is bound to the djbh request value and is used by both halves of the
            // UNION.
            var orderDetails = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            // Groups by SPDM, SPMC and ZJF and sums SL and JE. Example: 5 sold and 2 returned of
            // one product give rows with SL 5 and -2, so the group's SL is 3. One SPDM carrying
            // two different SPMC or ZJF values would form two groups.
            var groups =
                orderDetails.GroupBy(details => new { details.SPDM, details.SPMC, details.ZJF })
                    .Select(
                        grouping =>
                            new
                            {
                                SPDM = grouping.Key.SPDM,
                                SPMC = grouping.Key.SPMC,
                                ZJF = grouping.Key.ZJF,
                                SL = grouping.Sum(details => details.SL),
                                JE = grouping.Sum(details => details.JE)
                            });
            foreach (var row in groups)
            {
                OrderFirst orderFirst = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };

                // Details are taken from the full list by SPDM only and sorted by GG1DM, then
                // GG2DM, then BillType. Within one spec, the sale row therefore comes before its
                // return row.
                orderFirst.Details = orderDetails.Where(details => details.SPDM.Equals(row.SPDM)).OrderBy(details => details.GG1DM).ThenBy(details => details.GG2DM).ThenBy(details => details.BillType).ToList();

                firstOrders.Add(orderFirst);
            }

            return firstOrders;
        }

        /// <summary>
        /// Returns the bill's receipt lines in MXBH order. A null from GetDynamicList becomes an
        /// empty list, so the caller gets a list even when the bill has no lines.
        /// </summary>
        private dynamic GetDetailsOfReceipt(RequestWrapper request)
        {
            ParamQuery query =
                ParamQuery.Instance()
                    .Select("DJBH,MXBH,KMDM,JE,BZ")
                    .From("WangPuPH_SK")
                    .AndWhere("DJBH", request["djbh"])
                    .OrderBy("MXBH Asc");
            return GetDynamicList(query) ?? new List<dynamic>();
        }

        /// <summary>
        /// Same query shape as GetDetailsOfReceipt, read from WangPuPH_FY.
        /// </summary>
        private dynamic GetDetailsOfCost(RequestWrapper request)
        {
            ParamQuery query =
                ParamQuery.Instance()
                    .Select("DJBH,MXBH,KMDM,JE,BZ")
                    .From("WangPuPH_FY")
                    .AndWhere("DJBH", request["djbh"])
                    .OrderBy("MXBH Asc");
            return GetDynamicList(query) ?? new List<dynamic>();
        }

        public dynamic GetLatestPrice(RequestWrapper request)
        {
            // Returns DJ from the newest SDPHD line for the qddm, khdm (matched to DM1) and spdm
            // request values. Only documents whose YS is '1' count, and a null YS is read as '0'.
            // Newest means the highest RQ, with DJBH breaking ties.
            var sql = @"SELECT TOP 1 B.DJ FROM SDPHD A
                        INNER JOIN dbo.SDPHDMX B ON A.DJBH = B.DJBH
                        WHERE QDDM = @0 AND DM1 = @1 AND SPDM = @2 AND ISNULL(YS,'0') = '1' ORDER BY A.RQ DESC,A.DJBH DESC";
            var price = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<decimal>();
            return price;
        }

        public dynamic GetLatestSale(RequestWrapper request)
        {
            // Unlike GetLatestPrice, this picks the newest document by DJBH alone, not by RQ.
            var sql = @"SELECT TOP 1 A.DJBH FROM dbo.SDPHD A
                        INNER JOIN dbo.SDPHDMX B ON A.DJBH = B.DJBH 
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' ORDER BY A.DJBH DESC";
            var djbh = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"]).QuerySingle<string>();
            // When no document matches, the method returns null before the second query runs.
            if (string.IsNullOrEmpty(djbh)) return null;

            // Sums SL and JE of that document's lines for the product, grouped by DJ and BZ. YGMC
            // comes from YUANGONG through a left join, so an unknown YGDM leaves YGMC null. TOP 1
            // has no ORDER BY, so when the product's lines carry different DJ or BZ values, only
            // one of those groups comes back.
            sql = @"SELECT TOP 1 A.DJBH,A.RQ,A.YGDM,YUANGONG.YGMC,B.DJ,SUM(B.SL) AS SL,SUM(B.JE) AS JE,B.BZ FROM SDPHD A
                        INNER JOIN dbo.SDPHDMX B ON A.DJBH = B.DJBH 
                        left join YUANGONG on A.YGDM = YUANGONG.YGDM
                        WHERE A.QDDM = @0 AND A.DM1 = @1 AND B.SPDM = @2 AND ISNULL(A.YS,'0') = '1' AND A.DJBH = @3 
                        GROUP BY A.DJBH,A.RQ,A.YGDM,YGMC,B.DJ,B.BZ";
            var row = db.Sql(sql, request["qddm"], request["khdm"], request["spdm"], djbh).QuerySingle<dynamic>();
            return row;
        }

        public dynamic GeTotalSale(RequestWrapper request)
        {
            // Sums positive SL into TotalSL and negative SL into TotalHSL for the product, qddm
            // and khdm, using only rows with YS '1'. Example: rows with SL 10, 4 and -3 give
            // TotalSL 14 and TotalHSL -3. Parameters are bound in SPDM, QDDM, DM1 order, unlike
            // GetLatestSale.
            var sql =
                @"SELECT SUM(SL) FROM VW_SDPHMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND ISNULL(YS,'0') = '1' AND SL > 0";
            var totalSL = db.Sql(sql, request["spdm"], request["qddm"], request["khdm"]).QuerySingle<int>();

            sql =
                @"SELECT SUM(SL) FROM VW_SDPHMX WHERE SPDM = @0 AND QDDM = @1 AND DM1 = @2 AND ISNULL(YS,'0') = '1' AND SL < 0";
            var totalHSL =
                db.Sql(sql, request["spdm"], request["qddm"], request["khdm"]).QuerySingle<int>();
            return new { TotalSL = totalSL, TotalHSL = totalHSL };
        }

        public dynamic GetTotalByDate(RequestWrapper request, int dateType)
        {
            // Sums SL and JE from VW_SDPHMX_A into Quantity and Money. The qddm and dm2 filters
            // are added only when given, and the date window is chosen by dateType.
            ParamQuery query = ParamQuery.Instance()
                .Select("SUM(SL) AS Quantity,SUM(JE) AS Money")
                .From("VW_SDPHMX_A");
            if (!ValidateHelper.IsNull(request["qddm"]))
                query.AndWhere("QDDM", request["qddm"]);
            if (!ValidateHelper.IsNull(request["dm2"]))
                query.AndWhere("DM2", request["dm2"]);
            // dateType 0 means today, 1 yesterday, 2 the last seven days and 3 the last thirty
            // days. Any other value uses the request's rq with Cp.DateRange.
            if (dateType == 0)
            {
                query.AndWhere("RQ", GDateTime.GetDate());
            }
            else if (dateType == 1)
            {
                query.AndWhere("RQ", DateTime.Now.AddDays(-1).ToString("yyyy-MM-dd"));
            }
            else if (dateType == 2)
            {
                // The custom builder writes a BETWEEN from the start date held in cp.Value to the
                // end date passed as the extra argument and read back from cp.Extend. AddDays(-6)
                // plus today gives seven days: on the 10th, the range is the 4th through the 10th.
                query.AndWhere("RQ", DateTime.Now.AddDays(-6).ToString("yyyy-MM-dd"), (cp => string.Format("({0} between '{1}' and '{2}')", cp.Column, cp.Value, ((object[])cp.Extend)[0])),
                    GDateTime.GetDate()
                    );
            }
            else if (dateType == 3)
            {
                // AddDays(-29) with today included covers thirty days.
                query.AndWhere("RQ", DateTime.Now.AddDays(-29).ToString("yyyy-MM-dd"), (cp => string.Format("({0} between '{1}' and '{2}')", cp.Column, cp.Value, ((object[])cp.Extend)[0])),
                    GDateTime.GetDate()
                    );
            }
            else
            {
                query.AndWhere("RQ", request["rq"], Cp.DateRange);
            }
            // Returns a single row holding the Quantity and Money sums.
            var rows = GetDynamic(query);
            return rows;
        }

        /// <summary>
        /// Deletes the bill and the SDPHD/SDTHD documents it points to through PHDJBH and THDJBH,
        /// inside Logger with the label shown. The linked documents go first, and each batch
        /// deletes detail rows before headers. The returned count is whatever the last Execute
        /// reported, so it reflects the final batch of WangPuPH deletes, not a total.
        /// </summary>
        public int EditDelete(JObject data)
        {
            var rowsAffected = 0;
            Logger("批发单删除", () =>
            {
                var djbh = data.Value<string>("djbh");

                var sql = @"select PHDJBH,THDJBH from WangPuPH where DJBH = @0";
                // The header is read first because its PHDJBH and THDJBH must be known before the
                // row that holds them is deleted.
                var bill = db.Sql(sql, djbh).QuerySingle<WangPuPH>();
                if (!string.IsNullOrEmpty(bill.PHDJBH))
                {
                    sql = @"delete from SDPHDMX where djbh=@0;delete from SDPHD where djbh=@0";
                    rowsAffected = db.Sql(sql, bill.PHDJBH).Execute();
                }
                if (!string.IsNullOrEmpty(bill.THDJBH))
                {
                    sql = @"delete from SDTHDMX where djbh=@0;delete from SDTHD where djbh=@0";
                    rowsAffected = db.Sql(sql, bill.THDJBH).Execute();
                }

                // Sales, return, receipt and cost lines are deleted before the header, so no lines are
                // left behind that point to a missing bill.
                sql = @"delete from WangPuPH_FH where djbh=@0;delete from WangPuPH_TH where djbh=@0;delete from WangPuPH_SK where djbh=@0;delete from WangPuPH_FY where djbh=@0;delete from WangPuPH where djbh=@0";
                rowsAffected = db.Sql(sql, djbh).Execute();
            });
            return rowsAffected;
        }

        /// <summary>
        /// Adds count to PrintCount instead of setting it, so repeated prints accumulate: a count
        /// of 2 on a bill at 3 leaves 5.
        /// </summary>
        public int EditPrint(JObject data)
        {
            var rowsAffected = 0;
            Logger("批发单打印", () =>
            {
                var djbh = data.Value<string>("djbh");
                var count = data.Value<int>("count");

                var sql = "update WangPuPH set PrintCount = PrintCount + @0 where DJBH = @1";
                rowsAffected = db.Sql(sql, count, djbh).Execute();
            });
            return rowsAffected;
        }

        /// <summary>
        /// Entry point for saving. Stock is checked before any write, and a failed check returns
        /// its message without starting a transaction. The five XML settings tell each wrapper its
        /// table and the fields that form its key. The six-argument Edit then applies them to data.
        /// </summary>
        public dynamic Edit(JObject data)
        {
            var tuple1 = VerifyInventory(data);
            if (!tuple1.Item1) return GenRet.Error(tuple1.Item2, "");

            // The header row is matched on DJBH alone.
            var formSettig = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>WangPuPH</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                         </settings>";
            // Sales lines are keyed by DJBH plus MXBH, with MXBH compared as a number. The ignore
            // list names ZJF, SPBM, SPMC, GG1MC, GG2MC and SL_2. The first five are the values
            // GetDetailsOfGoods joins in from SHANGPIN and the GuiGe tables.
            var saleSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>WangPuPH_FH</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC,SL_2'></columns>
                         </settings>";
            // Return lines use the same key and ignore list as sales lines, against WangPuPH_TH.
            var returnSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>WangPuPH_TH</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC,SL_2'></columns>
                         </settings>";
            // The receipt and cost settings have no ignore list. Their rows are only ever
            // inserted, after the six-argument Edit deletes the bill's old lines.
            var receiptSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>WangPuPH_SK</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";
            var costSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>WangPuPH_FY</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                         </settings>";

            // Each wrapper is built from its own settings string, so the header and the four line
            // tables keep separate state while rows are bound to them.
            var formWrapper = RequestWrapper.Instance().LoadSettingXmlString(formSettig);
            var saleWrapper = RequestWrapper.Instance().LoadSettingXmlString(saleSetting);
            var returnWrapper = RequestWrapper.Instance().LoadSettingXmlString(returnSetting);
            var receiptWrapper = RequestWrapper.Instance().LoadSettingXmlString(receiptSetting);
            var costWrapper = RequestWrapper.Instance().LoadSettingXmlString(costSetting);

            // Msg is set inside the six-argument Edit: to success on commit, or to an error in its
            // failure handler or in a hook that returns false.
            var rowsAffected = Edit(formWrapper, saleWrapper, returnWrapper, receiptWrapper, costWrapper, data);
            if (Msg.code.Equals("success"))
            {
                // On success, the reply carries the saved header's DJBH, PHDJBH and THDJBH. They
                // are read back by the DJBH in data["form"], which by now holds any number
                // generated for a new bill.
                var onAfterSave = GetOnAfterSave(data["form"]);
                return GenRet.Msg(Msg,onAfterSave);
            }
            return GenRet.Msg(Msg, rowsAffected);
        }

        /// <summary>
        /// Reads DJBH, PHDJBH and THDJBH of the header whose DJBH is in the form. EditCommit may
        /// have filled PHDJBH and THDJBH during this save.
        /// </summary>
        private dynamic GetOnAfterSave(JToken form)
        {
            ParamQuery query =
                ParamQuery.Instance().Select("DJBH,PHDJBH,THDJBH").From("WangPuPH")
                    .AndWhere("DJBH", form.Value<string>("DJBH"));
            var bill = GetDynamic(query);
            return bill;
        }

        /// <summary>
        /// Runs before the header is written, in this order. First, the linked SDPHD/SDTHD must not
        /// be settled. Next, YSRQ is stamped when YS is 1, and the stored header must not already
        /// have YS '1'. Then RQ_4 is normalized. Only for a new bill are DJBH and LL assigned. Any
        /// false return comes with Msg set and stops the save before the header write.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            var isTure = VerifyStatusForPH(arg);
            if (!isTure) return false;

            var YS = arg.form.Value<int>("YS");
            if (YS == 1)
            {
                // YSRQ is taken from the server date, not from the client.
                arg.form["YSRQ"] = GDateTime.GetDate();
            }

            // VerifyStatus reads the stored row, not the form. A bill already saved with YS 1
            // cannot be edited again, while the YS 1 in this request marks the bill as settled
            // now.
            isTure = VerifyStatus(arg);
            if (!isTure) return false;

            // RQ_4 is rewritten through GDateTime.GetStandardDateTime only when it is present; an
            // empty value is left as is.
            if (!string.IsNullOrEmpty(arg.form.Value<string>("RQ_4")))
            {
                arg.form["RQ_4"] = GDateTime.GetStandardDateTime(arg.form.Value<string>("RQ_4"));
            }

            //新建主表
            if (!arg.formIsNew) return true;

            // base.GetNewKey is the ServiceBase overload that takes a field and a rule name, not
            // the four-argument private method below. An empty key stops the save with an error
            // message.
            var newKey = base.GetNewKey("DJBH", "dateplus");
            if (string.IsNullOrEmpty(newKey)) { Msg.Set(MsgType.Error, "单据编号为空"); return false; }

            // Writing DJBH into arg.form also changes data["form"], which is the same token.
            // Inserted detail rows, receipt and cost lines and GetOnAfterSave therefore all see
            // the new number.
            arg.form["DJBH"] = newKey;
            // LL is fixed when the bill is created: 1 when the customer's JSXZ is 0, otherwise 0.
            // EditSettlement later reads it from the form.
            arg.form["LL"] = GetJSXZ(arg);
            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // Inserted detail rows get the header's DJBH stamped on them; for a new bill, this is
            // the number just generated in OnBeforEditMaster. Updated and deleted rows keep the
            // DJBH they carry.
            if (arg.type == OptType.Insert)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Runs inside the transaction after all rows are written. EditCommit always rebuilds the
        /// linked documents, and settlement runs only when the form's YS is not 0. A failure is
        /// thrown, which ends the action given to Logger in Edit; the second delegate given there
        /// rolls back.
        /// </summary>
        protected override void OnAfterEdit(EditEventArgs arg)
        {
            var tuple = EditCommit(arg);
            if (!tuple.Item1) throw new Exception(tuple.Item2);

            var YS = arg.form.Value<int>("YS");
            if (YS == 0) return;

            tuple = EditSettlement(arg);
            if (!tuple.Item1) throw new Exception(tuple.Item2);

        }

        /// <summary>
        /// Applies a full save in one transaction. It writes the header insert or update, then the
        /// change sets under data["sales"] and data["returns"], then a full replacement of receipt
        /// and cost lines, then calls OnAfterEdit. A part is skipped when its data key or its
        /// wrapper is null. The count covers the header plus sales and return rows; receipt and
        /// cost inserts are not added.
        /// </summary>
        public int Edit(RequestWrapper formWrapper, RequestWrapper saleWrapper, RequestWrapper returnWrapper,
            RequestWrapper receiptWrapper, RequestWrapper costWrapper, JObject data)
        {
            // Maps the change-set property names to the operation type passed to the hooks. Names
            // other than these three are skipped in the loops below through handles.ContainsKey.
            Dictionary<string, OptType> types = new Dictionary<string, OptType>
            {
                { "deleted", OptType.Delete },
                { "updated", OptType.Update },
                { "inserted", OptType.Insert }
            };

            // The caller binds a row into the wrapper with SetRequestData first; each handler then
            // builds and runs the matching delete, update or insert and returns its count.
            var handles = new Dictionary<string, Func<RequestWrapper, int>>();
            handles.Add("deleted", (x) => { return BuilderParse(x.ToParamDelete()).Execute(); });
            handles.Add("updated", (x) => { return BuilderParse(x.ToParamUpdate()).Execute(); });
            handles.Add("inserted", (x) => { return BuilderParse(x.ToParamInsert()).Execute(); });


            int rowsAffected = 0;
            Logger("编辑记录", () =>
            {
                // Everything in this action shares one transaction. It is committed at the end
                // only when rowsAffected is above zero, and the error delegate rolls it back.
                db.UseTransaction(true);

                // One editArgs is reused for the header and every detail row, so its wrapper, row,
                // type and executeValue are overwritten as the code moves on.
                var editArgs = new EditEventArgs() { db = db, form = data["form"] };
                if (data["form"] != null && formWrapper != null)
                {
                    #region 主表
                    //加载主表格式
                    editArgs.wrapper = formWrapper;
                    //加载主表原始数据
                    editArgs.formOld = GetDynamic(formWrapper.SetRequestData(editArgs.form).ToParamQuery()) ?? new JObject();
                    //编辑事件
                    var is_true = OnBeforEdit(editArgs);
                    // A false from OnBeforEdit returns from the action before any write, so no
                    // commit is made.
                    if (!is_true) return;

                    // When GetDynamic found no stored row, formOld is the empty JObject put in its
                    // place above. A loaded row has another type, so this type test is what marks
                    // the header as new.
                    if (editArgs.formOld.GetType() == typeof(JObject))
                    {
                        editArgs.formIsNew = true;
                    }

                    // OnBeforEditMaster may change form values (DJBH, LL, YSRQ, RQ_4), so the form
                    // is bound to the wrapper only after it returns.
                    is_true = OnBeforEditMaster(editArgs);
                    if (!is_true) return;

                    formWrapper.SetRequestData(editArgs.form);
                    // A new header is inserted and an existing one is updated; rowsAffected starts
                    // from this count.
                    if (editArgs.formIsNew) rowsAffected = BuilderParse(formWrapper.ToParamInsert()).Execute();
                    else rowsAffected = BuilderParse(formWrapper.ToParamUpdate()).Execute();

                    editArgs.executeValue = rowsAffected;
                    OnAfterEditMaster(editArgs);

                    // For an existing header, fields of the stored row that the client did not
                    // send are copied into the form, with null stored as an empty string. Hooks
                    // that read the form later, EditCommit and EditSettlement, then see those
                    // values even on a partial update.
                    if (editArgs.formOld != null && editArgs.formOld.GetType() != typeof(JObject))
                        EachHelper.EachObjectProperty(editArgs.formOld, (i, name, value) =>
                        {
                            if (editArgs.form[name] == null)
                                editArgs.form[name] = JToken.FromObject(value ?? string.Empty);
                        });
                    #endregion
                }

                // For each sales change set, every row goes through OnBeforEditDetail, which may
                // skip it. The row is then bound to saleWrapper and executed, and its count is
                // added.
                if (data["sales"] != null && saleWrapper != null)
                {
                    #region 批发单从表
                    editArgs.wrapper = saleWrapper;
                    foreach (JProperty child in data["sales"].Children())
                    {
                        if (!handles.ContainsKey(child.Name)) continue;
                        foreach (JToken row in child.Value.Children())
                        {
                            editArgs.row = row;
                            editArgs.type = types[child.Name];

                            var is_true = OnBeforEditDetail(editArgs);
                            if (!is_true) continue;

                            // SetRequestData rebinds the same saleWrapper to each row, so the
                            // handler acts on that row only.
                            editArgs.executeValue = handles[child.Name](saleWrapper.SetRequestData(row));
                            rowsAffected += (int)editArgs.executeValue;

                            OnAfterEditDetail(editArgs);
                        }
                    }
                    #endregion
                }
                // Return lines follow the same steps with returnWrapper.
                if (data["returns"] != null && returnWrapper != null)
                {
                    #region 批发退货从表
                    editArgs.wrapper = returnWrapper;
                    foreach (JProperty child in data["returns"].Children())
                    {
                        if (!handles.ContainsKey(child.Name)) continue;
                        foreach (JToken row in child.Value.Children())
                        {
                            editArgs.row = row;
                            editArgs.type = types[child.Name];

                            var is_true = OnBeforEditDetail(editArgs);
                            if (!is_true) continue;

                            editArgs.executeValue = handles[child.Name](returnWrapper.SetRequestData(row));
                            rowsAffected += (int)editArgs.executeValue;

                            OnAfterEditDetail(editArgs);
                        }
                    }
                    #endregion
                }
                if (data["receipt"] != null && receiptWrapper != null)
                {
                    #region 收款单日志表操作
                    // Receipt lines are not sent as change sets. All WangPuPH_SK rows of the bill
                    // are deleted, then every row sent is inserted with the header's DJBH, so an
                    // empty receipt array clears the bill's lines.
                    var deleteSaleQuery = ParamDelete.Instance().From("WangPuPH_SK").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(deleteSaleQuery).Execute();
                    foreach (JToken row in data["receipt"].Children())
                    {
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](receiptWrapper.SetRequestData(row));
                    }
                    #endregion
                }
                if (data["cost"] != null && costWrapper != null)
                {
                    #region 费用单日志表操作
                    // Cost lines in WangPuPH_FY are replaced in the same delete-then-insert way.
                    var deleteSaleQuery = ParamDelete.Instance().From("WangPuPH_FY").AndWhere("DJBH", data["form"].Value<string>("DJBH"));
                    BuilderParse(deleteSaleQuery).Execute();
                    foreach (JToken row in data["cost"].Children())
                    {
                        row["DJBH"] = data["form"].Value<string>("DJBH");
                        handles["inserted"](costWrapper.SetRequestData(row));
                    }
                    #endregion
                }

                // OnAfterEdit gets the total count and the header wrapper again, after the last
                // detail row left its own wrapper in editArgs.
                editArgs.executeValue = rowsAffected;
                editArgs.wrapper = formWrapper;
                OnAfterEdit(editArgs);


                // With zero rows affected, no commit is made and Msg is not set to success here.
                if (rowsAffected > 0)
                {
                    db.Commit();
                    Msg.Set(MsgType.Success, APP.MSG_SAVE_SUCCESS);
                }
            }, e =>
            {
                // The second delegate given to Logger rolls back every write made in this call,
                // including those of OnAfterEdit, and sets the save error message.
                db.Rollback();
                Msg.Set(MsgType.Error, APP.MSG_SAVE_ERROR);
            });
            return rowsAffected;
        }

        /// <summary>
        /// Asks BillCodingRuleService for the next number for the given list, module and function
        /// codes, then looks for that DJBH in tableName. It returns (true, number) when none is
        /// found, and otherwise (false, a message naming the number). tableName goes into the SQL
        /// text, and the callers here pass fixed table names.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var no = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);

            var sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var count = db.Sql(sql, no).QuerySingle<int>();
            if (count == 0) return Tuple.Create(true, no);

            return Tuple.Create(false, string.Format("单号:{0}重复", no));
        }

        /// <summary>
        /// Rebuilds SDPHD and SDTHD from the current WangPuPH_FH and WangPuPH_TH lines, both sides
        /// in the same way. With lines and a linked document, its old lines are deleted. With lines
        /// and no document, a new one is created from the header and linked. The lines are then
        /// copied across and the totals recomputed. With no lines but a linked document, that
        /// document keeps its link but loses its lines and gets zero totals.
        /// </summary>
        private Tuple<bool, string> EditCommit(EditEventArgs arg)
        {
            var sql = "select PHDJBH,THDJBH from WangPuPH with (nolock) where DJBH = @0";
            // Read before any change, so model holds the links as they stood when the hook
            // started.
            var model = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<WangPuPH>();

            sql = @"SELECT COUNT(1) FROM dbo.WangPuPH_FH with (nolock) WHERE DJBH = @0";
            // Counted inside the transaction after the detail rows were written, so the count
            // reflects this save's inserts and deletes.
            var FHCounter = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            // If the bill has no sales lines, no outbound document is created, and an existing one
            // is emptied.
            if (FHCounter > 0)
            {
                var PHDJBH = model.PHDJBH;
                if (!string.IsNullOrEmpty(PHDJBH))
                {
                    // The old lines are removed so the copy below does not add them a second time.
                    sql = @"delete from SDPHDMX where DJBH = @0";
                    db.Sql(sql, PHDJBH).Execute();
                }
                else
                {
                    var tuple = GetNewKey("005", "806", "80602003", "SDPHD");
                    // If the generated number already exists in SDPHD, nothing is inserted. The
                    // message is returned, and the caller aborts the save.
                    if (!tuple.Item1) return tuple;

                    PHDJBH = tuple.Item2;
                    // The new SDPHD copies customer, warehouse and other header fields from
                    // WangPuPH and sets YDJH to the source DJBH. It starts with zero totals and
                    // every status flag at 0, and a fixed tag is appended to BZ.
                    sql = @"insert into SDPHD(DJBH,RQ,QDDM,DM1,DM2,DM4,BYZD1,BYZD5,BYZD12,YGDM,LXDJ,BYZD3,BYZD13,BYZD6,SL,JE,BZJE,
                        YS,SH,JZ,JS,LL,JE_3,ZSR,LLR,JE_2,FPLX,YDJH,ZDR,RQ_4,BZ) 
                        select @0 as DJBH, RQ,QDDM,DM1,DM2,DM4,BYZD1,BYZD5,BYZD12,YGDM,'' as LXDJ,'' as BYZD3,BYZD13,'0' as BYZD6,0 AS SL,0 AS JE,0 as BZJE,
                        0 AS YS,0 AS SH,0 AS JZ,0 AS JS,LL,JE_3,ZSR,LLR,JE_2,FPLX,DJBH as YDJH,ZDR, RQ_4,(Isnull(BZ,'') + 'ipad开单生成') as BZ from WangPuPH where DJBH=@1";
                    db.Sql(sql, PHDJBH, arg.form.Value<string>("DJBH")).Execute();
                    // The PHDJBH link on the header is how later saves, EditSettlement and
                    // EditDelete find this document.
                    sql = @"UPDATE WangPuPH SET PHDJBH = @0 WHERE DJBH = @1";
                    db.Sql(sql, PHDJBH, arg.form.Value<string>("DJBH")).Execute();
                }
                // Lines keep MXBH, HH and prices. MIBH and SL_1 are 0, and BZJE is SL times CKJ,
                // so SL 3 at CKJ 50 gives BZJE 150.
                sql = @"insert into SDPHDMX (DJBH, MIBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, BYZD12, CKJ, ZK, DJ, JE, BZJE, HH, BYZD1, BZ) 
                    select @0, 0, MXBH, SPDM, GG1DM, GG2DM, SL, 0 AS SL_1, BYZD12, CKJ, ZK, DJ, JE, (SL*CKJ) as BZJE, HH, BYZD1, BZ from WangPuPH_FH where DJBH=@1";
                db.Sql(sql, PHDJBH, arg.form.Value<string>("DJBH")).Execute();
                // Header totals are summed from the copied lines; isnull makes a document without
                // lines total 0.
                sql = @"update SDPHD set SL=isnull((select sum(isnull(SL, 0)) from SDPHDMX where DJBH=@0), 0), 
                    JE=isnull((select sum(isnull(JE, 0)) from SDPHDMX where DJBH=@0), 0),
                    BZJE=isnull((select sum(isnull(BZJE, 0)) from SDPHDMX where DJBH=@0), 0) where DJBH=@0";
                db.Sql(sql, PHDJBH).Execute();
            }
            else if (!string.IsNullOrEmpty(model.PHDJBH))
            {
                // The linked document is not deleted: it stays linked with no lines and zero
                // totals.
                sql = @"delete from SDPHDMX where DJBH = @0;update SDPHD set SL=0,JE=0,BZJE=0 where DJBH=@0";
                db.Sql(sql, model.PHDJBH).Execute();
            }
            // The return side repeats the same steps with WangPuPH_TH, SDTHD and SDTHDMX.
            sql = @"SELECT COUNT(1) FROM dbo.WangPuPH_TH with (nolock) WHERE DJBH = @0";
            var THCounter = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (THCounter > 0)
            {
                var THDJBH = model.THDJBH;
                if (!string.IsNullOrEmpty(THDJBH))
                {
                    sql = @"delete from SDTHDMX where DJBH = @0";
                    db.Sql(sql, THDJBH).Execute();
                }
                else
                {
                    // Return documents use function code 80603003 where sales documents use
                    // 80602003.
                    var tuple = GetNewKey("005", "806", "80603003", "SDTHD");
                    if (!tuple.Item1) return tuple;

                    THDJBH = tuple.Item2;
                    sql = @"insert into SDTHD(DJBH,RQ,QDDM,DM1,DM2,DM4,BYZD1,BYZD5,BYZD12,YGDM,LXDJ,BYZD3,BYZD13,BYZD6,SL,JE,BZJE,
                        YS,SH,JZ,JS,LL,JE_3,ZSR,LLR,JE_2,FPLX,YDJH,ZDR,RQ_4,BZ) 
                        select @0 as DJBH, RQ,QDDM,DM1,DM2,DM4,BYZD1,BYZD5,BYZD12,YGDM,'' as LXDJ,'' as BYZD3,BYZD13,'0' as BYZD6,0 AS SL,0 AS JE,0 as BZJE,
                        0 AS YS,0 AS SH,0 AS JZ,0 AS JS,LL,JE_3,ZSR,LLR,JE_2,FPLX,DJBH as YDJH,ZDR,RQ_4,(Isnull(BZ,'') + 'ipad开单生成') as BZ from WangPuPH where DJBH=@1";
                    db.Sql(sql, THDJBH, arg.form.Value<string>("DJBH")).Execute();
                    sql = @"UPDATE WangPuPH SET THDJBH = @0 WHERE DJBH = @1";
                    db.Sql(sql, THDJBH, arg.form.Value<string>("DJBH")).Execute();
                }
                sql = @"insert into SDTHDMX (DJBH, MIBH, MXBH, SPDM, GG1DM, GG2DM, SL, SL_1, BYZD12, CKJ, ZK, DJ, JE, BZJE, HH, BYZD1, BZ) 
                    select @0, 0, MXBH, SPDM, GG1DM, GG2DM, SL, 0 AS SL_1, BYZD12, CKJ, ZK, DJ, JE, (SL*CKJ) as BZJE, HH, BYZD1, BZ from WangPuPH_TH where DJBH=@1";
                db.Sql(sql, THDJBH, arg.form.Value<string>("DJBH")).Execute();
                // Unlike SDPHD, SDTHD totals also include SL_1 and SL_2.
                sql = @"update SDTHD set SL=isnull((select sum(isnull(SL, 0)) from SDTHDMX where DJBH=@0), 0),
                        SL_1=isnull((select sum(isnull(SL_1, 0)) from SDTHDMX where DJBH=@0), 0),
                        SL_2=isnull((select sum(isnull(SL_2, 0)) from SDTHDMX where DJBH=@0), 0),
                        JE=isnull((select sum(isnull(JE, 0)) from SDTHDMX where DJBH=@0), 0),
                        BZJE=isnull((select sum(isnull(BZJE, 0)) from SDTHDMX where DJBH=@0), 0) where DJBH=@0";
                db.Sql(sql, THDJBH).Execute();
            }
            else if (!string.IsNullOrEmpty(model.THDJBH))
            {
                sql = @"delete from SDTHDMX where DJBH = @0;update SDTHD set SL=0,SL_1=0,SL_2=0,JE=0,BZJE=0 where DJBH=@0";
                db.Sql(sql, model.THDJBH).Execute();
            }

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Runs only when YS is not 0. When AutoJZForPH is 1, it posts stock for the linked
        /// documents, marks them YS and JZ, and moves the customer's YSYF balance when LL is 1.
        /// With LL not 0, it may also create a YSTZD for ZRJE, an XHFYD for FYJE, and an XHSKD
        /// receipt built from all of these. A false return makes OnAfterEdit throw.
        /// </summary>
        private Tuple<bool, string> EditSettlement(EditEventArgs arg)
        {
            var sql = "select AutoJZForPH from WangPu_ParamSetting WHERE ID = 1";
            // AutoJZForPH comes from the parameter row with ID 1. It controls stock posting here
            // and whether an XHSKD is built.
            var AutoJZForPH = db.Sql(sql).QuerySingle<int>();

            // Read again after EditCommit, so a PHDJBH or THDJBH created during this save is seen.
            sql = "select PHDJBH,THDJBH from WangPuPH with (nolock) where DJBH = @0";
            var model = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<WangPuPH>();

            // LL was set by GetJSXZ when the bill was created.
            var isLianLuo = arg.form.Value<int>("LL");
            if (!string.IsNullOrEmpty(model.PHDJBH))
            {
                var PHDJBH = model.PHDJBH;
                if (AutoJZForPH == 1)
                {
                    #region 结转
                    sql = @"EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
                    // Pro_UpdateSpKc gets 0, -1 for sales documents and 0, 0 for returns, together
                    // with the detail table name, the document number and the warehouse DM2.
                    db.Sql(sql, 0, -1, "SDPHDMX", PHDJBH, arg.form.Value<string>("DM2")).Execute();
                    // The YS and JZ flags and dates are set together, with YSR recorded as the
                    // person for both.
                    sql = @"update SDPHD set YS='1',YSRQ=@1,YSR=@2,JZ='1',JZRQ=@1,JZR=@2 where DJBH=@0";
                    db.Sql(sql, PHDJBH, GDateTime.GetDate(), arg.form.Value<string>("YSR")).Execute();
                    if (isLianLuo == 1)
                    {
                        // The customer's YSYF row (DM1, SFLX '1') is raised by the SDPHD total, or
                        // created with that total when absent. Example: a balance of 800 and a
                        // document JE of 200 give 1000.
                        sql = @"select count(1) from YSYF where DM=@0 and SFLX='1'";
                        var counter = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                        if (counter > 0)
                            sql =
                                "update YSYF set JE=isnull(YSYF.JE, 0) +A.JE from SDPHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                        else
                            sql =
                                "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from SDPHD as A where A.DJBH=@1";
                        db.Sql(sql, arg.form.Value<string>("DM1"), PHDJBH).Execute();
                    }
                    #endregion
                }
            }
            if (!string.IsNullOrEmpty(model.THDJBH))
            {
                var THDJBH = model.THDJBH;
                if (AutoJZForPH == 1)
                {
                    #region 结转
                    sql = @"EXEC Pro_UpdateSpKc @0,@1,@2,@3,@4";
                    db.Sql(sql, 0, 0, "SDTHDMX", THDJBH, arg.form.Value<string>("DM2")).Execute();
                    sql = @"update SDTHD set YS='1',YSRQ=@1,YSR=@2,JZ='1',JZRQ=@1,JZR=@2 where DJBH=@0";
                    db.Sql(sql, THDJBH, GDateTime.GetDate(), arg.form.Value<string>("YSR")).Execute();
                    if (isLianLuo == 1)
                    {
                        // Return totals are subtracted: a balance of 1000 and an SDTHD JE of 150
                        // give 850, and a new row starts at -150.
                        sql = @"select count(1) from YSYF where DM=@0 and SFLX='1'";
                        var counter = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                        if (counter > 0)
                            sql =
                                "update YSYF set JE=isnull(YSYF.JE, 0)-A.JE from SDTHD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                        else
                            sql =
                                "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(-A.JE, 0), 0, 0 from SDTHD as A where A.DJBH=@1";
                        db.Sql(sql, arg.form.Value<string>("DM1"), THDJBH).Execute();
                    }
                    #endregion
                }
            }
            // LL 0 ends settlement here; any other LL continues to the YSTZD, XHFYD and XHSKD
            // steps.
            if (isLianLuo == 0) return Tuple.Create(true, "");

            #region 生成应收通知单
            var YSTZDDJBH = "";
            // A non-zero ZRJE creates a YSTZD document.
            if (arg.form.Value<decimal>("ZRJE") != 0)
            {
                var tuple = GetNewKey("011", "81103", "81103001", "YSTZD");
                if (!tuple.Item1) return tuple;

                YSTZDDJBH = tuple.Item2;
                // originJE is the customer's outstanding YSYF balance, JE minus JE1, read before
                // the YSTZD is applied.
                sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                var originJE = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();
                // The YSTZD gets JE = -ZRJE and JE_3 = originJE + ZRJE, with DM1 set to '000' and
                // the customer code placed in DM2. Example: originJE 1000 and ZRJE 20 give JE -20
                // and JE_3 1020.
                sql = @"insert into YSTZD (DJBH,RQ,RQ_4,YDJH,QDDM,DM1,DM2,JE,JE_1,ZDR,FPLX,DAYS,JE_3,BZ) 
                       select @0, @1, @1, DJBH,QDDM,'000',DM1,(-1)*ZRJE,0 AS JE_1,ZDR,'0',4 AS DAYS,@2 AS JE_3,'抹零' AS BZ from WangPuPH with (nolock) where DJBH=@3";
                db.Sql(sql, YSTZDDJBH, GDateTime.GetDate(), originJE + arg.form.Value<decimal>("ZRJE"),
                    arg.form.Value<string>("DJBH")).Execute();

                // Adds the YSTZD's JE to YSYF, or creates the row; with ZRJE 20, the balance falls
                // by 20.
                sql = @"select count(1) from YSYF where DM=@0 and SFLX='1'";
                var counter = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                if (counter > 0)
                    sql =
                        "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from YSTZD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql =
                        "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from YSTZD as A where A.DJBH=@1";
                db.Sql(sql, arg.form.Value<string>("DM1"), YSTZDDJBH).Execute();
            }
            #endregion
            #region 生成销货费用单
            var XHFYDDJBH = "";
            // A non-zero FYJE creates an XHFYD header that is already marked JZ, with JE = FYJE
            // and JZR taken from YSR.
            if (arg.form.Value<decimal>("FYJE") != 0)
            {
                var tuple = GetNewKey("011", "81103", "81103002", "XHFYD");
                if (!tuple.Item1) return tuple;

                XHFYDDJBH = tuple.Item2;
                sql = @"insert into dbo.XHFYD(DJBH,RQ,YDJH,LXDJ,QDDM,DM2,FFXZ,FPLX,DAYS,YGDM,JE,JE_1,LL,ZDR,RQ_4,BZ,JZ,JZRQ,JZR) 
                        select @0 AS DJBH, @1 AS RQ, DJBH AS YDJH,DJBH AS LXDJ,QDDM,DM1 AS DM2,'1' AS FFXZ,0 AS FPLX,4 AS DAYS,YGDM,FYJE AS JE,0 AS JE_1,LL,ZDR,@1 AS RQ_4,'费用' AS BZ,'1' AS JZ,@1 AS JZRQ,YSR AS JZR from WangPuPH with (nolock) where DJBH=@2";
                db.Sql(sql, XHFYDDJBH, GDateTime.GetDate(), arg.form.Value<string>("DJBH")).Execute();

                // Cost lines are copied from WangPuPH_FY, with BYZD3 set to the form's ZSR.
                sql = @"insert into XHFYDMX(DJBH,MXBH,KMDM,JE,BYZD3,BZ) 
                        select @0 AS DJBH,MXBH,KMDM,JE,@1 as BYZD3,BZ from WangPuPH_FY where DJBH=@2";
                db.Sql(sql, XHFYDDJBH, arg.form.Value<string>("ZSR"), arg.form.Value<string>("DJBH")).Execute();

                // YSYF is raised by the XHFYD's JE in the same update-or-insert way.
                sql = @"select count(1) from YSYF where DM=@0 and SFLX='1'";
                var counter = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
                if (counter > 0)
                    sql =
                        "update YSYF set JE=isnull(YSYF.JE, 0) + A.JE from XHFYD as A where A.DJBH=@1 and YSYF.DM=@0 and YSYF.SFLX='1'";
                else
                    sql =
                        "insert into YSYF(SFLX,DM,JE,JE1,JE2) select '1', @0, isnull(+A.JE, 0), 0, 0 from XHFYD as A where A.DJBH=@1";
                db.Sql(sql, arg.form.Value<string>("DM1"), XHFYDDJBH).Execute();
            }
            #endregion
            #region 生成销货收款单
            // A receipt needs AutoJZForPH other than 0, a customer JSXZ of 0 or less, and a
            // non-zero SSJE. If any of these fails, the method returns success with no receipt.
            if (AutoJZForPH == 0) return Tuple.Create(true, "");

            sql = @"select JSXZ from KEHU where KHDM=@0";
            var jsxz = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
            if (jsxz > 0) return Tuple.Create(true, ""); //表单设置为不结算

            if (arg.form.Value<decimal>("SSJE") == 0) return Tuple.Create(true, ""); //实收金额为0

            // A receipt number collision aborts the whole save through OnAfterEdit.
            var tuple2 = GetNewKey("011", "81103", "81103004", "XHSKD");
            if (!tuple2.Item1) return tuple2;

            var XHSKDDJBH = tuple2.Item2;

            // FPLX is '1' only when this save has none of PHDJBH, THDJBH, a YSTZD or an XHFYD;
            // otherwise it is '0'.
            var isFact = "0";
            if (string.IsNullOrEmpty(model.PHDJBH) && string.IsNullOrEmpty(model.THDJBH) &&
                string.IsNullOrEmpty(YSTZDDJBH) && string.IsNullOrEmpty(XHFYDDJBH))
                isFact = "1";
            // The XHSKD header takes SSJE as SJJE, the source DJBH as BYZD3, and ZSR or '000' as
            // DM2. It starts with JE 0 and JE_1 0 until the lines are summed below.
            sql = @"insert into XHSKD(DJBH, RQ, QDDM, DM1, FPLX, DM2, SJJE, JE, JE_1, BYZD3, RQ_4, SYJY, ZDR,YGDM,BZ) 
                    select @0, @1, QDDM, @2 as DM1, @4 AS FPLX, ISNULL(ZSR,'000') as DM2, SSJE AS SJJE, 0 AS JE, 0 as JE_1, DJBH AS BYZD3, @1 AS RQ_4, '0' AS SYJY, '系统管理员' AS ZDR,YGDM,'ipad端结算生成' AS BZ from WangPuPH with (nolock) where DJBH=@3;";
            db.Sql(sql, XHSKDDJBH, GDateTime.GetDate(), arg.form.Value<string>("DM1"), arg.form.Value<string>("DJBH"),
                isFact).Execute();
            if (!string.IsNullOrEmpty(model.PHDJBH))
            {
                // MXBH 1 links the SDPHD. JE is FHJE when SSJE exceeds the bill's JE, and
                // otherwise SSJE + THJE - FYJE + ZRJE - HXJE. With SSJE 300, JE 500 and the others
                // 0, it is 300.
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                   select @0, 1, '0', A.DJBH, A.RQ, A.JE, 0, CASE WHEN B.SSJE > B.JE THEN FHJE ELSE B.SSJE + B.THJE - B.FYJE + B.ZRJE - B.HXJE END, ''  from SDPHD AS A with (nolock), WangPuPH AS B with (nolock) where A.YDJH=@1 AND B.DJBH = A.YDJH";
                db.Sql(sql, XHSKDDJBH, arg.form.Value<string>("DJBH")).Execute();
            }
            if (!string.IsNullOrEmpty(model.THDJBH))
            {
                // MXBH 2 links the SDTHD, with its JE and the bill's THJE both negated.
                sql = @"insert into XHSKDMX  (DJBH, MXBH, DJXZ, LXDJ, RQ, JE_1, JE_2, JE, BZ) 
                         select @0, 2, '1', A.DJBH, A.RQ, A.JE*(-1), 0, THJE*(-1), '' AS BZ from SDTHD AS A with (nolock) , WangPuPH AS B with (nolock) where A.YDJH=@1 AND B.DJBH = A.YDJH";
                db.Sql(sql, XHSKDDJBH, arg.form.Value<string>("DJBH")).Execute();
            }
            if (!string.IsNullOrEmpty(YSTZDDJBH))
            {
                // MXBH 3 copies every YSTZD whose YDJH is this bill, with JE_1 equal to JE.
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, RQ, JE, JE_1, JE_2, BZ) 
                        select @0, 3 AS MXBH, 'A' AS DJXZ, DJBH AS LXDJ, RQ, JE, JE AS JE_1, 0 AS JE_2, '' AS BZ from YSTZD  where YDJH=@1";
                db.Sql(sql, XHSKDDJBH, arg.form.Value<string>("DJBH")).Execute();
            }
            if (!string.IsNullOrEmpty(XHFYDDJBH))
            {
                // MXBH 4 copies the XHFYD created above.
                sql = @"insert into XHSKDMX (DJBH, MXBH, DJXZ, LXDJ, BYZD3, RQ, JE,JE_1,JE_2,BZ)
                        select @0 AS DJBH, 4 AS MXBH, 'B' AS DJXZ, DJBH AS LXDJ, YDJH AS BYZD3, RQ, JE,JE AS JE_1, 0 AS JE_2,BZ from XHFYD where DJBH=@1";
                db.Sql(sql, XHSKDDJBH, XHFYDDJBH).Execute();
            }
            //收付款方式
            sql = @"insert into XHSKDMX1(DJBH, MXBH, KMDM,JE, BZ) 
                    select @0, MXBH, KMDM,JE,BZ from WangPuPH_SK where DJBH=@1";
            // Payment lines are copied one for one from WangPuPH_SK, keeping MXBH, KMDM, JE and
            // BZ.
            db.Sql(sql, XHSKDDJBH, arg.form.Value<string>("DJBH")).Execute();

            // The header's JE and JE_1 become the sums of its XHSKDMX lines, or 0 when there are
            // none.
            sql = @"UPDATE XHSKD SET JE=(SELECT Isnull(SUM(JE),0) FROM XHSKDMX WHERE DJBH=@0), JE_1=(SELECT Isnull(SUM(JE_1),0) FROM XHSKDMX WHERE DJBH=@0) WHERE DJBH=@0";
            db.Sql(sql, XHSKDDJBH).Execute();

            sql = @"SELECT BFLT5 FROM dbo.MAIN2 WHERE ID = '0'";
            // When BFLT5 in MAIN2 is 2, the receipt is posted by the two stored procedures and
            // JE_3 records the customer's remaining balance. Otherwise the same posting runs only
            // when AutoJZForPH is 1.
            int EXC = db.Sql(sql).QuerySingle<int>();
            if (EXC == 2)
            {
                sql = @"EXEC Pro_UpdateXJYH @0,@1,@2";
                db.Sql(sql, XHSKDDJBH, 1, 0).Execute();
                sql = @"EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                db.Sql(sql, XHSKDDJBH, 0, arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();
                sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                var JE_3 = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();
                sql = @"update XHSKD set JE_3=@0 where DJBH=@1";
                db.Sql(sql, JE_3, XHSKDDJBH).Execute();
                return Tuple.Create(true, "");
            }
            // An AutoJZForPH other than 0 or 1 that reaches this point leaves the receipt
            // unposted.
            if (AutoJZForPH == 1)
            {
                sql = @"EXEC Pro_UpdateXJYH @0,@1,@2";
                db.Sql(sql, XHSKDDJBH, 1, 0).Execute();
                sql = @"EXEC Pro_JzYsYfBill @0,@1,@2,@3";
                db.Sql(sql, XHSKDDJBH, 0, arg.form.Value<string>("YSR"), GDateTime.GetDate()).Execute();

                sql = @"select (isnull(JE, 0)-isnull(JE1, 0)) AS JE from YSYF where SFLX=1 and DM=@0";
                var je3 =
                    db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<decimal>();

                sql = @"update XHSKD set JE_3=@0 where DJBH=@1";
                db.Sql(sql, je3, XHSKDDJBH).Execute();
            }
            return Tuple.Create(true, "");
            #endregion
        }

        /// <summary>
        /// Stock check for a save that carries sales changes. It applies only when ZXMAIN FLAG16
        /// (row ID '4') is not 0 and the form's warehouse DM2 has a non-zero BYZD8 in CANGKU.
        /// MAIN.BYZD10 chooses which stock column is compared. Deleted change sets are skipped,
        /// every inserted and updated row is checked, and the first shortfall returns its message.
        /// </summary>
        private Tuple<bool, string> VerifyInventory(JObject data)
        {
            if (data["sales"] == null) return Tuple.Create(true, "");

            var sql = @"SELECT Isnull(FLAG16,'0') as CanNotSaveForPH FROM ZXMAIN WHERE ID = '4'";
            var IsEnable = db.Sql(sql).QuerySingle<int>();
            if (IsEnable == 0) return Tuple.Create(true, "");

            sql = @"SELECT isnull(BYZD10,'0') as KCVerifyFlagForFHD FROM dbo.MAIN WHERE ID = '0'";
            var KCVerifyFlagForFHD = db.Sql(sql).QuerySingle<int>();

            var ckdm = data["form"].Value<string>("DM2");

            sql = @"SELECT BYZD8 FROM CANGKU WHERE CKDM = @0";
            var CanNotCheckInventory = db.Sql(sql, ckdm).QuerySingle<int>();
            if (CanNotCheckInventory == 0) return Tuple.Create(true, "");
            #region 检查重复库存
            // Caches the SPKCB list per SPDM, so the rows of one product trigger a single
            // GetInventory call.
            var dicSPKCB = new Dictionary<string, object>();

            foreach (JProperty child in data["sales"].Children())
            {
                if (child.Name.Equals("deleted")) continue;
                foreach (var row in child.Value.Children())
                {
                    #region 检查商品库存
                    var tuple = GetInventoryOfSKU(dicSPKCB, row, ckdm, KCVerifyFlagForFHD);
                    if (!tuple.Item1) return tuple;
                    #endregion
                }
            }
            #endregion
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Compares the row's SL with the stock of the matching GG1DM/GG2DM in the list: SL when
        /// the flag is 0, otherwise SL_1. A spec with no match counts as 0, so any positive SL
        /// fails. Each row is compared with the stored stock on its own; earlier rows are not
        /// subtracted. Example: stock 4 with SL 5 fails, and SL 4 passes.
        /// </summary>
        private Tuple<bool, string> GetInventoryOfSKU(Dictionary<string, object> dicSPKCB, JToken row, string ckdm, int kcverifyflagforfhd)
        {
            string SPDM = row.Value<string>("SPDM");
            string GG1DM = row.Value<string>("GG1DM");
            string GG2DM = row.Value<string>("GG2DM");
            decimal sl = row.Value<decimal>("SL");
            List<SPKCB> inventoryList = null;
            if (dicSPKCB.Keys.Contains(SPDM))
            {
                inventoryList = (List<SPKCB>)dicSPKCB[SPDM];
            }
            if (inventoryList == null)
            {
                inventoryList = new SPKCBService().GetInventory(ckdm, SPDM);
                dicSPKCB.Add(SPDM, inventoryList);
            }
            // A null list from GetInventory is reported with the same negative-stock message.
            if (inventoryList == null)
            {
                var msg = string.Format("商品:{0}存在负库存", SPDM);
                return Tuple.Create(false, msg);
            }
            else
            {
                //过滤相同规格商品
                decimal totalSL = 0M;
                if (kcverifyflagforfhd == 0)
                    totalSL =
                        inventoryList.Where(q => q.GG1DM.Equals(GG1DM) && q.GG2DM.Equals(GG2DM))
                            .Select(q => q.SL)
                            .FirstOrDefault();
                else
                    totalSL = inventoryList.Where(q => q.GG1DM.Equals(GG1DM) && q.GG2DM.Equals(GG2DM)).Select(q => q.SL_1).FirstOrDefault();
                if (totalSL < sl)
                {
                    var msg = string.Format("商品:{0}存在负库存", SPDM);
                    return Tuple.Create(false, msg);
                }
            }
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Blocks edits of a bill whose stored YS is '1'. A bill not yet stored counts 0 and
        /// passes.
        /// </summary>
        private bool VerifyStatus(EditEventArgs arg)
        {
            var sql = @"select count(1) from WangPuPH with (nolock) where DJBH = @0 and Isnull(YS,'0')='1'";
            int count =
                db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已结算不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Blocks edits once the linked SDPHD has YS '1' or the linked SDTHD has SH '1'. A bill
        /// with no stored row, or with no links, passes.
        /// </summary>
        private bool VerifyStatusForPH(EditEventArgs arg)
        {
            var sql = "select PHDJBH,THDJBH from WangPuPH with (nolock) where DJBH = @0";
            var model = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<WangPuPH>();
            if (model == null) return true;

            if (!string.IsNullOrEmpty(model.PHDJBH))
            {
                sql = @"select count(1) from SDPHD with (nolock) where DJBH = @0 and Isnull(YS,'0')='1'";
                int count =
                    db.Sql(sql, model.PHDJBH).QuerySingle<int>();
                if (count > 0)
                {
                    Msg.Set(MsgType.Error, "对不起,已出库不能重复操作");
                    return false;
                }
            }
            if (!string.IsNullOrEmpty(model.THDJBH))
            {
                sql = @"select count(1) from SDTHD with (nolock) where DJBH = @0 and Isnull(SH,'0')='1'";
                int count =
                    db.Sql(sql, model.THDJBH).QuerySingle<int>();
                if (count > 0)
                {
                    Msg.Set(MsgType.Error, "对不起,已出库不能重复操作");
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Looks up the customer DM1 in KeHu and maps JSXZ 0 to LL 1 and any other value to 0.
        /// </summary>
        private int GetJSXZ(EditEventArgs arg)
        {
            var sql = @"SELECT JSXZ FROM dbo.KeHu WHERE KHDM = @0";
            int yss = db.Sql(sql, arg.form.Value<string>("DM1")).QuerySingle<int>();
            if (yss == 0)
            {
                return 1;
            }
            return 0;
        }
    }
}
