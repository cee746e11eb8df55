/*
 * Serves list, detail, save, print and delete actions for YSEND records through Web API. GET loads
 * an inline XML settings template into the request and turns it into a ParamQuery. It then adds
 * raw SQL conditions built from request flags (bill status, channel and warehouse permissions,
 * creator limits, item filters) and a sum summary, and passes the query to YSENDService for
 * paging. The other actions hand the request to a fresh YSENDService; print and delete turn a
 * positive count into success and anything else into an error, while Edit returns the service
 * result unwrapped.
 */
using System;
using System.Web.Http;
using Bralalia.Core;
using API.Web.Models;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System.Linq;

namespace API.Web.Controllers
{
    /// <summary>
    /// 商品移仓申请单 Controller
    /// </summary>
    public class YSENDApiController : ApiController
    {
        /// <summary>
        /// 获取列表
        /// </summary>
        /// <param name="request">post JSON 参数</param>
        /// <returns>PagingData&lt;YSEND&gt; :  YSEND</returns>
        public dynamic GET(RequestWrapper request)
        {
            // The template sets the default sort (newest RQ, then DJBH), the select list and
            // joins, and the filterable fields: empty values are skipped and the default
            // comparison is equality, except that djbh, zdr and bz use like and rq uses a date
            // range.
            request.LoadSettingXmlString(@"<settings defaultOrderBy='YSEND.RQ Desc,YSEND.DJBH Desc'>
                            <select>
                                 YSEND.DJBH,YSEND.RQ,YSEND.QDDM,QUDAO.QDMC,YSEND.FPLX,
                                 YSEND.DM2,YRCK.CKMC as YRCKMC,YSEND.DM1,YCCK.CKMC as YCCKMC,
                                 YSEND.BYZD1, YSEND.BYZD12, YSEND.YGDM,YUANGONG.YGMC,YSEND.DM4,FHLX.LXMC,
                                 YSEND.SL,YSEND.SL_3,YSEND.SL_1,YSEND.SL_2,YSEND.JE,YSEND.BZJE,
                                 YSEND.YS, YSEND.YSR, YSEND.YSRQ,YSEND.JZ, YSEND.JZR, YSEND.JZRQ,YSEND.JS, YSEND.JSR, YSEND.JSRQ,YSEND.SP,YSEND.SPR, YSEND.SPRQ,
                                 YSEND.ZDR, YSEND.RQ_4,YSEND.BYZD4,YSEND.RQ_3,YSEND.BZ
                            </select>
                            <from>
                                 YSEND WITH (NOLOCK)
                                 INNER JOIN QUDAO on YSEND.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as YRCK on YSEND.DM2 = YRCK.CKDM 
                                 INNER JOIN CANGKU as YCCK on YSEND.DM1 = YCCK.CKDM 
                                 LEFT JOIN YUANGONG ON YSEND.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON YSEND.DM4 = FHLX.LXDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='YSEND.djbh' cp='like'></field>
                                <field name='YSEND.rq' cp='daterange'></field>
                                <field name='YSEND.dm1' cp='equal'></field>
                                <field name='YSEND.dm2' cp='equal'></field>
                                <field name='YSEND.fplx' cp='equal'></field>
                                <field name='YSEND.ygdm' cp='equal'></field>
                                <field name='YSEND.zdr' cp='like'></field>
                                <field name='YSEND.bz' cp='like'></field>
                            </where>
                        </settings>");

            ParamQuery param = request.ToParamQuery();

            // 单据状态
            int billStatus = request["billstatus"].To<int>();
            // Only a positive status adds a condition, and CreateStatusCondition adds nothing for
            // values other than 1 to 4.
            if (billStatus > 0)
                CreateStatusCondition(param, billStatus);

            // 按所有渠道过滤
            if (!ValidateHelper.IsNull(request["allchannels"])
               && request["allchannels"] == "0")
            {
                // When allchannels is "0", only records whose QDDM is linked to the usercode in
                // USERCHANNELS are kept; a missing or different value leaves channels unfiltered.
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=YSEND.QDDM)", SqlEscape(request["usercode"])));
            }

            // 按浏览权限仓库过滤
            if (!ValidateHelper.IsNull(request["stocksbrowse"])
               && request["stocksbrowse"] == "0")
            {
                // Each AndWhere adds its own condition, so a record passes only when both the
                // target warehouse DM2 and the source warehouse DM1 are in the user's
                // UserStocksBrowse list.
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=YSEND.DM2)", SqlEscape(request["usercode"])));
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=YSEND.DM1)", SqlEscape(request["usercode"])));
            }

            // The database name from the Sys connection string qualifies the SM_USER table in the
            // cross-database subquery below.
            string connStr = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            string accountDatabaseName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connStr }["database"].ToString();

            // 只浏览自己创建的单据,且当前用户不是admin
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"])
                && request["onlyeditselfbill"] == "1"
                && !request["usercode"].ToLower().Equals("admin"))
            {
                // The admin check lowercases usercode, so "ADMIN" also counts as admin and
                // bypasses this limit to bills whose ZDR equals the username.
                param.AndWhere("", "", cp => string.Format("YSEND.ZDR='{0}'", SqlEscape(request["username"])));
            }
            // 浏览客需要权限的单据
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"])
                      || request["onlyeditselfbill"] == "0")
                    && !request["usercode"].ToLower().Equals("admin")
                    && !ValidateHelper.IsNull(request["vDefine3"])
                    && request["vDefine3"] == "0")
            {
                // Reached only when the self-bill flag is empty or "0" and vDefine3 is "0" for a
                // non-admin user: ZDR must then be one of the user names mapped to this usercode
                // through UserCoop joined to SM_USER.
                string userSql = string.Format(@"(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')",
                                                accountDatabaseName,
                                                SqlEscape(request["usercode"]));
                param.AndWhere("", "", cp => "YSEND.ZDR in " + userSql);
            }


            // The spdm filter applies only when no DJBH is given and keeps bills that have a
            // YSENDMX line with that item code.
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                string conditionSql = string.Format(@"(SELECT DJBH FROM dbo.YSENDMX WITH (NOLOCK) WHERE YSENDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + conditionSql);
            }
            // ZJF is used only when both DJBH and spdm are empty, keeping bills with a line whose
            // ShangPin row has that ZJF.
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                string conditionSql = string.Format(@"(SELECT YSENDMX.DJBH FROM dbo.YSENDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON YSENDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", SqlEscape(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + conditionSql);
            }

            // Totals SL, JE and BZJE over the filtered rows; Isnull turns the sum over no rows
            // into 0.
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");

            var model = new YSENDService();
            var rs = model.GetDynamicListWithPaging(param);

            return GenRet.Success("商品移仓申请单列表", rs);
        }

        /// <summary>
        /// Doubles single quotes so the value can sit inside a quoted SQL literal, e.g. a'b becomes
        /// a''b; null is returned as null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// Status flags are read through isnull, so null counts as 0: 1 means neither YS nor SP is
        /// set, 2 means YS is set but JZ and SP are not, 3 means JZ is set but JS and SP are not,
        /// and 4 means SP is set and JS is not.
        /// </summary>
        private void CreateStatusCondition(ParamQuery param, int billStatus)
        {
            // 未通过
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(isnull(YSEND.YS,0) = 0 and isnull(YSEND.SP,0) = 0)");
            // 已预审
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(isnull(YSEND.YS,0) = 1 and isnull(YSEND.JZ,0) = 0 and isnull(YSEND.SP,0) = 0)");
            // 已校验
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(isnull(YSEND.JZ,0) = 1 and isnull(YSEND.JS,0) = 0 and isnull(YSEND.SP,0) = 0)");
            // 已审核
            else if (billStatus == 4)
                param.AndWhere("", 0, data => "(isnull(YSEND.JS,0) = 0 and isnull(YSEND.SP,0) = 1)");
        }

        /// <summary>
        /// 获取单据详情
        /// </summary>
        /// <param name="request">post JSON 参数</param>
        /// <returns>dynamic :  YSEND 和 明细商品列表</returns>
        public dynamic GetDetails(RequestWrapper request)
        {
            var model = new YSENDService();
            // The whole request goes to the service, which returns the header together with its
            // item lines.
            var rs = model.GetDetails(request);

            return GenRet.Success("商品移仓单单据明细", rs);
        }

        /// <summary>
        /// 保存新增单据
        /// </summary>
        /// <param name="request">post JSON 参数</param>
        /// <returns>保存结果</returns>
        public dynamic Edit(dynamic request)
        {
            var model = new YSENDService();
            // The service result is returned as is, with no GenRet wrapping, unlike the other
            // actions.
            var r = model.Edit(request);

            return r;
        }

        /// <summary>
        /// 打印并保存单据
        /// </summary>
        /// <param name="request">post JSON 参数</param>
        /// <returns>打印结果</returns>
        public dynamic EditPrint(dynamic request)
        {
            var model = new YSENDService();
            var r = model.EditPrint(request);

            // A positive count from the service counts as printed; zero or a negative value gives
            // an error.
            if (0 < r)
                return GenRet.Success("打印成功", "");
            else
                return GenRet.Error("打印失败", "");
        }

        /// <summary>
         /// 删除
         /// </summary>
         /// <param name="request">post JSON 参数</param>
         /// <returns></returns>
        public dynamic EditDelete(dynamic request)
        {
            var model = new YSENDService();
            var r = model.EditDelete(request);

            // A positive count counts as deleted; zero or a negative value gives an error.
            if (0 < r)
                return GenRet.Success("删除成功", "");
            else
                return GenRet.Error("删除失败", "");
        }
    }
}
