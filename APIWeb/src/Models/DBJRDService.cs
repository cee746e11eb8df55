/*
 * Serves DBJRD headers and their DBJRDMX detail rows through ServiceBase<DBJRD>, using the
 * inherited db and Msg. GetDetails builds a dynamic result from YSYFService data and from the
 * detail rows grouped by SPDM. Edit saves the header and the detail rows through base.Edit,
 * configured by XML settings. The overridden hooks stamp JZRQ, refuse records already stored with
 * JZ '1', give new forms a DJBH, and copy that DJBH onto new detail rows. EditDelete and EditPrint
 * each run one SQL statement inside a Logger callback.
 */
namespace API.Web.Models
{
    using Bralalia.Core;
    using Bralalia.Data;
    using Bralalia.Utils;
    using Newtonsoft.Json.Linq;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Data;
    using System.Dynamic;

    public class DBJRDService : ServiceBase<DBJRD>
    {
        /// <summary>
        /// Reads "dm1" and "djbh" from the request. DetailsOfReceipt and DetailsOfCost are always
        /// returned as null.
        /// </summary>
        public object GetDetails(RequestWrapper request) 
        {
            dynamic details = new ExpandoObject();

            //获取基本信息
            var ysyfService = new YSYFService();
            dynamic mainInfo = ysyfService.GetXyxx(request["dm1"]);
            // GetDebtMoney writes "khdm" into this same request object before it calls
            // YSYFService. Any later reader of the request therefore sees that key.
            details.MainInfo = new { debtMoney =GetDebtMoney(request), SFZ = mainInfo.SFZ, XYJE = mainInfo.XYJE };

            //获取订单基本信息
            details.DetailsOfGoods = GetDetailsOfGoods(request);

            //获取销售单基本信息
            details.DetailsOfReceipt = null;

            //获取付款单基本信息
            details.DetailsOfCost = null;

            return details;
        }

        /// <summary>
        /// Returns a list of OrderFirst entries, one per product group, each holding its detail
        /// rows.
        /// </summary>
        private object GetDetailsOfGoods(RequestWrapper request)
        {
            List<OrderFirst> data = new List<OrderFirst>();
            // 获取商品
            string sql = @"select DBJRDMX.DJBH, DBJRDMX.MXBH, Isnull(DBJRDMX.HH,0) as HH,DBJRDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        DBJRDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, DBJRDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        DBJRDMX.BYZD12, DBJRDMX.CKJ, DBJRDMX.ZK, DBJRDMX.DJ, 
                        SL-isnull(SL_3, 0) as SL_3N, DBJRDMX.SL, DBJRDMX.SL_3, DBJRDMX.SL_1, SL-isnull(SL_3, 0)-isnull(SL_1, 0) as SL_1N, DBJRDMX.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N, 
                        DBJRDMX.JE,DBJRDMX.BZJE,
                        DBJRDMX.BZ,isnull(DBJRDMX.BYZD1,0) as BYZD1 from DBJRDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON DBJRDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON DBJRDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON DBJRDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE DBJRDMX.DJBH = @0 
                        Order By DBJRDMX.HH,DBJRDMX.SPDM,DBJRDMX.GG1DM,DBJRDMX.GG2DM";

            // The inner joins drop detail rows whose SPDM, GG1DM or GG2DM has no matching row. The
            // derived quantities treat NULL as 0. For example, SL 10, SL_3 2 and SL_1 NULL give
            // SL_3N 8 and SL_1N 8. NOLOCK reads without shared locks, so uncommitted data may be
            // seen.
            var eventArgs = db.Sql(sql, request["djbh"]).QueryMany<OrderDetails>();
            // 查询仓库
            sql = "SELECT DM2 FROM DBJRD WITH (NOLOCK) WHERE DJBH = @0";
            // The header's DM2 is used as the CKDM for every stock lookup below.
            string ckdm1 = db.Sql(sql, request["djbh"]).QuerySingle<string>();

            // 获取可拆数量
            foreach (var item in eventArgs)
            {
                // Runs one query per detail row. AvailableSL is SL minus SL_1 in SPKCB for the
                // same SPDM, GG1DM, GG2DM and warehouse. For example, 50 and 12 give 38.
                sql = "SELECT (SL - SL_1) AS AvailableSL FROM SPKCB WITH (NOLOCK) WHERE  SPDM = @0 AND GG1DM = @1 AND GG2DM = @2 AND CKDM = @3";
                item.AvailableSL = db.Sql(sql, item.SPDM, item.GG1DM, item.GG2DM, ckdm1).QuerySingle<decimal>();
            }

            // 将查询出来的数据整合为符合要求的数据
            var spDmGroup = eventArgs
                .GroupBy(details => new { details.SPDM, details.SPMC, details.ZJF })
                .Select(grouping => new
                {
                    grouping.Key.SPDM,
                    grouping.Key.SPMC,
                    grouping.Key.ZJF,
                    SL = grouping.Sum(details => details.SL),
                    JE = grouping.Sum(details => details.JE)
                });

            // Groups by SPDM, SPMC and ZJF and sums SL and JE. For example, two rows of one SPDM
            // with SL 3 and 5 give one entry with SL 8. Groups keep the order in which their key
            // first appears in the SQL ordering.
            foreach (var row in spDmGroup)
            {
                // 商品相关信息（一级）
                var item = new OrderFirst()
                {
                    SPDM = row.SPDM,
                    SPMC = row.SPMC,
                    SL = row.SL,
                    JE = row.JE,
                    ZJF = row.ZJF
                };
                // 商品明细（二级）
                item.Details = eventArgs
                    .Where(details => details.SPDM.Equals(row.SPDM))
                    .OrderBy(details => details.GG1DM)
                    .ThenBy(details => details.GG2DM)
                    .ToList();

                // Details are matched on SPDM alone and re-sorted by GG1DM then GG2DM. OrderBy is
                // stable, so rows with equal sizes keep their HH order.
                data.Add(item);
            }

            return data;
        }

        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditDelete(JObject data)
        {
            int lDelCount = 0;
            // lDelCount is set inside the callback, so the method returns 0 unless that callback
            // ran Execute.
            Logger("调拨订单删除",
            () =>
            {
                string djbh = data.Value<string>("djbh");
                // The DBJRDMX rows are deleted before the DBJRD header, in one batch, for the same
                // djbh.
                string sql = @"delete from DBJRDMX where djbh=@0;delete from DBJRD where djbh=@0";
                lDelCount = db.Sql(sql, djbh).Execute();
            });
            return lDelCount;
        }

        /// <summary>
        /// 打印操作
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public int EditPrint(JObject data)
        {
            int result = 0;
            Logger("调拨订单打印",
            () =>
            {
                string djbh = data.Value<string>("djbh");
                int printCount = data.Value<int>("count");

                // Increments the stored counter by the request's "count"; for example, 2 plus 1
                // gives 3. The method returns the affected-row result of Execute.
                string sql = @"update DBJRD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                result = db.Sql(sql, printCount, djbh).Execute();
            });

            return result;
        }

        /// <summary>
        /// 调拨订单保存
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        public object Edit(JObject data)
        {
            // Header settings match DBJRD on DJBH and leave BillType out of the saved columns.
            string xmlMain = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DBJRD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            // Detail rows match on DJBH plus a numeric MXBH. ZJF, SPBM, SPMC, GG1MC and GG2MC come
            // from the joined tables in the goods query, so they are excluded from DBJRDMX writes.
            string xmlDetail = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>DBJRDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            var request1 = RequestWrapper.Instance().LoadSettingXmlString(xmlMain);
            var request2 = RequestWrapper.Instance().LoadSettingXmlString(xmlDetail);
            int n = base.Edit(request1, request2, data);
            #region 返回的信息
            // formID is read from data["form"] after base.Edit has run.
            var ret = new
            {
                formID = data["form"].Value<string>("DJBH")
            };

            #endregion

            // Msg carries any error set by the hooks, such as the status check or a duplicate
            // number.
            return GenRet.Msg(Msg, ret);
        }

        /// <summary>
        /// 保存主表前
        /// </summary>
        /// <param name="arg"></param>
        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            // JZ is read as an int. A value of 1 stamps today's date into JZRQ before the status
            // check runs.
            int iJZ = arg.form.Value<int>("JZ");
            if (iJZ == 1)
            {
                arg.form["JZRQ"] = GDateTime.GetDate();
            }

            //验证单据，防止重复操作
            bool blVerify = VerifyStatus(arg);
            // After the check passes, existing forms return true at once, so only new forms get a
            // number and reach base.OnBeforEditMaster.
            if (!blVerify) return false;
            //新增时
            if (!arg.formIsNew) return true;
            //检查单号
            var checkResult = GetNewKey("003", "804", "80402001", "DBJRD");
            // A false flag means the generated number already exists in DBJRD. Its message goes
            // into Msg and the save stops.
            if (!checkResult.Item1)
            {
                Msg.Set(MsgType.Error, checkResult.Item2);
                return false;
            }

            arg.form["DJBH"] = checkResult.Item2;
            return base.OnBeforEditMaster(arg);
        }

        /// <summary>
        /// 保存明细表前
        /// </summary>
        /// <param name="arg"></param>
        /// <returns></returns>
        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.New)
            {
                // Only new detail rows get the form's DJBH. Rows of an existing record keep their
                // own DJBH.
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        private bool VerifyStatus(EditEventArgs arg)
        {
            // The check reads the stored row, not the incoming form, and treats NULL JZ as '0'. A
            // form that sets JZ to 1 for the first time therefore passes, and later saves of that
            // DJBH are refused.
            string sql = "select count(1) from DBJRD where DJBH = @0 and Isnull(JZ,'0')='1'";
            int flag = db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>();
            if (flag > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            return true;
        }

        private decimal GetDebtMoney(RequestWrapper request)
        {
            decimal debtMoney = default(decimal);
            var ysyfService = new YSYFService();
            request.SetRequestData("khdm", request["dm1"]);
            dynamic result = ysyfService.GetDebtMoney(request, 1);
            // The dynamic DebtMoney member is converted with GConvert.ToDecimal.
            debtMoney = GConvert.ToDecimal(result.DebtMoney);
            return debtMoney;
        }

        /// <summary>  
        /// 获取新单号  
        /// </summary>  
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName) 
        {  
            #region 获取单号 

            // The final true argument is passed to BillCodingRuleService with the list, module and
            // function ids.
            string newkey = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            #endregion  

            #region 是否重复 
            // The table name is formatted into the SQL text, while the number is passed as a
            // parameter. The code treats a result of 0 as no existing row, which makes the number
            // usable.
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            int flag = db.Sql(sql, newkey).QuerySingle<int>();
            if(flag == 0) return Tuple.Create(true, newkey);
            return Tuple.Create(false, string.Format("单号:{0}重复", newkey));
            #endregion

        }  
    }
}
