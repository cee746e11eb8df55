/*
 * Serves list, detail, save, delete, print, generate and analysis requests for two kinds of bills
 * stored in the JORDER and JTSQD tables. A bill type of 0 routes to JORDER and any other value
 * routes to JTSQD; the analysis endpoint routes on djxz instead. The two list methods build an XML
 * settings string of select, from and where parts, load it into the request and turn it into a
 * ParamQuery. They then append raw SQL conditions for bill status, channel and warehouse rights,
 * bill maker and product lookup, and a service pages the rows with column totals. The detail,
 * save, delete, print and generate calls mostly validate the required keys and pass the request on
 * to JORDERService or JTSQDService. Request values placed into SQL text go through EscapeSqlValue
 * first.
 */
using System;
using System.Net.Http;
using Newtonsoft.Json.Linq;
using System.Web.Http;
using Bralalia.Core;
using Bralalia.Utils;
using System.ComponentModel.DataAnnotations;
using System.Configuration;
using API.Web.Models;

namespace API.Web.Controllers
{
    /// <summary>
    /// 进货订单及退货申请单Api
    /// </summary>
    public class JORDERApiController : ApiController
    {
        /// <summary>
        /// 进退货单据列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic Get(RequestWrapper request)
        {
            // Validation runs before routing, so both list kinds require the same six parameters.
            // Only the first missing one is reported, and no query runs.
            var check = CheckArgumentForGet(request);
            if (!check.Item1)
            {
                return GenRet.Error(check.Item2);
            }

            // Routes on billtype: 0 gives the JORDER list, and every other value, 1 included,
            // gives the JTSQD list.
            var billType = request["billtype"].To<int>(0);
            if (billType == 0)
                return GetJORDER(request);
            return GetJTSQD(request);
        }

        /// <summary>
        /// 进货订单单据列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetJORDER(RequestWrapper request)
        {
            #region 参数值定义
            // Sorts newest date first, and the bill number breaks ties between bills with the same
            // date.
            var defaultOrderBy = "JORDER.RQ Desc,JORDER.DJBH Desc";
            // Besides the raw columns, three remainders are computed per row, each treating a null
            // subtrahend as 0: SL_3N = SL - SL_3, SL_2N = SL - SL_3 - SL_2 and JE_1N = JE - JE_1.
            // For SL 10, SL_3 3 and SL_2 null, SL_3N and SL_2N are both 7. The constant 0 AS
            // BillType tags each row, so a client can send it back to Edit, which routes on
            // form.BillType.
            var selectFields =
                @"JORDER.DJBH, 0 AS BillType, JORDER.RQ, JORDER.QDDM,QUDAO.QDMC,
                                 JORDER.DM1,GONGHUOSHANG.GHSMC as GHSMC,JORDER.DM2,CANGKU.CKMC as CKMC,
                                 JORDER.BYZD1, JORDER.BYZD5, JORDER.BYZD12, JORDER.YGDM,YUANGONG.YGMC,JORDER.DM4,DDLX.DDMC,JORDER.FPLX,FPLX.FPMC,
                                 JORDER.SL,JORDER.SL_3, SL-isnull(SL_3, 0) as SL_3N, JORDER.SL_1,JORDER.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N,
                                 JORDER.JE, JORDER.JE_1, JE-isnull(JE_1, 0) as JE_1N, JORDER.BZJE,
                                 isnull(JORDER.YXRQ,'') AS YXRQ,JORDER.LL,JORDER.SCQK,JORDER.JE_2,JORDER.JE_3,JORDER.ZSR,SFKFS.FSMC,JORDER.LLR,YHZH.ZHMC,
                                 JORDER.JZ, JORDER.JZR, JORDER.JZRQ,JORDER.JS, JORDER.JSR, JORDER.JSRQ,JORDER.SP, JORDER.SPR, JORDER.SPRQ,JORDER.SH,JORDER.SHR, JORDER.SHRQ,
                                 JORDER.ZDR, JORDER.RQ_4,JORDER.BYZD4,JORDER.RQ_3,JORDER.BZ";

            // NOLOCK reads the header without taking shared locks, so rows being changed by other
            // transactions can appear. The inner joins drop any bill whose QDDM, DM2, DM1, DM4 or
            // FPLX code has no matching lookup row. YUANGONG, SFKFS and YHZH are left joins, so a
            // missing match there keeps the bill with a null name column.
            var fromClause =
@"JORDER
WITH
    (NOLOCK
    )
     INNER JOIN
     QUDAO
     ON
         JORDER.QDDM = QUDAO.QDDM
     INNER JOIN
     CANGKU
     ON
         JORDER.DM2 = CANGKU.CKDM
     INNER JOIN
     GONGHUOSHANG
     ON
         JORDER.DM1 = GONGHUOSHANG.GHSDM
     LEFT JOIN
     YUANGONG
     ON
         JORDER.YGDM = YUANGONG.YGDM
     INNER JOIN
     DDLX
     ON
         JORDER.DM4 = DDLX.DDDM
     INNER JOIN
     FPLX
     ON
         JORDER.FPLX = FPLX.FPDM
     LEFT JOIN
     SFKFS
     ON
         JORDER.ZSR =  SFKFS.FSDM
    LEFT join
     YHZH ON JORDER.LLR = YHZH.ZHDM";
            // Each field element names a column the request can filter on and its comparison kind.
            // rq uses daterange, and it is one of the values CheckArgumentForGet requires.
            var whereClause = @"
<field name='JORDER.djbh' cp='like'></field>
<field name='JORDER.rq' cp='daterange'></field>
<field name='JORDER.dm2' cp='equal'></field>
<field name='JORDER.dm1' cp='equal'></field>
<field name='JORDER.ygdm' cp='equal'></field>
<field name='JORDER.zdr' cp='like'></field>
<field name='JORDER.bz' cp='like'></field>";
            // The parts are assembled into one settings document. defaultOrderBy is interpolated
            // inside single quotes, so its text must not contain a single quote.
            var setting =
$@"<settings defaultOrderBy='{defaultOrderBy}'>
                            <select>
                                 {selectFields}
                            </select>
                            <from>
                                 {fromClause}
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                              {whereClause}
                            </where>
                        </settings>";
            #endregion

            // The settings must be loaded before ToParamQuery, which builds the query from them.
            // Every AndWhere below adds to the query returned here.
            request.LoadSettingXmlString(setting);
            ParamQuery paramQuery = request.ToParamQuery();
            //默认为本单据
            int billStatus = request["billstatus"].To<int>();
            // Only a positive billstatus adds a status filter; 0 or a negative value lists bills
            // in every status.
            if (billStatus > 0)
            {
                CreateStatusConditionForJORDER(paramQuery, billStatus);
            }
            //允许浏览全部往来，如果为0则只浏览授权的往来
            if (!request["allchannels"].IsNull() && request["allchannels"] == "0")
            {
                // Keeps a bill only when USERCHANNELS has a row pairing the caller's usercode with
                // the bill's QDDM. An allchannels value other than "0" skips this filter entirely.
                paramQuery.AndWhere("", "", data =>
                {
                    return
                              string.Format(
                                  "Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=JORDER.QDDM)",
                                  EscapeSqlValue(request["usercode"]));
                });
            }
            //允许浏览全部仓库，如果为0则只浏览授权的仓库
            if (!request["stocksbrowse"].IsNull() && request["stocksbrowse"] == "0")
            {
                // Applies the same rule to warehouses, matching the bill's DM2 against the
                // UserStocksBrowse rows for the caller's usercode. Any stocksbrowse value other
                // than "0" leaves warehouses unrestricted.
                paramQuery.AndWhere("", "", data =>
                {
                    return
                              string.Format(
                                  "Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=JORDER.DM2)",
                                  EscapeSqlValue(request["usercode"]));
                });
            }
            // The system database name comes from the database key of the Sys connection string.
            // It prefixes SM_USER in the coop subquery below, and it is read on every call even
            // when that branch is not taken.
            var conn = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            string systemName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = conn }["database"].ToString();
            //如果是否只编辑自己的单据为1则只能查看自己的单据，如果为0则可以查看合作员工的单据
            if (!request["onlyeditselfbill"].IsNull() && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // When onlyeditselfbill is "1", a non-admin caller sees only bills whose ZDR
                // equals the username value. The admin test lowercases usercode first, so "Admin"
                // also bypasses the filter. usercode is never null here because
                // CheckArgumentForGet requires it.
                paramQuery.AndWhere("", "", cp =>
                {
                    return $"JORDER.ZDR='{EscapeSqlValue(request["username"])}'";
                });
            }
            else if ((request["onlyeditselfbill"].IsNull() || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !request["vDefine3"].IsNull()) && request["vDefine3"] == "0")
            {
                // This branch runs only when onlyeditselfbill is absent or "0", the caller is not
                // admin and vDefine3 is "0". The bill maker must then be one of the user names
                // that UserCoop links to this usercode, resolved through SM_USER in the system
                // database. Any other combination, such as vDefine3 "1", adds no maker filter.
                var sql = $"(SELECT b.vUserName FROM UserCoop A,[{systemName}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{EscapeSqlValue(request["usercode"])}')";
                paramQuery.AndWhere("", "", cp =>
                {
                    return $"JORDER.ZDR in {sql}";
                });
            }
            //业务条码功能（商品快速查询）
            if (request["DJBH"].IsNull() && !request["spdm"].IsNull())
            {
                // Product quick lookup applies only when no DJBH is given. A bill is kept if any
                // of its JORDERMX lines carries the requested SPDM.
                var sql = $"(SELECT DJBH FROM dbo.JORDERMX WITH (NOLOCK) WHERE JORDERMX.SPDM = '{EscapeSqlValue(request["spdm"])}')";
                paramQuery.AndWhere("", 0, data => $"DJBH in {sql}");
            }
            // ZJF is used only when both DJBH and spdm are absent, so spdm takes priority. Bills
            // are matched through detail lines whose product has that ZJF in ShangPin.
            if (request["DJBH"].IsNull() && request["spdm"].IsNull() && !request["ZJF"].IsNull())
            {
                var sql = $"(SELECT JORDERMX.DJBH FROM dbo.JORDERMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON JORDERMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{EscapeSqlValue(request["ZJF"])}')";
                paramQuery.AndWhere("", 0, data => $"DJBH in {sql}");
            }

            // Adds column totals of SL, JE and BZJE over the whole filtered set; Isnull turns an
            // empty set into 0 instead of null.
            paramQuery.Summary(
                @"Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");

            // The service runs the assembled query with paging, and the rows and totals are
            // wrapped in the success envelope.
            JORDERService jorderService = new JORDERService();
            var result = jorderService.GetDynamicListWithPaging(paramQuery);
            return GenRet.Success("商品进货订单列表", result);
        }

        /// <summary>
        /// 根据数据类型参数创建基于BillStatus的条件
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billStatus"></param>
        private void CreateStatusConditionForJORDER(ParamQuery param, int billStatus)
        {
            //整数值1:“草单”；2:“已制单”； 3:“已审核”； 4:“已审批”
            //草单
            if (billStatus == 1)
            {
                // Status 1 matches bills where neither JZ nor SP is set, with null counted as 0.
                param.AndWhere("", 0, data => "(isnull(JORDER.JZ,0) = 0 and isnull(JORDER.SP,0) = 0)");
                return;
            }
            //已制单
            if (billStatus == 2)
            {
                // Status 2 matches bills with JZ set and neither JS nor SP set.
                param.AndWhere("", 0, data => "(isnull(JORDER.JZ,0) = 1 and isnull(JORDER.JS,0) = 0 and isnull(JORDER.SP,0) = 0)");
                return;
            }
            //已审核
            if (billStatus == 3)
            {
                // Status 3 matches bills with JS and SP set but SH not set.
                param.AndWhere("", 0, data => "(isnull(JORDER.JS,0) = 1 and isnull(JORDER.SH,0) = 0 and isnull(JORDER.SP,0) = 1)");
                return;
            }
            //已审批
            if (billStatus == 4)
            {
                // Status 4 matches bills with SP set and JS not set. A billStatus above 4 matches
                // none of the branches and adds no condition.
                param.AndWhere("", 0, data => "(isnull(JORDER.JS,0) = 0 and isnull(JORDER.SP,0) = 1)");
                return;
            }
        }

        /// <summary>
        /// 退货申请单单据列表
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetJTSQD(RequestWrapper request)
        {
            #region 参数值定义
            // GetJTSQD repeats GetJORDER step for step, using JTSQD, the detail table JTSQDMX,
            // JTSQDService and BillType 1. A change to one list usually needs the same change in
            // the other.
            var defaultOrderBy = "JTSQD.RQ Desc,JTSQD.DJBH Desc";
            // Computes the same SL_3N, SL_2N and JE_1N remainders as the JORDER list. The constant
            // 1 AS BillType lets Edit route a returned row back to JTSQD.
            var selectFields =
                @"JTSQD.DJBH, 1 AS BillType, JTSQD.RQ, JTSQD.QDDM,QUDAO.QDMC,
                                 JTSQD.DM1,GONGHUOSHANG.GHSMC as GHSMC,JTSQD.DM2,CANGKU.CKMC as CKMC,
                                 JTSQD.BYZD1, JTSQD.BYZD5, JTSQD.BYZD12, JTSQD.YGDM,YUANGONG.YGMC,JTSQD.DM4,DDLX.DDMC,JTSQD.FPLX,FPLX.FPMC,
                                 JTSQD.SL,JTSQD.SL_3, SL-isnull(SL_3, 0) as SL_3N, JTSQD.SL_1,JTSQD.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N,
                                 JTSQD.JE, JTSQD.JE_1, JE-isnull(JE_1, 0) as JE_1N, JTSQD.BZJE,
                                 isnull(JTSQD.YXRQ,'') AS YXRQ,JTSQD.LL,JTSQD.SCQK,JTSQD.JE_2,JTSQD.JE_3,JTSQD.ZSR,SFKFS.FSMC,JTSQD.LLR,YHZH.ZHMC,
                                 JTSQD.JZ, JTSQD.JZR, JTSQD.JZRQ,JTSQD.JS, JTSQD.JSR, JTSQD.JSRQ,JTSQD.SP, JTSQD.SPR, JTSQD.SPRQ,JTSQD.SH,JTSQD.SHR, JTSQD.SHRQ,
                                 JTSQD.ZDR, JTSQD.RQ_4,JTSQD.BYZD4,JTSQD.RQ_3,JTSQD.BZ";

            // Uses the same join shape as the JORDER list, so JTSQD rows with an unmatched QDDM,
            // DM2, DM1, DM4 or FPLX code are dropped, and unmatched employee, SFKFS or YHZH codes
            // give null names.
            var fromClause =
@"JTSQD
WITH
    (NOLOCK
    )
     INNER JOIN
     QUDAO
     ON
         JTSQD.QDDM = QUDAO.QDDM
     INNER JOIN
     CANGKU
     ON
         JTSQD.DM2 = CANGKU.CKDM
     INNER JOIN
     GONGHUOSHANG
     ON
         JTSQD.DM1 = GONGHUOSHANG.GHSDM
     LEFT JOIN
     YUANGONG
     ON
         JTSQD.YGDM = YUANGONG.YGDM
     INNER JOIN
     DDLX
     ON
         JTSQD.DM4 = DDLX.DDDM
     INNER JOIN
     FPLX
     ON
         JTSQD.FPLX = FPLX.FPDM
     LEFT JOIN
     SFKFS
     ON
         JTSQD.ZSR =  SFKFS.FSDM
    LEFT join
     YHZH ON JTSQD.LLR = YHZH.ZHDM";
            // Offers the same filterable columns as the JORDER list, qualified with JTSQD.
            var whereClause = @"
<field name='JTSQD.djbh' cp='like'></field>
<field name='JTSQD.rq' cp='daterange'></field>
<field name='JTSQD.dm2' cp='equal'></field>
<field name='JTSQD.dm1' cp='equal'></field>
<field name='JTSQD.ygdm' cp='equal'></field>
<field name='JTSQD.zdr' cp='like'></field>
<field name='JTSQD.bz' cp='like'></field>";
            var setting =
$@"<settings defaultOrderBy='{defaultOrderBy}'>
                            <select>
                                 {selectFields}
                            </select>
                            <from>
                                 {fromClause}
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                              {whereClause}
                            </where>
                        </settings>";
            #endregion

            // As in the JORDER list, the settings are loaded before the ParamQuery is built from
            // them.
            request.LoadSettingXmlString(setting);
            ParamQuery paramQuery = request.ToParamQuery();
            //默认为本单据
            int billStatus = request["billstatus"].To<int>();
            if (billStatus > 0)
            {
                // Applies the same four-state status table as the JORDER list, checked against the
                // JTSQD flag columns.
                CreateStatusConditionForJTSQD(paramQuery, billStatus);
            }
            //允许浏览全部往来，如果为0则只浏览授权的往来
            if (!request["allchannels"].IsNull() && request["allchannels"] == "0")
            {
                // Channel rights are checked against JTSQD.QDDM.
                paramQuery.AndWhere("", "", data =>
                {
                    return
                              string.Format(
                                  "Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=JTSQD.QDDM)",
                                  EscapeSqlValue(request["usercode"]));
                });
            }
            //允许浏览全部仓库，如果为0则只浏览授权的仓库
            if (!request["stocksbrowse"].IsNull() && request["stocksbrowse"] == "0")
            {
                // Warehouse rights are checked against JTSQD.DM2.
                paramQuery.AndWhere("", "", data =>
                {
                    return
                              string.Format(
                                  "Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=JTSQD.DM2)",
                                  EscapeSqlValue(request["usercode"]));
                });
            }
            var conn = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            string systemName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = conn }["database"].ToString();
            //如果是否只编辑自己的单据为1则只能查看自己的单据，如果为0则可以查看合作员工的单据
            if (!request["onlyeditselfbill"].IsNull() && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // Under the self-only rule, JTSQD.ZDR must equal the caller's username.
                paramQuery.AndWhere("", "", cp =>
                {
                    return $"JTSQD.ZDR='{EscapeSqlValue(request["username"])}'";
                });
            }
            else if ((request["onlyeditselfbill"].IsNull() || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !request["vDefine3"].IsNull()) && request["vDefine3"] == "0")
            {
                // Under the coop rule, JTSQD.ZDR must be one of the linked user names from the
                // system database.
                var sql = $"(SELECT b.vUserName FROM UserCoop A,[{systemName}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{EscapeSqlValue(request["usercode"])}')";
                paramQuery.AndWhere("", "", cp =>
                {
                    return $"JTSQD.ZDR in {sql}";
                });
            }
            //业务条码功能（商品快速查询）
            if (request["DJBH"].IsNull() && !request["spdm"].IsNull())
            {
                // The product lookup searches JTSQDMX lines for the SPDM, and only when DJBH is
                // absent.
                var sql = $"(SELECT DJBH FROM dbo.JTSQDMX WITH (NOLOCK) WHERE JTSQDMX.SPDM = '{EscapeSqlValue(request["spdm"])}')";
                paramQuery.AndWhere("", 0, data => $"DJBH in {sql}");
            }
            if (request["DJBH"].IsNull() && request["spdm"].IsNull() && !request["ZJF"].IsNull())
            {
                // The ZJF lookup joins JTSQDMX to ShangPin and runs only when DJBH and spdm are
                // both absent.
                var sql = $"(SELECT JTSQDMX.DJBH FROM dbo.JTSQDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON JTSQDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{EscapeSqlValue(request["ZJF"])}')";
                paramQuery.AndWhere("", 0, data => $"DJBH in {sql}");
            }
            // Totals the same three columns as the JORDER list.
            paramQuery.Summary(
                @"Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");

            // The variable named jorderService holds a JTSQDService.
            JTSQDService jorderService = new JTSQDService();
            var result = jorderService.GetDynamicListWithPaging(paramQuery);
            return GenRet.Success("商品退货申请单列表", result);
        }

        /// <summary>
        /// 根据数据类型参数创建基于BillStatus的条件
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billStatus"></param>
        private void CreateStatusConditionForJTSQD(ParamQuery param, int billStatus)
        {
            //整数值1:“草单”；2:“已制单”； 3:“已审核”； 4:“已审批”
            //草单
            if (billStatus == 1)
            {
                // Status 1 requires neither JZ nor SP to be set on the JTSQD bill.
                param.AndWhere("", 0, data => "(isnull(JTSQD.JZ,0) = 0 and isnull(JTSQD.SP,0) = 0)");
                return;
            }
            //已制单
            if (billStatus == 2)
            {
                param.AndWhere("", 0, data => "(isnull(JTSQD.JZ,0) = 1 and isnull(JTSQD.JS,0) = 0 and isnull(JTSQD.SP,0) = 0)");
                return;
            }
            //已审核
            if (billStatus == 3)
            {
                param.AndWhere("", 0, data => "(isnull(JTSQD.JS,0) = 1 and isnull(JTSQD.SH,0) = 0 and isnull(JTSQD.SP,0) = 1)");
                return;
            }
            //已审批
            if (billStatus == 4)
            {
                // Status 4 requires SP set and JS not set; values outside 1 to 4 add nothing.
                param.AndWhere("", 0, data => "(isnull(JTSQD.JS,0) = 0 and isnull(JTSQD.SP,0) = 1)");
                return;
            }
        }

        /// <summary>
        /// 获取进退货单据单据及明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetDetails(RequestWrapper request)
        {
            // Routes the same way as Get, but without argument validation; the whole request goes
            // to the service, which decides which keys it reads.
            var billType = request["billtype"].To<int>(0);
            if (billType == 0)
                return GetDetailsForJORDER(request);
            return GetDetailsForJTSQD(request);
        }

        /// <summary>
        /// 获取进货订单单据明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsForJORDER(RequestWrapper request)
        {
            // Which bill is loaded, and from which keys, is decided inside
            // JORDERService.GetDetails.
            var ret = new JORDERService().GetDetails(request);
            return GenRet.Success("商品进货订单单据明细", ret);
        }

        /// <summary>
        /// 获取退货申请单单据明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsForJTSQD(RequestWrapper request)
        {
            // The JTSQD details come from JTSQDService.GetDetails under the same contract.
            var ret = new JTSQDService().GetDetails(request);
            return GenRet.Success("商品退货申请单单据明细", ret);
        }

        /// <summary>
        /// 保存进退货单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic Edit(object request)
        {
            // Routes on BillType inside the form object, not on a top-level billtype. The request
            // must be a JObject with a form member; otherwise the cast gives null and the lookup
            // throws.
            JObject data = request as JObject;
            var billType = data["form"].Value<int>("BillType");
            if (billType == 0)
                return EditForJORDER(request);
            return EditForJTSQD(request);
        }

        /// <summary>
        /// 保存进货订单单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditForJORDER(dynamic request)
        {
            // The service's result is returned unchanged, without a GenRet wrapper.
            JORDERService service = new JORDERService();
            return service.Edit(request);
        }

        /// <summary>
        /// 保存退货申请单单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditForJTSQD(dynamic request)
        {
            // The JTSQD save also returns the service result unchanged.
            JTSQDService service = new JTSQDService();
            return service.Edit(request);
        }

        /// <summary>
        /// 删除单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic EditDelete(object request)
        {
            // Delete and print share one check: djbh and billtype must both be present and
            // non-empty.
            var check = CheckArgumentForEditDelete(request);
            if (!check.Item1)
                return GenRet.Error(check.Item2);
            JObject data = request as JObject;
            // billtype 0 deletes a JORDER bill, and any other value deletes a JTSQD bill.
            var billType = data.Value<int>("billtype");
            if (billType == 0)
                return EditDeleteForJORDER(request);
            return EditDeleteForJTSQD(request);
        }

        /// <summary>
        /// 删除进货订单单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditDeleteForJORDER(dynamic request)
        {
            // The service result is treated as a count: above 0 reports success, and 0 or below
            // reports failure.
            var ret = new JORDERService().EditDelete(request);
            if (ret > 0)
                return GenRet.Success("删除成功");
            return GenRet.Error("删除失败");
        }

        /// <summary>
        /// 删除退货申请单单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditDeleteForJTSQD(dynamic request)
        {
            // Uses the same count rule for JTSQD deletes.
            var ret = new JTSQDService().EditDelete(request);
            if (ret > 0)
                return GenRet.Success("删除成功");
            return GenRet.Error("删除失败");
        }

        /// <summary>
        /// 单据打印
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic EditPrint(object request)
        {

            // Reuses the delete check, since printing needs the same two keys.
            var check = CheckArgumentForEditDelete(request);
            if (!check.Item1)
                return GenRet.Error(check.Item2);

            JObject data = request as JObject;
            // Routes printing the same way as deleting, on the top-level billtype.
            var billType = data.Value<int>("billtype");
            if (billType == 0)
                return EditPrintForJORDER(request);
            return EditPrintForJTSQD(request);
        }

        /// <summary>
        /// 打印进货订单单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditPrintForJORDER(dynamic request)
        {
            // Any count above 0 means the print was recorded; otherwise an error is returned.
            var ret = new JORDERService().EditPrint(request);
            if (ret > 0)
                return GenRet.Success("打印成功");
            return GenRet.Error("打印失败");
        }

        /// <summary>
        /// 打印退货申请单单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditPrintForJTSQD(dynamic request)
        {
            // Uses the same rule for JTSQD prints.
            var ret = new JTSQDService().EditPrint(request);
            if (ret > 0)
                return GenRet.Success("打印成功");
            return GenRet.Error("打印失败");
        }

        /// <summary>
        /// 单据汇总明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetDetailsByGoods(RequestWrapper request)
        {
            // Routes the per-product summary on billtype, with no argument validation first.
            var billType = request["billtype"].To<int>(0);
            if (billType == 0)
                return GetDetailsByGoodsForJORDER(request);
            return GetDetailsByGoodsForJTSQD(request);
        }

        /// <summary>
        /// 获取进货订单商品汇总明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsByGoodsForJORDER(RequestWrapper request)
        {
            // The grouping by product is done inside JORDERService.GetDetailsByGoods.
            var ret = new JORDERService().GetDetailsByGoods(request);
            return GenRet.Success("批发订单商品汇总明细", ret);
        }

        /// <summary>
        /// 获取退货申请单商品汇总明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetDetailsByGoodsForJTSQD(RequestWrapper request)
        {
            // JTSQDService produces the JTSQD summary the same way.
            var ret = new JTSQDService().GetDetailsByGoods(request);
            return GenRet.Success("批发退货申请单商品汇总明细", ret);
        }

        /// <summary>
        /// 生成单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic EditJS(object request)
        {
            // The request is cast to JObject for validation, and all five keys (djbh, ckdm,
            // gentype, username and billtype) must be present.
            var check = CheckArgumentForEditJS(request as JObject);
            if (!check.Item1)
                return GenRet.Error(check.Item2);

            JObject data = request as JObject;
            // After validation, billtype 0 goes to JORDER and any other value goes to JTSQD.
            var billType = data.Value<int>("billtype");
            if (billType == 0)
                return EditJSForJORDER(request);
            return EditJSForJTSQD(request);
        }

        /// <summary>
        /// 相关操作进货订单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditJSForJORDER(dynamic request)
        {
            // Unlike delete and print, the service result is returned as-is, without GenRet.
            JORDERService service = new JORDERService();
            var ret = service.EditJS(request);
            return ret;
        }

        /// <summary>
        /// 相关操作退货申请单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic EditJSForJTSQD(dynamic request)
        {
            JTSQDService service = new JTSQDService();
            var ret = service.EditJS(request);
            return ret;
        }

        /// <summary>
        /// 单据数据分析
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public dynamic GetOrderDataAnalyse(RequestWrapper request)
        {
            // Routes on djxz rather than billtype: 0 gives the JORDER analysis and any other value
            // the JTSQD one.
            var djxz = request["djxz"].To<int>();
            if (djxz == 0)
                return GetOrderDataAnalyseForJORDER(request);
            return GetOrderDataAnalyseForJTSQD(request);
        }


        /// <summary>
        /// 进货订单数据分析
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetOrderDataAnalyseForJORDER(RequestWrapper request)
        {
            // The sort list mirrors the GROUP BY list. Month and week are written as two digits by
            // splitting tens and units, so month 7 gives "0" plus "7", or "07", and month 11 gives
            // "11"; text order then follows numeric order. The style 120 conversion cut to 10
            // characters keeps only the date part of a datetime.
            var defaultOrderBy =
                @"GONGHUOSHANG.GHSMC, SHANGPIN.SPDM, SUBSTRING(CONVERT(CHAR,RQ,120),1,10), datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_SPORDER.DJBH, VW_SPORDER.YDJH, GONGHUOSHANG.GHSDM, VW_SPORDER.DM2,  SUBSTRING(CONVERT(CHAR,VW_SPORDER.RQ_4,120),1,10), SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, SUBSTRING(CONVERT(CHAR,Shangpin.dtDefine2,120),1,10),  YUANGONG.YGDM, YUANGONG.YGMC, VW_SPORDER.YXRQ, VW_SPORDER.ZDR, VW_SPORDER.ZY, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC, VW_SPORDER.CKJ, ROUND(VW_SPORDER.ZK,2), VW_SPORDER.DJ";

            // Selects the grouping columns plus quantity and amount sums. Most sums wrap ABS, so
            // lines with SL -3 and 5 give DDSL 8. SL_1N, SL_2N and JE_2N are summed without ABS
            // and keep their sign.
            var selectFields =
                @"  GONGHUOSHANG.GHSMC , SHANGPIN.SPDM ,SHANGPIN.SPMC , RQ , GONGHUOSHANG.GHSDM , SHANGPIN.PIC , 
                                 YUANGONG.YGDM , YUANGONG.YGMC , SHANGPIN.FJSX1 , FJSX1.SXMC AS FJSX1MC, SHANGPIN.FJSX2 , FJSX2.SXMC AS FJSX2MC, SHANGPIN.FJSX3 , FJSX3.SXMC AS FJSX3MC, SHANGPIN.FJSX4 , FJSX4.SXMC AS FJSX4MC, SHANGPIN.FJSX5 , FJSX5.SXMC AS FJSX5MC, 
                                SHANGPIN.FJSX6 , FJSX6.SXMC AS FJSX6MC, SHANGPIN.FJSX7 , FJSX7.SXMC AS FJSX7MC, SHANGPIN.FJSX8 , FJSX8.SXMC AS FJSX8MC, SHANGPIN.FJSX9 , FJSX9.SXMC AS FJSX9MC, SHANGPIN.FJSX10 , FJSX10.SXMC AS FJSX10MC , " +
                @" Sum(ABS(VW_SPORDER.SL)) AS DDSL, Sum(ABS(VW_SPORDER.SL_3N)) AS YXSL, 
                                Sum(ABS(VW_SPORDER.SL_3)) AS ZZSL, Sum(ABS(VW_SPORDER.SL_1)) AS TZSL, Sum(VW_SPORDER.SL_1N) AS WTZSL, Sum(ABS(VW_SPORDER.SL_2)) AS WGSL, Sum(VW_SPORDER.SL_2N) AS WWGSL, Sum(ABS(VW_SPORDER.JE)) AS DDJE, Sum(ABS(VW_SPORDER.JE_3N)) AS YXJE, Sum(ABS(VW_SPORDER.JE_3)) AS ZZJE, Sum(ABS(VW_SPORDER.JE_1)) AS TZJE, 
                                Sum(ABS(VW_SPORDER.JE_1N)) AS WTZJE, Sum(ABS(VW_SPORDER.JE_2)) AS WGJE, Sum(VW_SPORDER.JE_2N) AS WWGJE";
            // The tables after the comma are joined only by the conditions added in AndWhere
            // below; without those conditions every row would pair with every product, supplier
            // and FJSX row. YUANGONG is the only outer join.
            var fromClause =
                @"VW_SPORDER left join YUANGONG on VW_SPORDER.YGDM = YUANGONG.YGDM, SHANGPIN,GONGHUOSHANG ,FJSX1 ,FJSX2 ,FJSX3 ,FJSX4 ,FJSX5 ,FJSX6 ,FJSX7 ,FJSX8 ,FJSX9 ,FJSX10";
            // Offers three filters: a date range, a supplier code and a product code.
            var whereClause = @"
                                <field name='VW_SPORDER.RQ' cp='daterange'></field>
                                <field name='GONGHUOSHANG.GHSDM' cp='equal'></field>
                                <field name='SHANGPIN.SPDM' cp='equal'></field>";

            var setting =
$@"<settings defaultOrderBy='{defaultOrderBy}'>
                            <select>
                                 {selectFields}
                            </select>
                            <from>
                                 {fromClause}
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                {whereClause}
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);
            // The join and scope conditions below are appended to the query built from these
            // settings.
            ParamQuery paramQuery = request.ToParamQuery();

            // Supplies the join conditions for the comma-listed tables, limits rows to DJXZ 11,
            // and keeps lines whose DM2 has TZSY '0' in cangku or is null or empty. Because all
            // ten FJSX joins are equalities, a product with any FJSX code lacking a matching row
            // is left out.
            paramQuery.AndWhere("", "", data =>
            {
                return @"VW_SPORDER.SPDM=SHANGPIN.SPDM  AND VW_SPORDER.DM1=GONGHUOSHANG.GHSDM  AND SHANGPIN.FJSX1=FJSX1.SXDM  AND SHANGPIN.FJSX2=FJSX2.SXDM  AND SHANGPIN.FJSX3=FJSX3.SXDM  AND SHANGPIN.FJSX4 = FJSX4.SXDM  AND SHANGPIN.FJSX5 = FJSX5.SXDM  AND SHANGPIN.FJSX6 = FJSX6.SXDM  AND SHANGPIN.FJSX7 = FJSX7.SXDM  AND SHANGPIN.FJSX8 = FJSX8.SXDM  AND SHANGPIN.FJSX9 = FJSX9.SXDM  AND SHANGPIN.FJSX10 = FJSX10.SXDM  AND VW_SPORDER.DJXZ = 11  AND(VW_SPORDER.DM2 in (SELECT CKDM FROM cangku WHERE TZSY = '0') or ISNULL(VW_SPORDER.DM2, '') = '')";
            });

            // Every non-aggregate selected column must appear in this list for the SUM query to be
            // valid. Keep the list in step with defaultOrderBy when columns change.
            paramQuery.GroupBy(
                  @"GONGHUOSHANG.GHSMC, SHANGPIN.SPDM, RQ, datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_SPORDER.DJBH, VW_SPORDER.YDJH, GONGHUOSHANG.GHSDM, VW_SPORDER.DM2, SUBSTRING(CONVERT(CHAR,VW_SPORDER.RQ_4,120),1,10), SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, SUBSTRING(CONVERT(CHAR,Shangpin.dtDefine2,120),1,10), YUANGONG.YGDM, YUANGONG.YGMC, VW_SPORDER.YXRQ, VW_SPORDER.ZDR, VW_SPORDER.ZY, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC, VW_SPORDER.CKJ, ROUND(VW_SPORDER.ZK,2), VW_SPORDER.DJ"
                );

            // The JORDER analysis query is run through PFJRDService.
            PFJRDService pfjrdService = new PFJRDService();
            var temp = pfjrdService.GetDynamicListWithPaging(paramQuery);
            // After paging, each returned row's PIC is replaced with the image from
            // GetGoodsPicFromMulImages for its SPDM. That is one call per row, so the cost grows
            // with the page size.
            foreach (var ret in temp.rows)
            {
                ret.PIC = new ShangPinService().GetGoodsPicFromMulImages(ret.SPDM);
            }
            var result = GenRet.Success("进货订单数据分析列表", temp);
            return result;
        }

        /// <summary>
        /// 退货申请单数据分析
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private dynamic GetOrderDataAnalyseForJTSQD(RequestWrapper request)
        {
            // The JTSQD analysis matches the JORDER one except for the DJXZ value and the service
            // that runs it.
            var defaultOrderBy =
                @"GONGHUOSHANG.GHSMC, SHANGPIN.SPDM, SUBSTRING(CONVERT(CHAR,RQ,120),1,10), datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_SPORDER.DJBH, VW_SPORDER.YDJH, GONGHUOSHANG.GHSDM, VW_SPORDER.DM2,  SUBSTRING(CONVERT(CHAR,VW_SPORDER.RQ_4,120),1,10), SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, SUBSTRING(CONVERT(CHAR,Shangpin.dtDefine2,120),1,10),  YUANGONG.YGDM, YUANGONG.YGMC, VW_SPORDER.YXRQ, VW_SPORDER.ZDR, VW_SPORDER.ZY, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC, VW_SPORDER.CKJ, ROUND(VW_SPORDER.ZK,2), VW_SPORDER.DJ";

            // Uses the same ABS-wrapped sums as the JORDER analysis, with SL_1N, SL_2N and JE_2N
            // keeping their sign.
            var selectFields =
                @"  GONGHUOSHANG.GHSMC , SHANGPIN.SPDM ,SHANGPIN.SPMC , RQ , GONGHUOSHANG.GHSDM , SHANGPIN.PIC , 
                                 YUANGONG.YGDM , YUANGONG.YGMC , SHANGPIN.FJSX1 , FJSX1.SXMC AS FJSX1MC, SHANGPIN.FJSX2 , FJSX2.SXMC AS FJSX2MC, SHANGPIN.FJSX3 , FJSX3.SXMC AS FJSX3MC, SHANGPIN.FJSX4 , FJSX4.SXMC AS FJSX4MC, SHANGPIN.FJSX5 , FJSX5.SXMC AS FJSX5MC, 
                                SHANGPIN.FJSX6 , FJSX6.SXMC AS FJSX6MC, SHANGPIN.FJSX7 , FJSX7.SXMC AS FJSX7MC, SHANGPIN.FJSX8 , FJSX8.SXMC AS FJSX8MC, SHANGPIN.FJSX9 , FJSX9.SXMC AS FJSX9MC, SHANGPIN.FJSX10 , FJSX10.SXMC AS FJSX10MC , " +
                @" Sum(ABS(VW_SPORDER.SL)) AS DDSL, Sum(ABS(VW_SPORDER.SL_3N)) AS YXSL, 
                                Sum(ABS(VW_SPORDER.SL_3)) AS ZZSL, Sum(ABS(VW_SPORDER.SL_1)) AS TZSL, Sum(VW_SPORDER.SL_1N) AS WTZSL, Sum(ABS(VW_SPORDER.SL_2)) AS WGSL, Sum(VW_SPORDER.SL_2N) AS WWGSL, Sum(ABS(VW_SPORDER.JE)) AS DDJE, Sum(ABS(VW_SPORDER.JE_3N)) AS YXJE, Sum(ABS(VW_SPORDER.JE_3)) AS ZZJE, Sum(ABS(VW_SPORDER.JE_1)) AS TZJE, 
                                Sum(ABS(VW_SPORDER.JE_1N)) AS WTZJE, Sum(ABS(VW_SPORDER.JE_2)) AS WGJE, Sum(VW_SPORDER.JE_2N) AS WWGJE";
            var fromClause =
                @"VW_SPORDER left join YUANGONG on VW_SPORDER.YGDM = YUANGONG.YGDM, SHANGPIN,GONGHUOSHANG ,FJSX1 ,FJSX2 ,FJSX3 ,FJSX4 ,FJSX5 ,FJSX6 ,FJSX7 ,FJSX8 ,FJSX9 ,FJSX10";
            var whereClause = @"
                                <field name='VW_SPORDER.RQ' cp='daterange'></field>
                                <field name='GONGHUOSHANG.GHSDM' cp='equal'></field>
                                <field name='SHANGPIN.SPDM' cp='equal'></field>";

            var setting =
$@"<settings defaultOrderBy='{defaultOrderBy}'>
                            <select>
                                 {selectFields}
                            </select>
                            <from>
                                 {fromClause}
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                {whereClause}
                            </where>
                        </settings>";
            request.LoadSettingXmlString(setting);
            ParamQuery paramQuery = request.ToParamQuery();

            paramQuery.AndWhere("", "", data =>
            {
                // Adds the same join and warehouse conditions, with DJXZ 12 in place of 11.
                return @"VW_SPORDER.SPDM=SHANGPIN.SPDM  AND VW_SPORDER.DM1=GONGHUOSHANG.GHSDM  AND SHANGPIN.FJSX1=FJSX1.SXDM  AND SHANGPIN.FJSX2=FJSX2.SXDM  AND SHANGPIN.FJSX3=FJSX3.SXDM  AND SHANGPIN.FJSX4 = FJSX4.SXDM  AND SHANGPIN.FJSX5 = FJSX5.SXDM  AND SHANGPIN.FJSX6 = FJSX6.SXDM  AND SHANGPIN.FJSX7 = FJSX7.SXDM  AND SHANGPIN.FJSX8 = FJSX8.SXDM  AND SHANGPIN.FJSX9 = FJSX9.SXDM  AND SHANGPIN.FJSX10 = FJSX10.SXDM  AND VW_SPORDER.DJXZ = 12  AND(VW_SPORDER.DM2 in (SELECT CKDM FROM cangku WHERE TZSY = '0') or ISNULL(VW_SPORDER.DM2, '') = '')";
            });

            // The grouping must stay identical to the selected non-aggregate columns, as in the
            // JORDER analysis.
            paramQuery.GroupBy(
                  @"GONGHUOSHANG.GHSMC, SHANGPIN.SPDM, RQ, datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_SPORDER.DJBH, VW_SPORDER.YDJH, GONGHUOSHANG.GHSDM, VW_SPORDER.DM2, SUBSTRING(CONVERT(CHAR,VW_SPORDER.RQ_4,120),1,10), SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, SUBSTRING(CONVERT(CHAR,Shangpin.dtDefine2,120),1,10), YUANGONG.YGDM, YUANGONG.YGMC, VW_SPORDER.YXRQ, VW_SPORDER.ZDR, VW_SPORDER.ZY, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC, VW_SPORDER.CKJ, ROUND(VW_SPORDER.ZK,2), VW_SPORDER.DJ"
                );
            // FTSQDService runs this query, held in a variable named pfjrdService.
            FTSQDService pfjrdService = new FTSQDService();
            var temp = pfjrdService.GetDynamicListWithPaging(paramQuery);
            // Replaces each row's PIC after paging, one image lookup per row.
            foreach (var ret in temp.rows)
            {
                ret.PIC = new ShangPinService().GetGoodsPicFromMulImages(ret.SPDM);
            }
            var result = GenRet.Success("进货订单数据分析列表", temp);
            return result;
        }

        /// <summary>
        /// Reads every key as a string and checks them in the listed order. It returns the first
        /// missing key, or (true, "") when all are present; values are never parsed here.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForEditJS(JObject data)
        {
            // data must not be null; EditJS passes request as JObject, so any other request type
            // throws on this first read.
            var djbh = data.Value<string>("djbh");
            var ckdm = data.Value<string>("ckdm");
            var gentype = data.Value<string>("gentype");
            var username = data.Value<string>("username");
            var billtype = data.Value<string>("billtype");

            if (string.IsNullOrEmpty(djbh))
                return Tuple.Create(false, "对不起,缺少参数djbh");
            if (string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(gentype))
                return Tuple.Create(false, "对不起,缺少参数gentype");
            if (string.IsNullOrEmpty(username))
                return Tuple.Create(false, "对不起,缺少参数username");
            if (string.IsNullOrEmpty(billtype))
                return Tuple.Create(false, "对不起,缺少参数billType");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Uses the same pattern for delete and print, requiring djbh and billtype. The request
        /// must be a JObject, or the first Value call throws.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForEditDelete(object request)
        {
            var data = request as JObject;
            var djbh = data.Value<string>("djbh");
            var billtype = data.Value<string>("billtype");

            if (string.IsNullOrEmpty(djbh))
                return Tuple.Create(false, "对不起,缺少参数djbh");
            if (string.IsNullOrEmpty(billtype))
                return Tuple.Create(false, "对不起,缺少参数billType");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Checks only that the six values are non-null and non-empty. So billtype "5" or
        /// billstatus "9" pass and are handled by the routing and the status branches.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            var rq = request["rq"];
            var billType = request["billtype"];
            var billStatus = request["billstatus"];
            var allchannels = request["allchannels"];
            var stocksbrowse = request["stocksbrowse"];
            var usercode = request["usercode"];

            // rq is required even though Get never reads it; the daterange field in the list
            // settings uses it.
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
            // usercode must be present because the list methods call ToLower on it and place it in
            // the rights subqueries.
            if (string.IsNullOrEmpty(usercode))
                return Tuple.Create(false, "对不起,缺少参数usercode");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// SQL字符串值转义
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSqlValue(string value)
        {
            // Doubles each single quote so the value stays inside a quoted SQL literal; a'b
            // becomes a''b. Null comes back as null, which string.Format and interpolation render
            // as empty text, giving ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
