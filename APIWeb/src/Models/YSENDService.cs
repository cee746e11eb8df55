/*
 * Serves the transfer notice screens in the same way as the request service: detail reading
 * through SPYCDService, direct delete and print updates, and a base-class save of the header and
 * lines. Approval takes two steps. OnBeforEditMaster refuses a notice whose stored YS is '1', and
 * when an auditor YSR is sent it stamps YSRQ and saves YS as '0'. OnAfterEdit then sets YS to '1'.
 * A new notice gets its number in OnBeforEditMaster, and OnBeforEditDetail copies that number into
 * the added lines.
 */
namespace API.Web.Models
{
    using Bralalia.Core;
    using Bralalia.Utils;
    using Newtonsoft.Json.Linq;
    using System;

    /// <summary>
    /// Service for warehouse transfer notices: YSEND holds the header and YSENDMX the lines, both
    /// keyed by DJBH.
    /// </summary>
    public class YSENDService : ServiceBase<YSEND>
    {
        /// <summary>
        /// Returns one OrderFirst per product of notice "djbh", each holding its size and colour
        /// lines; AvailableSL is the stock of the warehouse the goods leave (DM1).
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            // SL_1 and SL_2 come back as 0 when NULL. SL_2N is SL less SL_3 and SL_2, each NULL
            // read as 0, so SL 10, SL_3 NULL and SL_2 4 give SL_2N 6. SL_3 itself is not returned,
            // and lines whose product or spec code has no row are left out by the inner joins.
            var sql = @"select YSENDMX.DJBH, YSENDMX.MXBH, Isnull(YSENDMX.HH,0) as HH,YSENDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        YSENDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, YSENDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        YSENDMX.CKJ, YSENDMX.ZK, YSENDMX.DJ, YSENDMX.SL, isnull(YSENDMX.SL_1,0) AS SL_1,isnull(YSENDMX.SL_2,0) AS SL_2, (YSENDMX.SL-ISNULL(YSENDMX.SL_3, 0)-isnull(YSENDMX.SL_2,0)) as SL_2N, YSENDMX.JE,
                        YSENDMX.BZ from YSENDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON YSENDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON YSENDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON YSENDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE YSENDMX.DJBH = @0 
                        Order By YSENDMX.HH,YSENDMX.SPDM,YSENDMX.GG1DM,YSENDMX.GG2DM";
            string ckdm = db.Sql("SELECT DM1 FROM YSEND WITH (NOLOCK) WHERE DJBH = @0", request["djbh"]).QuerySingle<string>();
            return SPYCDService.GetDetailsOfGoods(db, sql, request["djbh"], ckdm);
        }

        /// <summary>
        /// 商品移仓通知单删除
        /// </summary>
        public int EditDelete(JObject data)
        {
            int ret = 0;
            Logger("商品移仓通知单删除", delegate()
            {
                string djbh = data.Value<string>("djbh");
                // The lines and the header are removed in one batch keyed by the same number.
                string sql = "delete from YSENDMX where djbh=@0;delete from YSEND where djbh=@0";
                ret = db.Sql(sql, djbh).Execute();
            });
            return ret;
        }

        /// <summary>
        /// 商品移仓通知单打印: the sent count is added to the print counter BYZD9.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int ret = 0;
            Logger("商品移仓通知单打印", delegate()
            {
                string djbh = data.Value<string>("djbh");
                int count = data.Value<int>("count");
                // Adds the sent count to the stored counter: BYZD9 3 and count 2 give 5. A NULL
                // BYZD9 stays NULL.
                string sql = "update YSEND set BYZD9 = BYZD9 + @0 where DJBH = @1";
                ret = db.Sql(sql, count, djbh).Execute();
            });
            return ret;
        }

        /// <summary>
        /// Saves the header and lines in one call; replies with the notice number.
        /// </summary>
        public object Edit(JObject data)
        {
            var masterSettings =
               @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>YSEND</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            // For a missing or non-numeric MXBH, numberequal writes "MXBH = NULL", which matches
            // no row. The ignored names are the columns GetDetails reads from SHANGPIN, GuiGe1 and
            // GuiGe2.
            var detailSettings =
                @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>YSENDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";
            var req = RequestWrapper.Instance().LoadSettingXmlString(masterSettings);
            var reqd = RequestWrapper.Instance().LoadSettingXmlString(detailSettings);

            // The outcome goes back through Msg; the return value of base.Edit is dropped.
            base.Edit(req, reqd, data);

            return GenRet.Msg(Msg, new { DJBH = data["form"].Value<string>("DJBH") });
        }

        /// <summary>
        /// 根据代客柜台单生成商品移仓通知单 (lines and totals as SPYCDService builds them).
        /// </summary>
        public object EditAutoCreate(JObject request, object details)
        {
            // Passes this service's Edit as a delegate, so anything EditFromTickets saves through
            // it runs the hooks of this class.
            return SPYCDService.EditFromTickets(db, request, details, Edit);
        }

        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            string sql = "select count(1) from YSEND where DJBH = @0 and Isnull(YS,'0')='1'";
            // The test reads the stored row, and a NULL YS counts as not approved.
            if (db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>() > 0)
            {
                // Warning shares the value 1 with Error in MsgType, so MsgHolder reports code
                // "error" here.
                Msg.Set(MsgType.Warning, "对不起,该单据已审核不能重复操作");
                return false;
            }

            // With an auditor the notice is saved with YS '0' and OnAfterEdit sets it to '1'.
            var ysr = arg.form.Value<string>("YSR");
            if (!string.IsNullOrEmpty(ysr))
            {
                arg.form["YS"] = "0";
                arg.form["YSRQ"] = GDateTime.GetDate();
            }

            // 仅在新增单据时生成新单号
            if (!arg.formIsNew) return true;

            // No caller names these ids: 81002002 lies between the request (81002001) and the bill (81002003),
            // list 009 and module 810 as for DKGZT (81006006) in the same module.
            Tuple<bool, string> ret = GetNewKey("009", "810", "81002002", "YSEND");
            // A number already in the table stops the save with "单号:…重复", although the rule's
            // counter has still moved on.
            if (ret.Item1 == false)
            {
                Msg.Set(MsgType.Warning, ret.Item2);
                return false;
            }
            // This is written before the base hook so that OnBeforEditDetail can copy it from
            // arg.form into the added lines.
            arg.form["DJBH"] = ret.Item2;
            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Add)
            {
                // Only lines of type Add get the header number; Insert, New and the other names
                // with value 1 count as Add.
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        protected override void OnAfterEdit(EditEventArgs arg)
        {
            // Without an auditor, nothing is changed after the save.
            if (string.IsNullOrEmpty(arg.form.Value<string>("YSR")))
                return;
            // DJBH comes from arg.form, so a new notice uses the number OnBeforEditMaster wrote
            // there. From then on OnBeforEditMaster refuses every further save of this notice.
            string sqlm = "update YSEND set YS='1' where DJBH=@0";
            db.Sql(sqlm, arg.form.Value<string>("DJBH")).Execute();
        }

        /// <summary>
        /// 新单号生成
        /// </summary>
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            var key = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            var sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            // 1 means the number is already in use in the given table; any other result is taken
            // as free.
            int exist = db.Sql(sql, key).QuerySingle<int>();
            if (exist == 0)
                return Tuple.Create(true, key);
            return Tuple.Create(false, string.Format("单号:{0}重复", key));
        }
    }
}
