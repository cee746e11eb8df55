/*
 * Serves the transfer request screens. GetDetails reads a request's lines with product and spec
 * names and passes them, with the source warehouse code, to SPYCDService for grouping. EditDelete
 * and EditPrint change rows directly, and Edit saves the header and lines through the base class.
 * During a save, OnBeforEditMaster refuses a request already approved in the database and gives a
 * new request a number from the coding rule. OnBeforEditDetail then copies that number into each
 * added line.
 */
namespace API.Web.Models
{
    using Bralalia.Core;
    using Bralalia.Utils;
    using Newtonsoft.Json.Linq;
    using System;

    /// <summary>
    /// Service for warehouse transfer requests (YCJRD header, YCJRDMX lines): detail view, save,
    /// delete, print counting, and requests built from counter tickets.
    /// </summary>
    public class YCJRDService : ServiceBase<YCJRD>
    {
        /// <summary>
        /// Returns one OrderFirst per product of request "djbh", with its lines nested in Details;
        /// AvailableSL is the stock of the warehouse the goods leave (DM1).
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            // SL_3N subtracts SL_3 from SL, and SL_1N and SL_2N also subtract SL_1 or SL_2, with
            // NULL read as 0. For example, SL 10, SL_3 2 and SL_1 3 give SL_3N 8 and SL_1N 5. The
            // inner joins leave out any line whose product or spec code has no row.
            string sql = @"select YCJRDMX.DJBH, YCJRDMX.MXBH, Isnull(YCJRDMX.HH,0) as HH,YCJRDMX.SPDM, SHANGPIN.SPMC as SPMC, SHANGPIN.ZJF as ZJF, SHANGPIN.SPBM as SPBM,
                        YCJRDMX.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, YCJRDMX.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,GuiGe2.GGWZ2,
                        YCJRDMX.CKJ, YCJRDMX.ZK, YCJRDMX.DJ, 
                        SL-isnull(SL_3, 0) as SL_3N, YCJRDMX.SL, YCJRDMX.SL_3, YCJRDMX.SL_1, SL-isnull(SL_3, 0)-isnull(SL_1, 0) as SL_1N, YCJRDMX.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N, 
                        YCJRDMX.JE,YCJRDMX.BZJE,
                        YCJRDMX.BZ from YCJRDMX WITH (NOLOCK)
                        INNER JOIN SHANGPIN ON YCJRDMX.SPDM = SHANGPIN.SPDM 
                        INNER JOIN dbo.GuiGe1 ON YCJRDMX.GG1DM = dbo.GuiGe1.GGDM 
                        INNER JOIN dbo.GuiGe2 ON YCJRDMX.GG2DM = dbo.GuiGe2.GGDM 
                        WHERE YCJRDMX.DJBH = @0 
                        Order By YCJRDMX.HH,YCJRDMX.SPDM,YCJRDMX.GG1DM,YCJRDMX.GG2DM";
            string ckdm = db.Sql("SELECT DM1 FROM YCJRD WITH (NOLOCK) WHERE DJBH = @0", request["djbh"]).QuerySingle<string>();
            return SPYCDService.GetDetailsOfGoods(db, sql, request["djbh"], ckdm);
        }

        /// <summary>
        /// 删除单据
        /// </summary>
        public int EditDelete(JObject data)
        {
            int lDelCount = 0;
            Logger("商品移仓申请单删除", () =>
            {
                string djbh = data.Value<string>("djbh");
                // The lines and the header are removed in one batch keyed by the same number.
                string sql = @"delete from YCJRDMX where djbh=@0;delete from YCJRD where djbh=@0";
                lDelCount = db.Sql(sql, djbh).Execute();
            });
            return lDelCount;
        }

        /// <summary>
        /// 打印操作: the sent count is added to the print counter BYZD9.
        /// </summary>
        public int EditPrint(JObject data)
        {
            int result = 0;
            Logger("商品移仓申请单打印", () =>
            {
                string djbh = data.Value<string>("djbh");
                int printCount = data.Value<int>("count");
                // The count is added, not set: BYZD9 2 and count 1 give 3. In SQL a NULL BYZD9
                // stays NULL after the addition.
                string sql = @"update YCJRD set BYZD9 = BYZD9 + @0 where DJBH = @1";
                result = db.Sql(sql, printCount, djbh).Execute();
            });
            return result;
        }

        /// <summary>
        /// 商品移仓申请单保存
        /// </summary>
        public object Edit(JObject data)
        {
            string xmlMain = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>YCJRD</table>
                              <where>
                                     <field name='DJBH' cp='equal'></field>
                              </where>
                              <columns ignore='BillType'></columns>
                         </settings>";

            // Lines are matched by DJBH and MXBH. For a missing or non-numeric MXBH, numberequal
            // writes "MXBH = NULL", which matches no stored row. The ignored names are the columns
            // GetDetails reads from SHANGPIN, GuiGe1 and GuiGe2 rather than from YCJRDMX.
            string xmlDetail = @"<settings>
                              <select>
                                    top 1 1
                              </select>
                              <table>YCJRDMX</table>
                              <where>
                                    <field name='DJBH' cp='equal'></field>
                                    <field name='MXBH' cp='numberequal'></field>
                              </where>
                              <columns ignore='ZJF,SPBM,SPMC,GG1MC,GG2MC'></columns>
                         </settings>";

            var request1 = RequestWrapper.Instance().LoadSettingXmlString(xmlMain);
            var request2 = RequestWrapper.Instance().LoadSettingXmlString(xmlDetail);
            // The return value of base.Edit is not used. The outcome reaches the caller through
            // Msg, whose code stays "success" unless a hook or the base sets an error.
            base.Edit(request1, request2, data);

            return GenRet.Msg(Msg, new { DJBH = data["form"].Value<string>("DJBH") });
        }

        /// <summary>
        /// 根据代客柜台单生成商品移仓申请单 (lines and totals as SPYCDService builds them).
        /// </summary>
        public object EditAutoCreate(JObject request, object details)
        {
            // Passes this service's Edit as a delegate, so anything EditFromTickets saves through
            // it runs the hooks below.
            return SPYCDService.EditFromTickets(db, request, details, Edit);
        }

        protected override bool OnBeforEditMaster(EditEventArgs arg)
        {
            // JZ equal to 1 marks the request as approved, stamped at save time.
            int iJZ = arg.form.Value<int>("JZ");
            if (iJZ == 1)
            {
                arg.form["JZRQ"] = GDateTime.GetDate();
            }

            //验证单据，防止重复操作
            string sql = "select count(1) from YCJRD where DJBH = @0 and Isnull(JZ,'0')='1'";
            // The check reads the stored row, not the form, and a NULL JZ counts as not approved.
            // Once a save has stored JZ 1, every later save of that number is refused, even one
            // that would clear JZ.
            if (db.Sql(sql, arg.form.Value<string>("DJBH")).QuerySingle<int>() > 0)
            {
                Msg.Set(MsgType.Error, "对不起,该单据已审核不能重复操作");
                return false;
            }
            if (!arg.formIsNew) return true;

            // No caller names these ids: 81002001 is the request's function (its approval right is 8100200104),
            // list 009 and module 810 as for DKGZT (81006006) in the same module.
            var checkResult = GetNewKey("009", "810", "81002001", "YCJRD");
            if (!checkResult.Item1)
            {
                Msg.Set(MsgType.Error, checkResult.Item2);
                return false;
            }
            // This is set before the base hook so that OnBeforEditDetail, which reads arg.form,
            // copies this number into each added line.
            arg.form["DJBH"] = checkResult.Item2;
            return base.OnBeforEditMaster(arg);
        }

        protected override bool OnBeforEditDetail(EditEventArgs arg)
        {
            if (arg.type == OptType.Add)
            {
                // Only added lines get the header number; updated or deleted lines keep the DJBH
                // they carry.
                arg.row["DJBH"] = arg.form.Value<string>("DJBH");
            }
            return base.OnBeforEditDetail(arg);
        }

        /// <summary>  
        /// 获取新单号  
        /// </summary>  
        private Tuple<bool, string> GetNewKey(string listID, string moduleID, string funcID, string tableName)
        {
            // With flag true the rule's counter moves on and is committed before the check below.
            // A number found already in use is therefore not drawn again, and the next save gets
            // the following one.
            string newkey = new BillCodingRuleService().GetNewKey(listID, moduleID, funcID, true);
            string sql = string.Format("select top 1 1 from {0} where DJBH = @0", tableName);
            // "top 1 1" yields 1 when the number is already used in the table; any other result is
            // treated as free.
            int flag = db.Sql(sql, newkey).QuerySingle<int>();
            if (flag == 0) return Tuple.Create(true, newkey);
            return Tuple.Create(false, string.Format("单号:{0}重复", newkey));
        }
    }
}
