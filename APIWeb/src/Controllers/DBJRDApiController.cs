/*
 * Serves list, detail, edit, delete and print requests for two bill kinds, DBJRD and DTSQD, and
 * sends each call to one of two mirrored code paths based on a bill type flag. The list path
 * checks the required parameters, loads an XML query definition, turns the request into a
 * ParamQuery, adds raw SQL filters for status, user scope, detail remarks and product, adds SL and
 * JE totals, and asks the matching service for a paged list. The detail, edit, delete and print
 * paths only dispatch to DBJRDService or DTSQDService and wrap the result with GenRet. A value of
 * 0 always selects DBJRD; any other value selects DTSQD.
 */
using API.Web.Models;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System;
using System.Web;
using System.Linq;
using System.Web.Mvc;
using System.Web.Http;
using System.Web.UI;
using System.Configuration;

namespace API.Web.Controllers
{
    /// <summary>
    /// Holds no fields, so every call builds its own service object and ParamQuery and nothing
    /// carries over between requests.
    /// </summary>
    public class DBJRDApiController : ApiController
    {
        /// <summary>
        /// 调拨订单查询API获取
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic Get(RequestWrapper request)
        {
            // The required parameters are checked before the bill type is read, so a missing
            // billtype returns an error here rather than falling through to the DTSQD branch.
            var checkRet = CheckArgumentForGet(request);
            if (!checkRet.Item1)
            {
                return GenRet.Error(checkRet.Item2);
            }

            // The else branch takes every value other than 0, so billtype 2 or -1 goes to DTSQD
            // just as 1 does.
            int billType = GConvert.To<int>(request["billtype"], 0);
            if (billType == 0)
            {
                return GetForDBJRD(request);
            }
            else // billtype == 1
            {
                return GetForDTSQD(request);
            }
        }

        /// <summary>
        /// 调拨订单查询API（显示调拨订单单据列表数据）
        /// 注览：这里是手动查找所有SQL语句，没有通过打印模版XML格式定义，通过GET方式传入该接口获取json数据格式，接口不仅仅调拨订单列表数据
        /// 过滤显示,好处：执行的SQL效率提高了；这么做的好处是xml定义和接口查询两者都体现用户想查询的条件数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetForDBJRD(RequestWrapper request)
        {
            // The XML gives the select list, joins, default order (newest RQ first, then DJBH
            // descending) and the request fields that may filter the query. The constant column 0
            // AS BillType tags each row with the value that Get, Edit, EditDelete and EditPrint
            // use to pick the DBJRD path. djbh and bz are matched with like, rq as a date range,
            // and the rest by equality.
            var settings = @"<settings defaultOrderBy='DBJRD.RQ Desc,DBJRD.DJBH Desc'>
                            <select>
                                 DBJRD.DJBH,0 AS BillType,DBJRD.RQ,
                                 DBJRD.QDDM,QUDAO.QDMC,DBJRD.DM3,DBJRD.DM1,DRCK.CKMC AS DRCKMC,
                                 DBJRD.BYZD7,DBJRD.DM3_1,DBJRD.DM2,DCCK.CKMC AS DCCKMC,
                                 DBJRD.BYZD1,DBJRD.BYZD5,DBJRD.BYZD12,DBJRD.YGDM,YUANGONG.YGMC,DBJRD.DM4,DDLX.DDMC,
                                 DBJRD.SL,DBJRD.JE,DBJRD.BZJE,DBJRD.SCQK,
                                 DBJRD.YXRQ,DBJRD.ZSR,SFKFS.FSMC,DBJRD.LLR,YHZH.ZHMC,DBJRD.LL,DBJRD.BYZD9,
                                 DBJRD.JZ,DBJRD.JZR,DBJRD.JZRQ,DBJRD.JS,DBJRD.SP,
                                 DBJRD.ZDR,DBJRD.RQ_4,DBJRD.BYZD4,DBJRD.RQ_3,DBJRD.BZ
                            </select>
                            <from>
                                 DBJRD WITH (NOLOCK) 
                                 INNER JOIN QUDAO ON DBJRD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU AS DRCK ON DBJRD.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU AS DCCK ON DBJRD.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON DBJRD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN DDLX ON DBJRD.DM4 = DDLX.DDDM 
                                 LEFT JOIN SFKFS ON DBJRD.ZSR = SFKFS.FSDM 
                                 LEFT JOIN YHZH ON DBJRD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='DBJRD.djbh' cp='like'></field>
                                <field name='DBJRD.rq' cp='daterange'></field>
                                <field name='DBJRD.qddm' cp='equal'></field>
                                <field name='DBJRD.dm1' cp='equal'></field>
                                <field name='DBJRD.dm2' cp='equal'></field>
                                <field name='DBJRD.ygdm' cp='equal'></field>
                                <field name='DBJRD.ys' cp='equal'></field>
                                <field name='DBJRD.bz' cp='like'></field>
                            </where>
                        </settings>";

            // The settings are loaded before ToParamQuery so that the query built on the next line
            // reflects this XML.
            request.LoadSettingXmlString(settings);

            var param = request.ToParamQuery();

            // Only 1 to 4 add a status condition; 0, negative values and anything above 4 leave
            // the list unfiltered by status.
            int billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0)
            {
                CreateStatusConditionForDBJRD(param, billStatus);
            }

            // With allchannels equal to "0", a bill is kept only if its QDDM is listed in
            // USERCHANNELS for the caller's usercode; any other non-empty value adds nothing.
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere("", "", data =>
                {
                    return $"Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{EscapeSql(request["usercode"])}' and USERCHANNELS.QDDM=DBJRD.QDDM)";
                });
            }
            // With stocksbrowse equal to "0", the check is against DM2, the column joined as DCCK,
            // not DM1.
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                param.AndWhere("", "", data =>
                {
                    return $"Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{EscapeSql(request["usercode"])}' and UserStocksBrowse.CKDM=DBJRD.DM2)";
                });
            }
            // The database name comes from the "database" key of the Sys connection string and is
            // used to qualify SM_USER in the cross-database subquery below.
            var connstrSys = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            var dataBaseName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connstrSys }["database"].ToString();
            // The two branches exclude each other. For usercode "Admin", ToLower gives "admin", so
            // neither branch adds a filter. For a non-admin with onlyeditselfbill "1", only bills
            // whose ZDR equals the request's username remain.
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                param.AndWhere("", "", data =>
                {
                    return $"DBJRD.ZDR='{EscapeSql(request["username"])}'";
                });
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"])) && request["vDefine3"] == "0")
            {
                // Reached when onlyeditselfbill is empty or "0", the user is not admin and
                // vDefine3 is "0". ZDR must then be one of the vUserName values linked to this
                // usercode through UserCoop and SM_USER.
                var sqlBuilder = $@"(SELECT b.vUserName FROM UserCoop A,[{dataBaseName}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{EscapeSql(request["usercode"])}')";
                param.AndWhere("", "", data =>
                {
                    return $"DBJRD.ZDR in {sqlBuilder}";
                });

            }
            // Keeps a bill if at least one of its DBJRDMX detail rows has a BZ containing mxzy.
            // Only single quotes are doubled, so % or _ inside mxzy still act as LIKE wildcards.
            if (!ValidateHelper.IsNull(request["mxzy"]))
            {
                var whereStrMxzy = $"EXISTS(SELECT TOP 1 1 FROM dbo.DBJRDMX WITH (NOLOCK) WHERE DBJRDMX.DJBH = DBJRD.DJBH AND DBJRDMX.BZ LIKE '%{EscapeSql(request["mxzy"])}%')";
                param.AndWhere("", "", data =>
                {
                    return whereStrMxzy;
                });
            }
            // The product filter applies only when DJBH is empty, and then limits results to bills
            // whose detail rows carry that SPDM.
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                var whereStrMxzy = $"(SELECT DJBH FROM dbo.DBJRDMX WITH (NOLOCK) WHERE DBJRDMX.SPDM = '{EscapeSql(request["spdm"])}')";
                param.AndWhere("", 0, data =>
                {
                    return $"DJBH in {whereStrMxzy}";
                });
            }
            //增加主键字段判断
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // ZJF is used only when both DJBH and spdm are empty. For example, with spdm and
                // ZJF both given, only spdm filters. The product code is resolved through
                // ShangPin.ZJF to detail rows.
                var whereStrMxzy = $"(SELECT DBJRDMX.DJBH FROM dbo.DBJRDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON DBJRDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{EscapeSql(request["ZJF"])}')";
                param.AndWhere("", 0, data =>
                {
                    return $"DJBH in {whereStrMxzy}";
                });
            }

            // Asks for totals of SL and JE over the filtered rows, with Isnull turning an empty
            // result into 0 instead of NULL.
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE");
            var service = new DBJRDService();
            // The service gets the ParamQuery holding every condition added above and returns the
            // paged list that is wrapped as a success result.
            var list = service.GetDynamicListWithPaging(param);
            return GenRet.Success("调拨订单列表", list);
        }

        /// <summary>
        /// Adds one fixed condition per status on the JZ, JS, SH and SP flags, with isnull treating
        /// NULL as 0. Status 1 needs JZ and SP both 0. Status 2 needs JZ 1 with JS and SP 0.
        /// </summary>
        private void CreateStatusConditionForDBJRD(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
            {
                param.AndWhere("", 0, data =>
                {
                    return "(isnull(DBJRD.JZ,0) = 0 and isnull(DBJRD.SP,0) = 0)";
                });
            }
            else if (billStatus == 2)
            {
                param.AndWhere("", 0, data =>
                {
                    return "(isnull(DBJRD.JZ,0) = 1 and isnull(DBJRD.JS,0) = 0 and isnull(DBJRD.SP,0) = 0)";
                });
            }
            else if (billStatus == 3)
            {
                // Statuses 3 and 4 both need SP 1 and differ by JS: 3 needs JS 1 and SH 0, while 4
                // needs JS 0.
                param.AndWhere("", 0, data =>
                {
                    return "(isnull(DBJRD.JS,0) = 1 and isnull(DBJRD.SH,0) = 0 and isnull(DBJRD.SP,0) = 1)";
                });
            }
            else if (billStatus == 4)
            {
                param.AndWhere("", 0, data =>
                {
                    return "(isnull(DBJRD.JS,0) = 0 and isnull(DBJRD.SP,0) = 1)";
                });
            }
        }

        /// <summary>
        /// 渠道退货申请单查询API（显示渠道退货申请单单据列表数据）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetForDTSQD(RequestWrapper request)
        {
            // Same as the DBJRD definition with table DTSQD in place of DBJRD. The constant 1 AS
            // BillType marks rows that return to this path under the bill type dispatch.
            var settings = @"<settings defaultOrderBy='DTSQD.RQ Desc,DTSQD.DJBH Desc'>
                            <select>
                                 DTSQD.DJBH,1 AS BillType,DTSQD.RQ,
                                 DTSQD.QDDM,QUDAO.QDMC,DTSQD.DM3,DTSQD.DM1,DRCK.CKMC AS DRCKMC,
                                 DTSQD.BYZD7,DTSQD.DM3_1,DTSQD.DM2,DCCK.CKMC AS DCCKMC,
                                 DTSQD.BYZD1,DTSQD.BYZD5,DTSQD.BYZD12,DTSQD.YGDM,YUANGONG.YGMC,DTSQD.DM4,DDLX.DDMC,
                                 DTSQD.SL,DTSQD.JE,DTSQD.BZJE,DTSQD.SCQK,
                                 DTSQD.YXRQ,DTSQD.ZSR,SFKFS.FSMC,DTSQD.LLR,YHZH.ZHMC,DTSQD.LL,DTSQD.BYZD9,
                                 DTSQD.JZ,DTSQD.JZR,DTSQD.JZRQ,DTSQD.JS,DTSQD.SP,
                                 DTSQD.ZDR,DTSQD.RQ_4,DTSQD.BYZD4,DTSQD.RQ_3,DTSQD.BZ
                            </select>
                            <from>
                                 DTSQD WITH (NOLOCK) 
                                 INNER JOIN QUDAO ON DTSQD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU AS DRCK ON DTSQD.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU AS DCCK ON DTSQD.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON DTSQD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN DDLX ON DTSQD.DM4 = DDLX.DDDM 
                                 LEFT JOIN SFKFS ON DTSQD.ZSR = SFKFS.FSDM 
                                 LEFT JOIN YHZH ON DTSQD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='DTSQD.djbh' cp='like'></field>
                                <field name='DTSQD.rq' cp='daterange'></field>
                                <field name='DTSQD.qddm' cp='equal'></field>
                                <field name='DTSQD.dm1' cp='equal'></field>
                                <field name='DTSQD.dm2' cp='equal'></field>
                                <field name='DTSQD.ygdm' cp='equal'></field>
                                <field name='DTSQD.ys' cp='equal'></field>
                                <field name='DTSQD.bz' cp='like'></field>
                            </where>
                        </settings>";

            // As in the DBJRD path, the settings must be loaded before ToParamQuery.
            request.LoadSettingXmlString(settings);

            var param = request.ToParamQuery();

            int billStatus = GConvert.To<int>(request["billstatus"]);
            if (billStatus > 0)
            {
                CreateStatusConditionForDTSQD(param, billStatus);
            }

            // The channel and stock scope filters match the DBJRD path, checking DTSQD.QDDM and
            // DTSQD.DM2.
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere("", "", data =>
                {
                    return $"Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{EscapeSql(request["usercode"])}' and USERCHANNELS.QDDM=DTSQD.QDDM)";
                });
            }
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                param.AndWhere("", "", data =>
                {
                    return $"Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{EscapeSql(request["usercode"])}' and UserStocksBrowse.CKDM=DTSQD.DM2)";
                });
            }
            // Reads the same Sys database name for the cross-database UserCoop and SM_USER
            // subquery.
            var connstrSys = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            var dataBaseName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connstrSys }["database"].ToString();
            // Same admin and own-bill rules as the DBJRD path, applied to DTSQD.ZDR.
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                param.AndWhere("", "", data =>
                {
                    return $"DTSQD.ZDR='{EscapeSql(request["username"])}'";
                });
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"])) && request["vDefine3"] == "0")
            {
                // ZDR must be one of the user names linked through UserCoop for this usercode, as
                // in the DBJRD path.
                var sqlBuilder = $@"(SELECT b.vUserName FROM UserCoop A,[{dataBaseName}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{EscapeSql(request["usercode"])}')";
                param.AndWhere("", "", data =>
                {
                    return $"DTSQD.ZDR in {sqlBuilder}";
                });

            }
            // Remarks are searched in DTSQDMX detail rows, linked on DJBH.
            if (!ValidateHelper.IsNull(request["mxzy"]))
            {
                var whereStrMxzy = $"EXISTS(SELECT TOP 1 1 FROM dbo.DTSQDMX WITH (NOLOCK) WHERE DTSQDMX.DJBH = DTSQD.DJBH AND DTSQDMX.BZ LIKE '%{EscapeSql(request["mxzy"])}%')";
                param.AndWhere("", "", data =>
                {
                    return whereStrMxzy;
                });
            }
            // Uses the same precedence as the DBJRD path: DJBH empty first, then spdm, then ZJF.
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                var whereStrMxzy = $"(SELECT DJBH FROM dbo.DTSQDMX WITH (NOLOCK) WHERE DTSQDMX.SPDM = '{EscapeSql(request["spdm"])}')";
                param.AndWhere("", 0, data =>
                {
                    return $"DJBH in {whereStrMxzy}";
                });
            }
            //增加主键字段判断
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // Reached only when both DJBH and spdm are empty.
                var whereStrMxzy = $"(SELECT DTSQDMX.DJBH FROM dbo.DTSQDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON DTSQDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{EscapeSql(request["ZJF"])}')";
                param.AndWhere("", 0, data =>
                {
                    return $"DJBH in {whereStrMxzy}";
                });
            }

            // Totals SL and JE the same way as the DBJRD list.
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE");
            var service = new DTSQDService();
            var list = service.GetDynamicListWithPaging(param);
            return GenRet.Success("渠道退货申请单列表", list);
        }

        /// <summary>
        /// Uses the same four status rules as CreateStatusConditionForDBJRD, applied to DTSQD
        /// columns.
        /// </summary>
        private void CreateStatusConditionForDTSQD(ParamQuery param, int billStatus)
        {
            if (billStatus == 1)
            {
                param.AndWhere("", 0, data =>
                {
                    return "(isnull(DTSQD.JZ,0) = 0 and isnull(DTSQD.SP,0) = 0)";
                });
            }
            else if (billStatus == 2)
            {
                param.AndWhere("", 0, data =>
                {
                    return "(isnull(DTSQD.JZ,0) = 1 and isnull(DTSQD.JS,0) = 0 and isnull(DTSQD.SP,0) = 0)";
                });
            }
            else if (billStatus == 3)
            {
                param.AndWhere("", 0, data =>
                {
                    return "(isnull(DTSQD.JS,0) = 1 and isnull(DTSQD.SH,0) = 0 and isnull(DTSQD.SP,0) = 1)";
                });
            }
            else if (billStatus == 4)
            {
                param.AndWhere("", 0, data =>
                {
                    return "(isnull(DTSQD.JS,0) = 0 and isnull(DTSQD.SP,0) = 1)";
                });
            }
        }

        //单据明细查询
        public dynamic GetDetails(RequestWrapper request)
        {
            // No parameter check runs before dispatch. A missing billtype is passed to GConvert
            // with 0 as the default argument, which selects the DBJRD service.
            int billType = GConvert.To<int>(request["billtype"], 0);
            if (billType == 0)
            {
                return GetDetailsForDBJRD(request);
            }
            else // billtype == 1
            {
                return GetDetailsForDTSQD(request);
            }
        }

        //单据明细查询
        private dynamic GetDetailsForDBJRD(RequestWrapper request)
        {
            // The whole request goes to the service, which decides which bill and detail rows to
            // return.
            var service = new DBJRDService();
            var dat = service.GetDetails(request);
            return GenRet.Success("调拨订单单据明细", dat);
        }
        //单据明细查询
        private dynamic GetDetailsForDTSQD(RequestWrapper request)
        {
            var service = new DTSQDService();
            var dat = service.GetDetails(request);
            return GenRet.Success("退货申请单单据明细", dat);
        }

        //编辑
        public dynamic Edit(dynamic request)
        {
            // Edit takes BillType from inside the "form" object, using that exact casing, while
            // EditDelete and EditPrint read a top-level "billtype". A client must send each in its
            // own place.
            JObject obj = request as JObject;
            var billType = obj["form"].Value<int>("BillType");
            if (billType == 0)
            {
                // The original dynamic request, not the JObject cast, is passed on, and the
                // service's return value goes back unwrapped.
                return EditForDBJRD(request);
            }
            else
            {
                return EditForDTSQD(request);
            }
        }

        //编辑
        private dynamic EditForDBJRD(dynamic request)
        {
            var service = new DBJRDService();
            var dat = service.Edit(request);
            return dat;
        }
        //编辑
        private dynamic EditForDTSQD(dynamic request)
        {
            var service = new DTSQDService();
            var dat = service.Edit(request);
            return dat;
        }

        //删除
        public dynamic EditDelete(dynamic request)
        {
            // Only djbh is checked, and it is checked before billtype is read, so a request
            // without djbh never reaches a service.
            var checkRet = CheckArgumentForEditDelete(request);
            if (!checkRet.Item1)
            {
                return GenRet.Error(checkRet.Item2);
            }

            JObject obj = request as JObject;
            // Read from the top level of the JSON body. A value other than 0 selects DTSQD.
            var billType = obj.Value<int>("billtype");
            if (billType == 0)
            {
                return EditDeleteForDBJRD(request);
            }
            else
            {
                return EditDeleteForDTSQD(request);
            }
        }

        //删除
        private dynamic EditDeleteForDBJRD(dynamic request)
        {
            // The service returns a count, and any value above 0 counts as success. For example, 1
            // gives "删除成功" and 0 gives "删除失败".
            var service = new DBJRDService();
            var dat = service.EditDelete(request);
            if (dat > 0)
            {
                return GenRet.Success("删除成功");
            }
            return GenRet.Error("删除失败");
        }
        //删除
        private dynamic EditDeleteForDTSQD(dynamic request)
        {
            var service = new DTSQDService();
            var dat = service.EditDelete(request);
            if (dat > 0)
            {
                return GenRet.Success("删除成功");
            }
            return GenRet.Error("删除失败");
        }

        //打印
        public dynamic EditPrint(dynamic request)
        {
            // No djbh check is made here, unlike EditDelete. The bill type is read the same way.
            JObject obj = request as JObject;
            var billType = obj.Value<int>("billtype");
            if (billType == 0)
            {
                return EditPrintForDBJRD(request);
            }
            else
            {
                return EditPrintForDTSQD(request);
            }
        }

        //打印
        private dynamic EditPrintForDBJRD(dynamic request)
        {
            // A count above 0 from EditPrint is a success, and 0 or less is reported as a failure.
            var service = new DBJRDService();
            var dat = service.EditPrint(request);
            if (dat > 0)
            {
                return GenRet.Success("打印成功");
            }
            return GenRet.Error("打印失败");
        }
        //打印
        private dynamic EditPrintForDTSQD(dynamic request)
        {
            var service = new DTSQDService();
            var dat = service.EditPrint(request);
            if (dat > 0)
            {
                return GenRet.Success("打印成功");
            }
            return GenRet.Error("打印失败");
        }

        /// <summary>
        /// Checks the parameters one by one and returns the message for the first one that is empty
        /// or null. For example, with rq and billtype present but billstatus empty, only the
        /// billstatus message is returned.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            var rq = request["rq"];
            var billType = request["billtype"];
            var billStatus = request["billstatus"];
            var allChannels = request["allchannels"];
            var allCustomers = request["allcustomers"];
            var stocksBrowse = request["stocksbrowse"];
            var onlyEditSelfBill = request["onlyeditselfbill"];
            var userCode = request["usercode"];
            // rq must be present even though the date filter itself comes from the XML field rq
            // with daterange.
            if (string.IsNullOrEmpty(rq))
            {
                return Tuple.Create(false, "对不起,缺少参数rq");
            }
            if (string.IsNullOrEmpty(billType))
            {
                return Tuple.Create(false, "对不起,缺少参数biltype");
            }
            if (string.IsNullOrEmpty(billStatus))
            {
                return Tuple.Create(false, "对不起,缺少参数billstatus");
            }
            if (string.IsNullOrEmpty(allChannels))
            {
                return Tuple.Create(false, "对不起,缺少参数allchannels");
            }
            if (string.IsNullOrEmpty(stocksBrowse))
            {
                return Tuple.Create(false, "对不起,缺少参数stocksbrowse");
            }
            if (string.IsNullOrEmpty(onlyEditSelfBill))
            {
                return Tuple.Create(false, "对不起,缺少参数onlyeditselfbill");
            }
            if (string.IsNullOrEmpty(userCode))
            {
                return Tuple.Create(false, "对不起,缺少参数usercode");
            }
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// The request is cast to JObject and djbh is read at the top level. An empty string fails
        /// the same way as a missing key.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForEditDelete(dynamic request)
        {
            JObject form = request as JObject;
            var djbh = form.Value<string>("djbh");

            if (string.IsNullOrEmpty(djbh))
            {
                return Tuple.Create(false, "对不起,缺少参数djbh");
            }
            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Doubles every single quote so that the value stays inside the quoted SQL literal it is
        /// placed into. For example, a'b becomes a''b, and null stays null.
        /// </summary>
        private static string EscapeSql(string value)
        {
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
