/*
 * Handles list, detail, edit, update, delete, print and EditJS requests for two parallel bill
 * kinds, stored in the JSEND and JTSND tables. Each public action reads a billtype value and sends
 * the request to the JSEND variant when it is 0 and to the JTSND variant for any other value. The
 * two list actions build their query here, from an XML settings string plus extra SQL WHERE
 * fragments taken from request flags. Every other action hands the request to a new JSENDService
 * or JTSNDService instance and usually wraps the result with GenRet. Get, EditDelete, EditPrint
 * and EditJS run an argument check before dispatching, and the controller keeps no state between
 * calls.
 */
using Bralalia.Core;
using Bralalia.Utils;
using API.Web.Models;
using System;
using System.Linq;
using System.Net.Http;
using System.Web.Http;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using System.Configuration;

namespace API.Web.Controllers
{
    /// <summary>
    /// 商品进货通知单
    /// </summary>
    public class JSENDApiController : ApiController
    {
        /// <summary>
        /// 查询商品进货通知单列表
        /// 请求示例：api/jsend?rq=2018-11-01~2018-11-10&billtype=0&billstatus=1&allchannels=1&stocksbrowse=1&usercode=admin
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [ActionName("")]
        public dynamic Get(RequestWrapper request)
        {
            // CheckArgumentForGet tests only that rq, billtype, billstatus, allchannels,
            // stocksbrowse and usercode are present and non-empty. It reports the first missing
            // one in that order. The list builders later call ToLower on usercode without a null
            // check, so they depend on this check having passed.
            var result = CheckArgumentForGet(request);
            if (!result.Item1)
                return GenRet.Error(result.Item2);
            // A billtype of 0 selects the JSEND list, and every other integer, positive or
            // negative, goes to the JTSND list. For example, billtype=1 and billtype=7 give the
            // same query.
            int billType = GConvert.To<int>(request["billtype"], 0);
            if (billType == 0)
                return GetJSEND(request);
            return GetJTSND(request);
        }

        /// <summary>
        /// 进货通知单列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetJSEND(RequestWrapper request)
        {
            // LoadSettingXmlString and ToParamQuery turn this XML into the list query: the select
            // columns, the joined lookup tables and the request fields that become WHERE filters.
            // The inner joins drop any bill whose QDDM, DM2, DM1, DM4 or FPLX has no matching
            // lookup row. YUANGONG is the only left join, so a bill with no matching YGDM still
            // appears, with a null YGMC.
            string commandText = @"<settings defaultOrderBy='JSEND.RQ Desc,JSEND.DJBH Desc'>
                            <select>
                                 JSEND.DJBH, 0 AS BillType, JSEND.RQ, JSEND.QDDM,QUDAO.QDMC,
                                 JSEND.DM1,GONGHUOSHANG.GHSMC as GHSMC,JSEND.DM2,CANGKU.CKMC as CKMC,
                                 JSEND.BYZD1, JSEND.BYZD5, JSEND.BYZD12, JSEND.YGDM,YUANGONG.YGMC,JSEND.DM4,RKLX.LXMC,JSEND.FPLX,FPLX.FPMC,
                                 isnull(JSEND.YXRQ,'') AS YXRQ,
                                 JSEND.SL,JSEND.JE,JSEND.BZJE,
                                 JSEND.LL,JSEND.JE_2,JSEND.JE_3,
                                 JSEND.YS, JSEND.YSR, JSEND.YSRQ,JSEND.JZ, JSEND.JZR, JSEND.JZRQ,JSEND.JS, JSEND.JSR, JSEND.JSRQ,JSEND.SP,JSEND.SPR, JSEND.SPRQ,
                                 JSEND.PrintCount,
                                 JSEND.ZDR, JSEND.RQ_4,JSEND.BYZD4,JSEND.RQ_3,JSEND.BZ
                            </select>
                            <from>
                                 JSEND WITH (NOLOCK)
                                 INNER JOIN QUDAO on JSEND.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU on JSEND.DM2 = CANGKU.CKDM 
                                 INNER JOIN GONGHUOSHANG on JSEND.DM1 = GONGHUOSHANG.GHSDM 
                                 LEFT JOIN YUANGONG ON JSEND.YGDM = YUANGONG.YGDM 
                                 INNER JOIN RKLX ON JSEND.DM4 = RKLX.LXDM 
                                 INNER JOIN FPLX ON JSEND.FPLX = FPLX.FPDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='JSEND.djbh' cp='like'></field>
                                <field name='JSEND.rq' cp='daterange'></field>
                                <field name='JSEND.dm2' cp='equal'></field>
                                <field name='JSEND.dm1' cp='equal'></field>
                                <field name='JSEND.ygdm' cp='equal'></field>
                                <field name='JSEND.zdr' cp='like'></field>
                                <field name='JSEND.bz' cp='like'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(commandText);

            ParamQuery param = request.ToParamQuery();
            // billstatus must be present, but only the values 1 to 4 add a status filter. A value
            // of 0 or anything above 4 leaves bills of every status in the list.
            int billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0)
                CreateStatusConditionForJSEND(param, billStatus);

            // Only an allchannels value of exactly "0" limits the list to bills whose QDDM is
            // linked to the caller's usercode in USERCHANNELS. "1" or any other text applies no
            // channel limit.
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // The usercode goes into a quoted SQL literal, so EscapeSql doubles its single
                // quotes first; a code ab'c is written as ab''c.
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=JSEND.QDDM)", EscapeSql(request["usercode"])));
            }
            // Only a stocksbrowse value of exactly "0" keeps bills whose warehouse code DM2
            // appears in UserStocksBrowse for the caller's usercode. Any other value applies no
            // warehouse limit.
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=JSEND.DM2)", EscapeSql(request["usercode"])));
            }

            // The database name comes from the Sys connection string so that the coop subquery
            // below can reach SM_USER across databases as [name].dbo.SM_USER. This runs on every
            // list request, whichever branch follows. The DbConnectionStringBuilder indexer throws
            // when the connection string has no database key.
            string strCON = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            string dbStr = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = strCON }["database"].ToString();
            // With onlyeditselfbill "1" and a usercode other than admin, only bills whose ZDR
            // equals the request's username remain. The admin test lowercases usercode first, so
            // ADMIN and Admin are exempt too. username is not checked; when it is absent,
            // EscapeSql returns null and string.Format writes it as an empty string, giving
            // ZDR=''.
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                param.AndWhere("", "", cp => string.Format("JSEND.ZDR='{0}'", EscapeSql(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")
            {
                //过滤出用户配置中协管的用户,且只能操作自己或协管的营业员编制的单据.
                string where = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", dbStr, EscapeSql(request["usercode"]));
                // This branch needs onlyeditselfbill missing or "0", a non-admin caller and
                // vDefine3 exactly "0". It then keeps bills whose ZDR is one of the vUserName
                // values that UserCoop links, through USDM and vUserCode, to the caller's VUSCode.
                // An onlyeditselfbill value such as "2", or an admin caller, adds no ZDR filter at
                // all.
                param.AndWhere("", "", cp => "JSEND.ZDR in " + where);
            }
            
            // The product filters apply only when no DJBH is given. A spdm keeps bills that have a
            // JSENDMX line with that SPDM. ZJF is used only when spdm is also empty, so spdm=A
            // with ZJF=B filters by A alone.
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                string queryWhereMX = string.Format("(SELECT DJBH FROM dbo.JSENDMX WITH (NOLOCK) WHERE JSENDMX.SPDM = '{0}')", EscapeSql(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + queryWhereMX);
            }
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // ZJF is matched on the ShangPin row joined to each detail line, so one matching
                // line is enough to keep the whole bill.
                string queryWhereMX = string.Format("(SELECT JSENDMX.DJBH FROM dbo.JSENDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON JSENDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", EscapeSql(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + queryWhereMX);
            }

            // The summary sums SL, JE and BZJE. SUM over zero rows yields NULL, and Isnull turns
            // it into 0, so an empty list reports totals of 0 rather than null.
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");
            JSENDService service = new JSENDService();
            dynamic data1 = service.GetDynamicListWithPaging(param);
            // The service's paged result is passed unchanged as the data of the success response.
            return GenRet.Success("商品进货通知单列表", data1);
        }

        /// <summary>
        /// 创建状态条件,进货申请单/进货文本审批
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billStatus"></param>
        private void CreateStatusConditionForJSEND(ParamQuery param, int billStatus)
        {
            // Each status is a fixed pattern of flag columns, read through isnull(...,0) so that a
            // NULL flag counts as 0. Statuses 1 to 3 also need SP to be 0, while status 4 needs
            // SP=1 and JS=0. For example, a bill with YS=1, JZ=NULL and SP=NULL matches status 2
            // but not 1 or 3.
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(isnull(JSEND.YS,0) = 0 and isnull(JSEND.SP,0) = 0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(isnull(JSEND.YS,0) = 1 and isnull(JSEND.JZ,0) = 0 and isnull(JSEND.SP,0) = 0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(isnull(JSEND.JZ,0) = 1 and isnull(JSEND.JS,0) = 0 and isnull(JSEND.SP,0) = 0)");
            else if (billStatus == 4)
                param.AndWhere("", 0, data => "(isnull(JSEND.JS,0) = 0 and isnull(JSEND.SP,0) = 1)");
        }

        /// <summary>
        /// 批发通知单列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetJTSND(RequestWrapper request)
        {
            // The query has the same shape as the JSEND list, over JTSND and the same lookup
            // tables. BillType is the constant 1 here, so each row reports 1 even when another
            // non-zero billtype routed the request to this method.
            string commandText = @"<settings defaultOrderBy='JTSND.RQ Desc,JTSND.DJBH Desc'>
                            <select>
                                 JTSND.DJBH, 1 AS BillType, JTSND.RQ, JTSND.QDDM,QUDAO.QDMC,
                                 JTSND.DM1,GONGHUOSHANG.GHSMC as GHSMC,JTSND.DM2,CANGKU.CKMC as CKMC,
                                 JTSND.BYZD1, JTSND.BYZD5, JTSND.BYZD12, JTSND.YGDM,YUANGONG.YGMC,JTSND.DM4,RKLX.LXMC,JTSND.FPLX,FPLX.FPMC,
                                 isnull(JTSND.YXRQ,'') AS YXRQ,
                                 JTSND.SL,JTSND.JE,JTSND.BZJE,
                                 JTSND.LL,JTSND.JE_2,JTSND.JE_3,
                                 JTSND.YS, JTSND.YSR, JTSND.YSRQ,JTSND.JZ, JTSND.JZR, JTSND.JZRQ,JTSND.JS, JTSND.JSR, JTSND.JSRQ,JTSND.SP,JTSND.SPR, JTSND.SPRQ,
                                 JTSND.PrintCount,
                                 JTSND.ZDR, JTSND.RQ_4,JTSND.BYZD4,JTSND.RQ_3,JTSND.BZ
                            </select>
                            <from>
                                 JTSND WITH (NOLOCK)
                                 INNER JOIN QUDAO on JTSND.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU on JTSND.DM2 = CANGKU.CKDM 
                                 INNER JOIN GONGHUOSHANG on JTSND.DM1 = GONGHUOSHANG.GHSDM 
                                 LEFT JOIN YUANGONG ON JTSND.YGDM = YUANGONG.YGDM 
                                 INNER JOIN RKLX ON JTSND.DM4 = RKLX.LXDM 
                                 INNER JOIN FPLX ON JTSND.FPLX = FPLX.FPDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='JTSND.djbh' cp='like'></field>
                                <field name='JTSND.rq' cp='daterange'></field>
                                <field name='JTSND.dm2' cp='equal'></field>
                                <field name='JTSND.dm1' cp='equal'></field>
                                <field name='JTSND.ygdm' cp='equal'></field>
                                <field name='JTSND.zdr' cp='like'></field>
                                <field name='JTSND.bz' cp='like'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(commandText);

            ParamQuery param = request.ToParamQuery();
            int billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0)
                CreateStatusConditionForJTSND(param, billStatus);

            // The channel, warehouse, maker and product filters below repeat GetJSEND's rules,
            // using JTSND, JTSNDMX and JTSND.DM2 in place of the JSEND names. A change to these
            // rules has to be made in both methods to keep the two lists consistent.
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=JTSND.QDDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=JTSND.DM2)", EscapeSql(request["usercode"])));
            }

            string strCON = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            string dbStr = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = strCON }["database"].ToString();
            // The same admin exemption and username match as in the JSEND list, applied to
            // JTSND.ZDR.
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                param.AndWhere("", "", cp => string.Format("JTSND.ZDR='{0}'", EscapeSql(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")
            {
                //过滤出用户配置中协管的用户,且只能操作自己或协管的营业员编制的单据.
                string where = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", dbStr, EscapeSql(request["usercode"]));
                param.AndWhere("", "", cp => "JTSND.ZDR in " + where);
            }

            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Here too spdm takes precedence over ZJF, and both are ignored when DJBH is set;
                // the subqueries read the JTSNDMX lines.
                string queryWhereMX = string.Format("(SELECT DJBH FROM dbo.JTSNDMX WITH (NOLOCK) WHERE JTSNDMX.SPDM = '{0}')", EscapeSql(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + queryWhereMX);
            }
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                string queryWhereMX = string.Format("(SELECT JTSNDMX.DJBH FROM dbo.JTSNDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON JTSNDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", EscapeSql(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + queryWhereMX);
            }

            // The totals are NULL-safe in the same way as in the JSEND list, so an empty list sums
            // to 0.
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");
            JTSNDService service = new JTSNDService();
            dynamic data1 = service.GetDynamicListWithPaging(param);
            return GenRet.Success("商品退货通知单列表", data1);
        }

        /// <summary>
        /// 创建状态条件,批发
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billStatus"></param>
        private void CreateStatusConditionForJTSND(ParamQuery param, int billStatus)
        {
            // Uses the same four flag patterns as CreateStatusConditionForJSEND, applied to the
            // JTSND columns. Values outside 1 to 4 likewise add nothing.
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(isnull(JTSND.YS,0) = 0 and isnull(JTSND.SP,0) = 0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(isnull(JTSND.YS,0) = 1 and isnull(JTSND.JZ,0) = 0 and isnull(JTSND.SP,0) = 0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(isnull(JTSND.JZ,0) = 1 and isnull(JTSND.JS,0) = 0 and isnull(JTSND.SP,0) = 0)");
            else if (billStatus == 4)
                param.AndWhere("", 0, data => "(isnull(JTSND.JS,0) = 0 and isnull(JTSND.SP,0) = 1)");
        }

        /// <summary>
        /// 查询综合进货或批发单据明细列表.
        /// 请求示例：api/JSEND/0001?billtype=?
        /// </summary>
        [ActionName("0001")]
        public dynamic GetDetails(RequestWrapper request)
        {
            // No argument check runs here. The service is chosen only by whether billtype converts
            // to 0.
            int billType = GConvert.To<int>(request["billtype"], 0);
            if (billType == 0)
                return GetDetailsForJSEND(request);
            return GetDetailsForJTSND(request);
        }

        /// <summary>
        /// 查询进货通知单单据明细列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsForJSEND(RequestWrapper request)
        {
            JSENDService service = new JSENDService();
            // The whole request goes to the service, which reads the keys it needs; the controller
            // only wraps the result.
            dynamic data = service.GetDetails(request);
            return GenRet.Success("商品进货通知单单据明细", data);
        }

        /// <summary>
        /// 查询批发通知单单据明细列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsForJTSND(RequestWrapper request)
        {
            JTSNDService service = new JTSNDService();
            dynamic data = service.GetDetails(request);
            return GenRet.Success("商品退货通知单单据明细", data);
        }

        /// <summary>
        /// 查询综合进货或批发单据简单表单列表.
        /// 请求示例：api/JSEND/1001?billtype=?
        /// </summary>
        [HttpPost]
        [ActionName("1001")]
        public dynamic Edit(dynamic request)
        {
            JObject data = request as JObject;
            // The bill type comes from the BillType property of the body's form object, not from
            // the top-level billtype used by EditDelete, EditPrint and EditJS. The body must
            // therefore be a JSON object with form.BillType.
            int billType = data["form"].Value<int>("BillType");
            if (billType == 0)
                return EditForJSEND(request);
            return EditForJTSND(request);
        }

        /// <summary>
        /// 查询进货通知单单据简单表单列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditForJSEND(dynamic request)
        {
            JSENDService service = new JSENDService();
            // The service result is returned as is, without a GenRet wrapper, so the response
            // shape is whatever the service produces.
            dynamic data = service.Edit(request);
            return data;
        }

        /// <summary>
        /// 查询批发通知单单据简单表单列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditForJTSND(dynamic request)
        {
            JTSNDService service = new JTSNDService();
            dynamic data = service.Edit(request);
            return data;
        }

        /// <summary>
        /// 综合进货或批发单据操作.
        /// 请求示例：api/JSEND/1002?billtype=?
        /// </summary>
        [HttpPost]
        [ActionName("1002")]
        public dynamic Update(dynamic request)
        {
            JObject data = request as JObject;
            // Like Edit, Update picks the bill kind from form.BillType: 0 means JSEND and any
            // other value means JTSND.
            int billType = data["form"].Value<int>("BillType");
            if (billType == 0)
                return UpadateForJSEND(request);
            return UpdateForJTSND(request);
        }

        /// <summary>
        /// 进货通知单单据确认
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic UpadateForJSEND(dynamic request)
        {
            JSENDService service = new JSENDService();
            dynamic data = service.Update(request);
            // Success needs an int result above 0. The is-check runs first and short-circuits, so
            // a non-int result such as null or a long is reported as failure and the dynamic
            // comparison never runs.
            if (data is int && data > 0)
                return GenRet.Success("记账成功");
            return GenRet.Error("记账失败");
        }

        /// <summary>
        /// 批发通知单单据确认
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic UpdateForJTSND(dynamic request)
        {
            JTSNDService service = new JTSNDService();
            dynamic data = service.Update(request);
            // Uses the same int-and-positive rule as the JSEND update.
            if (data is int && data > 0)
                return GenRet.Success("记账成功");
            return GenRet.Error("记账失败");
        }

        /// <summary>
        /// 综合进货或批发单据不审核直接删除.
        /// 请求示例：api/JSEND/1003?billtype=?
        /// </summary>
        [HttpPost]
        [ActionName("1003")]
        public dynamic EditDelete(dynamic request)
        {
            // djbh and billtype must both be present at the top level of the body, and billtype is
            // then read from that same top-level key.
            var result = CheckArgumentForEditDelete(request);
            if (!result.Item1)
                return GenRet.Error(result.Item2);
            Newtonsoft.Json.Linq.JObject data = request as Newtonsoft.Json.Linq.JObject;
            // Value<int> converts the token, so a JSON number 0 and the string "0" both select
            // JSEND.
            int billType = data.Value<int>("billtype");
            if (billType == 0)
                return EditDeleteForJSEND(request);
            return EditDeleteForJTSND(request);
        }

        /// <summary>
        /// 进货通知单单据不审核直接删除
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditDeleteForJSEND(dynamic request)
        {
            dynamic data = new JSENDService().EditDelete(request);
            // The service result is compared with 0 at run time. A positive value reports success,
            // and zero or less reports failure.
            if (data > 0)
                return GenRet.Success("删除成功");
            return GenRet.Error("删除失败");
        }

        /// <summary>
        /// 批发通知单单据不审核直接删除
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditDeleteForJTSND(dynamic request)
        {
            dynamic data = new JTSNDService().EditDelete(request);
            // Uses the same positive-result rule for JTSND deletion.
            if (data > 0)
                return GenRet.Success("删除成功");
            return GenRet.Error("删除失败");
        }

        /// <summary>
        /// 打印综合进货或批发单据.
        /// 请求示例：api/JSEND/1004?billtype=?
        /// </summary>
        [HttpPost]
        [ActionName("1004")]
        public dynamic EditPrint(dynamic request)
        {
            // Printing reuses the delete argument check, so it too needs djbh and billtype at the
            // top level of the body.
            var result = CheckArgumentForEditDelete(request);
            if (!result.Item1)
                return GenRet.Error(result.Item2);
            Newtonsoft.Json.Linq.JObject data = request as Newtonsoft.Json.Linq.JObject;
            int billType = data.Value<int>("billtype");
            if (billType == 0)
                return EditPrintForJSEND(request);
            return EditPrintForJTSND(request);
        }

        /// <summary>
        /// 打印进货通知通知单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditPrintForJSEND(dynamic request)
        {
            dynamic data = new JSENDService().EditPrint(request);
            // A positive service result means the print succeeded; anything else returns the
            // failure message.
            if (data > 0)
                return GenRet.Success("打印成功");
            return GenRet.Error("打印失败");
        }

        /// <summary>
        /// 打印批发通知单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditPrintForJTSND(dynamic request)
        {
            dynamic data = new JTSNDService().EditPrint(request);
            // Uses the same positive-result rule for the JTSND print.
            if (data > 0)
                return GenRet.Success("打印成功");
            return GenRet.Error("打印失败");
        }

        /// <summary>
        /// 查询批发通知单/批发申请单商品汇总明细列表
        ///  请求示例：api/JSEND/0002?billtype=?
        /// </summary>
        [ActionName("0002")]
        public dynamic GetDetailsByGoods(RequestWrapper request)
        {
            // Like GetDetails, this action runs no argument check and dispatches only on whether
            // billtype converts to 0.
            int billType = GConvert.To<int>(request["billtype"], 0);
            if (billType == 0)
                return GetDetailsByGoodsForJSEND(request);
            return GetDetailsByGoodsForJTSND(request);
        }

        /// <summary>
        /// 查询批发通知单商品汇总明细列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsByGoodsForJSEND(RequestWrapper request)
        {
            JSENDService service = new JSENDService();
            // The request is passed whole to the service, and the controller wraps whatever comes
            // back as success data.
            dynamic data = service.GetDetailsByGoods(request);
            return GenRet.Success("批发通知单商品汇总明细", data);
        }

        /// <summary>
        /// 查询批发退货申请单商品汇总明细列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsByGoodsForJTSND(RequestWrapper request)
        {
            JTSNDService service = new JTSNDService();
            dynamic data = service.GetDetailsByGoods(request);
            return GenRet.Success("批发退货申请单商品汇总明细", data);
        }

        /// <summary>
        /// 改价综合进货或批发单据
        /// 请求示例：api/JSEND/1005?billtype=?
        /// </summary>
        [HttpPost]
        [ActionName("1005")]
        public dynamic EditJS(dynamic request)
        {
            // The dynamic body is bound to the JObject parameter of CheckArgumentForEditJS at run
            // time, so it has to be a JSON object. djbh, ckdm, gentype, username and billtype must
            // all be non-empty.
            var result = CheckArgumentForEditJS(request);
            if (!result.Item1)
                return GenRet.Error(result.Item2);
            Newtonsoft.Json.Linq.JObject data = request as Newtonsoft.Json.Linq.JObject;
            // billtype is read from the top level of the body here, the same key the argument
            // check just required.
            int billType = data.Value<int>("billtype");
            if (billType == 0)
                return EditJSForJSEND(request);
            return EditJSForJTSND(request);
        }

        /// <summary>
        /// 改价进货通知单单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditJSForJSEND(dynamic request)
        {
            JSENDService service = new JSENDService();
            // Like Edit, the service result is returned without a GenRet wrapper.
            dynamic data = service.EditJS(request);
            return data;
        }

        /// <summary>
        /// 改价批发通知单单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditJSForJTSND(dynamic request)
        {
            JTSNDService service = new JTSNDService();
            dynamic data = service.EditJS(request);
            return data;
        }

        /// <summary>
        /// 验证JSON请求参数
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForEditDelete(dynamic request)
        {
            // Value<string> turns a numeric token into its text, so billtype sent as the number 0
            // becomes "0" and passes. Only an absent key, a JSON null or an empty string fails.
            // djbh is checked first, so a body missing both keys reports only djbh.
            JObject data = request as JObject;
            string djbh = data.Value<string>("djbh");
            string billType = data.Value<string>("billtype");
            if (string.IsNullOrEmpty(djbh))
                return new Tuple<bool, string>(false, "对不起,缺少参数djbh");
            if (string.IsNullOrEmpty(billType))
                return new Tuple<bool, string>(false, "对不起,缺少参数billType");
            return new Tuple<bool, string>(true, "");
        }

        /// <summary>
        /// 验证JSON请求参数
        /// </summary>
        /// <param name="data"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForEditJS(JObject data)
        {
            // The checks run in the listed order and stop at the first empty value, so the error
            // names one parameter even when several are absent.
            string djbh = data.Value<string>("djbh");
            string ckdm = data.Value<string>("ckdm");
            string gentype = data.Value<string>("gentype");
            string username = data.Value<string>("username");
            string billType = data.Value<string>("billtype");
            if (string.IsNullOrEmpty(djbh))
                return new Tuple<bool, string>(false, "对不起,缺少参数djbh");
            if (string.IsNullOrEmpty(ckdm))
                return new Tuple<bool, string>(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(gentype))
                return new Tuple<bool, string>(false, "对不起,缺少参数gentype");
            if (string.IsNullOrEmpty(username))
                return new Tuple<bool, string>(false, "对不起,缺少参数username");
            if (string.IsNullOrEmpty(billType))
                return new Tuple<bool, string>(false, "对不起,缺少参数billType");
            return new Tuple<bool, string>(true, "");
        }

        /// <summary>
        /// 验证JSON请求参数
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            // Only presence is checked, not format or range. rq, billstatus and the flag values
            // pass as any non-empty text, and their meaning is settled later by GetJSEND, GetJTSND
            // and the daterange filter in the query settings.
            string rq = request["rq"];
            string biltype = request["billtype"];
            string billstatus = request["billstatus"];
            string allchannels = request["allchannels"];
            string stocksbrowse = request["stocksbrowse"];
            string usercode = request["usercode"];
            if (string.IsNullOrEmpty(rq))
                return new Tuple<bool, string>(false, "对不起,缺少参数rq");
            if (string.IsNullOrEmpty(biltype))
                return new Tuple<bool, string>(false, "对不起,缺少参数biltype");
            if (string.IsNullOrEmpty(billstatus))
                return new Tuple<bool, string>(false, "对不起,缺少参数billstatus");
            if (string.IsNullOrEmpty(allchannels))
                return new Tuple<bool, string>(false, "对不起,缺少参数allchannels");
            if (string.IsNullOrEmpty(stocksbrowse))
                return new Tuple<bool, string>(false, "对不起,缺少参数stocksbrowse");
            if (string.IsNullOrEmpty(usercode))
                return new Tuple<bool, string>(false, "对不起,缺少参数usercode");
            return new Tuple<bool, string>(true, "");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubling each single quote lets the value sit inside the '...' literals that the
            // list queries build: ab'c becomes ab''c, which SQL reads back as ab'c. A null value
            // stays null, and string.Format then inserts it as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }
        
    }
}
