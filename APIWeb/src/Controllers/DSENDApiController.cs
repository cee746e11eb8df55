/*
 * Serves list, detail, edit, delete and print endpoints for two kinds of channel bill, routing
 * each call by a bill type of 0 or 1 to matching code for the DSEND or DTSND tables and their
 * DSENDMX or DTSNDMX detail tables. The two list methods work the same way. Each loads an XML
 * query layout into the request, turns it into a ParamQuery, adds SQL conditions from the
 * request's flags, adds quantity and amount totals, and hands the query to the matching service
 * for paging. Detail, edit, delete and print calls go straight to the service, and the result is
 * wrapped in a GenRet success or error object.
 */
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Utils;
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using API.Web.Models;
using System.Configuration;

namespace API.Web.Controllers
{
    public class DSENDApiController : ApiController
    {
        /// <summary>
        /// Checks the seven required list parameters first and returns the first missing one as an
        /// error. billtype 0 goes to the DSEND list, and any other value goes to DTSND, so "1" and
        /// "2" both list DTSND.
        /// </summary>
        public Object Get(RequestWrapper request)
        {
            var arg = CheckArgumentForGet(request);
            if (arg.Item1 == false)
            {
                return GenRet.Error(arg.Item2, "");
            }

            int billType = request["billtype"].To(0);
            if (billType == 0)
            {
                return GetForDSEND(request);
            }
            return GetForDTSND(request);
        }
        /// <summary>
        /// Builds the DSEND list query. LoadSettingXmlString must run before ToParamQuery, because
        /// the query is built from the loaded layout. The constant 0 AS BillType is the same value
        /// Edit later reads from form.BillType to route back to DSEND. Conditions are added only
        /// after the ParamQuery exists. The order is status, then channel and warehouse visibility,
        /// then bill ownership, then detail-note, product-code and mnemonic searches.
        /// </summary>
        private Object GetForDSEND(RequestWrapper request)
        {
            const string setting = @"<settings defaultOrderBy='DSEND.RQ Desc,DSEND.DJBH Desc'>
                            <select>
                                 DSEND.DJBH,0 AS BillType,DSEND.RQ,
                                 DSEND.QDDM,QUDAO.QDMC,DSEND.DM3,DSEND.DM1,DRCK.CKMC AS DRCKMC,
                                 DSEND.BYZD7,DSEND.DM3_1,DSEND.DM2,DCCK.CKMC AS DCCKMC,
                                 DSEND.BYZD1,DSEND.BYZD5,DSEND.BYZD12,DSEND.YGDM,YUANGONG.YGMC,DSEND.DM4,FHLX.LXMC,
                                 DSEND.SL,DSEND.JE,DSEND.BZJE,DSEND.SCQK,
                                 DSEND.LL,DSEND.BYZD9,
                                 DSEND.YS,DSEND.YSR,DSEND.YSRQ,DSEND.JZ,DSEND.JS,DSEND.SP,
                                 DSEND.ZDR,DSEND.RQ_4,DSEND.BYZD4,DSEND.RQ_3,DSEND.BZ
                            </select>
                            <from>
                                 DSEND WITH (NOLOCK) 
                                 INNER JOIN QUDAO ON DSEND.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU AS DRCK ON DSEND.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU AS DCCK ON DSEND.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON DSEND.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON DSEND.DM4 = FHLX.LXDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='DSEND.djbh' cp='like'></field>
                                <field name='DSEND.rq' cp='daterange'></field>
                                <field name='DSEND.qddm' cp='equal'></field>
                                <field name='DSEND.dm1' cp='equal'></field>
                                <field name='DSEND.dm2' cp='equal'></field>
                                <field name='DSEND.ygdm' cp='equal'></field>
                                <field name='DSEND.ys' cp='equal'></field>
                                <field name='DSEND.bz' cp='like'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);
            var pq = request.ToParamQuery();

            //单据状态（1 单据状态=保存 2单据状态=已审核  3单据状态=已汇总 4单据状态=已上传
            int billStatus = request["billstatus"].To<int>();
            // Only 1 to 4 add a condition. A value of 0 or less skips the call, and a value above
            // 4 enters the method but matches no branch, so neither one filters by status.
            if (billStatus > 0) CreateStatusConditionForDSEND(pq, billStatus);

            //allchannels:0表示只显示该渠道员工能看到的渠道；1表示显示权限内渠道
            //stocksbrowse:0表示只显示该渠道员工能看到的仓库；1表示显示权限内仓库
            //onlyeditselfbill:0表示能看到其它人的单据；1表示只能看到自己录入的单据
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // An allchannels value of exactly "0" keeps only bills whose channel QDDM is
                // listed for this usercode in USERCHANNELS. Any other value adds nothing.
                pq.AndWhere("", "", (data) =>
                    string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=DSEND.QDDM)", SqlEscape(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                // Filters on DM2, the warehouse joined as DCCK. It is not DM1.
                pq.AndWhere("", "", (data) =>
                    string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=DSEND.DM2)", SqlEscape(request["usercode"])));
            }
            var connStr = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // Reads the database name from the "Sys" connection string so the subordinate query
            // below can reach SM_USER in that database. DbConnectionStringBuilder's indexer throws
            // when the key is absent, and this runs on every list request, even when the name is
            // not used.
            var baseName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connStr }["database"].ToString();
            //只允许看自己的
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // usercode is known to be non-empty here because CheckArgumentForGet rejected
                // empty values. ToLower makes the admin check ignore case, so "Admin" also skips
                // this filter. ZDR is compared with username, which the argument check does not
                // require.
                pq.AndWhere("", "", (cp) => string.Format("DSEND.ZDR='{0}'", SqlEscape(request["username"])));
            }
            //只允许看自己和下属的
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")
            {
                // The subquery lists the user names linked to this usercode through UserCoop. The
                // bills shown are those whose ZDR is one of these names. This branch is taken only
                // when onlyeditselfbill is "0", the user is not admin, and vDefine3 is exactly
                // "0".
                string condition = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", baseName, SqlEscape(request["usercode"]));
                pq.AndWhere("", "", cp => "DSEND.ZDR in " + condition);
            }

            //摘要栏模糊查询
            if (!ValidateHelper.IsNull(request["mxzy"]))
            {
                // Matches a bill when at least one of its detail rows has a BZ containing the
                // given text anywhere, because the value is wrapped in % on both sides.
                string condition = string.Format("EXISTS(SELECT TOP 1 1 FROM dbo.DSENDMX WITH (NOLOCK) WHERE DSENDMX.DJBH = DSEND.DJBH AND DSENDMX.BZ LIKE '%{0}%')", SqlEscape(request["mxzy"]));
                pq.AndWhere("", "", data => condition);
            }

            //根据商品代码查询相应单据
            if (ValidateHelper.IsNull(request["DJBH"])
                && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Product-code search is used only when no DJBH is given. It keeps bills that have
                // a detail row with that SPDM.
                var condition = string.Format("(SELECT DJBH FROM dbo.DSENDMX WITH (NOLOCK) WHERE DSENDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                pq.AndWhere("", 0, data => "DJBH in " + condition);
            }

            //根据助记符查询相应单据
            if (ValidateHelper.IsNull(request["DJBH"])
                && ValidateHelper.IsNull(request["spdm"])
                && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // Mnemonic search is used only when both DJBH and spdm are empty, so the order of
                // priority is DJBH, then spdm, then ZJF. It joins detail rows to ShangPin to find
                // the bills holding products with that ZJF.
                var condition = string.Format("(SELECT DSENDMX.DJBH FROM dbo.DSENDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON DSENDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", SqlEscape(request["ZJF"]));
                pq.AndWhere("", 0, data => "DJBH in " + condition);
            }

            // Adds totals of SL and JE to the paged result. Isnull turns an empty match into 0
            // instead of NULL.
            pq.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE");

            var dSENDService = new API.Web.Models.DSENDService();
            var ret = dSENDService.GetDynamicListWithPaging(pq);

            return GenRet.Success("渠道调拨通知单列表", ret);
        }

        /// <summary>
        /// Each status is a set of flag checks, with NULL counted as 0. For example, status 2 needs
        /// YS=1, JZ=0 and SP=0. Status 4 checks only JS=0 and SP=1, so YS and JZ are not checked
        /// for that status.
        /// </summary>
        private void CreateStatusConditionForDSEND(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(isnull(DSEND.YS,0) = 0 and isnull(DSEND.SP,0) = 0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(isnull(DSEND.YS,0) = 1 and isnull(DSEND.JZ,0) = 0 and isnull(DSEND.SP,0) = 0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(isnull(DSEND.JZ,0) = 1 and isnull(DSEND.JS,0) = 0 and isnull(DSEND.SP,0) = 0)");
            else if (billStatus == 4)
                param.AndWhere("", 0, data => "(isnull(DSEND.JS,0) = 0 and isnull(DSEND.SP,0) = 1)");
        }

        /// <summary>
        /// Works the same as GetForDSEND, but on DTSND, DTSNDMX and DTSNDService. It marks rows
        /// with the constant 1 AS BillType, so an edit sent back with that value is routed here.
        /// </summary>
        private Object GetForDTSND(RequestWrapper request)
        {
            const string setting = @"<settings defaultOrderBy='DTSND.RQ Desc,DTSND.DJBH Desc'>
                            <select>
                                 DTSND.DJBH,1 AS BillType,DTSND.RQ,
                                 DTSND.QDDM,QUDAO.QDMC,DTSND.DM3,DTSND.DM1,DRCK.CKMC AS DRCKMC,
                                 DTSND.BYZD7,DTSND.DM3_1,DTSND.DM2,DCCK.CKMC AS DCCKMC,
                                 DTSND.BYZD1,DTSND.BYZD5,DTSND.BYZD12,DTSND.YGDM,YUANGONG.YGMC,DTSND.DM4,FHLX.LXMC,
                                 DTSND.SL,DTSND.JE,DTSND.BZJE,DTSND.SCQK,
                                 DTSND.LL,DTSND.BYZD9,
                                 DTSND.YS,DTSND.YSR,DTSND.YSRQ,DTSND.JZ,DTSND.JS,DTSND.SP,
                                 DTSND.ZDR,DTSND.RQ_4,DTSND.BYZD4,DTSND.RQ_3,DTSND.BZ
                            </select>
                            <from>
                                 DTSND WITH (NOLOCK) 
                                 INNER JOIN QUDAO ON DTSND.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU AS DRCK ON DTSND.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU AS DCCK ON DTSND.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON DTSND.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON DTSND.DM4 = FHLX.LXDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='DTSND.djbh' cp='like'></field>
                                <field name='DTSND.rq' cp='daterange'></field>
                                <field name='DTSND.qddm' cp='equal'></field>
                                <field name='DTSND.dm1' cp='equal'></field>
                                <field name='DTSND.dm2' cp='equal'></field>
                                <field name='DTSND.ygdm' cp='equal'></field>
                                <field name='DTSND.ys' cp='equal'></field>
                                <field name='DTSND.bz' cp='like'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);
            var pq = request.ToParamQuery();

            //单据状态（1 单据状态=保存 2单据状态=已审核  3单据状态=已汇总 4单据状态=已上传
            int billStatus = request["billstatus"].To<int>();
            // As for DSEND, only statuses 1 to 4 add a condition.
            if (billStatus > 0) CreateStatusConditionForDTSND(pq, billStatus);

            //allchannels:0表示只显示该渠道员工能看到的渠道；1表示显示权限内渠道
            //stocksbrowse:0表示只显示该渠道员工能看到的仓库；1表示显示权限内仓库
            //onlyeditselfbill:0表示能看到其它人的单据；1表示只能看到自己录入的单据
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                pq.AndWhere("", "", (data) =>
                    string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=DTSND.QDDM)", SqlEscape(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                pq.AndWhere("", "", (data) =>
                    string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=DTSND.DM2)", SqlEscape(request["usercode"])));
            }
            var connStr = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // This lookup also runs on every DTSND list request and needs a database key in the
            // "Sys" connection string.
            var baseName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connStr }["database"].ToString();
            //只允许看自己的
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // The admin check ignores case here as well. username is not part of the
                // required-argument check.
                pq.AndWhere("", "", (cp) => string.Format("DTSND.ZDR='{0}'", SqlEscape(request["username"])));
            }
            //只允许看自己和下属的
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")
            {
                // Limits ZDR to the user names linked to this usercode in UserCoop, read from
                // SM_USER in the configured database.
                string condition = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", baseName, SqlEscape(request["usercode"]));
                pq.AndWhere("", "", cp => "DTSND.ZDR in " + condition);
            }

            //摘要栏模糊查询
            if (!ValidateHelper.IsNull(request["mxzy"]))
            {
                string condition = string.Format("EXISTS(SELECT TOP 1 1 FROM dbo.DTSNDMX WITH (NOLOCK) WHERE DTSNDMX.DJBH = DTSND.DJBH AND DTSNDMX.BZ LIKE '%{0}%')", SqlEscape(request["mxzy"]));
                pq.AndWhere("", "", data => condition);
            }

            //根据商品代码查询相应单据
            if (ValidateHelper.IsNull(request["DJBH"])
                && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Used only when no DJBH is given. Mnemonic search below is used only if spdm is
                // also empty.
                var condition = string.Format("(SELECT DJBH FROM dbo.DTSNDMX WITH (NOLOCK) WHERE DTSNDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                pq.AndWhere("", 0, data => "DJBH in " + condition);
            }

            //根据助记符查询相应单据
            if (ValidateHelper.IsNull(request["DJBH"])
                && ValidateHelper.IsNull(request["spdm"])
                && !ValidateHelper.IsNull(request["ZJF"]))
            {
                var condition = string.Format("(SELECT DTSNDMX.DJBH FROM dbo.DTSNDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON DTSNDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", SqlEscape(request["ZJF"]));
                pq.AndWhere("", 0, data => "DJBH in " + condition);
            }

            // Isnull makes both totals 0 when no rows match.
            pq.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE");

            var dTSNDService = new API.Web.Models.DTSNDService();
            var ret = dTSNDService.GetDynamicListWithPaging(pq);

            return GenRet.Success("渠道退货通知单列表", ret);
        }

        /// <summary>
        /// The same four status rules as for DSEND, applied to DTSND columns. Values outside 1 to 4
        /// add nothing.
        /// </summary>
        private void CreateStatusConditionForDTSND(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(isnull(DTSND.YS,0) = 0 and isnull(DTSND.SP,0) = 0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(isnull(DTSND.YS,0) = 1 and isnull(DTSND.JZ,0) = 0 and isnull(DTSND.SP,0) = 0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(isnull(DTSND.JZ,0) = 1 and isnull(DTSND.JS,0) = 0 and isnull(DTSND.SP,0) = 0)");
            else if (billStatus == 4)
                param.AndWhere("", 0, data => "(isnull(DTSND.JS,0) = 0 and isnull(DTSND.SP,0) = 1)");
        }

        /// <summary>
        /// Does no argument check before routing. billtype 0 reads DSEND details, and anything else
        /// reads DTSND details.
        /// </summary>
        public Object GetDetails(RequestWrapper request)
        {
            int billType = request["billtype"].To(0);
            if (billType == 0)
            {
                return GetDetailsForDSEND(request);
            }
            return GetDetailsForDTSND(request);
        }

        private Object GetDetailsForDSEND(RequestWrapper request)
        {
            var ret = new API.Web.Models.DSENDService().GetDetails(request);
            return GenRet.Success("渠道调拨通知单单据明细", ret);
        }

        private Object GetDetailsForDTSND(RequestWrapper request)
        {
            var ret = new API.Web.Models.DTSNDService().GetDetails(request);
            return GenRet.Success("渠道退货通知单单据明细", ret);
        }

        /// <summary>
        /// Unlike the other endpoints, this routes on BillType inside the nested "form" object, not
        /// on a top-level billtype. The body must be a JObject that has a form property, or the
        /// cast or the lookup dereferences null.
        /// </summary>
        public Object Edit(dynamic request)
        {
            JObject jobj = request as JObject;
            int billType = jobj["form"].Value<int>("BillType");
            if (billType == 0)
            {
                return EditForDSEND(request);
            }
            return EditForDTSND(request);
        }

        private Object EditForDSEND(dynamic request)
        {
            var dSENDService = new API.Web.Models.DSENDService();
            return dSENDService.Edit(request);
        }
        private Object EditForDTSND(dynamic request)
        {
            var dTSNDService = new API.Web.Models.DTSNDService();
            return dTSNDService.Edit(request);
        }

        /// <summary>
        /// djbh is checked before billtype is read. A body without djbh is rejected, whatever its
        /// type.
        /// </summary>
        public Object EditDelete(dynamic request)
        {
            var ret = CheckArgumentForEditDelete(request);
            if (!ret.Item1)
            {
                return GenRet.Error(ret.Item2, "");
            }

            JObject jobj = request as JObject;
            int billType = jobj.Value<int>("billtype");
            if (billType == 0)
            {
                return EditDeleteForDSEND(request);
            }
            return EditDeleteForDTSND(request);
        }

        private Object EditDeleteForDSEND(dynamic request)
        {
            var dSENDService = new API.Web.Models.DSENDService();
            var ret = dSENDService.EditDelete(request);
            // The service result is treated as a count of affected rows. Zero or less means the
            // delete failed.
            if (ret > 0) return GenRet.Success("删除成功", "");
            else return GenRet.Error("删除失败", "");
        }

        private Object EditDeleteForDTSND(dynamic request)
        {
            var dTSNDService = new API.Web.Models.DTSNDService();
            var ret = dTSNDService.EditDelete(request);
            if (ret > 0) return GenRet.Success("删除成功", "");
            else return GenRet.Error("删除失败", "");
        }

        /// <summary>
        /// Has no argument check, unlike EditDelete. It routes on the top-level billtype.
        /// </summary>
        public Object EditPrint(dynamic request)
        {
            JObject jobj = request as JObject;
            int billType = jobj.Value<int>("billtype");
            if (billType == 0)
            {
                return EditPrintForDSEND(request);
            }
            return EditPrintForDTSND(request);
        }

        private Object EditPrintForDSEND(dynamic request)
        {
            var dSENDService = new API.Web.Models.DSENDService();
            var ret = dSENDService.EditPrint(request);
            // As with delete, a positive count from the service means success and anything else
            // means failure.
            if (ret > 0) return GenRet.Success("打印成功", "");
            else return GenRet.Error("打印失败", "");
        }

        private Object EditPrintForDTSND(dynamic request)
        {
            var dTSNDService = new API.Web.Models.DTSNDService();
            var ret = dTSNDService.EditPrint(request);
            if (ret > 0) return GenRet.Success("打印成功", "");
            else return GenRet.Error("打印失败", "");
        }

        /// <summary>
        /// Item1 tells whether all the parameters are present, and Item2 holds the message for the
        /// first one missing. The checks go in a fixed order, so with both rq and usercode absent,
        /// only rq is reported. A value "0" counts as present, so "0" flags pass this check and
        /// then drive the filters in the list methods.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            string rq = request["rq"];
            string billtype = request["billtype"];
            string billstatus = request["billstatus"];
            string allchannels = request["allchannels"];
            string stocksbrowse = request["stocksbrowse"];
            string onlyeditselfbill = request["onlyeditselfbill"];
            string usercode = request["usercode"];

            if (string.IsNullOrEmpty(rq)) return Tuple.Create(false, "对不起,缺少参数rq");
            if (string.IsNullOrEmpty(billtype)) return Tuple.Create(false, "对不起,缺少参数biltype");
            if (string.IsNullOrEmpty(billstatus)) return Tuple.Create(false, "对不起,缺少参数billstatus");
            if (string.IsNullOrEmpty(allchannels)) return Tuple.Create(false, "对不起,缺少参数allchannels");
            if (string.IsNullOrEmpty(stocksbrowse)) return Tuple.Create(false, "对不起,缺少参数stocksbrowse");
            if (string.IsNullOrEmpty(onlyeditselfbill)) return Tuple.Create(false, "对不起,缺少参数onlyeditselfbill");
            if (string.IsNullOrEmpty(usercode)) return Tuple.Create(false, "对不起,缺少参数usercode");
            return Tuple.Create(true, "");
        }

        private Tuple<bool, string> CheckArgumentForEditDelete(Object request)
        {
            // A body that is not a JObject makes jobj null, and the Value call then dereferences
            // it.
            JObject jobj = request as JObject;
            string djbh = jobj.Value<string>("djbh");
            if (string.IsNullOrEmpty(djbh)) return Tuple.Create(false, "对不起,缺少参数djbh");
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Replaces each single quote with two, which is how a quote is written inside a SQL string
        /// literal. For example, O'Neil becomes O''Neil. Null comes back as null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
