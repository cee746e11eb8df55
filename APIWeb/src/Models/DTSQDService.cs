/*
 * Handles the channel return request bill (DTSQD) and its detail rows (DTSQDMX): reading them for
 * display, deleting, counting prints and saving edits. GetDetails combines customer credit and
 * debt figures from YSYFService with GetDetailsOfGoods, which loads the detail lines, adds the
 * available stock in the bill's warehouse to each line, and groups the lines by goods. Edit hands
 * XML match settings to the base edit routine and relies on the OnBeforEditMaster and
 * OnBeforEditDetail overrides. OnBeforEditDetail copies the DJBH that OnBeforEditMaster puts into
 * the form, so rows added to a new bill get the new number only if the master hook runs first.
 */
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace API.Web.Models
{
    public class DTSQDService : Bralalia.Core.ServiceBase<DTSQD>
    {
        /// <summary>
        /// Reads request key dm1 for the credit and debt lookups and djbh for the goods lines;
        /// MainInfo carries the current debt plus the SFZ and XYJE values of the credit record.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic generalInfo = new ExpandoObject();
            var ysyfService = new YSYFService();
            var xyxx = ysyfService.GetXyxx(request["dm1"]);

            generalInfo.MainInfo = new
            {
                CurOwe = GetDebtMoney(request),
                xyxx.SFZ,
                xyxx.XYJE,
            };
            generalInfo.DetailsOfGoods = GetDetailsOfGoods(request);
            generalInfo.DetailsOfReceipt = null; //NOTE: 字段里没有出现收款明细
            generalInfo.DetailsOfCost = null; //NOTE: 字段里没有出现费用明细

            return generalInfo;
        }

        /// <summary>
        /// Returns one OrderFirst per distinct SPDM, SPMC and ZJF combination, each with summed SL
        /// and JE and its own lines sorted by GG1DM and then GG2DM.
        /// </summary>
        private dynamic GetDetailsOfGoods(RequestWrapper request)
        {
            var list = new List<OrderFirst>();
            // Remaining quantities treat a null subtracted column as 0: with SL 10, SL_3 2 and
            // SL_1 null, SL_3N is 8 and SL_1N is 8. The inner joins drop any line whose goods code
            // or either spec code has no matching row.
            string sql = @"select DTSQDMX.DJBH, DTSQDMX.MXBH, Isnull(DTSQDMX.HH,0) as HH,DTSQDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        DTSQDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, DTSQDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        DTSQDMX.BYZD12, DTSQDMX.CKJ, DTSQDMX.ZK, DTSQDMX.DJ, 
                        SL-isnull(SL_3, 0) as SL_3N, DTSQDMX.SL, DTSQDMX.SL_3, DTSQDMX.SL_1, SL-isnull(SL_3, 0)-isnull(SL_1, 0) as SL_1N, DTSQDMX.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N, 
                        DTSQDMX.JE,DTSQDMX.BZJE,
                        DTSQDMX.BZ,isnull(DTSQDMX.BYZD1,0) as BYZD1 from DTSQDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON DTSQDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON DTSQDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON DTSQDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE DTSQDMX.DJBH = @0 
                        Order By DTSQDMX.HH,DTSQDMX.SPDM,DTSQDMX.GG1DM,DTSQDMX.GG2DM";
            var orderDetails = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            // The stock lookup below uses the warehouse code held in the master bill's DM2.
            sql = @"SELECT DM2 FROM DTSQD WITH (NOLOCK) WHERE DJBH = @0";
            var ckdm = db.Sql(sql, request["djbh"]).QuerySingle<string>();

            // Runs one query per detail line; available stock is SPKCB SL minus SL_1 for the same
            // goods, both spec codes and warehouse.
            foreach (var item in orderDetails)
            {
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = db.Sql(sql, item.SPDM, item.GG1DM, item.GG2DM, ckdm).QuerySingle<decimal>();
            }

            // Example: two lines of the same goods with SL 3 and 5 and JE 30 and 50 form one group
            // with SL 8 and JE 80.
            var list_of_sum = from details in orderDetails
                              group details by new { details.SPDM, details.SPMC, details.ZJF } into grouping
                              select new
                              {
                                  grouping.Key.SPDM,
                                  grouping.Key.SPMC,
                                  grouping.Key.ZJF,
                                  SL = grouping.Sum(details => details.SL),
                                  JE = grouping.Sum(details => details.JE),
                              };
            foreach (var row in list_of_sum)
            {
                var order = new OrderFirst()
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF,
                };
                // Lines are matched by SPDM alone, not by the full group key.
                order.Details = orderDetails.Where((details) => details.SPDM.Equals(row.SPDM))
                                            .OrderBy((details) => details.GG1DM)
                                            .ThenBy((details) => details.GG2DM)
                                            .ToList();
                list.Add(order);
            }

            return list;
        }

        /// <summary>
        /// Deletes the detail rows before the master row in one batch; the result is the row count
        /// from Execute, and it stays 0 if the logged action does not run.
        /// </summary>
        public int EditDelete(JObject data)
        {
            var retCount = 0;
            Logger("渠道退货申请单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                string sql = @"delete from DTSQDMX where djbh=@0;delete from DTSQD where djbh=@0";
                retCount = db.Sql(sql, djbh).Execute();
            });

            return retCount;
        }

        /// <summary>
        /// Adds count to the print counter BYZD9; for example, BYZD9 of 2 and count 1 give 3.
        /// </summary>
        public int EditPrint(JObject data)
        {
            var retCount = 0;
            Logger("渠道退货申请单打印", () =>
            {
                var djbh = data.Value<string>("djbh");
                var count = data.Value<int>("count");
                var sql = "update DTSQD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                retCount = db.Sql(sql, count, djbh).Execute();
            });
            return retCount;

        }

        /// <summary>
        /// The master rows match on DJBH and skip BillType; the detail rows match on DJBH and a
        /// numeric MXBH and skip ZJF, SPBM, SPMC, GG1MC and GG2MC, which the detail query takes
        /// from the joined goods and spec tables.
        /// </summary>
        public dynamic Edit(JObject data)
        {
            var masterXml = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DTSQD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            var detailXml = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DTSQDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            var masterSetting = RequestWrapper.Instance().LoadSettingXmlString(masterXml);
            var detailSetting = RequestWrapper.Instance().LoadSettingXmlString(detailXml);

            var retCount = base.Edit(masterSetting, detailSetting, data);

            var obj = new
            {
                DJBH = data["form"].Value<string>("DJBH")
            };

            // The reply carries the current message state and the DJBH read from the submitted
            // form.
            return GenRet.Msg(Msg, obj);
        }

        /// <summary>
        /// A JZ of 1 means approval and stamps JZRQ with the current date. After that, the save is
        /// refused if the stored bill is already approved.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            int jz = arg.form.Value<int>("JZ");
            if (jz == 1)
            {
                //审核
                arg.form["JZRQ"] = GDateTime.GetDate();
            }

            bool canDo = VerifyStatus(arg);
            if (!canDo) return false;

            // Existing bills keep their number and skip the base hook.
            if (!arg.formIsNew) return true;

            // When the generated number already exists, the message names it and the save stops.
            var result = GetNewKey("003", "804", "80403001", "DTSQD");
            if (!result.Item1)
            {
                Msg.Set(MsgType.Wrong, result.Item2);
                return false;
            }
            arg.form["DJBH"] = result.Item2;
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// Only added rows are stamped with the master's DJBH; other rows keep what they carry.
        /// </summary>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Add)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>
        /// Counts stored bills with this DJBH whose JZ is '1', where a null JZ counts as '0'; a
        /// bill not yet saved finds no row and passes.
        /// </summary>
        private bool VerifyStatus(EditEventArgs arg)
        {

            string sql = @"select count(1) from DTSQD where DJBH = @0 and Isnull(JZ,'0')='1'";
            var count = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.Wrong, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Also writes dm1 into the request as khdm, which is the key that YSYFService.GetDebtMoney
        /// is given.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper request)
        {
            decimal result;
            var ysyfService = new YSYFService();
            request.SetRequestData("khdm", request["dm1"]);
            dynamic o = ysyfService.GetDebtMoney(request, 1);
            result = GConvert.ToDecimal(o.DebtMoney);
            return result;
        }

        /// <summary>
        /// Takes the next number from BillCodingRuleService for the given IDs and returns (true,
        /// number) only when no row in tableName already has that DJBH, otherwise (false, message);
        /// the number is not retried.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            string result = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            // Only the table name is formatted into the text; the number is passed as parameter
            // @0.
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            int count = db.Sql(sql, result).QuerySingle<int>();
            if (count == 0)
            {
                return new Tuple<bool, string>(true, result);
            }
            else
            {
                return new Tuple<bool, string>(false, string.Format("单号:{0}重复", result));
            }
        }
    }
}
