/*
 * Serves list, detail and edit requests for two kinds of bills that share one column layout. It
 * uses the SDPHD tables and SDPHDService when the bill type is 0, and the SDTHD tables and
 * SDTHDService for any other value. Each public action reads the bill type, then hands the request
 * to one of a pair of private per-type helpers. The list path loads a settings XML of columns,
 * joins and filter fields into the request, turns it into a ParamQuery, appends SQL conditions
 * built from request flags, adds column totals and runs a paged query. Edit-style actions pass the
 * JSON body to the service and return its result, or map its row count to a success or error
 * reply.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Net.Http.Headers;
using System.Web.Http;
using System.Web.Mvc;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using API.Web.Models;
using System.IO;
using System.Configuration;

namespace API.Web.Controllers
{
    /// <summary>
    /// 配货单据接口控制器
    /// </summary>
    public class SDPHDApiController : ApiController
    {
        // 获得配货单据列表
        public object Get(RequestWrapper request)
        {
            // Validation runs before any query is built, so the required flags, including
            // usercode, are non-empty when the list helpers read them. If one is missing, the
            // first such flag is reported and nothing is queried.
            var ret = CheckArgumentForGet(request);

            if (!ret.Item1)
                return GenRet.Error(ret.Item2, "");

            // Bill type 0 selects SDPHD. Any other number, such as 1 or 5, selects SDTHD, because
            // only 0 is tested. The 0 passed to GConvert is the fallback value for the conversion.
            var billType = GConvert.To<int>(request["billtype"], 0);

            if (billType == 0)
                return GetForSDPHD(request);
            else
                return GetForSDTHD(request);
        }

        private object GetForSDPHD(RequestWrapper request)
        {
            // The settings give the selected columns, the joins and the default order (newest date
            // first, then bill number descending). They also list the filter fields that
            // ToParamQuery reads from the request: bill number and remark match with like, rq
            // matches as a date range, and the rest match by equality. The four INNER JOINs drop
            // bills whose QDDM, DM1, DM2 or DM4 has no match, while the three LEFT JOINs keep such
            // bills with null names.
            var settingXml = @"<settings defaultOrderBy='SDPHD.RQ Desc,SDPHD.DJBH Desc'>
                            <select>
                                 SDPHD.DJBH, 0 AS BillType, SDPHD.RQ, SDPHD.QDDM,QUDAO.QDMC,
                                 SDPHD.DM1,DRCK.CKMC as DRCKMC,SDPHD.DM2,CANGKU.CKMC as CKMC,
                                 SDPHD.BYZD1, SDPHD.BYZD5, SDPHD.BYZD12, SDPHD.YGDM,YUANGONG.YGMC,SDPHD.DM4,FHLX.LXMC,
                                 SDPHD.SL,SDPHD.JE,SDPHD.BZJE,SDPHD.FYJE,SDPHD.ZRJE,SDPHD.HXJE,SDPHD.YSJE,SDPHD.BYZD8,SDPHD.JE_1,SDPHD.JE_2,
                                 SDPHD.ZSR,SFKFS.FSMC,SDPHD.LLR,YHZH.ZHMC,SDPHD.LL,SDPHD.BYZD9,
                                 SDPHD.YS,SDPHD.YSR,SDPHD.YSRQ,SDPHD.JZ,SDPHD.JZR,SDPHD.JZRQ,
                                 SDPHD.ZDR,SDPHD.RQ_4,SDPHD.BYZD4,SDPHD.RQ_3,SDPHD.BZ
                            </select>
                            <from>
                                 SDPHD WITH (NOLOCK)
                                 INNER JOIN QUDAO ON SDPHD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as DRCK ON SDPHD.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU ON SDPHD.DM2 = CANGKU.CKDM 
                                 LEFT JOIN YUANGONG ON SDPHD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON SDPHD.DM4 = FHLX.LXDM 
                                 LEFT JOIN SFKFS ON SDPHD.ZSR = SFKFS.FSDM 
                                 LEFT JOIN YHZH ON SDPHD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='SDPHD.djbh' cp='like'></field>
                                <field name='SDPHD.rq' cp='daterange'></field>
                                <field name='SDPHD.dm2' cp='equal'></field>
                                <field name='SDPHD.dm1' cp='equal'></field>
                                <field name='SDPHD.dm4' cp='equal'></field>
                                <field name='SDPHD.ygdm' cp='equal'></field>
                                <field name='SDPHD.ys' cp='equal'></field>
                                <field name='SDPHD.bz' cp='like'></field>
                            </where>
                        </settings>";

            // The settings must be loaded before ToParamQuery, which builds the query from them.
            request.LoadSettingXmlString(settingXml);

            // 构建参数对象查询
            var query = request.ToParamQuery();

            var billStatus = GConvert.To<int>(request["billstatus"]);

            // Status codes 1 to 3 each add one condition. A status of 0, a negative number or any
            // other number leaves the list unfiltered by status.
            if (billStatus > 0)
                CreateStatusConditionForSDPHD(query, billStatus);

            // Each of the three scope checks applies only when its flag is exactly "0". It then
            // limits the list to bills whose channel, DM1 customer or DM2 stock is linked to
            // usercode in the matching user table. Any other value leaves that scope open, and so
            // does an absent allcustomers flag, which validation does not require.
            if (!ValidateHelper.IsNull(request["allchannels"])
                && request["allchannels"] == "0")
            {
                // usercode goes through EscapeSqlValue because it is spliced into a quoted SQL
                // literal. A code such as ab'c becomes ab''c and stays inside the quotes.
                query.AndWhere("", "", data => String.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=SDPHD.QDDM)", EscapeSqlValue(request["usercode"])));
            }

            if (!ValidateHelper.IsNull(request["allcustomers"])
                && request["allcustomers"] == "0")
            {
                query.AndWhere("", "", data => String.Format("Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{0}' and USERCUSTOMERS.KHDM=SDPHD.DM1)", EscapeSqlValue(request["usercode"])));
            }

            if (!ValidateHelper.IsNull(request["stocksbrowse"])
                && request["stocksbrowse"] == "0")
            {
                query.AndWhere("", "", data => String.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=SDPHD.DM2)", EscapeSqlValue(request["usercode"])));
            }

            var connectionStr = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // The database name comes from the "database" key of the Sys connection string. It is
            // used below to reach SM_USER in that database by a three-part name.
            var dbName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionStr }["database"].ToString();

            // When onlyeditselfbill is "1", non-admin users see only bills whose ZDR equals their
            // username. The admin test lowercases usercode, so "Admin" or "ADMIN" also skip both
            // ownership filters.
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"])
                && request["onlyeditselfbill"] == "1"
                && !request["usercode"].ToLower().Equals("admin"))
            {
                query.AndWhere("", "", cp => String.Format("SDPHD.ZDR='{0}'", EscapeSqlValue(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0")
                && !request["usercode"].ToLower().Equals("admin")
                && !ValidateHelper.IsNull(request["vDefine3"])
                && request["vDefine3"] == "0")
            {
                // When onlyeditselfbill is absent or "0" and vDefine3 is "0", a non-admin user
                // sees bills whose ZDR is a user name that UserCoop links to their usercode
                // through SM_USER. An onlyeditselfbill of "2", for example, adds neither ownership
                // filter.
                var condition = string.Format(@"(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", dbName, EscapeSqlValue(request["usercode"]));
                query.AndWhere("", "", cp => "SDPHD.ZDR in " + condition);
            }

            // The item filters apply only when no DJBH is given, and the ZJF filter only when spdm
            // is also empty, so the precedence is DJBH, then spdm, then ZJF. Each item filter
            // keeps bills with at least one SDPHDMX detail row that matches the item.
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                var condition = string.Format(@"(SELECT DJBH FROM dbo.SDPHDMX WITH (NOLOCK) WHERE SDPHDMX.SPDM = '{0}')", EscapeSqlValue(request["spdm"]));
                query.AndWhere("", 0, data => "DJBH in " + condition);
            }

            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // ZJF is matched on the ShangPin table, which is joined to the detail rows by
                // SPDM.
                var condition = string.Format(@"(SELECT SDPHDMX.DJBH FROM dbo.SDPHDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON SDPHDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", EscapeSqlValue(request["ZJF"]));
                query.AndWhere("", 0, data => "DJBH in " + condition);
            }

            // Totals are taken over the filtered rows. Isnull turns the null that SUM returns for
            // an empty result into 0.
            query.Summary("Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(BYZD8), 0) as BYZD8,Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(JE_1), 0) as JE_1");

            var service = new SDPHDService();

            // The service runs the query with paging, and the result goes out unchanged inside the
            // success wrapper.
            var list = service.GetDynamicListWithPaging(query);

            return GenRet.Success("配货出库单列表", list);
        }

        private object GetForSDTHD(RequestWrapper request)
        {
            // These settings match the SDPHD settings but read from SDTHD. BillType is fixed at 1
            // in every row, matching the BillType key that Edit reads to choose this path.
            var settingXml = @"<settings defaultOrderBy='SDTHD.RQ Desc,SDTHD.DJBH Desc'>
                            <select>
                                 SDTHD.DJBH, 1 AS BillType, SDTHD.RQ, SDTHD.QDDM,QUDAO.QDMC,
                                 SDTHD.DM1,DRCK.CKMC as DRCKMC,SDTHD.DM2,CANGKU.CKMC as CKMC,
                                 SDTHD.BYZD1, SDTHD.BYZD5, SDTHD.BYZD12, SDTHD.YGDM,YUANGONG.YGMC,SDTHD.DM4,FHLX.LXMC,
                                 SDTHD.SL,SDTHD.JE,SDTHD.BZJE,SDTHD.FYJE,SDTHD.ZRJE,SDTHD.HXJE,SDTHD.YSJE,SDTHD.BYZD8,SDTHD.JE_1,SDTHD.JE_2,
                                 SDTHD.ZSR,SFKFS.FSMC,SDTHD.LLR,YHZH.ZHMC,SDTHD.LL,SDTHD.BYZD9,
                                 SDTHD.YS,SDTHD.YSR,SDTHD.YSRQ,SDTHD.JZ,SDTHD.JZR,SDTHD.JZRQ,
                                 SDTHD.ZDR,SDTHD.RQ_4,SDTHD.BYZD4,SDTHD.RQ_3,SDTHD.BZ
                            </select>
                            <from>
                                 SDTHD WITH (NOLOCK)
                                 INNER JOIN QUDAO ON SDTHD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as DRCK ON SDTHD.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU ON SDTHD.DM2 = CANGKU.CKDM 
                                 LEFT JOIN YUANGONG ON SDTHD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON SDTHD.DM4 = FHLX.LXDM 
                                 LEFT JOIN SFKFS ON SDTHD.ZSR = SFKFS.FSDM 
                                 LEFT JOIN YHZH ON SDTHD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='SDTHD.djbh' cp='like'></field>
                                <field name='SDTHD.rq' cp='daterange'></field>
                                <field name='SDTHD.dm2' cp='equal'></field>
                                <field name='SDTHD.dm1' cp='equal'></field>
                                <field name='SDTHD.dm4' cp='equal'></field>
                                <field name='SDTHD.ygdm' cp='equal'></field>
                                <field name='SDTHD.ys' cp='equal'></field>
                                <field name='SDTHD.bz' cp='like'></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(settingXml);

            // 构建参数对象查询
            var query = request.ToParamQuery();

            // The steps below mirror GetForSDPHD one for one against the SDTHD and SDTHDMX tables.
            // Changing one list path without the other makes the two bill types filter
            // differently.
            var billStatus = GConvert.To<int>(request["billstatus"]);

            if (billStatus > 0)
                CreateStatusConditionForSDTHD(query, billStatus);

            if (!ValidateHelper.IsNull(request["allchannels"])
                && request["allchannels"] == "0")
            {
                query.AndWhere("", "", data => String.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=SDTHD.QDDM)", EscapeSqlValue(request["usercode"])));
            }

            if (!ValidateHelper.IsNull(request["allcustomers"])
                && request["allcustomers"] == "0")
            {
                query.AndWhere("", "", data => String.Format("Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{0}' and USERCUSTOMERS.KHDM=SDTHD.DM1)", EscapeSqlValue(request["usercode"])));
            }

            if (!ValidateHelper.IsNull(request["stocksbrowse"])
                && request["stocksbrowse"] == "0")
            {
                query.AndWhere("", "", data => String.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=SDTHD.DM2)", EscapeSqlValue(request["usercode"])));
            }

            var connectionStr = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            var dbName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connectionStr }["database"].ToString();

            if (!ValidateHelper.IsNull(request["onlyeditselfbill"])
                && request["onlyeditselfbill"] == "1"
                && !request["usercode"].ToLower().Equals("admin"))
            {
                query.AndWhere("", "", cp => String.Format("SDTHD.ZDR='{0}'", EscapeSqlValue(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0")
                && !request["usercode"].ToLower().Equals("admin")
                && !ValidateHelper.IsNull(request["vDefine3"])
                && request["vDefine3"] == "0")
            {
                var condition = string.Format(@"(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", dbName, EscapeSqlValue(request["usercode"]));
                query.AndWhere("", "", cp => "SDTHD.ZDR in " + condition);
            }

            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                var condition = string.Format(@"(SELECT DJBH FROM dbo.SDTHDMX WITH (NOLOCK) WHERE SDTHDMX.SPDM = '{0}')", EscapeSqlValue(request["spdm"]));
                query.AndWhere("", 0, data => "DJBH in " + condition);
            }

            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                var condition = string.Format(@"(SELECT SDTHDMX.DJBH FROM dbo.SDTHDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON SDTHDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", EscapeSqlValue(request["ZJF"]));
                query.AndWhere("", 0, data => "DJBH in " + condition);
            }

            query.Summary("Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(BYZD8), 0) as BYZD8,Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(JE_1), 0) as JE_1");

            var service = new SDTHDService();

            var list = service.GetDynamicListWithPaging(query);

            return GenRet.Success("配货入库单列表", list);
        }

        private static string EscapeSqlValue(string value)
        {
            // Doubles every single quote so the value can sit inside a SQL string literal; for
            // example, it's becomes it''s. A null stays null, and String.Format renders it as
            // empty text.
            return value == null ? null : value.Replace("'", "''");
        }

        private void CreateStatusConditionForSDPHD(ParamQuery param, int billStatus)
        {
            // Worked cases, reading a null BYZD9 as 0: status 1 keeps BYZD8=5 with BYZD9 null,
            // status 2 keeps BYZD8=0 with BYZD9=3, and status 3 keeps BYZD8=0 with BYZD9=0. A bill
            // where both are nonzero, or where BYZD8 is null, matches none of the three.
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(SDPHD.BYZD8<>0 and Isnull(SDPHD.BYZD9,0)=0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(SDPHD.BYZD8=0 and Isnull(SDPHD.BYZD9,0)>0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(SDPHD.BYZD8=0 and Isnull(SDPHD.BYZD9,0)=0)");
        }

        private void CreateStatusConditionForSDTHD(ParamQuery param, int billStatus)
        {
            // Applies the same three conditions as the SDPHD version to the SDTHD columns.
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(SDTHD.BYZD8<>0 and Isnull(SDTHD.BYZD9,0)=0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(SDTHD.BYZD8=0 and Isnull(SDTHD.BYZD9,0)>0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(SDTHD.BYZD8=0 and Isnull(SDTHD.BYZD9,0)=0)");
        }

        // 获得配货单据明细
        public object GetDetails(RequestWrapper request)
        {
            // Details take no validation here. The bill type alone chooses the service, and the
            // request is passed through unchanged.
            var billType = GConvert.To<int>(request["billtype"], 0);

            if (billType == 0)
                return GetDetailsForSDPHD(request);
            else
                return GetDetailsForSDTHD(request);
        }

        private object GetDetailsForSDPHD(RequestWrapper request)
        {
            var service = new SDPHDService();

            var list = service.GetDetails(request);

            return GenRet.Success("配货单据明细", list);
        }

        private object GetDetailsForSDTHD(RequestWrapper request)
        {
            var service = new SDTHDService();

            var list = service.GetDetails(request);

            return GenRet.Success("配货单据明细", list);
        }

        // 修改配货单据表
        public object Edit(dynamic request)
        {
            // Edit reads the type from the BillType key inside the form object of the JSON body.
            // EditPrint, EditDelete and EditBZ read a top-level lowercase billtype instead, and
            // EditBatchCopy reads a top-level BillType. The whole body still goes to the service.
            var jObject = request as Newtonsoft.Json.Linq.JObject;

            var billType = jObject["form"].Value<int>("BillType");

            if (billType == 0)
                return EditForSDPHD(request);
            else
                return EditForSDTHD(request);
        }

        private object EditForSDPHD(dynamic request)
        {
            var service = new SDPHDService();

            // The service result is returned as is, with no success or error wrapping added here.
            var ret = service.Edit(request);

            return ret;
        }

        private object EditForSDTHD(dynamic request)
        {
            var service = new SDTHDService();

            var ret = service.Edit(request);

            return ret;
        }

        // 批量复制配货订单表
        public object EditBatchCopy(dynamic request)
        {
            var jObject = request as Newtonsoft.Json.Linq.JObject;

            // Here BillType is read from the top level of the body, not from a form object.
            var billType = jObject.Value<int>("BillType");

            if (billType == 0)
                return EditBatchCopyForSDPHD(request);
            else
                return EditBatchCopyForSDTHD(request);
        }

        private object EditBatchCopyForSDPHD(dynamic request)
        {
            var service = new SDPHDService();

            var ret = service.EditBatchCopy(request);

            return ret;
        }

        private object EditBatchCopyForSDTHD(dynamic request)
        {
            var service = new SDTHDService();

            var ret = service.EditBatchCopy(request);

            return ret;
        }

        // 单据打印状态修改
        public object EditPrint(dynamic request)
        {
            var jObject = request as Newtonsoft.Json.Linq.JObject;

            var billType = jObject.Value<int>("billtype");

            if (billType == 0)
                return EditPrintForSDPHD(request);
            else
                return EditPrintForSDTHD(request);
        }

        private object EditPrintForSDPHD(dynamic request)
        {
            var service = new SDPHDService();

            // The service return is treated as a count: any value above 0 is reported as success,
            // and 0 or below as failure.
            var ret = service.EditPrint(request);

            if (ret > 0)
                return GenRet.Success("打印成功", "");
            else
                return GenRet.Error("打印失败", "");
        }

        private object EditPrintForSDTHD(dynamic request)
        {
            var service = new SDTHDService();

            var ret = service.EditPrint(request);

            if (ret > 0)
                return GenRet.Success("打印成功", "");
            else
                return GenRet.Error("打印失败", "");
        }

        // 删除配货单据表
        public object EditDelete(dynamic request)
        {
            // The djbh check runs first, so a body without a bill number is rejected before the
            // type is read or a service is created.
            var ret = CheckArgumentForEditDelete(request);

            if (!ret.Item1)
                return GenRet.Error(ret.Item2, "");

            var jObject = request as Newtonsoft.Json.Linq.JObject;

            var billType = jObject.Value<int>("billtype");

            if (billType == 0)
                return EditDeleteForSDPHD(request);
            else
                return EditDeleteForSDTHD(request);
        }

        private object EditDeleteForSDPHD(dynamic request)
        {
            var service = new SDPHDService();

            // As with printing, only a positive count from the service counts as a successful
            // delete.
            var ret = service.EditDelete(request);

            if (ret > 0)
                return GenRet.Success("删除成功", "");
            else
                return GenRet.Error("删除失败", "");
        }

        private object EditDeleteForSDTHD(dynamic request)
        {
            var service = new SDTHDService();

            var ret = service.EditDelete(request);

            if (ret > 0)
                return GenRet.Success("删除成功", "");
            else
                return GenRet.Error("删除失败", "");
        }

        // 配货单据_备注修改
        public object EditBZ(dynamic request)
        {
            // Remark edits reuse the delete validation, so they also need a non-empty top-level
            // djbh.
            var ret = CheckArgumentForEditDelete(request);

            if (!ret.Item1)
                return GenRet.Error(ret.Item2, "");

            var jObject = request as Newtonsoft.Json.Linq.JObject;

            var billType = jObject.Value<int>("billtype");

            if (billType == 0)
                return EditBZForSDPHD(request);
            else
                return EditBZForSDTHD(request);
        }

        private object EditBZForSDPHD(dynamic request)
        {
            var service = new SDPHDService();

            var ret = service.EditBZ(request);

            if (ret > 0)
                return GenRet.Success("修改成功", "");
            else
                return GenRet.Error("修改失败", "");
        }

        private object EditBZForSDTHD(dynamic request)
        {
            var service = new SDTHDService();

            var ret = service.EditBZ(request);

            if (ret > 0)
                return GenRet.Success("修改成功", "");
            else
                return GenRet.Error("修改失败", "");
        }

        /// <summary>
        /// Checks run in a fixed order and stop at the first gap. For example, a request with rq
        /// but without billstatus or usercode is rejected only for billstatus. Empty strings count
        /// as missing, and allcustomers, username and vDefine3 are not required.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            var rq = request["rq"];
            var billstatus = request["billstatus"];
            var allchannels = request["allchannels"];
            var stocksbrowse = request["stocksbrowse"];
            var usercode = request["usercode"];

            if (String.IsNullOrEmpty(rq))
                return Tuple.Create(false, "对不起,缺少参数rq");
            else if (String.IsNullOrEmpty(billstatus))
                return Tuple.Create(false, "对不起,缺少参数billstatus");
            else if (String.IsNullOrEmpty(allchannels))
                return Tuple.Create(false, "对不起,缺少参数allchannels");
            else if (String.IsNullOrEmpty(stocksbrowse))
                return Tuple.Create(false, "对不起,缺少参数stocksbrowse");
            else if (String.IsNullOrEmpty(usercode))
                return Tuple.Create(false, "对不起,缺少参数usercode");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Reads the body as a JObject and requires a non-empty value at the lowercase top-level
        /// djbh key. It returns (true, "") when the key is present, or (false, message) naming the
        /// missing parameter.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForEditDelete(Object request)
        {
            var jObject = request as Newtonsoft.Json.Linq.JObject;

            var djbh = jObject.Value<string>("djbh");

            if (String.IsNullOrEmpty(djbh))
                return Tuple.Create(false, "对不起,缺少参数djbh");

            return Tuple.Create(true, "");
        }
    }
}
