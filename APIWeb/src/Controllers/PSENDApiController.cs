/*
 * Serves list, detail, edit, delete, print and status actions for two bill kinds, picking the kind
 * from a billtype value: 0 goes to the PSEND tables and PSENDService, and every other value goes
 * to PTSND. The list path checks the required query keys, then loads an XML description of the
 * select, joins and filterable fields into the RequestWrapper. It turns that into a ParamQuery,
 * appends raw SQL conditions for status, channel, warehouse and author limits, adds column totals,
 * and asks the service for one page. The other actions read billtype from the JSON body, under
 * different keys and casing per action, and hand the whole request to the matching service.
 */
using API.Web.Models;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System;
using System.Configuration;
using System.Linq;
using System.Web;
using System.Web.Mvc;

namespace API.Web.Controllers
{
    /// <summary>
    /// Web API controller with no fields, so every call builds its own service objects and holds no
    /// state between requests.
    /// </summary>
    public class PSENDApiController : System.Web.Http.ApiController
    {
        /// <summary>
        /// CheckArgumentForGet runs first, so a request missing any of the six required keys gets
        /// an error before any SQL is built. The billtype value then picks the table: "0" lists
        /// PSEND, while "1" or any other non-zero value lists PTSND.
        /// </summary>
        public object Get(RequestWrapper request)
        {
            var checkMessage = CheckArgumentForGet(request);
            if (!checkMessage.Item1)
                return GenRet.Error(checkMessage.Item2);

            var billType = GConvert.To<int>(request["billtype"]);
            if (billType == 0)
                return GetPSEND(request);
            else
                return GetPTSND(request);
        }

        private object GetPSEND(RequestWrapper request)
        {
            // The joins are INNER except YUANGONG, so a bill whose QDDM, DM1, DM2, DM4 or FPLX has
            // no row in its lookup table drops out of the list, while a missing employee only
            // leaves YGMC null. The constant 0 AS BillType matches the value that Edit and Update
            // route on. The where block names the request keys that may filter and their
            // comparison: like, equal or daterange.
            var settingXml = @"<settings defaultOrderBy='PSEND.RQ Desc,PSEND.DJBH Desc'>
                            <select>
                                 PSEND.DJBH, 0 AS BillType, PSEND.RQ, PSEND.YDJH, isnull(PSEND.YXRQ,'') AS YXRQ, PSEND.QDDM,QUDAO.QDMC,
                                 PSEND.DM1,DRCK.CKMC as DRCKMC,PSEND.DM2, DCCK.CKMC as DCCKMC,
                                 PSEND.BYZD1, PSEND.BYZD5, PSEND.BYZD12, PSEND.YGDM,YUANGONG.YGMC,PSEND.DM4,FHLX.LXMC,PSEND.FPLX,FPLX.FPMC,
                                 PSEND.SL,PSEND.JE,PSEND.BZJE,
                                 PSEND.LL,PSEND.JE_2,PSEND.JE_3,
                                 PSEND.YS, PSEND.YSR, PSEND.YSRQ,PSEND.JZ, PSEND.JZR, PSEND.JZRQ,PSEND.JS, PSEND.JSR, PSEND.JSRQ,PSEND.SP, PSEND.SPR, PSEND.SPRQ,
                                 PSEND.ZDR, PSEND.RQ_4,PSEND.BYZD4,PSEND.RQ_3,PSEND.BZ
                            </select>
                            <from>
                                 PSEND WITH (NOLOCK)
                                 INNER JOIN QUDAO ON PSEND.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as DRCK ON PSEND.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU as DCCK ON PSEND.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON PSEND.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON PSEND.DM4 = FHLX.LXDM 
                                 INNER JOIN FPLX ON PSEND.FPLX = FPLX.FPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='PSEND.djbh' cp='like'></field>
                                <field name='PSEND.rq' cp='daterange'></field>
                                <field name='PSEND.dm2' cp='equal'></field>
                                <field name='PSEND.dm1' cp='equal'></field>
                                <field name='PSEND.ygdm' cp='equal'></field>
                                <field name='PSEND.zdr' cp='like'></field>
                                <field name='PSEND.bz' cp='like'></field>
                            </where>
                        </settings>";
            // The settings are loaded into the request before ToParamQuery, the call that turns
            // the request into the query object the later AndWhere calls extend.
            request.LoadSettingXmlString(settingXml);

            var param = request.ToParamQuery();
            // Zero or a negative status adds no status filter. Values 1 to 4 each add one
            // condition, and a value such as 7 passes this test but matches no branch in
            // CreateStatusConditionForPSEND, so it filters nothing.
            var billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0)
                CreateStatusConditionForPSEND(param, billStatus);

            //权限清单过滤

            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // Only the exact value "0" restricts the list to channels linked to the user in
                // USERCHANNELS; "1" or any other value leaves all channels visible. The user code
                // has its quotes doubled by SqlEscape before it is placed inside the literal.
                param.AndWhere("", "", data => string.Format(@"Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=PSEND.QDDM)", SqlEscape(request["usercode"])));
            }

            //权限仓库过滤
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                // Same pattern for warehouses: with stocksbrowse "0", a bill is kept only when its
                // DM2, the column joined as DCCK, appears in UserStocksBrowse for this user.
                param.AndWhere("", "", data => string.Format(@"Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=PSEND.DM2)", SqlEscape(request["usercode"])));
            }

            // The Sys connection string is read on every list call, even when the branch below
            // that needs it is not taken. If the string lacks a database key, the builder's
            // indexer throws.
            var sysConnStr = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // The database name is taken from the connection string so the subquery below can
            // reach SM_USER in that other database as [name].dbo.SM_USER.
            var sysDbName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = sysConnStr }["database"].ToString();
            //只允许编辑自己开出的配货通知单
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // Matches ZDR against the request's username, not its usercode. The admin test
                // lowercases usercode, so "Admin" or "ADMIN" also skips this limit.
                // CheckArgumentForGet has already required usercode, so ToLower does not meet a
                // null here.
                param.AndWhere("", "", cp => string.Format(@"PSEND.ZDR='{0}'", SqlEscape(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")//开窗: onlyeditselfbill永远等于0;开窗只是为了获取自定义项3的参数设置
            { 
                // When the self-only limit is off and vDefine3 is "0", a non-admin sees bills
                // whose ZDR is a user name linked to them through UserCoop and SM_USER. The
                // database name goes inside brackets as read, and only the user code is escaped.
                var condition = string.Format(@"(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", sysDbName, SqlEscape(request["usercode"]));
                param.AndWhere("", "", cp => "PSEND.ZDR in " + condition);
            }   
            //如果是从商品明细开窗传来djbh，则根据djbh过滤
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // The DJBH column is unqualified here and in the ZJF branch. An explicit DJBH key
                // turns this goods-code filter off.
                var condition = string.Format(@"(SELECT DJBH FROM dbo.PSENDMX WITH (NOLOCK) WHERE PSENDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + condition);
            }
            //如果是从明细自定义项开窗传来ZJF，则根据ZJF过滤
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // Reached only when neither DJBH nor spdm is given, so spdm wins when both spdm
                // and ZJF are sent.
                var condition = string.Format(@"(SELECT PSENDMX.DJBH FROM dbo.PSENDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON PSENDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", SqlEscape(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + condition);
            }

            // Totals for quantity and the two amount columns. Isnull turns the sum over an empty
            // result into 0 instead of NULL.
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");

            var invoiceService = new PSENDService();

            // The service runs the assembled query and returns one page of rows, which is wrapped
            // in a success result with the list label.
            var sqlParams = invoiceService.GetDynamicListWithPaging(param);
            return GenRet.Success("配货通知单列表", sqlParams);
        }

        private object GetPTSND(RequestWrapper request)
        {
            // Same layout as the PSEND settings with PTSND columns, and BillType fixed at 1, so
            // rows from this list route to the PTSND branch when sent back to Edit or Update.
            var settingXml = @"<settings defaultOrderBy='PTSND.RQ Desc,PTSND.DJBH Desc'>
                            <select>
                                 PTSND.DJBH, 1 AS BillType, PTSND.RQ, PTSND.YDJH, isnull(PTSND.YXRQ,'') AS YXRQ, PTSND.QDDM,QUDAO.QDMC,
                                 PTSND.DM1,DRCK.CKMC as DRCKMC,PTSND.DM2, DCCK.CKMC as DCCKMC,
                                 PTSND.BYZD1, PTSND.BYZD5, PTSND.BYZD12, PTSND.YGDM,YUANGONG.YGMC,PTSND.DM4,FHLX.LXMC,PTSND.FPLX,FPLX.FPMC,
                                 PTSND.SL,PTSND.JE,PTSND.BZJE,
                                 PTSND.LL,PTSND.JE_2,PTSND.JE_3,
                                 PTSND.YS, PTSND.YSR, PTSND.YSRQ,PTSND.JZ, PTSND.JZR, PTSND.JZRQ,PTSND.JS, PTSND.JSR, PTSND.JSRQ,PTSND.SP, PTSND.SPR, PTSND.SPRQ,
                                 PTSND.ZDR, PTSND.RQ_4,PTSND.BYZD4,PTSND.RQ_3,PTSND.BZ
                            </select>
                            <from>
                                 PTSND WITH (NOLOCK)
                                 INNER JOIN QUDAO ON PTSND.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as DRCK ON PTSND.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU as DCCK ON PTSND.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON PTSND.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON PTSND.DM4 = FHLX.LXDM 
                                 INNER JOIN FPLX ON PTSND.FPLX = FPLX.FPDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='PTSND.djbh' cp='like'></field>
                                <field name='PTSND.rq' cp='daterange'></field>
                                <field name='PTSND.dm2' cp='equal'></field>
                                <field name='PTSND.dm1' cp='equal'></field>
                                <field name='PTSND.ygdm' cp='equal'></field>
                                <field name='PTSND.zdr' cp='like'></field>
                                <field name='PTSND.bz' cp='like'></field>
                            </where>
                        </settings>";
            // Loaded before ToParamQuery, as in GetPSEND.
            request.LoadSettingXmlString(settingXml);

            var param = request.ToParamQuery();
            // The same status rule as the PSEND list applies: values outside 1 to 4 add no
            // condition.
            var billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0)
                CreateStatusConditionForPTSND(param, billStatus);

            //权限清单过滤
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // With allchannels "0", keeps only PTSND bills whose channel is linked to the
                // user.
                param.AndWhere("", "", data => string.Format(@"Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=PTSND.QDDM)", SqlEscape(request["usercode"])));
            }

            //权限仓库过滤
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                // With stocksbrowse "0", keeps only PTSND bills whose DM2 warehouse the user may
                // browse.
                param.AndWhere("", "", data => string.Format(@"Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=PTSND.DM2)", SqlEscape(request["usercode"])));
            }

            // Read here for the UserCoop subquery below, the same way as in GetPSEND.
            var sysConnStr = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            var sysDbName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = sysConnStr }["database"].ToString();
            //只允许编辑自己开出的退货通知单
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // Limits non-admin users to PTSND bills they made, matched by username.
                param.AndWhere("", "", cp => string.Format(@"PTSND.ZDR='{0}'", SqlEscape(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")//开窗: onlyeditselfbill永远等于0;开窗只是为了获取自定义项3的参数设置
            {
                // Builds the list of co-operating user names through the database named in the Sys
                // connection string.
                var condition = string.Format(@"(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", sysDbName, SqlEscape(request["usercode"]));
                param.AndWhere("", "", cp => "PTSND.ZDR in " + condition);
            }    
            //如果是从商品明细开窗传来djbh，则根据djbh过滤
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Finds PTSND bills holding the given goods code through the PTSNDMX detail table.
                var condition = string.Format(@"(SELECT DJBH FROM dbo.PTSNDMX WITH (NOLOCK) WHERE PTSNDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + condition);
            }
            //如果是从明细自定义项开窗传来ZJF，则根据ZJF过滤
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // Matches goods by their ZJF value through ShangPin and returns the numbers of the
                // PTSND bills that hold them.
                var condition = string.Format(@"(SELECT PTSNDMX.DJBH FROM dbo.PTSNDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON PTSNDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", SqlEscape(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + condition);
            }

            // Adds the same three totals as the PSEND list.
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");

            // The PTSND list query runs through PSENDService, the same service class GetPSEND
            // uses, with the PTSND SQL carried inside param.
            var invoiceService = new PSENDService();

            var sqlParams = invoiceService.GetDynamicListWithPaging(param);
            return GenRet.Success("退货通知单列表", sqlParams);
        }

        /// <summary>
        /// Maps a status number to flag tests, with isnull counting a NULL flag as 0: 1 means
        /// neither YS nor SP is set; 2 means YS is set while JZ and SP are not; 3 means JZ is set
        /// while JS and SP are not; 4 means SP is set and JS is not. Case 3 does not test YS, so a
        /// row with YS=1, JZ=1, JS=0, SP=0 matches 3 but not 2. Only flags equal to exactly 1 count
        /// as set.
        /// </summary>
        private void CreateStatusConditionForPSEND(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(isnull(PSEND.YS,0) = 0 and isnull(PSEND.SP,0) = 0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(isnull(PSEND.YS,0) = 1 and isnull(PSEND.JZ,0) = 0 and isnull(PSEND.SP,0) = 0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(isnull(PSEND.JZ,0) = 1 and isnull(PSEND.JS,0) = 0 and isnull(PSEND.SP,0) = 0)");
            else if (billStatus == 4)
                param.AndWhere("", 0, data => "(isnull(PSEND.JS,0) = 0 and isnull(PSEND.SP,0) = 1)");
        }

        /// <summary>
        /// Same status mapping as CreateStatusConditionForPSEND, applied to the PTSND flag columns.
        /// </summary>
        private void CreateStatusConditionForPTSND(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(isnull(PTSND.YS,0) = 0 and isnull(PTSND.SP,0) = 0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(isnull(PTSND.YS,0) = 1 and isnull(PTSND.JZ,0) = 0 and isnull(PTSND.SP,0) = 0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(isnull(PTSND.JZ,0) = 1 and isnull(PTSND.JS,0) = 0 and isnull(PTSND.SP,0) = 0)");
            else if (billStatus == 4)
                param.AndWhere("", 0, data => "(isnull(PTSND.JS,0) = 0 and isnull(PTSND.SP,0) = 1)");
        }

        /// <summary>
        /// Unlike Get, runs no argument check. The billtype text is converted with 0 passed as the
        /// second argument, then routed as in Get.
        /// </summary>
        public object GetDetails(RequestWrapper request)
        {
            var billType = GConvert.To<int>(request["billtype"],0);
            if (billType == 0)
                return GetDetailsForPSEND(request);
            else
                return GetDetailsForPTSND(request);
        }

        private object GetDetailsForPSEND(RequestWrapper request)
        {
            var orderService = new PSENDService();
            // The service reads the bill's detail rows from the request itself; the controller
            // only wraps the data with a label.
            var data = orderService.GetDetails(request);
            return GenRet.Success("配货通知单单据明细", data);
        }

        private object GetDetailsForPTSND(RequestWrapper request)
        {
            var orderService = new PTSNDService();
            var data = orderService.GetDetails(request);
            return GenRet.Success("退货通知单单据明细", data);
        }

        /// <summary>
        /// Reads BillType from the nested form object, not the top level. A body that is not a
        /// JObject, or one with no form, fails here before any service call. The whole request, not
        /// just form, is passed on.
        /// </summary>
        public object Edit(dynamic request)
        {
            var jsonData = request as JObject;
            var billType = jsonData["form"].Value<int>("BillType");
            if (billType == 0)
                return EditForPSEND(request);
            else
                return EditForPTSND(request);
        }

        private object EditForPSEND(dynamic request)
        {
            PSENDService posService = new PSENDService();
            // The service result is returned as is, with no GenRet wrapping.
            var result = posService.Edit(request);
            return result;
        }

        private object EditForPTSND(dynamic request)
        {
            PTSNDService posService = new PTSNDService();
            var result = posService.Edit(request);
            return result;
        }

        /// <summary>
        /// Unlike Edit and Update, reads BillType from the top level of the JSON body.
        /// </summary>
        public object EditBatchCopy(dynamic request)
        {
            var jsonData = request as JObject;
            var billType = jsonData.Value<int>("BillType");
            if (billType == 0)
                return EditBatchCopyForPSEND(request);
            else
                return EditBatchCopyForPTSND(request);
        }

        private object EditBatchCopyForPSEND(dynamic request)
        {
            PSENDService posService = new PSENDService();
            var result = posService.EditBatchCopy(request);
            return result;
        }

        private object EditBatchCopyForPTSND(dynamic request)
        {
            PTSNDService posService = new PTSNDService();
            var result = posService.EditBatchCopy(request);
            return result;
        }

        public object Update(dynamic request)
        {
            var jsonData = request as JObject;
            // Routes on form.BillType, the same key as Edit.
            var billType = jsonData["form"].Value<int>("BillType");
            if (billType == 0)
                return UpadateForPSEND(request);
            else
                return UpdateForPTSND(request);
        }

        private object UpadateForPSEND(dynamic request)
        {
            PSENDService posService = new PSENDService();
            var data = posService.Update(request);
            // The service result is converted to an int, and any positive count counts as success,
            // so 0 or a non-numeric result gives the failure message.
            if (GConvert.To<int>(data) > 0)
                return GenRet.Success("记账成功", "");
            else
                return GenRet.Error("记账失败");
        }

        private object UpdateForPTSND(dynamic request)
        {
            PTSNDService posService = new PTSNDService();
            var data = posService.Update(request);
            if (GConvert.To<int>(data) > 0)
                return GenRet.Success("记账成功", "");
            else
                return GenRet.Error("记账失败");
        }

        /// <summary>
        /// CheckArgumentForEditJS requires five keys before any routing, and only then is the
        /// lowercase billtype key read.
        /// </summary>
        public object EditJS(dynamic request)
        {
            var checkResult = CheckArgumentForEditJS(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2);

            var jsonData = request as JObject;
            var billType = jsonData.Value<int>("billtype");
            if (billType == 0)
                return EditJSForPSEND(request);
            else
                return EditJSForPTSND(request);
        }

        private object EditJSForPSEND(dynamic request)
        {
            PSENDService posService = new PSENDService();
            // The service result is returned as is, without the count test used by Update and
            // EditDelete.
            var data = posService.EditJS(request);
            return data;
        }

        private object EditJSForPTSND(dynamic request)
        {
            PTSNDService posService = new PTSNDService();
            var data = posService.EditJS(request);
            return data;
        }

        /// <summary>
        /// Like GetDetails: no argument check, and only billtype "0" goes to PSEND.
        /// </summary>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            var billType = GConvert.To<int>(request["billtype"], 0);
            if (billType == 0)
                return GetDetailsByGoodsForPSEND(request);
            else
                return GetDetailsByGoodsForPTSND(request);
        }

        private object GetDetailsByGoodsForPSEND(RequestWrapper request)
        {
            var orderService = new PSENDService();
            var data = orderService.GetDetailsByGoods(request);
            return GenRet.Success("配货通知单商品汇总明细", data);
        }

        private object GetDetailsByGoodsForPTSND(RequestWrapper request)
        {
            var orderService = new PTSNDService();
            var data = orderService.GetDetailsByGoods(request);
            return GenRet.Success("配货退货申请单商品汇总明细", data);
        }

        /// <summary>
        /// Needs djbh and billtype in the body; a missing one returns an error without touching a
        /// service.
        /// </summary>
        public object EditDelete(dynamic request)
        {
            var checkResult = CheckArgumentForEditDelete(request);

            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2);

            var jsonData = request as JObject;
            var billType = jsonData.Value<int>("billtype");
            if (billType == 0)
                return EditDeleteForPSEND(request);
            else
                return EditDeleteForPTSND(request);
        }

        private object EditDeleteForPSEND(dynamic request)
        {
            var posService = new PSENDService();
            var count = posService.EditDelete(request);

            // A zero count, such as when no bill matched the number given, is reported as a failed
            // delete.
            if (count > 0)
                return GenRet.Success("删除成功", "");
            else
                return GenRet.Error("删除失败");
        }

        private object EditDeleteForPTSND(dynamic request)
        {
            var posService = new PTSNDService();
            var count = posService.EditDelete(request);

            if (count > 0)
                return GenRet.Success("删除成功", "");
            else
                return GenRet.Error("删除失败");
        }

        /// <summary>
        /// Runs no argument check. billtype is read from the top level, lowercase, as in EditJS and
        /// EditDelete.
        /// </summary>
        public object EditPrint(dynamic request)
        {
            var jsonData = request as JObject;
            var billType = jsonData.Value<int>("billtype");
            if (billType == 0)
                return EditPrintForPSEND(request);
            else
                return EditPrintForPTSND(request);
        }

        private object EditPrintForPSEND(dynamic request)
        {
            var posService = new PSENDService();
            var data = posService.EditPrint(request);
            // The dynamic result is compared with 0, so any positive value reports a successful
            // print.
            if (data > 0)
                return GenRet.Success("打印成功", "");
            else
                return GenRet.Error("打印失败");
        }

        private object EditPrintForPTSND(dynamic request)
        {
            var posService = new PTSNDService();
            var data = posService.EditPrint(request);
            if (data > 0)
                return GenRet.Success("打印成功", "");
            else
                return GenRet.Error("打印失败");
        }

        /// <summary>
        /// Doubles each single quote so a value stays inside its SQL literal: O'Neil becomes
        /// O''Neil. A null value stays null.
        /// </summary>
        private static string SqlEscape(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }

        #region 检查参数

        /// <summary>
        /// Tests the keys in a fixed order and returns the first missing one as (false, message),
        /// or (true, "") when all are present. It checks presence only: a billtype of "x" passes
        /// here.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            var rq = request["rq"];
            var billType = request["billtype"];
            var billStatus = request["billstatus"];
            var allchannels = request["allchannels"];//权限清单total
            var stocksbrowse = request["stocksbrowse"];
            var usercode = request["usercode"];

            if (string.IsNullOrEmpty(rq))
                return Tuple.Create(false, "对不起,缺少参数rq");
            if (string.IsNullOrEmpty(billType))
                return Tuple.Create(false, "对不起,缺少参数biltype");
            if (string.IsNullOrEmpty(billStatus))
                return Tuple.Create(false, "对不起,缺少参数billstatus");
            if (string.IsNullOrEmpty(allchannels))
                return Tuple.Create(false, "对不起,缺少参数allchannels");
            if (string.IsNullOrEmpty(stocksbrowse))
                return Tuple.Create(false, "对不起,缺少参数stocksbrowse");
            if (string.IsNullOrEmpty(usercode))
                return Tuple.Create(false, "对不起,缺少参数usercode");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Value&lt;string&gt; also turns a numeric JSON billtype such as 0 into "0", so a number
        /// passes the empty test just like a string does.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForEditDelete(dynamic request)
        {
            var jsonParams = request as JObject;

            var djbh = jsonParams.Value<string>("djbh");
            var billType = jsonParams.Value<string>("billtype");
            if (string.IsNullOrEmpty(djbh))
                return Tuple.Create(false, "对不起,缺少参数djbh");
            if (string.IsNullOrEmpty(billType))
                return Tuple.Create(false, "对不起,缺少参数billType");
            
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Takes a JObject, so the dynamic request from EditJS is bound to it at run time. The
        /// checks run in order and stop at the first missing key.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForEditJS(JObject data)
        {
            var djbh = data.Value<string>("djbh");
            var ckdm = data.Value<string>("ckdm");
            var gentype = data.Value<string>("gentype");
            var username = data.Value<string>("username");
            var billType = data.Value<string>("billtype");

            if (string.IsNullOrEmpty(djbh))
                return Tuple.Create(false, "对不起,缺少参数djbh");
            if (string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(gentype))
                return Tuple.Create(false, "对不起,缺少参数gentype");
            if (string.IsNullOrEmpty(username))
                return Tuple.Create(false, "对不起,缺少参数username");
            if (string.IsNullOrEmpty(billType))
                return Tuple.Create(false, "对不起,缺少参数billType");

            return Tuple.Create(true, "");
        }

        #endregion
    }
}
