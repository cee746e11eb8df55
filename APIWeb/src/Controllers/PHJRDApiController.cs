/*
 * Exposes Web API actions that list, show, edit, delete, print and lock two kinds of bills stored
 * in the PHJRD and PTSQD tables, which share one column layout. Each public action reads a
 * bill-type value and hands off to a private per-table method. For lists, that method builds a
 * filtered, paged and summed query. For the other actions, it passes the request straight to
 * PHJRDService or PTSQDService. A list query is built in a fixed order: an XML settings string is
 * loaded into the request, turned into a ParamQuery, and then given extra SQL predicates for
 * status, channel, warehouse, bill-maker and goods before the service runs it. Validation helpers
 * return a Tuple of success flag and message, and the public actions turn a failure into
 * GenRet.Error before any dispatch.
 */
using System;
using System.Linq;
using System.Web.Http;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Utils;
using Bralalia.Data;
using API.Web.Models;

namespace API.Web.Controllers
{
    /// <summary>
    /// Holds no fields, and every action creates a fresh service instance per call, so nothing is
    /// shared between requests.
    /// </summary>
    public class PHJRDApiController : ApiController
    {
        /// <summary>
        ///获取商店配货订单或者商店退货申请单列表
        /// </summary>
        /// <param name="request">
        /// rq: 日期范围   不可以设置defaultxmlstring 值为:{"daterange":{"from":"2017-01-01","to":"2017-06-30"}}
        /// billtype:单据类型 0 获取商店配货订单 1 获取商店退货申请单
        /// billstatus:单据状态 0 全部 1 未审核 2 已生效 3 已确认 4-执行中
        /// allchannels: 经销商和商店的数据（1 只查询商店数据 0 查询商店和经销商的数据）
        /// stocksbrowse: 是否有仓库浏览权限 （ 1 有仓库浏览权限 0 没有仓库浏览权限）
        /// usercode: 操作用户ID
        /// djbh: 单据编号
        /// username: 只能查本人自己的单据
        /// onlyeditselfbill: 是否只能看自己单据
        /// vDefine3: 可以看关联业务员
        /// spdm：商品代码
        /// </param>
        /// <returns>请求的数据</returns>
        public object Get(RequestWrapper request)
        {
            // Validation runs before billtype is read, so a request missing rq, billtype,
            // billstatus, allchannels, stocksbrowse or usercode never reaches a query. GetPHJRD
            // and GetPTSQD depend on this, because they call ToLower on usercode without their own
            // null check.
            var invalid = CheckArgumentForGet(request);
            if (!invalid.Item1)
                return GenRet.Error(invalid.Item2);

            // Only 0 selects PHJRD; any other value, such as 1 or 5, goes to PTSQD.
            var billType = GConvert.To<int>(request["billtype"], 0);
            if (billType == 0)
                return GetPHJRD(request);
            else
                return GetPTSQD(request);
        }

        /// <summary>
        ///获取商店配货订单
        /// </summary>
        /// <param name="request">
        /// rq :日期
        /// billstatus:单据状态 0 全部 1 未审核 2 已生效 3 已确认 4-执行中
        /// allchannels: 经销商和商店的数据（1 只查询商店数据 0 查询商店和经销商的数据）
        /// stocksbrowse: 是否有仓库浏览权限 （ 1 有仓库浏览权限 0 没有仓库浏览权限）
        /// usercode: 操作用户ID
        /// djbh: 单据编号
        /// username: 只能查本人自己的单据
        /// onlyeditselfbill: 是否只能看自己单据
        /// vDefine3: 可以看关联业务员
        /// spdm：商品代码
        /// </param>
        /// <returns>请求的数据</returns>
        private object GetPHJRD(RequestWrapper request)
        {
            // The settings drive the query builder. SL_3N and JE_1N are computed as SL minus SL_3
            // and JE minus JE_1, with NULL read as 0, so SL 10 with SL_3 NULL gives SL_3N 10.
            // INNER JOINs drop a bill whose QDDM, DM1, DM2, DM4 or FPLX has no match in its lookup
            // table, while LEFT JOINs keep bills with no employee, payment mode or bank account.
            // BillType is the constant 0 so results from both tables can be told apart.
            var setting = @"<settings defaultOrderBy='PHJRD.RQ Desc,PHJRD.DJBH Desc'>
                            <select>
                                 PHJRD.DJBH,0 AS BillType,PHJRD.RQ,PHJRD.QDDM,QUDAO.QDMC,
                                 PHJRD.DM1,DRCK.CKMC as DRCKMC,PHJRD.DM2, DCCK.CKMC as DCCKMC,
                                 PHJRD.BYZD1, PHJRD.BYZD5, PHJRD.BYZD12, PHJRD.YGDM,YUANGONG.YGMC,PHJRD.DM4,DDLX.DDMC,PHJRD.FPLX,FPLX.FPMC,
                                 SL-isnull(SL_3, 0) as SL_3N,PHJRD.SL, PHJRD.SL_3, PHJRD.SL_1, PHJRD.SL_2,
                                 PHJRD.JE, PHJRD.JE_1, JE-isnull(JE_1, 0) as JE_1N, PHJRD.BZJE,
                                 PHJRD.YXRQ,PHJRD.LL,PHJRD.SCQK,PHJRD.JE_2,PHJRD.JE_3,PHJRD.ZSR,SFKFS.FSMC as FSMC,PHJRD.LLR,YHZH.ZHMC as ZHMC,
                                 PHJRD.JZ, PHJRD.JZR, PHJRD.JZRQ,PHJRD.JS, PHJRD.JSR, PHJRD.JSRQ,PHJRD.SP, PHJRD.SPR, PHJRD.SPRQ,PHJRD.SH,PHJRD.SHR, PHJRD.SHRQ,
                                 PHJRD.ZDR, PHJRD.RQ_4,PHJRD.BYZD4,PHJRD.RQ_3,PHJRD.BZ
                            </select>
                            <from>
                                 PHJRD WITH (NOLOCK)
                                 INNER JOIN QUDAO ON PHJRD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as DRCK ON PHJRD.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU as DCCK ON PHJRD.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON PHJRD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN DDLX ON PHJRD.DM4 = DDLX.DDDM 
                                 INNER JOIN FPLX ON PHJRD.FPLX = FPLX.FPDM 
                                 LEFT JOIN SFKFS on PHJRD.ZSR =  SFKFS.FSDM 
                                 LEFT join YHZH on PHJRD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='PHJRD.djbh' cp='like'></field>
                                <field name='PHJRD.rq' cp='daterange'></field>
                                <field name='PHJRD.dm2' cp='equal'></field>
                                <field name='PHJRD.dm1' cp='equal'></field>
                                <field name='PHJRD.ygdm' cp='equal'></field>
                                <field name='PHJRD.zdr' cp='like'></field>
                                <field name='PHJRD.bz' cp='like'></field>
                            </where>
                        </settings>";
            // Settings are loaded before ToParamQuery, and every later AndWhere and Summary call
            // works on the ParamQuery that call returns.
            request.LoadSettingXmlString(setting);
            // Below, allchannels equal to "0" keeps only bills whose QDDM is linked to usercode in
            // USERCHANNELS, and stocksbrowse equal to "0" keeps only bills whose DM2 warehouse is
            // listed for usercode in UserStocksBrowse. Any other value, including "1", adds no
            // predicate. The user code is passed through EscapeSql before being put inside the
            // quoted literal.
            var param = request.ToParamQuery();

            //status
            var billStatus = GConvert.To<int>(request["billstatus"]);
            // A billstatus of 0 (all) or below adds no status predicate. Values above 4 pass this
            // test, but CreateStatusConditionForPHJRD adds nothing for them.
            if (billStatus > 0)
                CreateStatusConditionForPHJRD(param, billStatus);

            //allchannels
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                //(allchannels) 经销商和商店的数据（1 只查询商店数据 0 查询商店和经销商的数据）
                param.AndWhere("", "", cp =>
                    $"Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{EscapeSql(request["usercode"])}' and USERCHANNELS.QDDM=PHJRD.QDDM)");
            }

            //stocksbrowse
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                //(stocksbrowse) 是否有仓库浏览权限 （ 1 有仓库浏览权限 0 没有仓库浏览权限）
                param.AndWhere("", "", cp =>
                    $"Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{EscapeSql(request["usercode"])}' and UserStocksBrowse.CKDM=PHJRD.DM2)");
            }

            // The database keyword of the Sys connection string names the database that holds
            // SM_USER for the related-salesperson filter. It is read on every call even when that
            // filter is not used, and the DbConnectionStringBuilder indexer throws if the keyword
            // is absent.
            var cs = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            var dbNameUng = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = cs }["database"].ToString();
            //只能查本人自己的单据
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // Taken when onlyeditselfbill is "1" and usercode is not admin in any letter case
                // (ToLower makes ADMIN match too). The bill maker ZDR must then equal username
                // exactly.
                param.AndWhere("", "", cp =>
                        $"PHJRD.ZDR='{EscapeSql(request["username"])}'");
            }
            //可以看其关联业务员单据
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")
            {
                // Reached only when the previous branch was skipped, onlyeditselfbill is empty or
                // "0", the user is not admin, and vDefine3 is "0". ZDR must then be one of the
                // user names that UserCoop links to usercode through SM_USER in the system
                // database. With vDefine3 "1" or empty, no maker filter is added at all.
                var query = $@"(SELECT b.vUserName FROM UserCoop A,[{dbNameUng}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{EscapeSql(request["usercode"])}')";
                param.AndWhere("", "", cp => $"PHJRD.ZDR in {query}");
            }

            //版本扩展
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Applies only when no bill number is given, and keeps bills that have at least
                // one PHJRDMX detail row with that SPDM.
                var extendQuery = $"(SELECT DJBH FROM dbo.PHJRDMX WITH (NOLOCK) WHERE PHJRDMX.SPDM = '{EscapeSql(request["spdm"])}')";
                param.AndWhere("", 0, data => $"DJBH in {extendQuery}");
            }
            // ZJF is used only when DJBH and spdm are both empty, so spdm wins when both are sent.
            // The subquery maps ZJF to goods through ShangPin, then to bill numbers through the
            // detail rows.
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                var extendQuery = $"(SELECT PHJRDMX.DJBH FROM dbo.PHJRDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON PHJRDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{EscapeSql(request["ZJF"])}')";
                param.AndWhere("", 0, data => $"DJBH in {extendQuery}");
            }
            // Totals of SL, JE and BZJE are requested along with the page. ISNULL turns each total
            // into 0 instead of NULL when no row matches.
            param.Summary($@"Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");
            var service = new PHJRDService();
            // The result is wrapped as success with a fixed message even when it holds no rows.
            var retObj = service.GetDynamicListWithPaging(param);
            return GenRet.Success("商店配货订单列表", retObj);
        }

        /// <summary>
        ///创建商店配货订单状态查询条件
        /// </summary>
        /// <param name="param">查询参数</param>
        /// <param name="billStatus">单据状态 1 未审核 2 已生效 3 已确认 4-执行中</param>
        private void CreateStatusConditionForPHJRD(ParamQuery param, int billStatus)
        {
            // Status comes from flag columns with NULL read as 0: 1 is JZ=0 and SP=0; 2 is JZ=1,
            // JS=0, SP=0; 3 is JS=1, SH=0, SP=1; 4 is JS=0, SP=1. For example, a bill with JZ=1,
            // JS=0, SP=1 matches only 4, and one with JS=1, SH=1, SP=1 matches none.
            if (billStatus == 1)
                param.AndWhere("", 0, data => $"(isnull(PHJRD.JZ,0) = 0 and isnull(PHJRD.SP,0) = 0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => $"(isnull(PHJRD.JZ,0) = 1 and isnull(PHJRD.JS,0) = 0 and isnull(PHJRD.SP,0) = 0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => $"(isnull(PHJRD.JS,0) = 1 and isnull(PHJRD.SH,0) = 0 and isnull(PHJRD.SP,0) = 1)");
            else if (billStatus == 4)
                param.AndWhere("", 0, data => $"(isnull(PHJRD.JS,0) = 0 and isnull(PHJRD.SP,0) = 1)");
        }

        /// <summary>
        ///获取商店退货申请单
        /// </summary>
        /// <param name="request">
        /// rq :日期
        /// billstatus:单据状态 0 全部 1 未审核 2 已生效 3 已确认 4-执行中
        /// allchannels: 经销商和商店的数据（1 只查询商店数据 0 查询商店和经销商的数据）
        /// stocksbrowse: 是否有仓库浏览权限 （ 1 有仓库浏览权限 0 没有仓库浏览权限）
        /// usercode: 操作用户ID
        /// djbh: 单据编号
        /// username: 只能查本人自己的单据
        /// onlyeditselfbill: 是否只能看自己单据
        /// vDefine3: 可以看关联业务员
        /// spdm：商品代码
        /// </param>
        /// <returns>请求的数据</returns>
        private object GetPTSQD(RequestWrapper request)
        {
            // Same columns, joins and where fields as the PHJRD list, applied to PTSQD. BillType
            // is the constant 1 here.
            var setting = @"<settings defaultOrderBy='PTSQD.RQ Desc,PTSQD.DJBH Desc'>
                            <select>
                                 PTSQD.DJBH,1 AS BillType,PTSQD.RQ,PTSQD.QDDM,QUDAO.QDMC,
                                 PTSQD.DM1,DRCK.CKMC as DRCKMC,PTSQD.DM2, DCCK.CKMC as DCCKMC,
                                 PTSQD.BYZD1, PTSQD.BYZD5, PTSQD.BYZD12, PTSQD.YGDM,YUANGONG.YGMC,PTSQD.DM4,DDLX.DDMC,PTSQD.FPLX,FPLX.FPMC,
                                 SL-isnull(SL_3, 0) as SL_3N,PTSQD.SL, PTSQD.SL_3, PTSQD.SL_1, PTSQD.SL_2,
                                 PTSQD.JE, PTSQD.JE_1, JE-isnull(JE_1, 0) as JE_1N, PTSQD.BZJE,
                                 PTSQD.YXRQ,PTSQD.LL,PTSQD.SCQK,PTSQD.JE_2,PTSQD.JE_3,PTSQD.ZSR,SFKFS.FSMC as FSMC,PTSQD.LLR,YHZH.ZHMC as ZHMC,
                                 PTSQD.JZ, PTSQD.JZR, PTSQD.JZRQ,PTSQD.JS, PTSQD.JSR, PTSQD.JSRQ,PTSQD.SP, PTSQD.SPR, PTSQD.SPRQ,PTSQD.SH,PTSQD.SHR, PTSQD.SHRQ,
                                 PTSQD.ZDR, PTSQD.RQ_4,PTSQD.BYZD4,PTSQD.RQ_3,PTSQD.BZ
                            </select>
                            <from>
                                 PTSQD WITH (NOLOCK)
                                 INNER JOIN QUDAO ON PTSQD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as DRCK ON PTSQD.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU as DCCK ON PTSQD.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON PTSQD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN DDLX ON PTSQD.DM4 = DDLX.DDDM 
                                 INNER JOIN FPLX ON PTSQD.FPLX = FPLX.FPDM 
                                 LEFT JOIN SFKFS on PTSQD.ZSR =  SFKFS.FSDM 
                                 LEFT join YHZH on PTSQD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='PTSQD.djbh' cp='like'></field>
                                <field name='PTSQD.rq' cp='daterange'></field>
                                <field name='PTSQD.dm2' cp='equal'></field>
                                <field name='PTSQD.dm1' cp='equal'></field>
                                <field name='PTSQD.ygdm' cp='equal'></field>
                                <field name='PTSQD.zdr' cp='like'></field>
                                <field name='PTSQD.bz' cp='like'></field>
                            </where>
                        </settings>";
            // As in the PHJRD path, settings must be loaded before ToParamQuery is called.
            request.LoadSettingXmlString(setting);
            // The allchannels and stocksbrowse rules below match the PHJRD ones, checking
            // PTSQD.QDDM against USERCHANNELS and PTSQD.DM2 against UserStocksBrowse for usercode.
            var param = request.ToParamQuery();

            //status
            var billStatus = GConvert.To<int>(request["billstatus"]);
            // Uses the PTSQD copy of the status mapping; 0 or below means no status filter.
            if (billStatus > 0)
                CreateStatusConditionForPTSQD(param, billStatus);

            //allchannels
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                //(allchannels) 经销商和商店的数据（1 只查询商店数据 0 查询商店和经销商的数据）
                param.AndWhere("", "", cp =>
                    $"Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{EscapeSql(request["usercode"])}' and USERCHANNELS.QDDM=PTSQD.QDDM)");
            }

            //stocksbrowse
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                //(stocksbrowse) 是否有仓库浏览权限 （ 1 有仓库浏览权限 0 没有仓库浏览权限）
                param.AndWhere("", "", cp =>
                    $"Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{EscapeSql(request["usercode"])}' and UserStocksBrowse.CKDM=PTSQD.DM2)");
            }

            // Read per call only to name the database in the cross-database SM_USER reference
            // below.
            var cs = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            var dbNameUng = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = cs }["database"].ToString();
            //只能查本人自己的单据
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // usercode is non-empty here because Get validated it before dispatching; without
                // that, ToLower would throw on null.
                param.AndWhere("", "", cp =>
                        $"PTSQD.ZDR='{EscapeSql(request["username"])}'");
            }
            //可以看其关联业务员单据
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")
            {
                // Restricts ZDR to the user names that UserCoop and SM_USER link to the escaped
                // usercode.
                var query = $@"(SELECT b.vUserName FROM UserCoop A,[{dbNameUng}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{EscapeSql(request["usercode"])}')";
                param.AndWhere("", "", cp => $"PTSQD.ZDR in {query}");
            }

            //版本扩展
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // PTSQDMX detail rows decide the spdm match, and it is applied only when no bill
                // number is given.
                var extendQuery = $"(SELECT DJBH FROM dbo.PTSQDMX WITH (NOLOCK) WHERE PTSQDMX.SPDM = '{EscapeSql(request["spdm"])}')";
                param.AndWhere("", 0, data => $"DJBH in {extendQuery}");
            }
            // ZJF is ignored whenever DJBH or spdm is present.
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                var extendQuery = $"(SELECT PTSQDMX.DJBH FROM dbo.PTSQDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON PTSQDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{EscapeSql(request["ZJF"])}')";
                param.AndWhere("", 0, data => $"DJBH in {extendQuery}");
            }
            // Same zero-defaulted SL, JE and BZJE totals as the PHJRD list.
            param.Summary($@"Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");
            var service = new PTSQDService();
            // Runs the assembled PTSQD query with paging through PTSQDService.
            var retObj = service.GetDynamicListWithPaging(param);
            return GenRet.Success("商店退货申请单列表", retObj);
        }

        /// <summary>
        ///创建商店退货申请单状态查询条件
        /// </summary>
        /// <param name="param">查询参数</param>
        /// <param name="billStatus">单据状态 1 未审核 2 已生效 3 已确认 4-执行中</param>
        private void CreateStatusConditionForPTSQD(ParamQuery param, int billStatus)
        {
            // Same flag-to-status mapping as CreateStatusConditionForPHJRD, using PTSQD columns;
            // values outside 1 to 4 add nothing.
            if (billStatus == 1)
                param.AndWhere("", 0, data => $"(isnull(PTSQD.JZ,0) = 0 and isnull(PTSQD.SP,0) = 0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => $"(isnull(PTSQD.JZ,0) = 1 and isnull(PTSQD.JS,0) = 0 and isnull(PTSQD.SP,0) = 0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => $"(isnull(PTSQD.JS,0) = 1 and isnull(PTSQD.SH,0) = 0 and isnull(PTSQD.SP,0) = 1)");
            else if (billStatus == 4)
                param.AndWhere("", 0, data => $"(isnull(PTSQD.JS,0) = 0 and isnull(PTSQD.SP,0) = 1)");
        }

        /// <summary>
        ///SQL 字符串值转义
        /// </summary>
        private static string EscapeSql(string value)
        {
            // Doubles each single quote so the value can sit inside a quoted SQL literal, so a'b
            // becomes a''b. Null stays null, and an interpolated null renders as empty text,
            // giving ''.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        ///获取单据详情
        /// </summary>
        /// <param name="request">请求参数
        /// djbh:单据编号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// ckdm:仓库
        /// askcount:请求记录数 默认 50 暂时无用
        /// </param>
        /// <returns>请求的数据</returns>
        public object GetDetails(RequestWrapper request)
        {
            // No argument check runs here: billtype 0 selects PHJRD, any other value selects
            // PTSQD, and the whole request is handed to the service.
            var billType = GConvert.To<int>(request["billtype"], 0);
            if (billType == 0)
                return GetDetailsForPHJRD(request);
            else
                return GetDetailsForPTSQD(request);
        }

        /// <summary>
        ///获取商店配货订单单据明细
        /// </summary>
        /// <param name="request">请求参数
        /// djbh:单据编号
        /// ckdm:仓库 
        /// location:所在货位
        /// askcount:请求记录数 默认 50 暂时无用
        /// </param>
        /// <returns>请求的数据</returns>
        private object GetDetailsForPHJRD(RequestWrapper request)
        {
            var service = new PHJRDService();
            // The request is passed unchanged; this method only wraps the service result in a
            // success message.
            var retObj = service.GetDetails(request);
            return GenRet.Success("商店配货订单单据明细", retObj);
        }

        /// <summary>
        ///获取商店退货申请单单据明细
        /// </summary>
        /// <param name="request">请求参数
        /// djbh:单据编号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// ckdm:仓库
        /// location:所在货位
        /// askcount:请求记录数 默认 50 暂时无用
        /// </param>
        /// <returns>请求的数据</returns>
        private object GetDetailsForPTSQD(RequestWrapper request)
        {
            var service = new PTSQDService();
            // Same pass-through as GetDetailsForPHJRD, using PTSQDService.
            var retObj = service.GetDetails(request);
            return GenRet.Success("商店退货申请单单据明细", retObj);
        }

        /// <summary>
        ///获取商店配货订单商品汇总或者商店退货申请单商品汇总明细
        /// </summary>
        /// <param name="request">请求参数
        /// djbh:单据编号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// ckdm:仓库
        /// location:所在货位
        /// askcount:请求记录数 默认 50 暂时无用
        /// </param>
        /// <returns>请求的数据</returns>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            // Same dispatch rule as GetDetails, also without validation.
            var billType = GConvert.To<int>(request["billtype"], 0);
            if (billType == 0)
                return GetDetailsByGoodsForPHJRD(request);
            else
                return GetDetailsByGoodsForPTSQD(request);
        }

        /// <summary>
        ///获取商店配货订单商品汇总明细
        /// </summary>
        /// <param name="request">请求参数
        /// djbh:单据编号
        /// ckdm:仓库
        /// location:所在货位
        /// askcount:请求记录数 默认 50 暂时无用
        /// </param>
        /// <returns>请求的数据</returns>
        private object GetDetailsByGoodsForPHJRD(RequestWrapper request)
        {
            var service = new PHJRDService();
            // The goods-level summary comes from the service, and the wrapper always reports
            // success.
            var retObj = service.GetDetailsByGoods(request);
            return GenRet.Success("商店配货订单商品汇总明细", retObj);
        }

        /// <summary>
        ///获取商店退货申请单商品汇总明细
        /// </summary>
        /// <param name="request">请求参数
        /// djbh:单据编号
        /// ckdm:仓库
        /// location:所在货位
        /// askcount:请求记录数 默认 50 暂时无用
        /// </param>
        /// <returns>请求的数据</returns>
        private object GetDetailsByGoodsForPTSQD(RequestWrapper request)
        {
            var service = new PTSQDService();
            // Same pass-through as GetDetailsByGoodsForPHJRD, using PTSQDService.
            var retObj = service.GetDetailsByGoods(request);
            return GenRet.Success("商店退货申请单商品汇总明细", retObj);
        }

        /// <summary>
        ///编辑：经制、经审、审批、财审
        /// </summary>
        /// <param name="request">参数
        /// form
        ///    djbh: 单据编号
        ///    ckdm: 配出仓库
        ///    gentype: 类型 jz-经制 js-经审 sp-审批 sh-财审
        ///    username: 操作人姓名 
        ///    BillType: 单据类型 0 商店配货订单 1 商店退货申请单
        /// body:
        ///    配货商品信息
        /// </param>
        /// <returns>请求的数据</returns> 
        public object Edit(dynamic request)
        {
            // Unlike the other edit actions, the bill type is read from the nested form object
            // under the key BillType (capital B), and no argument check runs first. A request
            // without a form object therefore fails here, before any service is called.
            var billType = (request as JObject)["form"].Value<int>("BillType");
            if (billType == 0)
                return EditForPHJRD(request);
            else
                return EditForPTSQD(request);
        }

        /// <summary>
        ///编辑：经制、经审、审批、财审
        /// </summary>
        /// <param name="request">参数
        /// form
        ///    djbh: 单据编号
        ///    ckdm: 配出仓库
        ///    gentype: 类型 jz-经制 js-经审 sp-审批 sh-财审
        ///    username: 操作人姓名 
        /// body:
        ///    配货商品信息
        /// </param>
        /// <returns>请求的数据</returns> 
        private object EditForPHJRD(dynamic request)
        {
            var service = new PHJRDService();
            // The service result is returned as is, without a GenRet wrapper, so callers receive
            // whatever PHJRDService.Edit produces.
            var retObj = service.Edit(request);
            return retObj;
        }

        /// <summary>
        ///编辑：经制、经审、审批、财审
        /// </summary>
        /// <param name="request">参数
        /// form
        ///    djbh: 单据编号
        ///    ckdm: 配出仓库
        ///    gentype: 类型 jz-经制 js-经审 sp-审批 sh-财审
        ///    username: 操作人姓名 
        /// body:
        ///    配货商品信息
        /// </param>
        /// <returns>请求的数据</returns>
        private object EditForPTSQD(dynamic request)
        {
            var service = new PTSQDService();
            // Same unwrapped pass-through as EditForPHJRD, using PTSQDService.
            var retObj = service.Edit(request);
            return retObj;
        }

        /// <summary>
        ///编辑：删除单据
        /// </summary>
        /// <param name="request">参数
        /// djbh:单号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// </param>
        /// <returns>请求的数据</returns>
        public object EditDelete(dynamic request)
        {
            // Requires djbh and billtype before dispatching. A request that is not a JObject
            // becomes null inside the check, and the field reads there throw.
            var invalid = CheckArgumentForEditDelete(request);
            if (!invalid.Item1)
                return GenRet.Error(invalid.Item2);

            // billtype is read from the top level with a lowercase key, and the check above has
            // already ensured it is present.
            var billType = (request as JObject).Value<int>("billtype");
            if (billType == 0)
                return EditDeleteForPHJRD(request);
            else
                return EditDeleteForPTSQD(request);
        }

        /// <summary>
        ///编辑：删除单据
        /// </summary>
        /// <param name="request">参数
        /// djbh:单号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// </param>
        /// <returns>请求的数据</returns>
        private object EditDeleteForPHJRD(dynamic request)
        {
            var service = new PHJRDService();
            // retObj is dynamic because request is dynamic, so the comparison below is resolved at
            // run time against whatever EditDelete returns.
            var retObj = service.EditDelete(request);
            // Any count above 0 reports deletion success; 0 or below reports failure.
            if (retObj > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }

        /// <summary>
        ///编辑：删除单据
        /// </summary>
        /// <param name="request">参数
        /// djbh:单号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// </param>
        /// <returns>请求的数据</returns>
        private object EditDeleteForPTSQD(dynamic request)
        {
            var service = new PTSQDService();
            var retObj = service.EditDelete(request);
            // Same rule as the PHJRD path: a positive result means deleted.
            if (retObj > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }

        /// <summary>
        ///编辑：打印单据
        /// </summary>
        /// <param name="request">参数
        /// djbh:单号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// </param>
        /// <returns>请求的数据</returns>
        public object EditPrint(dynamic request)
        {
            // Printing reuses the delete check, so only djbh and billtype are required.
            var invalid = CheckArgumentForEditDelete(request);
            if (!invalid.Item1)
                return GenRet.Error(invalid.Item2);

            var billType = (request as JObject).Value<int>("billtype");
            if (billType == 0)
                return EditPrintForPHJRD(request);
            else
                return EditPrintForPTSQD(request);
        }

        /// <summary>
        ///编辑：打印单据
        /// </summary>
        /// <param name="request">参数
        /// djbh:单号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// </param>
        /// <returns>请求的数据</returns>
        private object EditPrintForPHJRD(dynamic request)
        {
            var service = new PHJRDService();
            var retObj = service.EditPrint(request);
            // A positive result from EditPrint reports printed; 0 or below reports failure.
            if (retObj > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }

        /// <summary>
        ///编辑：打印单据
        /// </summary>
        /// <param name="request">参数
        /// djbh:单号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// </param>
        /// <returns>请求的数据</returns>
        private object EditPrintForPTSQD(dynamic request)
        {
            var service = new PTSQDService();
            var retObj = service.EditPrint(request);
            // Same positive-result rule for PTSQD printing.
            if (retObj > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }

        /// <summary>
        ///编辑：锁定(锁定生效)
        /// </summary>
        /// <param name="request">参数
        ///    djbh: 单据编号
        ///    ckdm: 配出仓库
        ///    gentype: 类型 jz-经制 js-经审 sp-审批 sh-财审
        ///    username: 操作人姓名 
        ///    billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// </param>
        /// <returns>请求的数据</returns> 
        public object EditJS(dynamic request)
        {
            // The lock action requires djbh, ckdm, gentype, username and billtype before
            // dispatching. The request is cast to JObject, so any other dynamic type arrives as
            // null and the check throws.
            var invalid = CheckArgumentForEditJS(request as JObject);
            if (!invalid.Item1)
                return GenRet.Error(invalid.Item2);

            // billtype is taken from the top level, as in EditDelete and EditPrint.
            var billType = (request as JObject).Value<int>("billtype");
            if (billType == 0)
                return EditJSForPHJRD(request);
            else
                return EditJSForPTSQD(request);
        }

        /// <summary>
        ///编辑：锁定(经制、经审、审批、财审)
        /// </summary>
        /// <param name="request">参数
        ///    djbh: 单据编号
        ///    ckdm: 配出仓库
        ///    gentype: 类型 jz-经制 js-经审 sp-审批 sh-财审
        ///    username: 操作人姓名 
        /// </param>
        /// <returns>请求的数据</returns> 
        private object EditJSForPHJRD(dynamic request)
        {
            var service = new PHJRDService();
            // The lock result is returned unwrapped, so success and error shapes come from
            // PHJRDService.EditJS.
            var retObj = service.EditJS(request);
            return retObj;
        }

        /// <summary>
        ///编辑：锁定(经制、经审、审批、财审)
        /// </summary>
        /// <param name="request">参数
        ///    djbh: 单据编号
        ///    ckdm: 配出仓库
        ///    gentype: 类型 jz-经制 js-经审 sp-审批 sh-财审
        ///    username: 操作人姓名 
        /// </param>
        /// <returns>请求的数据</returns> 
        private object EditJSForPTSQD(dynamic request)
        {
            var service = new PTSQDService();
            // Same unwrapped pass-through as EditJSForPHJRD, using PTSQDService.
            var retObj = service.EditJS(request);
            return retObj;
        }

        /// <summary>
        ///检查编辑：锁定(经制、经审、审批、财审)参数
        /// </summary>
        /// <param name="data">参数
        /// djbh: 单据编号
        /// ckdm: 配出仓库
        /// gentype: 类型 jz-经制 js-经审 sp-审批 sh-财审
        /// username: 操作人姓名 
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// </param>
        /// <returns>成功 true/失败 false ,错误提示语句</returns>
        private Tuple<bool, string> CheckArgumentForEditJS(JObject data)
        {
            // Value<string> returns null for a missing key and the text of a number token, so a
            // billtype sent as the number 0 becomes "0" and passes.
            var djbh = data.Value<string>("djbh");
            var ckdm = data.Value<string>("ckdm");
            var gentype = data.Value<string>("gentype");
            var username = data.Value<string>("username");
            var billType = data.Value<string>("billtype");
            // Fields are checked in this order and only the first missing one is reported. For
            // example, a request missing both ckdm and username gets the ckdm message.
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
            // Success carries an empty message, which callers ignore.
            return Tuple.Create(true, "");
        }

        /// <summary>
        ///检查获取数据参数
        /// </summary>
        /// <param name="request">参数
        /// rq: 日期范围
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// billstatus:单据状态 0 全部 1 未审核 2 已生效 3 已确认 4-执行中
        /// allchannels: 经销商和商店的数据（1 只查询商店数据 0 查询商店和经销商的数据）
        /// stocksbrowse: 是否有仓库浏览权限 （ 1 有仓库浏览权限 0 没有仓库浏览权限）
        /// usercode: 操作用户ID
        /// </param>
        /// <returns>成功 true/失败 false ,错误提示语句</returns>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            // Values are only tested for null or empty; their format, such as the date range in rq
            // or a numeric billtype, is not checked here.
            var rq = request["rq"];
            var billType = request["billtype"];
            var billStatus = request["billstatus"];
            var allChannels = request["allchannels"];
            var stocseBrowse = request["stocksbrowse"];
            var userCode = request["usercode"];
            // The first missing field wins, in the order rq, billtype, billstatus, allchannels,
            // stocksbrowse, usercode. Optional filters such as username and vDefine3 are not
            // required.
            if (string.IsNullOrEmpty(rq))
                return Tuple.Create(false, "对不起,缺少参数rq");
            if (string.IsNullOrEmpty(billType))
                return Tuple.Create(false, "对不起,缺少参数biltype");
            if (string.IsNullOrEmpty(billStatus))
                return Tuple.Create(false, "对不起,缺少参数billstatus");
            if (string.IsNullOrEmpty(allChannels))
                return Tuple.Create(false, "对不起,缺少参数allchannels");
            if (string.IsNullOrEmpty(stocseBrowse))
                return Tuple.Create(false, "对不起,缺少参数stocksbrowse");
            if (string.IsNullOrEmpty(userCode))
                return Tuple.Create(false, "对不起,缺少参数usercode");
            return Tuple.Create(true, "");
        }
   
        /// <summary>
        ///检查编辑:删除，打印订单状态参数
        /// </summary>
        /// <param name="request">参数
        /// djbh:单据编号
        /// billtype:单据类型 0 商店配货订单 1 商店退货申请单
        /// </param>
        /// <returns>成功 true/失败 false ,错误提示语句</returns>
        private Tuple<bool, string> CheckArgumentForEditDelete(object request)
        {
            // The parameter is typed object so dynamic callers can pass their request directly.
            // The cast yields null for anything other than a JObject.
            var data = request as JObject;
            var djbh = data.Value<string>("djbh");
            var billType = data.Value<string>("billtype");
            // Only the first missing field is reported, djbh before billtype.
            if (string.IsNullOrEmpty(djbh))
                return Tuple.Create(false, "对不起,缺少参数djbh");
            if (string.IsNullOrEmpty(billType))
                return Tuple.Create(false, "对不起,缺少参数billType");
            return Tuple.Create(true, "");
        }
    }   
}
