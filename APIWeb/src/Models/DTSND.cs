/*
 * Loads and edits DTSND documents together with their DTSNDMX detail rows. GetDetails combines the
 * customer's debt and agreement data from YSYFService with goods lines grouped by SPDM. Each group
 * holds its per-GG1DM/GG2DM rows with stock available in the document's DM2 warehouse. Edit passes
 * two XML settings to base.Edit. The overridden hooks block changes to documents already marked
 * YS='1', give new masters a key from BillCodingRuleService, copy DJBH onto added detail rows and,
 * when YSR is filled, set YS to '1' after saving. EditDelete and EditPrint each run one SQL batch
 * inside Logger.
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
    
    #region 服务类

    public class DTSNDService : ServiceBase<DTSND>
    {
        #region 查询方法

        /// <summary>
        /// Reads two keys from the request: dm1 for the customer lookups and djbh for the goods
        /// lines.
        /// </summary>
        public dynamic GetDetails(RequestWrapper request)
        {
            dynamic orderInfo2 = new ExpandoObject();
            var svrYsyf = new YSYFService();
            var data = svrYsyf.GetXyxx(request["dm1"]);  //获取客户协议信息
            orderInfo2.MainInfo = new
            {
                DebtMoney = this.GetDebtMoney(request), 
                KHQM = data.SFZ, 
                XYJE = data.XYJE, 
            };
            orderInfo2.DetailsOfGoods = GetDetailsOfGoods(request);
            // Receipt and cost sections are always present in the result but set to null.
            orderInfo2.DetailsOfReceipt = null;
            orderInfo2.DetailsOfCost = null;
            return orderInfo2;
        }

        /// <summary>
        /// Runs one query for the detail lines, one for the document's DM2 warehouse and then one
        /// stock query per line. Lines whose SPDM, GG1DM or GG2DM have no match in SHANGPIN, GuiGe1
        /// or GuiGe2 drop out of the inner joins. SL_2N is SL minus SL_3 minus SL_2, with NULLs
        /// counted as 0.
        /// </summary>
        private object GetDetailsOfGoods(RequestWrapper request)
        {
            var result = new List<OrderFirst>();
            var queryString = @"select DTSNDMX.DJBH, DTSNDMX.MXBH, Isnull(DTSNDMX.HH,0) as HH,DTSNDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        DTSNDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, DTSNDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        DTSNDMX.CKJ, DTSNDMX.ZK, DTSNDMX.DJ, DTSNDMX.SL, isnull(DTSNDMX.SL_1,0) AS SL_1,isnull(DTSNDMX.SL_2,0) AS SL_2, (DTSNDMX.SL-ISNULL(DTSNDMX.SL_3, 0)-isnull(DTSNDMX.SL_2,0)) as SL_2N, DTSNDMX.JE, DTSNDMX.BYZD12,
                        DTSNDMX.BZ,isnull(DTSNDMX.BYZD1,0) as BYZD1 from DTSNDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON DTSNDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON DTSNDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON DTSNDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE DTSNDMX.DJBH = @0 
                        Order By DTSNDMX.HH,DTSNDMX.SPDM,DTSNDMX.GG1DM,DTSNDMX.GG2DM";
            var goodsList = db.Sql(queryString, request["djbh"])
                .QueryMany<OrderDetails>();  //查询商品的详细信息

            var executeString = @"SELECT DM2 FROM DTSND WITH (NOLOCK) WHERE DJBH = @0";
            var depotCode = db.Sql(executeString, request["djbh"])
                .QuerySingle<string>();  //查询仓库编码用来比较

            // Fills AvailableSL as SL minus SL_1 from SPKCB for the same goods, size codes and
            // warehouse, at the cost of one database round trip per line.
            foreach (var goodsItem in goodsList)  //查询出可用数量
            {
                executeString = @"SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                goodsItem.AvailableSL = db.Sql(executeString, goodsItem.SPDM, goodsItem.GG1DM, goodsItem.GG2DM, depotCode)
                    .QuerySingle<decimal>();
            }

            // Totals SL and JE per goods code. For example, two lines of the same SPDM with SL 2
            // and 3 and JE 20 and 30 become one row with SL 5 and JE 50.
            var groupByGoodsCode = from details in goodsList
                group details by new
                {
                    details.SPDM,
                    details.SPMC,
                    details.ZJF
                }
                into grouping
                select new
                {
                    SPDM = grouping.Key.SPDM,
                    SPMC = grouping.Key.SPMC,
                    ZJF = grouping.Key.ZJF,
                    SL = grouping.Sum(details => details.SL),
                    JE = grouping.Sum(details => details.JE)
                };
            foreach (var row in groupByGoodsCode)
            {
                var orderDetailByGoodsCode = new OrderFirst
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };
                // Attaches the original lines of that goods code, sorted by GG1DM and then GG2DM,
                // under the summed row.
                orderDetailByGoodsCode.Details = goodsList.Where(details => details.SPDM.Equals(row.SPDM))
                    .OrderBy(details => details.GG1DM)
                    .ThenBy(details => details.GG2DM).ToList();

                result.Add(orderDetailByGoodsCode);
            }
            return result;
        }

        #endregion 查询方法

        #region 编辑方法

        /// <summary>
        /// Deletes the details before the master in one batch, both keyed by djbh. The row count
        /// from Execute is captured inside the Logger callback and returned.
        /// </summary>
        public int EditDelete(JObject data)
        {
            var returnValue = 0;
            Logger("渠道退货通知单删除", () =>
            {
                var djbh = data.Value<string>("djbh");
                var sql = @"delete from DTSNDMX where djbh=@0;delete from DTSND where djbh=@0";
                returnValue = db.Sql(sql, djbh).Execute();
            });
            return returnValue;
        }

        /// <summary>
        /// Adds the posted count to BYZD9 of the document djbh and returns the affected row count.
        /// </summary>
        public int EditPrint(JObject data)
        {
            var returnValue = 0;
            Logger("渠道退货通知单打印", () =>
            {
                var djbh = data.Value<string>("djbh");
                var count = data.Value<int>("count");
                var sql = @"update DTSND set BYZD9 = BYZD9 + @0 where DJBH = @1";
                returnValue = db.Sql(sql, count, djbh).Execute();
            });
            return returnValue;
        }

        /// <summary>
        /// The master is matched on DJBH and ignores BillType. Details are matched on DJBH plus a
        /// numeric MXBH and ignore ZJF, SPBM, SPMC, GG1MC and GG2MC, which GetDetailsOfGoods joins
        /// in from SHANGPIN and the GuiGe tables. The DJBH in the reply is read back from
        /// data["form"].
        /// </summary>
        public object Edit(JObject data)
        {
            var masterSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DTSND</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";
            var detailSetting = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DTSNDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            var requestMaster = RequestWrapper.Instance().LoadSettingXmlString(masterSetting);
            var requestDetail = RequestWrapper.Instance().LoadSettingXmlString(detailSetting);

            var dataRow = base.Edit(requestMaster, requestDetail, data);

            var result = new { DJBH = data["form"].Value<string>("DJBH") };
            return GenRet.Msg(Msg, result);
        }

        /// <summary>
        /// Stops with a warning if the document is already audited. When YSR is filled, writes YS
        /// as "0" and stamps YSRQ, so the save stores it unaudited and OnAfterEdit then sets YS to
        /// '1'.
        /// </summary>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            var isSuccess = VerifyStatus(arg);
            if (!isSuccess) return false;
            var YSR = arg.form.Value<string>("YSR");
            if (!string.IsNullOrEmpty(YSR))
            {
                arg.form["YS"] = "0";
                arg.form["YSRQ"] = GDateTime.GetDate();
            }
            // Existing documents return true here without reaching base.OnBeforEditMaster. Only
            // new ones get a generated key.
            if (!arg.formIsNew) return true;
            var keyResult = GetNewKey("003", "804", "80403002", "DTSND");
            if (!keyResult.Item1)
            {
                Msg.Set(MsgType.Warning, keyResult.Item2);
                return false;
            }
            // The new key is written into the form so that OnBeforEditDetail can copy it onto
            // added rows.
            arg.form["DJBH"] = keyResult.Item2;

            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            // Only added rows take DJBH from the form. Updated or deleted rows keep their own.
            if (OptType.Add == arg.type)
            {
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        protected override void OnAfterEdit(EditEventArgs arg)
        {
            // Audits after the save only when YSR is filled. The tuple returned by EditAudit is
            // ignored.
            var YSR = arg.form.Value<string>("YSR");
            if (string.IsNullOrEmpty(YSR)) return;
            EditAudit(arg);
        }

        private Tuple<bool, string> EditAudit(EditEventArgs arg)
        {
            var sql = "update DTSND set YS='1' where DJBH=@0";
            db.Sql(sql, arg.form.Value<string>("DJBH")).Execute();
            return Tuple.Create(true, "");
        }

        #endregion 编辑方法

        #region 串联方法

        /// <summary>
        /// Counts rows with this DJBH whose YS, treating NULL as '0', equals '1'. Any match sets a
        /// warning message and returns false.
        /// </summary>
        private bool VerifyStatus(EditEventArgs arg)
        {
            var queryString = @"select count(1) from DTSND where DJBH = @0 and Isnull(YS,'0')='1'";
            var count = db.Sql(queryString, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (count > 0)
            {
                Msg.Set(MsgType.Warning, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }

        /// <summary>
        /// Stores dm1 in the shared request as khdm before the call, so the request stays changed
        /// after this method returns.
        /// </summary>
        private decimal GetDebtMoney(RequestWrapper request)
        {
            var debtMoney = 0.0m;  // 欠款金额
            var svrYsyf = new YSYFService();
            request.SetRequestData("khdm", request["dm1"]);
            var returnData = svrYsyf.GetDebtMoney(request, 1);  // 调用串联方法获取欠款金额
            debtMoney = GConvert.ToDecimal(returnData.DebtMoney);
            return debtMoney;
        }

        /// <summary>
        /// Asks BillCodingRuleService for the next code, then checks that no row in tableName
        /// already has it as DJBH. It returns (true, key) if the code is free, or (false, message)
        /// if it is taken. tableName is formatted straight into the SQL.
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var svrRule = new BillCodingRuleService();
            var newKey = svrRule.GetNewKey(listID, moduleID, funcID, true);

            var querySql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            var rowCount = db.Sql(querySql, newKey).QuerySingle<int>();
            if (rowCount == 0) return Tuple.Create(true, newKey);
            return Tuple.Create(false, string.Format("单号:{0}重复", newKey));
        }

        #endregion 串联方法
    }

    #endregion 服务类

    #region 模型类

    /// <summary>
    /// Maps the DTSND master row, keyed by DJBH. YS is '1' once audited, with YSRQ and YSR
    /// recording the audit. BYZD9 is raised by EditPrint, and DM2 is the warehouse used for stock
    /// lookups.
    /// </summary>
    public class DTSND : ModelBase
    {
		[PrimaryKey]
		public string DJBH { get; set; }
		public DateTime RQ { get; set; }
		public string QDDM { get; set; }
		public string DM3 { get; set; }
		public string DM1 { get; set; }
		public string BYZD7 { get; set; }
		public string DM3_1 { get; set; }
		public string DM2 { get; set; }
		public string BYZD1 { get; set; }
		public string BYZD5 { get; set; }
		public decimal BYZD12 { get; set; }
		public string YGDM { get; set; }
		public string DM4 { get; set; }
		public decimal? SL { get; set; }
		public decimal? JE { get; set; }
		public decimal? BZJE { get; set; }
		public decimal? SCQK { get; set; }
		public DateTime? YXRQ { get; set; }
		public string LL { get; set; }
		public string FPLX { get; set; }
		public string BYZD6 { get; set; }
		public decimal? BYZD9 { get; set; }
		public string YS { get; set; }
		public DateTime? YSRQ { get; set; }
		public string YSR { get; set; }
		public string ZDR { get; set; }
		public DateTime? RQ_4 { get; set; }
		public string BYZD4 { get; set; }
		public DateTime? RQ_3 { get; set; }
		public string BZ { get; set; }
    }
	#endregion 模型类
}
