/*
 * A Web API controller for 商品移仓申请单 bills, with list, detail, edit, delete and print actions. Get
 * describes its query in inline XML: columns, joins and filterable fields. It loads that XML into
 * the request, turns the request into a ParamQuery and then adds raw SQL conditions driven by
 * request flags. It asks for totals and hands the query to YCJRDService for paging. The other
 * actions pass the request straight to YCJRDService and wrap the outcome with GenRet.
 */
using API.Web.Models;
using Bralalia.Core;
using Bralalia.Utils;
using System;
using System.Configuration;
using System.Linq;
using System.Net.Http;
using System.Web.Http;

namespace API.Web.Controllers
{
    /// <summary>
    /// 商品移仓申请单
    /// </summary>
    public class YCJRDApiController : ApiController
    {
        /// <summary>
        /// 商品移仓申请单单据列表
        /// </summary>
        /// <param name="request"></param>
        public object Get(RequestWrapper request)
        {
            // CANGKU is joined twice, as YRCK through DM2 and YCCK through DM1, so both warehouse
            // names come back. The inner joins drop a bill with no matching QDDM, DM1, DM2 or DM4
            // row, while the left join keeps bills that have no employee. Rows sort newest first
            // by RQ, then by DJBH.
            string settingXmlString = @"<settings defaultOrderBy='YCJRD.RQ Desc,YCJRD.DJBH Desc'>
                            <select>
                                 YCJRD.DJBH,YCJRD.RQ,YCJRD.QDDM,QUDAO.QDMC,YCJRD.FPLX,
                                 YCJRD.DM2,YRCK.CKMC as YRCKMC,YCJRD.DM1,YCCK.CKMC as YCCKMC,
                                 YCJRD.BYZD1, YCJRD.BYZD12, YCJRD.YGDM,YUANGONG.YGMC,YCJRD.DM4,DDLX.DDMC,
                                 YCJRD.SL,YCJRD.SL_3,YCJRD.SL_1,YCJRD.SL_2,YCJRD.JE,YCJRD.BZJE,
                                 YCJRD.JZ, YCJRD.JZR, YCJRD.JZRQ,YCJRD.JS, YCJRD.JSR, YCJRD.JSRQ,YCJRD.SP, YCJRD.SPR, YCJRD.SPRQ,
                                 YCJRD.ZDR, YCJRD.RQ_4,YCJRD.BYZD4,YCJRD.RQ_3,YCJRD.BZ
                            </select>
                            <from>
                                 YCJRD WITH (NOLOCK)
                                 INNER JOIN QUDAO on YCJRD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as YRCK on YCJRD.DM2 = YRCK.CKDM 
                                 INNER JOIN CANGKU as YCCK on YCJRD.DM1 = YCCK.CKDM 
                                 LEFT JOIN YUANGONG ON YCJRD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN DDLX ON YCJRD.DM4 = DDLX.DDDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='YCJRD.djbh' cp='like'></field>
                                <field name='YCJRD.rq' cp='daterange'></field>
                                <field name='YCJRD.dm1' cp='equal'></field>
                                <field name='YCJRD.dm2' cp='equal'></field>
                                <field name='YCJRD.fplx' cp='equal'></field>
                                <field name='YCJRD.ygdm' cp='equal'></field>
                                <field name='YCJRD.zdr' cp='like'></field>
                                <field name='YCJRD.bz' cp='like'></field>
                            </where>
                        </settings>";
            // The settings are loaded first so that the ParamQuery built on the next line draws on
            // them.
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery paramQuery = request.ToParamQuery();

            //  单据状态过滤
            var billStatus = GConvert.To<int>(request["billstatus"]);
            // Only a positive status goes on, and CreateStatusCondition adds nothing for values
            // other than 1, 2 or 3.
            if (billStatus > 0) this.CreateStatusCondition(paramQuery, billStatus);

            //  销售渠道
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // This applies only when allchannels is exactly "0". It keeps bills whose QDDM has
                // a USERCHANNELS row for the caller's usercode.
                paramQuery.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=YCJRD.QDDM)", SqlEscape(request["usercode"])));
            }
            //  仓库浏览权限
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                // These are two separate AndWhere calls, so both warehouses must be browsable: the
                // destination DM2 and the source DM1.
                paramQuery.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=YCJRD.DM2)", SqlEscape(request["usercode"])));
                paramQuery.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=YCJRD.DM1)", SqlEscape(request["usercode"])));
            }

            //  用户相关过滤条件
            var database = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // This reads the database name from the Sys connection string, e.g.
            // "Server=s;Database=SysDb" gives "SysDb". That name qualifies SM_USER in the subquery
            // below.
            var dbSys = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = database }["database"].ToString();

            // A usercode of admin, in any letter case, skips both owner restrictions. With
            // onlyeditselfbill "1", only bills whose ZDR equals the caller's username remain.
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1"
                && !request["usercode"].ToLower().Equals("admin"))
            {
                //  仅允许编辑自己的
                paramQuery.AndWhere("", "", cp => string.Format("YCJRD.ZDR='{0}'", SqlEscape(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0")
                && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"])
                && request["vDefine3"] == "0")
            {
                // This is reached when onlyeditselfbill is absent or "0" and vDefine3 is "0". It
                // collects the user names that UserCoop links to this usercode.
                string cpStr = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", dbSys, SqlEscape(request["usercode"]));

                // ZDR must be one of those cooperating users' names.
                paramQuery.AndWhere("", "", cp => "YCJRD.ZDR in " + cpStr);
            }


            // The product filter applies only when no DJBH is given. It keeps bills that have a
            // YCJRDMX line for that SPDM.
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                var djbh = string.Format("(SELECT DJBH FROM dbo.YCJRDMX WITH (NOLOCK) WHERE YCJRDMX.SPDM = '{0}')", SqlEscape(request["spdm"]));
                paramQuery.AndWhere("", 0, data => "DJBH in " + djbh);
            }

            //  按照主附件编码查询
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // ZJF is used only when neither DJBH nor spdm is given, so at most one of these
                // subquery filters is added. It matches detail lines through ShangPin.ZJF.
                var djbh = string.Format("(SELECT YCJRDMX.DJBH FROM dbo.YCJRDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON YCJRDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{0}')", SqlEscape(request["ZJF"]));
                paramQuery.AndWhere("", 0, data => "DJBH in " + djbh);
            }

            // Isnull makes the totals 0 rather than NULL when no bill matches.
            paramQuery.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");
            var result = new YCJRDService().GetDynamicListWithPaging(paramQuery);
            return GenRet.Success("商品移仓申请单列表", result);
        }

        /// <summary>
        /// 过滤条件
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billStatus">1:未接受  2：未审核  3: 已接受</param>
        private void CreateStatusCondition(ParamQuery param, int billStatus)
        {
            // A NULL flag counts as 0. For example, a bill with JZ=1, JS=0 and SP=NULL matches
            // status 2. Status 3 needs SP=1 with JS still 0.
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(isnull(YCJRD.JZ,0) = 0 and isnull(YCJRD.SP,0) = 0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(isnull(YCJRD.JZ,0) = 1 and isnull(YCJRD.JS,0) = 0 and isnull(YCJRD.SP,0) = 0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(isnull(YCJRD.JS,0) = 0 and isnull(YCJRD.SP,0) = 1)");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        private static string SqlEscape(string value)
        {
            // A null value stays null, and string.Format then writes nothing for {0}, giving the
            // literal ''. For example, O'Neil becomes O''Neil, so the quote cannot end the
            // literal.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 商品移仓申请单明细
        /// </summary>
        /// <param name="request"></param>
        public object GetDetails(RequestWrapper request)
        {
            // The whole request goes to the service unchanged.
            var result = new YCJRDService().GetDetails(request);
            return GenRet.Success("商品移仓单单据明细", result);
        }

        /// <summary>
        /// 新增（编辑）商品移仓申请单
        /// </summary>
        /// <param name="request"></param>
        public object Edit(object request)
        {
            // The cast to dynamic lets the service's Edit be chosen at run time by the request's
            // actual type. Its result is returned as is, without a GenRet wrapper.
            var result = new YCJRDService().Edit((dynamic)request);
            return result;
        }

        /// <summary>
        /// 删除商品移仓申请单
        /// </summary>
        /// <param name="request"></param>
        public object EditDelete(object request)
        {
            var result = new YCJRDService().EditDelete((dynamic)request);
            // Only a positive result is treated as a successful delete, and zero or less gives the
            // error message.
            if (result > 0)
                return GenRet.Success("删除成功");
            return GenRet.Error("删除失败");
        }

        /// <summary>
        /// 打印审核单据
        /// </summary>
        /// <param name="request"></param>
        public object EditPrint(object request)
        {
            // Because the result is dynamic, the comparison below is resolved at run time against
            // whatever EditPrint returns.
            dynamic result = new YCJRDService().EditPrint((dynamic)request);
            if (result > 0)
                return GenRet.Success("打印成功");
            return GenRet.Error("打印失败");
        }
    }
}
