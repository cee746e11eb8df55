/*
 * Serves DSEND bills and their DSENDMX lines on top of ServiceBase<DSEND>. GetDetails builds the
 * read view from credit figures fetched through YSYFService and the lines grouped per product,
 * with each line showing the stock still available in the bill's warehouse. Edit saves the header
 * and lines through base.Edit, with hook overrides: the master hook rejects audited bills, stamps
 * audit fields and numbers new bills, the detail hook copies DJBH onto added lines, and the after
 * hook marks the bill audited. EditDelete and EditPrint run direct SQL inside Logger.
 */
using System.Data;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;
using Bralalia.Core;
using Bralalia.Data;
using API.Web.Models;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System;

namespace API.Web.Models 
{
    public class DSENDService : ServiceBase<DSEND>
    {
        /// <summary>
        /// Both credit lookups use request["dm1"], and GetDebtMoney also copies it into the request
        /// as khdm. The goods query uses only request["djbh"].
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            dynamic row = new System.Dynamic.ExpandoObject();
            var ysyfService = new YSYFService();
            dynamic xyxx = ysyfService.GetXyxx(request["dm1"]);
            row.MainInfo = new { DebtMoney = GetDebtMoney(request), xyxx.SFZ, xyxx.XYJE };
            row.DetailsOfGoods = GetDetailsOfGoods(request);
            row.DetailsOfReceipt = null;        //实际没有数据,返回空分支给前台
            row.DetailsOfCost = null;              //实际没有数据,返回空分支给前台
            return row;
        }

        private object GetDetailsOfGoods(RequestWrapper request)
        {
            var getGoodsDetailsData = new List<OrderFirst>();//前台展示的数据集
            //第一步数据查询(明细层)
            var sql = @"select DSENDMX.DJBH, DSENDMX.MXBH, Isnull(DSENDMX.HH,0) as HH,DSENDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        DSENDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, DSENDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        DSENDMX.CKJ, DSENDMX.ZK, DSENDMX.DJ, DSENDMX.SL, isnull(DSENDMX.SL_1,0) AS SL_1,isnull(DSENDMX.SL_2,0) AS SL_2, (DSENDMX.SL-ISNULL(DSENDMX.SL_3, 0)-isnull(DSENDMX.SL_2,0)) as SL_2N, DSENDMX.JE, DSENDMX.BYZD12,
                        DSENDMX.BZ,isnull(DSENDMX.BYZD1,0) as BYZD1 from DSENDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON DSENDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON DSENDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON DSENDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE DSENDMX.DJBH = @0 
                        Order By DSENDMX.HH,DSENDMX.SPDM,DSENDMX.GG1DM,DSENDMX.GG2DM";

            //得到查询获取的数据集
            var rows = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();

            //add 可用库存数
            sql = "SELECT DM2 FROM DSEND WITH (NOLOCK) WHERE DJBH = @0";
            // The header's DM2 serves as the warehouse code for every stock lookup below.
            var ckdm = db.Sql(sql, request["djbh"]).QuerySingle<string>();
            // This runs one query per line: available stock is SL minus SL_1 in SPKCB for the same
            // product, both spec codes and the warehouse.
            foreach (var row in rows)
            {
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE " +
                " SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                row.AvailableSL = db.Sql(sql, row.SPDM, row.GG1DM, row.GG2DM, ckdm).QuerySingle<decimal>();
            }
            //将数据按商品编码分组，获取商品的合计数量和合计金额
            var groupingByGoodsId = from details in rows
                                    group details by new { details.SPDM, details.SPMC, details.ZJF } into grouping
                                    select new { grouping.Key.SPDM, grouping.Key.SPMC, grouping.Key.ZJF, SL = grouping.Sum(details => details.SL), JE = grouping.Sum(details => details.JE) };//拼接第一层显示的列
            //遍历第一步返回的第一层数据集，放到新的集合里
            foreach (var row in groupingByGoodsId)
            {
                //每循环一次，创建一次第一层实体集
                var orderFirst = new OrderFirst()
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };
                //使用Linq表达式，通过实体类第二层数据集
                orderFirst.Details = rows.Where(details => details.SPDM.Equals(row.SPDM)).OrderBy(details => details.GG1DM).ThenBy(details => details.GG2DM).ToList();
                //将组合好第二层数据集的实体第一次集放入新集合集（第一层实体类）
                getGoodsDetailsData.Add(orderFirst);
            }
            return getGoodsDetailsData;
        }

        /// <summary>
        /// 渠道调拨通知单删除
        /// </summary>
        public int EditDelete(JObject data)
        {
            int ret = 0;
            // ret is set inside the delegate handed to Logger, so the method returns what Execute
            // gave there, or 0 if it was never assigned.
            Logger("渠道调拨通知单删除", delegate()
            {
                string djbh = data.Value<string>("djbh");

                // Lines are deleted before the header in one batch, both matched by the same DJBH
                // parameter.
                string sql = "delete from DSENDMX where djbh=@0;delete from DSEND where djbh=@0";
                ret = db.Sql(sql, djbh).Execute();
            });

            return ret;
        }

        /// <summary>
        /// 渠道调拨通知单打印
        /// </summary>
        public int EditPrint(JObject data)
        {
            int ret = 0;
            Logger("渠道调拨通知单打印", delegate()
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");

                // With count 2 and BYZD9 3 the result is 5; in SQL a NULL BYZD9 stays NULL after
                // the addition.
                string sql = "update DSEND set BYZD9 = BYZD9 + @0 where DJBH = @1";
                ret = db.Sql(sql, count, djbh).Execute();
            });
            return ret;
        }

        public object Edit(JObject data)
        {
            // The master row is matched on DJBH, and BillType is listed under ignored columns.
            var masterSettings =
               @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DSEND</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            // Lines are matched on DJBH plus MXBH compared as a number. ZJF, SPBM, SPMC, GG1MC and
            // GG2MC, which GetDetailsOfGoods adds from joined tables, are listed as ignored
            // columns.
            var detailSettings =
                @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DSENDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            var req = RequestWrapper.Instance().LoadSettingXmlString(masterSettings);
            var reqd = RequestWrapper.Instance().LoadSettingXmlString(detailSettings);

            // The returned value is unused: success or warnings reach the caller through Msg, and
            // the id comes from the form's DJBH.
            var ret = base.Edit(req, reqd, data);

            var r = new { id = data["form"].Value<string>("DJBH") };
            return GenRet.Msg(Msg, r);
        }

        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            // The audit check runs first, so a bill with YS '1' is refused before any field is
            // changed.
            var vs = VerifyStatus(arg);        //检查是否可编辑
            if (!vs)
                return false;

            var ysr = arg.form.Value<string>("YSR");
            // A filled YSR stamps YSRQ with the current date and saves YS as '0', and OnAfterEdit
            // then sets YS to '1'.
            if (!string.IsNullOrEmpty(ysr))
            {
                arg.form["YS"] = "0";
                arg.form["YSRQ"] = GDateTime.GetDate();
            }

            // 仅在新增单据时生成新单号
            if (!arg.formIsNew) return true;

            // A number already present in DSEND stops the save with a warning in Msg.
            Tuple<bool, string> ret = GetNewKey("003", "804", "80402002", "DSEND");
            if (ret.Item1 == false)
            {
                Msg.Set(MsgType.Warning, ret.Item2);
                return false;
            }
            arg.form["DJBH"] = ret.Item2;

            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Add)
            {
                // Added lines take the header's DJBH, which for a new bill is the number written
                // into the form by OnBeforEditMaster.
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        protected override void OnAfterEdit(EditEventArgs arg)
        {
            string ysr = arg.form.Value<string>("YSR");
            if (string.IsNullOrEmpty(ysr))
            {
                return;
            }
            else
            {
                EditAudit(arg);
            }
        }

        private Tuple<bool, string> EditAudit(EditEventArgs arg)
        {
            string sqlm = "update DSEND set YS='1' where DJBH=@0";
            db.Sql(sqlm, arg.form.Value<string>("DJBH")).Execute();
            return Tuple.Create(true, "");
        }

        private bool VerifyStatus(EditEventArgs arg)
        {
            string sql = "select count(1) from DSEND where DJBH = @0 and Isnull(YS,'0')='1'";
            int num = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (num > 0)
            {
                Msg.Set(MsgType.Warning, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }


        /// <summary>
        /// 获取可用额度
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper request)
        {
            decimal totalQuota = 0;
            var ysyfService = new YSYFService();
            // This writes khdm into the caller's request, so the same RequestWrapper carries it
            // afterwards.
            request.SetRequestData("khdm", request["dm1"]);
            dynamic debtMoney = ysyfService.GetDebtMoney(request, 1);
            totalQuota = GConvert.ToDecimal(debtMoney.DebtMoney);
            return totalQuota;
        }

        /// <summary>
        /// 新单号生成
        /// </summary>
        /// <param name="tableName">要验证的表名</param>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var service = new BillCodingRuleService();
            var key = service.GetNewKey(listID, moduleID, funcID, true);

            // tableName is spliced into the SQL text instead of being passed as a parameter, so it
            // must be a fixed table name such as DSEND. A result of 0 is taken to mean no bill has
            // that number.
            var sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            int exist = db.Sql(sql, key).QuerySingle<int>();

            if (exist == 0)
                return Tuple.Create(true, key);
            return Tuple.Create(false, string.Format("单号:{0}重复", key));
        }
    }
}
