/*
 * Serves wholesale sales bills (PFJRD) and wholesale return request bills (FTSQD) over Web API,
 * with one public action per operation: list, details, per-product details, save, delete, batch
 * print, posting (EditJS) and order analysis. Each action reads a type flag (billtype,
 * form.BillType or djxz) and dispatches to a private PFJRD or FTSQD twin. The twin hands the
 * request to PFJRDService or FTSQDService and usually wraps the result with GenRet. List and
 * analysis queries load an XML settings string into the RequestWrapper, turn it into a ParamQuery,
 * and then append raw SQL conditions before the service runs the paged query. No state is kept
 * between calls, since every action creates fresh service instances.
 */
using System;
using System.Linq;
using System.Net.Http;
using System.Web;
using System.Web.Http;
using System.Configuration;
using System.Data.SqlClient;
using System.Dynamic;
using Bralalia.Utils;
using Bralalia.Data;
using Bralalia.Core;
using API.Web.Models;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace API.Web.Controllers
{
    /// <summary>
    /// 批发销售单与批发退货申请单接口
    /// </summary>
    [Module("Sys")]
    public class PFJRDApiController : ApiController
    {
        #region 批发销售单

        #region 查询

        /// <summary>
        /// 根据条件查询批发销售单列表
        /// API地址：http://localhost/Api/pfjrd/Get?rq=2018-01-01 00:00:00,2018-12-31 23:59:59&billtype=0&billstatus=0&allchannels=1&stocksbrowse=1&usercode=admin
        /// 请求类型：Get
        /// 参数：
        /// usercode 用户代码
        /// xtdm  系统代码
        /// username 用户名称
        /// billtype  单据类型，传0代表批发销售单，传1代表批发退单
        /// rq  日期范围  
        /// billstatus 单据状态， 1为未记账单据，2为已记账未审批单据，3为已审批未签收单据，4为已签收未审批单据  传0代表所有类型
        /// allchannels 查看所有渠道的单据,0为只可以查看本人账户下的渠道 1可查看本帐户及其账户下的所有渠道的单据
        /// stocksbrowse 查看所有仓库的单据 0代表查看本帐户所及其账户下的所有仓库的单据，1代表可查看所有仓库的单据
        /// dm1  客户代码
        /// dm2  仓库代码
        /// ygdm 员工代码
        /// onlyeditselfbill 只能修改自己的单据 0或1，默认0
        /// zdr  制单人
        /// pagesize 每页条数
        /// pageindex 现在在第几页
        /// sortname 根据那个字段排序
        /// sortorder 排序 asc 和 desc
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Get(RequestWrapper request)
        {
            //对必要的参数进行判断
            Tuple<bool, string> checkResult = CheckArgumentForGet(request);
            // When a required list parameter is missing, the message from CheckArgumentForGet goes
            // back as an error and no query is built.
            if (!checkResult.Item1)
            {
                return GenRet.Error(checkResult.Item2);
            }
            // GConvert falls back to 0 here, but CheckArgumentForGet has already rejected an empty
            // billtype, so the fallback only matters for non-numeric text.
            int billtype = GConvert.To<Int32>(request["billtype"], 0);

            // Only 0 selects sales bills; every other number, such as 1, 2 or -1, goes to the
            // return request list.
            if (billtype == 0)//批发销售单
            {
                return GetPFJRD(request);
            }
            else//批发退货单
            {
                return GetFTSQD(request);
            }
        }

        /// <summary>
        /// 获取批发销售单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetPFJRD(RequestWrapper request)
        {
            // Settings for the sales bill list, with BillType fixed at 0 in every row. SL_3N is SL
            // minus SL_3 and SL_2N also subtracts SL_2, with nulls counted as 0 (SL=10, SL_3=4,
            // SL_2=3 gives SL_3N=6 and SL_2N=3); JE_1N works the same way on JE and JE_1. QUDAO,
            // KEHU, CANGKU, DDLX and FPLX are inner joins, so a bill whose code has no row there
            // drops out of the list. YUANGONG, SFKFS and YHZH are left joins that only leave their
            // name columns null.
            string settingXmlString = @"<settings defaultOrderBy='PFJRD.RQ Desc,PFJRD.DJBH Desc'>
                            <select>
                                 PFJRD.DJBH, 0 AS BillType, PFJRD.RQ, PFJRD.QDDM,QUDAO.QDMC,
                                 PFJRD.DM1,KEHU.KHMC,PFJRD.DM2,CANGKU.CKMC as CKMC,
                                 PFJRD.BYZD1, PFJRD.BYZD5, PFJRD.BYZD12, PFJRD.YGDM,YUANGONG.YGMC,PFJRD.DM4,DDLX.DDMC,PFJRD.FPLX,FPLX.FPMC,
                                 PFJRD.SL,PFJRD.SL_3, SL-isnull(SL_3, 0) as SL_3N, PFJRD.SL_1,PFJRD.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N,
                                 PFJRD.JE, PFJRD.JE_1, JE-isnull(JE_1, 0) as JE_1N, PFJRD.BZJE,
                                 isnull(PFJRD.YXRQ,'') AS YXRQ,PFJRD.LL,PFJRD.SCQK,PFJRD.JE_2,PFJRD.JE_3,PFJRD.ZSR,SFKFS.FSMC,PFJRD.LLR,YHZH.ZHMC,
                                 PFJRD.FYJE,PFJRD.ZRJE,PFJRD.YSJE,PFJRD.SSJE,
                                 PFJRD.JZ, PFJRD.JZR, PFJRD.JZRQ,PFJRD.JS, PFJRD.JSR, PFJRD.JSRQ,PFJRD.SP, PFJRD.SPR, PFJRD.SPRQ,PFJRD.SH,PFJRD.SHR, PFJRD.SHRQ,
                                 PFJRD.ZDR, PFJRD.RQ_4,PFJRD.BYZD4,PFJRD.RQ_3,PFJRD.BZ
                            </select>
                            <from>
                                 PFJRD WITH (NOLOCK)
                                 INNER JOIN QUDAO on PFJRD.QDDM = QUDAO.QDDM 
                                 INNER JOIN KEHU on PFJRD.DM1 = KEHU.KHDM 
                                 INNER JOIN CANGKU on PFJRD.DM2 = CANGKU.CKDM 
                                 LEFT JOIN YUANGONG ON PFJRD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN DDLX ON PFJRD.DM4 = DDLX.DDDM 
                                 INNER JOIN FPLX ON PFJRD.FPLX = FPLX.FPDM 
                                 LEFT JOIN SFKFS on PFJRD.ZSR =  SFKFS.FSDM 
                                 LEFT join YHZH on PFJRD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='PFJRD.djbh' cp='like'></field>
                                <field name='PFJRD.rq' cp='daterange'></field>
                                <field name='PFJRD.dm2' cp='equal'></field>
                                <field name='PFJRD.dm1' cp='equal'></field>
                                <field name='PFJRD.ygdm' cp='equal'></field>
                                <field name='PFJRD.zdr' cp='like'></field>
                                <field name='PFJRD.bz' cp='like'></field>
                            </where>
                        </settings>";
            // The settings are loaded first and then turned into the ParamQuery, which every later
            // AndWhere call in this method extends.
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery param = request.ToParamQuery();

            //单据状态
            int billStatus = GConvert.To<Int32>(request["billstatus"]);
            if (billStatus > 0)
            {
                CreateStatusConditionForPFJRD(param, billStatus);
            }
            //根据allchannels和usercode组合查询条件
            //传值为1或不传表示不加限制
            //传值为0则进行筛选
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // allchannels must be exactly "0" to limit bills to channels mapped to usercode in
                // USERCHANNELS; "1", any other text or no value at all adds nothing. EscapeSql
                // doubles single quotes in usercode before it is spliced into the literal.
                param.AndWhere("", "", data => $"Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{EscapeSql(request["usercode"])}' and USERCHANNELS.QDDM=PFJRD.QDDM)");
            }
            //根据allcustomers和usercode组合查询条件
            //传值为1或不传表示不加限制
            //传值为0则进行筛选
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                // allcustomers is not among the required Get parameters, so when it is absent no
                // customer restriction is applied; "0" keeps only customers listed for usercode in
                // USERCUSTOMERS.
                param.AndWhere("", "", data => $"Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{EscapeSql(request["usercode"])}' and USERCUSTOMERS.KHDM=PFJRD.DM1)");
            }
            //根据stocksbrowse和usercode组合查询条件
            //传值为1或不传表示不加限制
            //传值为0则进行筛选
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                // With stocksbrowse "0" the warehouse DM2 must appear for usercode in
                // UserStocksBrowse; other values leave warehouses unrestricted.
                param.AndWhere("", "", data => $"Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{EscapeSql(request["usercode"])}' and UserStocksBrowse.CKDM=PFJRD.DM2)");
            }
            //获取Esg数据库名 
            string strDbConnect = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // DbConnectionStringBuilder's indexer throws when the key is absent, so the Sys
            // connection string must carry a "database" keyword.
            string strDbName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = strDbConnect }["database"].ToString();//Esg数据库名称
            //如果限制只能查看自己的单据，根据制单人
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // If username is missing, EscapeSql returns null and the interpolation writes an
                // empty string, so the condition becomes ZDR=''.
                param.AndWhere("", "", data => $"PFJRD.ZDR='{EscapeSql(request["username"])}'");
            }
            //如果没有限制只能查看自己的单据 并且当前账号不是超级管理员，则根据制单人查找当前登录的账号协作关系
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"]=="0"))
            {
                // Lists the user names of accounts linked to usercode through UserCoop, resolved
                // against SM_USER in the Sys database named above.
                string strSql = $"(SELECT b.vUserName FROM UserCoop A,[{strDbName}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{EscapeSql(request["usercode"])}')";
                param.AndWhere("", "", data => $"PFJRD.ZDR in " + strSql);
            }
            //如果是通过商品代码进行查询则先查询商品代码对应的单据
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Bills are matched through their detail lines in PFJRDMX, so a bill qualifies if
                // any one of its lines carries the product code.
                string strSql = $"(SELECT DJBH FROM dbo.PFJRDMX WITH (NOLOCK) WHERE PFJRDMX.SPDM = '{EscapeSql(request["spdm"])}')";
                param.AndWhere("", 0, data => "DJBH in " + strSql);
            }

            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // ZJF is compared for exact equality on ShangPin, so every product sharing that
                // value brings in its bills.
                string strSql = $"(SELECT PFJRDMX.DJBH FROM dbo.PFJRDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON PFJRDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{EscapeSql(request["ZJF"])}')";
                param.AndWhere("", 0, data => "DJBH in " + strSql);
            }
            //加载零库存单据
            if (!ValidateHelper.IsNull(request["zerokcflag"]) && request["zerokcflag"] == "1")
            {  
                // A bill is excluded when some line joined to an SPKCB row at the bill's warehouse
                // has SL at or below 0, or when no such pair matches at all, because the right
                // join then yields a null SL that ISNULL turns into 0. Bills kept by zerokcflag
                // "1" therefore have at least one matched stock row, and none of those rows is at
                // or below zero.
                string strSql = $"(select C.DJBH from SPKCB A WITH(NOLOCK) inner join PFJRDMX B WITH(NOLOCK) on B.SPDM = A.SPDM and B.GG1DM = A.GG1DM and B.GG2DM = A.GG2DM right join PFJRD C WITH(NOLOCK) on B.DJBH = C.DJBH and A.CKDM = C.DM2 where ISNULL(A.SL,0) <= 0)";
                param.AndWhere("", 0, data => "DJBH not in " + strSql);
            }
            //如果不为空则加载相应的单据
            if (!ValidateHelper.IsNull(request["djzt"]))
            {
                // djzt is matched against the posting flag JZ; for example djzt=1 keeps only bills
                // whose JZ is 1.
                string strSql = $"(SELECT DJBH FROM PFJRD WHERE JZ ='{EscapeSql(request["djzt"])}')";
                param.AndWhere("", 0, data => "DJBH in " + strSql);
            }

            //获取合计数据
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");

            // The service runs the assembled ParamQuery with paging and the summary, and its
            // result is returned inside the success wrapper.
            var bll = new PFJRDService();
            dynamic result = bll.GetDynamicListWithPaging(param);

            return GenRet.Success("商品进货订单列表", result);
        }

        /// <summary>
        /// 构建单据状态查询条件
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billstatus">单据状态 1为未记账单据，2为已记账未审批单据，3为已审批未签收单据，4为已签收未审批单据  传0代表所有类型</param>
        private void CreateStatusConditionForPFJRD(ParamQuery param, int billStatus)
        {
            // Maps the status codes onto the JZ, JS, SP and SH flags, with nulls read as 0. Codes
            // 1 and 2 require SP=0 and differ on JZ, while 3 and 4 require SP=1 and differ on JS,
            // so a bill can match at most one code. A code above 4 adds no condition.
            if (billStatus == 1)
            {
                // For example, JZ=null and SP=0 reads as 0/0 and counts as status 1.
                param.AndWhere("", 0, data => "(isnull(PFJRD.JZ,0) = 0 and isnull(PFJRD.SP,0) = 0)");
            }
            else if (billStatus == 2)
            {
                param.AndWhere("", 0, data => "(isnull(PFJRD.JZ,0) = 1 and isnull(PFJRD.JS,0) = 0 and isnull(PFJRD.SP,0) = 0)");
            }
            else if (billStatus == 3)
            {
                // Status 3 also requires SH to be 0; once SH is set, the bill falls outside codes
                // 1 through 4.
                param.AndWhere("", 0, data => "(isnull(PFJRD.JS,0) = 1 and isnull(PFJRD.SH,0) = 0 and isnull(PFJRD.SP,0) = 1)");
            }
            else if (billStatus == 4)
            {
                // Status 4 only checks JS=0 with SP=1, whatever JZ and SH hold.
                param.AndWhere("", 0, data => "(isnull(PFJRD.JS,0) = 0 and isnull(PFJRD.SP,0) = 1)");
            }
        }

        /// <summary>
        /// 获取批发退货申请单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetFTSQD(RequestWrapper request)
        {
            // Same list settings as the sales bill query, with the same column names and join
            // types, but reading FTSQD and returning BillType fixed at 1; callers can therefore
            // handle both lists with one row shape.
            string settingXmlString = @"<settings defaultOrderBy='FTSQD.RQ Desc,FTSQD.DJBH Desc'>
                            <select>
                                 FTSQD.DJBH, 1 AS BillType, FTSQD.RQ, FTSQD.QDDM,QUDAO.QDMC,
                                 FTSQD.DM1,KEHU.KHMC,FTSQD.DM2,CANGKU.CKMC as CKMC,
                                 FTSQD.BYZD1, FTSQD.BYZD5, FTSQD.BYZD12, FTSQD.YGDM,YUANGONG.YGMC,FTSQD.DM4,DDLX.DDMC,FTSQD.FPLX,FPLX.FPMC,
                                 FTSQD.SL,FTSQD.SL_3, SL-isnull(SL_3, 0) as SL_3N, FTSQD.SL_1,FTSQD.SL_2, SL-isnull(SL_3, 0)-isnull(SL_2, 0) as SL_2N,
                                 FTSQD.JE, FTSQD.JE_1, JE-isnull(JE_1, 0) as JE_1N, FTSQD.BZJE,
                                 FTSQD.FYJE,FTSQD.ZRJE,FTSQD.YSJE,FTSQD.SSJE,
                                 isnull(FTSQD.YXRQ,'') AS YXRQ,FTSQD.LL,FTSQD.SCQK,FTSQD.JE_2,FTSQD.JE_3,FTSQD.ZSR,SFKFS.FSMC,FTSQD.LLR,YHZH.ZHMC,
                                 FTSQD.JZ, FTSQD.JZR, FTSQD.JZRQ,FTSQD.JS, FTSQD.JSR, FTSQD.JSRQ,FTSQD.SP, FTSQD.SPR, FTSQD.SPRQ,FTSQD.SH,FTSQD.SHR, FTSQD.SHRQ,
                                 FTSQD.ZDR, FTSQD.RQ_4,FTSQD.BYZD4,FTSQD.RQ_3,FTSQD.BZ
                            </select>
                            <from>
                                 FTSQD WITH (NOLOCK)
                                 INNER JOIN QUDAO on FTSQD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU on FTSQD.DM2 = CANGKU.CKDM 
                                 INNER JOIN KEHU on FTSQD.DM1 = KEHU.KHDM 
                                 LEFT JOIN YUANGONG ON FTSQD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN DDLX ON FTSQD.DM4 = DDLX.DDDM 
                                 INNER JOIN FPLX ON FTSQD.FPLX = FPLX.FPDM 
                                 LEFT JOIN SFKFS on FTSQD.ZSR =  SFKFS.FSDM 
                                 LEFT join YHZH on FTSQD.LLR = YHZH.ZHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='FTSQD.djbh' cp='like'></field>
                                <field name='FTSQD.rq' cp='daterange'></field>
                                <field name='FTSQD.dm2' cp='equal'></field>
                                <field name='FTSQD.dm1' cp='equal'></field>
                                <field name='FTSQD.ygdm' cp='equal'></field>
                                <field name='FTSQD.zdr' cp='like'></field>
                                <field name='FTSQD.bz' cp='like'></field>
                            </where>
                        </settings>";
            // As with sales bills, the settings are loaded before the ParamQuery is built and
            // extended.
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery param = request.ToParamQuery();

            //单据状态
            int billStatus = GConvert.To<Int32>(request["billstatus"]);
            // A status of 0 or below leaves return requests unfiltered by state.
            if (billStatus > 0)
            {
                CreateStatusConditionForFTSQD(param, billStatus);
            }
            //根据allchannels和usercode组合查询条件
            //传值为1或不传表示不加限制
            //传值为0则进行筛选
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // Channel restriction for return requests, applied only when allchannels is
                // exactly "0".
                param.AndWhere("", "", data => $"Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{EscapeSql(request["usercode"])}' and USERCHANNELS.QDDM=FTSQD.QDDM)");
            }
            //根据allcustomers和usercode组合查询条件
            //传值为1或不传表示不加限制
            //传值为0则进行筛选
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                // When allcustomers is "0", customers (DM1) are restricted through USERCUSTOMERS;
                // when it is absent, they are not restricted.
                param.AndWhere("", "", data => $"Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{EscapeSql(request["usercode"])}' and USERCUSTOMERS.KHDM=FTSQD.DM1)");
            }
            //根据stocksbrowse和usercode组合查询条件
            //传值为1或不传表示不加限制
            //传值为0则进行筛选
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                // When stocksbrowse is "0", the return warehouse DM2 must be listed for usercode
                // in UserStocksBrowse.
                param.AndWhere("", "", data => $"Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{EscapeSql(request["usercode"])}' and UserStocksBrowse.CKDM=FTSQD.DM2)");
            }
            //获取Esg数据库名 
            string strDbConnect = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // The same "database" keyword is needed here; its absence throws before any query
            // runs.
            string strDbName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = strDbConnect }["database"].ToString();//Esg数据库名称
            //如果限制只能查看自己的单据，根据制单人
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // The own-bills rule for non-admin users, comparing FTSQD.ZDR with username.
                param.AndWhere("", "", data => $"FTSQD.ZDR='{EscapeSql(request["username"])}'");
            }
            //如果没有限制只能查看自己的单据 并且当前账号不是超级管理员，则根据制单人查找当前登录的账号协作关系
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && (!request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"]=="0"))
            {
                // Same co-operation lookup as for sales bills, applied to the return request's
                // ZDR.
                string strSql = $"(SELECT b.vUserName FROM UserCoop A,[{strDbName}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{EscapeSql(request["usercode"])}')";
                param.AndWhere("", "", data => $"FTSQD.ZDR in " + strSql);
            }
            //如果是通过商品代码进行查询则先查询商品代码对应的单据
            if (ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                // Product code lookup goes through the return detail lines in FTSQDMX.
                string strSql = $"(SELECT DJBH FROM dbo.FTSQDMX WITH (NOLOCK) WHERE FTSQDMX.SPDM = '{EscapeSql(request["spdm"])}')";
                param.AndWhere("", 0, data => "DJBH in " + strSql);
            }

            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // ZJF lookup for return requests, used only when neither DJBH nor spdm is given.
                string strSql = $"(SELECT FTSQDMX.DJBH FROM dbo.FTSQDMX WITH (NOLOCK) INNER JOIN dbo.ShangPin ON FTSQDMX.SPDM = ShangPin.SPDM WHERE ShangPin.ZJF = '{EscapeSql(request["ZJF"])}')";
                param.AndWhere("", 0, data => "DJBH in " + strSql);
            }
            //加载零库存单据
            if (!ValidateHelper.IsNull(request["zerokcflag"]) && request["zerokcflag"] == "1")
            {  
                // Same zero-stock exclusion as for sales bills, joining FTSQDMX lines to SPKCB at
                // the return's warehouse DM2.
                string strSql = $"(select C.DJBH from SPKCB A WITH(NOLOCK) inner join FTSQDMX B WITH(NOLOCK) on B.SPDM = A.SPDM and B.GG1DM = A.GG1DM and B.GG2DM = A.GG2DM right join FTSQD C WITH(NOLOCK) on B.DJBH = C.DJBH and A.CKDM = C.DM2 where ISNULL(A.SL,0) <= 0)";
                param.AndWhere("", 0, data => "DJBH not in " + strSql);
            }
            //如果不为空则加载相应的单据
            if (!ValidateHelper.IsNull(request["djzt"]))
            {
                // djzt filters return requests by their JZ flag.
                string strSql = $"(SELECT DJBH FROM FTSQD WHERE JZ ='{EscapeSql(request["djzt"])}')";
                param.AndWhere("", 0, data => "DJBH in " + strSql);
            }

            //获取合计数据
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");

            // The return request service runs the paged query with the same SL, JE and BZJE
            // totals.
            var bll = new FTSQDService();
            dynamic result = bll.GetDynamicListWithPaging(param);

            return GenRet.Success("商品退货申请单列表", result);
        }

        /// <summary>
        /// 构建单据状态查询条件
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billstatus">单据状态 1为未记账单据，2为已记账未审批单据，3为已审批未签收单据，4为已签收未审批单据  传0代表所有类型</param>
        private void CreateStatusConditionForFTSQD(ParamQuery param, int billStatus)
        {
            // Same flag combinations as the sales bill status filter, applied to FTSQD columns;
            // codes above 4 leave the list unfiltered.
            if (billStatus == 1)
            {
                param.AndWhere("", 0, data => "(isnull(FTSQD.JZ,0) = 0 and isnull(FTSQD.SP,0) = 0)");
            }
            else if (billStatus == 2)
            {
                param.AndWhere("", 0, data => "(isnull(FTSQD.JZ,0) = 1 and isnull(FTSQD.JS,0) = 0 and isnull(FTSQD.SP,0) = 0)");
            }
            else if (billStatus == 3)
            {
                param.AndWhere("", 0, data => "(isnull(FTSQD.JS,0) = 1 and isnull(FTSQD.SH,0) = 0 and isnull(FTSQD.SP,0) = 1)");
            }
            else if (billStatus == 4)
            {
                param.AndWhere("", 0, data => "(isnull(FTSQD.JS,0) = 0 and isnull(FTSQD.SP,0) = 1)");
            }
        }

        #endregion

        #region 获取
        /// <summary>
        /// 根据单号加载单据详情
        /// API地址：http://localhost/Api/pfjrd/GetDetails?billno=PFJRD2016010002
        /// 请求类型：Get
        /// 参数：
        /// djbh 单据编号
        /// ckdm  仓库代码
        /// billtype 单据类型（如果是0就是批发销售单，如果是1就是批发退货申请单）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDetails(RequestWrapper request)
        {
            //获取参数
            int billtype = GConvert.To<Int32>(request["billtype"], 0);

            // No argument check runs here. A missing billtype falls back to 0 and loads a sales
            // bill, and any other number loads a return request.
            if (billtype == 0)//批发销售单
            {
                return GetDetailsForPFJRD(request);
            }
            else//批发退货单
            {
                return GetDetailsForFTSQD(request);
            }

        }

        /// <summary>
        /// 加载批发销售单明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetDetailsForPFJRD(RequestWrapper request)
        {

            var bll = new PFJRDService();
            // The wrapper is passed unchanged, and the service picks whatever keys it needs to
            // locate the bill.
            dynamic result = bll.GetDetails(request);

            return GenRet.Success("批发订单明细", result);
        }

        /// <summary>
        /// 加载退货申请单明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetDetailsForFTSQD(RequestWrapper request)
        {

            var bll = new FTSQDService();
            // The return request service receives the same unaltered request wrapper.
            dynamic result = bll.GetDetails(request);

            return GenRet.Success("批发退货申请单明细", result);
        }
        #endregion

        #region 获取批发销售单商品汇总明细
        /// <summary>
        /// 根据单号加载商品汇总明细
        /// API地址：http://localhost/Api/pfjrd/GetDetailsByGoods?billno=PFJRD2016010002
        /// 请求类型：Get
        /// 参数：
        /// djbh 单据编号
        /// ckdm  仓库代码
        /// billtype 单据类型（如果是0就是批发销售单，如果是1就是批发退货申请单）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDetailsByGoods(RequestWrapper request)
        {
            //获取参数
            int billtype = GConvert.To<Int32>(request["billtype"], 0);

            // Same dispatch as GetDetails: 0 or absent means sales bill, and anything else means
            // return request.
            if (billtype == 0)//批发销售单
            {
                return GetDetailsByGoodsForPFJRD(request);
            }
            else//批发退货单
            {
                return GetDetailsByGoodsForFTSQD(request);
            }
        }

        /// <summary>
        /// 加载批发销售单商品汇总明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetDetailsByGoodsForPFJRD(RequestWrapper request)
        {
            var bll = new PFJRDService();
            // Per-product details come straight from the service and are wrapped as a success.
            dynamic result = bll.GetDetailsByGoods(request);

            return GenRet.Success("批发订单商品汇总明细", result);
        }

        /// <summary>
        /// 加载批发退货申请单商品汇总明细
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetDetailsByGoodsForFTSQD(RequestWrapper request)
        {
            var bll = new FTSQDService();
            dynamic result = bll.GetDetailsByGoods(request);

            return GenRet.Success("批发退货申请单商品汇总明细", result);
        }
        
        #endregion

        #region 保存新增/修改单据
        /// <summary>
        /// 进行单据的保存，可进行单据新增，也可进行单据修改
        /// API地址:  http://localhost/Api/PFJRD/Edit
        /// 请求类型：Post
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Edit(object request)
        {

            // Unlike the other POST actions, the bill type is read from the nested "form" object
            // and no argument check runs first.
            JObject obj = request as JObject;
            int billtype = obj["form"].Value<int>("BillType");

            if (billtype == 0)//批发销售单
            {
                // The original request object, not the cast JObject, is forwarded, and the twin
                // receives it as dynamic.
                return EditForPFJRD(request);
            }
            else//批发退货单
            {
                return EditForFTSQD(request);
            }
        }

        /// <summary>
        /// 保存批发销售单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object EditForPFJRD(dynamic request)
        {
            var bll = new PFJRDService();

            // The service result is returned as is, without GenRet, so the response shape is
            // whatever the service's Edit produces.
            object ret = bll.Edit(request);

            return ret;
        }

        /// <summary>
        /// 保存批发退货申请单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object EditForFTSQD(dynamic request)
        {
            var bll = new FTSQDService();

            object ret = bll.Edit(request);

            return ret;
        }
        #endregion

        #region 删除单据
        /// <summary>
        /// 根据接收到的单号进行单据的删除,注意在删除之前需判断是否存在此单据
        /// API地址：http://localhost/Api/pfjrd/EditDelete
        /// 请求类型：Post
        /// 参数：
        /// djbh 单据编号
        /// billtype 单据类型（如果是0就是批发销售单，如果是1就是批发退货申请单）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditDelete(object request)
        {
            // djbh and billtype must both be non-empty before anything is dispatched; the first
            // one missing is reported.
            Tuple<bool, string> checkResult = this.CheckArgumentForEditDelete(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2);

            JObject obj = request as JObject;
            // billtype is read at the top level of the body, as it is for print and posting.
            int billtype = obj["billtype"].Value<int>();

            if (billtype == 0)//批发销售单
            {
                return EditDeleteForPFJRD(request);
            }
            else//批发退货单
            {
                return EditDeleteForFTSQD(request);
            }
        }

        /// <summary>
        /// 删除批发销售单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object EditDeleteForPFJRD(dynamic request)
        {
            var bll = new PFJRDService();

            // A positive return counts as a successful delete, and zero or less becomes the error
            // response.
            dynamic ret = bll.EditDelete(request);

            if (ret > 0)
            {
                return GenRet.Success("删除成功");
            }
            else
            {
                return GenRet.Error("删除失败");
            }

        }

        /// <summary>
        /// 删除批发退货申请单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object EditDeleteForFTSQD(dynamic request)
        {
            var bll = new FTSQDService();

            // Same rule as for sales bills: only a result above zero reports success.
            dynamic ret = bll.EditDelete(request);

            if (ret > 0)
            {
                return GenRet.Success("删除成功");
            }
            else
            {
                return GenRet.Error("删除失败");
            }

        }
        #endregion

        #region 单据批量打印
        /// <summary>
        /// 进行单据的批量打印
        /// API地址:  http://localhost/Api/PFJRD/EditPrint
        /// 请求类型：Post
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditPrint(object request)
        {
            // No argument check runs before billtype is read, unlike delete and posting.
            JObject obj = request as JObject;
            int billtype = obj["billtype"].Value<int>();

            if (billtype == 0)//批发销售单
            {
                return EditPrintForPFJRD(request);
            }
            else//批发退货单
            {
                return EditPrintForFTSQD(request);
            }
        }

        /// <summary>
        /// 批量打印批发销售单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object EditPrintForPFJRD(dynamic request)
        {
            var bll = new PFJRDService();
            // A positive result is reported as printed, and anything else as a print failure.
            dynamic ret = bll.EditPrint(request);

            if (ret > 0)
            {
                return GenRet.Success("打印成功");
            }
            else
            {
                return GenRet.Error("打印失败");
            }
        }

        /// <summary>
        /// 批量打印批发退货单
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object EditPrintForFTSQD(dynamic request)
        {
            var bll = new FTSQDService();
            // The return request print result follows the same above-zero rule.
            dynamic ret = bll.EditPrint(request);

            if (ret > 0)
            {
                return GenRet.Success("打印成功");
            }
            else
            {
                return GenRet.Error("打印失败");
            }
        }

        #endregion

        #region 单据记账
        /// <summary>
        /// EditJS
        /// 请求类型：Post
        /// API地址：http://localhost/Api/pfjrd/EditJS
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditJS(object request)
        {

            // All five fields checked by CheckArgumentForEditJS must be present before posting is
            // dispatched.
            Tuple<bool, string> checkResult = this.CheckArgumentForEditJS(request as JObject);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2);


            JObject obj = request as JObject;
            // After validation billtype is known to be non-empty; 0 posts a sales bill and every
            // other value posts a return request.
            int billtype = obj["billtype"].Value<int>();

            if (billtype == 0)//批发销售单
            {
                return EditJSForPFJRD(request);
            }
            else//批发退货单
            {
                return EditJSForFTSQD(request);
            }
        }

        /// <summary>
        /// 批发订单数据分析
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetOrderDataAnalyse(RequestWrapper request)
        {
            //获取参数
            int djxz = GConvert.To<Int32>(request["djxz"]);

            // Only djxz 8 selects the sales analysis. Any other value, including a missing one,
            // runs the return request analysis.
            if (djxz == 8)//批发销售单
            {
                return GetOrderDataAnalyseForPFJRD(request);
            }
            else//批发退货单
            {
                return GetOrderDataAnalyseForFTSQD(request);
            }
        }

        /// <summary>
        ///  批发销售单数据分析
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetOrderDataAnalyseForPFJRD(RequestWrapper request)
        {
            //获取参数
            string settingXmlString = @"<settings defaultOrderBy='QUDAO.QDMC, KEHU.KHMC, SHANGPIN.SPDM, YUANGONG.YGMC, SUBSTRING(CONVERT(CHAR,RQ,120),1,10), datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_PFJRDMX.DJBH, VW_PFJRDMX.YDJH,  QUDAO.QDDM, KEHU.KHDM, KEHU.QYDM,  KHLB.LBMC, CANGKU.CKMC, SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, GONGHUOSHANG.GHSDM, GONGHUOSHANG.GHSMC, ZDR, VW_PFJRDMX.ZY, VW_PFJRDMX.BZ, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC'>
                            <select>
                                  QUDAO.QDMC , KEHU.KHMC , SHANGPIN.SPDM , YUANGONG.YGMC ,  VW_PFJRDMX.DJBH , QUDAO.QDDM , KEHU.KHDM , KHLB.LBMC , CANGKU.CKMC , SHANGPIN.SPMC , SHANGPIN.PIC , GONGHUOSHANG.GHSDM , GONGHUOSHANG.GHSMC , SHANGPIN.FJSX1 , FJSX1.SXMC AS FJSX1MC, SHANGPIN.FJSX2, FJSX2.SXMC AS FJSX2MC, SHANGPIN.FJSX3, FJSX3.SXMC AS FJSX3MC, SHANGPIN.FJSX4 , FJSX4.SXMC AS FJSX4MC, SHANGPIN.FJSX5 , FJSX5.SXMC AS FJSX5MC, SHANGPIN.FJSX6 , FJSX6.SXMC AS FJSX6MC, SHANGPIN.FJSX7 , FJSX7.SXMC AS FJSX7MC, SHANGPIN.FJSX8 , FJSX8.SXMC AS FJSX8MC, SHANGPIN.FJSX9 , FJSX9.SXMC AS FJSX9MC, SHANGPIN.FJSX10 , FJSX10.SXMC AS FJSX10MC , Sum(ABS(VW_PFJRDMX.SL)) AS DHSL , Sum(ABS(VW_PFJRDMX.SL_3N)) AS YXSL, Sum(ABS(VW_PFJRDMX.SL_3)) AS ZZSL, Sum(ABS(VW_PFJRDMX.SL_1)) AS TZSL, Sum(ABS(VW_PFJRDMX.SL_2)) AS WGSL , Sum(VW_PFJRDMX.SL_2N) AS WWGSL, Sum(ABS(VW_PFJRDMX.JE)) AS DDJE, Sum(ABS(VW_PFJRDMX.JE_3N)) AS YXJE, Sum(ABS(VW_PFJRDMX.JE_3)) AS ZZJE, Sum(ABS(VW_PFJRDMX.JE_1)) AS TZJE , Sum(ABS(VW_PFJRDMX.JE_2)) AS WGJE, Sum(VW_PFJRDMX.JE_2N) AS WWGJE
                            </select>
                            <from>
                                 VW_PFJRDMX LEFT JOIN CANGKU ON VW_PFJRDMX.DM2=CANGKU.CKDM,SHANGPIN
                                 LEFT JOIN GONGHUOSHANG ON SHANGPIN.vDefine5=GONGHUOSHANG.GHSDM,yuangong,KEHU,KHLB,QUDAO,FJSX1 ,FJSX2 ,FJSX3 ,FJSX4 ,FJSX5 ,FJSX6 ,FJSX7 ,FJSX8 ,FJSX9 ,FJSX10 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='QUDAO.QDDM' cp='equal'></field>
                                <field name='KEHU.KHDM' cp='equal'></field>
                                <field name='SHANGPIN.SPDM' cp='equal'></field>
                            </where>
                        </settings>";
            // The analysis settings are loaded and turned into a ParamQuery before the join
            // conditions and grouping are added.
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery param = request.ToParamQuery();
            // Supplies the join conditions for the comma-listed tables. Because these are plain
            // WHERE equalities, a line with no employee, customer category, or matching row in any
            // of FJSX1 to FJSX10 drops out. The query also keeps only lines with DJXZ = 23 and
            // FJSX1 in the listed codes, and only warehouses with TZSY '0' or an empty DM2; CANGKU
            // is a left join, so an empty DM2 still returns a row with a null CKMC.
            param.AndWhere("", "", data => "VW_PFJRDMX.SPDM=SHANGPIN.SPDM AND VW_PFJRDMX.DM1=KEHU.KHDM AND VW_PFJRDMX.YGDM = YuanGong.YGDM AND KEHU.LBDM=KHLB.LBDM AND  VW_PFJRDMX.QDDM=QUDAO.QDDM   AND SHANGPIN.FJSX1=FJSX1.SXDM  AND SHANGPIN.FJSX2=FJSX2.SXDM  AND SHANGPIN.FJSX3=FJSX3.SXDM  AND SHANGPIN.FJSX4=FJSX4.SXDM  AND SHANGPIN.FJSX5=FJSX5.SXDM  AND SHANGPIN.FJSX6=FJSX6.SXDM  AND SHANGPIN.FJSX7=FJSX7.SXDM  AND SHANGPIN.FJSX8=FJSX8.SXDM  AND SHANGPIN.FJSX9=FJSX9.SXDM  AND SHANGPIN.FJSX10=FJSX10.SXDM  AND SHANGPIN.FJSX1 IN ('000','002','003','004')  AND VW_PFJRDMX.DJXZ = 23  AND (VW_PFJRDMX.DM2 in ( SELECT CKDM FROM cangku WHERE TZSY= '0' ) or ISNULL(VW_PFJRDMX.DM2,'')='' ) ");
            // Every non-aggregated selected column must appear in this list, or SQL Server rejects
            // the query. The list also holds date parts, YDJH, ZJF, ZY and BZ, so rows are split
            // by these even though they are not returned.
            param.GroupBy("QUDAO.QDMC, KEHU.KHMC, SHANGPIN.SPDM, YUANGONG.YGMC, SUBSTRING(CONVERT(CHAR,RQ,120),1,10), datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_PFJRDMX.DJBH, VW_PFJRDMX.YDJH, QUDAO.QDDM, KEHU.KHDM, KEHU.QYDM,  KHLB.LBMC, CANGKU.CKMC, SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, GONGHUOSHANG.GHSDM, GONGHUOSHANG.GHSMC,  ZDR, VW_PFJRDMX.ZY, VW_PFJRDMX.BZ, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC");
            //获取单据明细数据 
            var bll = new PFJRDService();
            dynamic result = bll.GetDynamicListWithPaging(param);

            //商品图片特殊处理
            foreach (dynamic item in result.rows)
            {
                // One ShangPinService lookup runs per returned row, replacing the PIC column with
                // the picture taken from the product's multiple images, keyed by SPDM.
                item.PIC = new ShangPinService().GetGoodsPicFromMulImages(item.SPDM);
            }
            //返回
            return GenRet.Success("批发订单数据分析列表", result);
        }

        /// <summary>
        ///  批发退货申请单数据分析
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetOrderDataAnalyseForFTSQD(RequestWrapper request)
        {
            //获取参数
            string settingXmlString = @"<settings defaultOrderBy='QUDAO.QDMC, KEHU.KHMC, SHANGPIN.SPDM, YUANGONG.YGMC, SUBSTRING(CONVERT(CHAR,RQ,120),1,10), datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_PFJRDMX.DJBH, VW_PFJRDMX.YDJH,  QUDAO.QDDM, KEHU.KHDM, KEHU.QYDM,  KHLB.LBMC, CANGKU.CKMC, SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, GONGHUOSHANG.GHSDM, GONGHUOSHANG.GHSMC, ZDR, VW_PFJRDMX.ZY, VW_PFJRDMX.BZ, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC'>
                            <select>
                                 QUDAO.QDMC , KEHU.KHMC , SHANGPIN.SPDM , YUANGONG.YGMC ,  VW_PFJRDMX.DJBH , QUDAO.QDDM , KEHU.KHDM , KHLB.LBMC , CANGKU.CKMC , SHANGPIN.SPMC , SHANGPIN.PIC , GONGHUOSHANG.GHSDM , GONGHUOSHANG.GHSMC , SHANGPIN.FJSX1 , FJSX1.SXMC AS FJSX1MC, SHANGPIN.FJSX2, FJSX2.SXMC AS FJSX2MC, SHANGPIN.FJSX3, FJSX3.SXMC AS FJSX3MC, SHANGPIN.FJSX4 , FJSX4.SXMC AS FJSX4MC, SHANGPIN.FJSX5 , FJSX5.SXMC AS FJSX5MC, SHANGPIN.FJSX6 , FJSX6.SXMC AS FJSX6MC, SHANGPIN.FJSX7 , FJSX7.SXMC AS FJSX7MC, SHANGPIN.FJSX8 , FJSX8.SXMC AS FJSX8MC, SHANGPIN.FJSX9 , FJSX9.SXMC AS FJSX9MC, SHANGPIN.FJSX10 , FJSX10.SXMC AS FJSX10MC , Sum(ABS(VW_PFJRDMX.SL)) AS DHSL , Sum(ABS(VW_PFJRDMX.SL_3N)) AS YXSL, Sum(ABS(VW_PFJRDMX.SL_3)) AS ZZSL, Sum(ABS(VW_PFJRDMX.SL_1)) AS TZSL, Sum(ABS(VW_PFJRDMX.SL_2)) AS WGSL , Sum(VW_PFJRDMX.SL_2N) AS WWGSL, Sum(ABS(VW_PFJRDMX.JE)) AS DDJE, Sum(ABS(VW_PFJRDMX.JE_3N)) AS YXJE, Sum(ABS(VW_PFJRDMX.JE_3)) AS ZZJE, Sum(ABS(VW_PFJRDMX.JE_1)) AS TZJE , Sum(ABS(VW_PFJRDMX.JE_2)) AS WGJE, Sum(VW_PFJRDMX.JE_2N) AS WWGJE
                            </select>
                            <from>
                                  VW_PFJRDMX LEFT JOIN CANGKU ON VW_PFJRDMX.DM2=CANGKU.CKDM,SHANGPIN
                                  LEFT JOIN GONGHUOSHANG ON SHANGPIN.vDefine5=GONGHUOSHANG.GHSDM,yuangong,KEHU,KHLB,QUDAO, FJSX1 ,FJSX2 ,FJSX3 ,FJSX4 ,FJSX5 ,FJSX6 ,FJSX7 ,FJSX8 ,FJSX9 ,FJSX10  
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                               <field name='QUDAO.QDDM' cp='equal'></field>
                                <field name='KEHU.KHDM' cp='equal'></field>
                                <field name='SHANGPIN.SPDM' cp='equal'></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery param = request.ToParamQuery();
            // Same join conditions and warehouse rule as the sales analysis, but keeping lines
            // with DJXZ = 24 instead of 23.
            param.AndWhere("", "", data => "VW_PFJRDMX.SPDM = SHANGPIN.SPDM AND VW_PFJRDMX.DM1 = KEHU.KHDM AND VW_PFJRDMX.YGDM = YuanGong.YGDM AND KEHU.LBDM = KHLB.LBDM AND  VW_PFJRDMX.QDDM = QUDAO.QDDM   AND SHANGPIN.FJSX1 = FJSX1.SXDM  AND SHANGPIN.FJSX2 = FJSX2.SXDM  AND SHANGPIN.FJSX3 = FJSX3.SXDM  AND SHANGPIN.FJSX4 = FJSX4.SXDM  AND SHANGPIN.FJSX5 = FJSX5.SXDM  AND SHANGPIN.FJSX6 = FJSX6.SXDM  AND SHANGPIN.FJSX7 = FJSX7.SXDM  AND SHANGPIN.FJSX8 = FJSX8.SXDM  AND SHANGPIN.FJSX9 = FJSX9.SXDM  AND SHANGPIN.FJSX10 = FJSX10.SXDM  AND SHANGPIN.FJSX1 IN('000', '002', '003', '004')  AND VW_PFJRDMX.DJXZ = 24  AND(VW_PFJRDMX.DM2 in (SELECT CKDM FROM cangku WHERE TZSY = '0') or ISNULL(VW_PFJRDMX.DM2, '') = '') ");
            // Grouping must stay in step with the select list, exactly as in the sales analysis.
            param.GroupBy("QUDAO.QDMC, KEHU.KHMC, SHANGPIN.SPDM, YUANGONG.YGMC, SUBSTRING(CONVERT(CHAR,RQ,120),1,10), datepart(year,RQ), datepart(quarter,RQ), str(datepart(month,RQ)/10,1)+str(datepart(month,RQ)%10,1), str(datepart(week,RQ)/10,1)+str(datepart(week,RQ)%10,1), VW_PFJRDMX.DJBH, VW_PFJRDMX.YDJH, QUDAO.QDDM, KEHU.KHDM, KEHU.QYDM,  KHLB.LBMC, CANGKU.CKMC, SHANGPIN.SPMC, SHANGPIN.ZJF, SHANGPIN.SPBM, SHANGPIN.PIC, GONGHUOSHANG.GHSDM, GONGHUOSHANG.GHSMC,  ZDR, VW_PFJRDMX.ZY, VW_PFJRDMX.BZ, SHANGPIN.FJSX1, FJSX1.SXMC, SHANGPIN.FJSX2, FJSX2.SXMC, SHANGPIN.FJSX3, FJSX3.SXMC, SHANGPIN.FJSX4, FJSX4.SXMC, SHANGPIN.FJSX5, FJSX5.SXMC, SHANGPIN.FJSX6, FJSX6.SXMC, SHANGPIN.FJSX7, FJSX7.SXMC, SHANGPIN.FJSX8, FJSX8.SXMC, SHANGPIN.FJSX9, FJSX9.SXMC, SHANGPIN.FJSX10, FJSX10.SXMC");
            //获取单据明细数据 
            var bll = new FTSQDService();
            // The ParamQuery built over VW_PFJRDMX is run through FTSQDService's paged query.
            dynamic result = bll.GetDynamicListWithPaging(param);

            //商品图片特殊处理
            foreach (dynamic item in result.rows)
            {
                // The picture replacement runs once per row here as well.
                item.PIC = new ShangPinService().GetGoodsPicFromMulImages(item.SPDM);
            }
            //返回
            return GenRet.Success("批发订单数据分析列表", result);
        }

        /// <summary>
        /// 批发销售单记账
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object EditJSForPFJRD(dynamic request)
        {
            var bll = new PFJRDService();

            // The posting result is returned unwrapped, so its shape depends on the service.
            object ret = bll.EditJS(request);

            return ret;
        }

        /// <summary>
        /// 批发退货申请单记账
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object EditJSForFTSQD(dynamic request)
        {
            var bll = new FTSQDService();

            // The return request posting result is also passed through without GenRet.
            object ret = bll.EditJS(request);

            return ret;
        }
        #endregion

        #region 参数验证
        /// <summary>
        /// Fields are checked in the order djbh, ckdm, gentype, username, billtype, and only the
        /// first one missing is reported. Value&lt;string&gt; turns a numeric token into text, so a
        /// billtype sent as the number 0 becomes "0" and passes.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForEditJS(JObject data)
        {
            string strDjBh = data.Value<string>("djbh");
            string strCkDm = data.Value<string>("ckdm");
            string strGenType = data.Value<string>("gentype");
            string strUserName = data.Value<string>("username");
            string strBillType = data.Value<string>("billtype");
            //判断必填参数是否为空 
            if (String.IsNullOrEmpty(strDjBh))
            {
                return Tuple.Create(false, "对不起,缺少参数djbh");
            }
            if (String.IsNullOrEmpty(strCkDm))
            {
                return Tuple.Create(false, "对不起,缺少参数ckdm");
            }
            if (String.IsNullOrEmpty(strGenType))
            {
                return Tuple.Create(false, "对不起,缺少参数gentype");
            }
            if (String.IsNullOrEmpty(strUserName))
            {
                return Tuple.Create(false, "对不起,缺少参数username");
            }
            if (String.IsNullOrEmpty(strBillType))
            {
                return Tuple.Create(false, "对不起,缺少参数billType");
            }

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 删除订单参数验证
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForEditDelete(object request)
        {
            // Only djbh and billtype are required for deletion; any other fields are left for the
            // service to interpret.
            JObject data = request as JObject;
            string strDjBh = data.Value<string>("djbh");
            string strbillType = data.Value<string>("billtype");

            //判断必填参数是否为空 
            if (String.IsNullOrEmpty(strDjBh))
            {
                return Tuple.Create(false, "对不起,缺少参数djbh");
            }
            if (String.IsNullOrEmpty(strbillType))
            {
                return Tuple.Create(false, "对不起,缺少参数billType");
            }

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 验证必要的参数,Get
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            //客户端必须传过来的参数
            string rq = request["rq"];
            // The six required list parameters are tested in order rq, billtype, billstatus,
            // allchannels, stocksbrowse, usercode. Only null or empty fails, so "0" passes, which
            // lets billtype 0 and billstatus 0 through.
            string billtype = request["billtype"];
            string billstatus = request["billstatus"];
            string allChannels = request["allchannels"];
            string stocksBrowse = request["stocksbrowse"];
            string usercode = request["usercode"];

            //判断必填参数是否为空 
            if (String.IsNullOrEmpty(rq))
            {
                return Tuple.Create(false, "对不起,缺少参数rq");
            }
            if (String.IsNullOrEmpty(billtype))
            {
                return Tuple.Create(false, "对不起,缺少参数biltype");
            }
            if (String.IsNullOrEmpty(billstatus))
            {
                return Tuple.Create(false, "对不起,缺少参数billstatus");
            }
            if (String.IsNullOrEmpty(allChannels))
            {
                return Tuple.Create(false, "对不起,缺少参数allchannels");
            }
            if (String.IsNullOrEmpty(stocksBrowse))
            {
                return Tuple.Create(false, "对不起,缺少参数stocksbrowse");
            }
            // Requiring usercode here guarantees that the usercode.ToLower() admin checks in the
            // list queries never see a null.
            if (String.IsNullOrEmpty(usercode))
            {
                return Tuple.Create(false, "对不起,缺少参数usercode");
            }

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Doubles every single quote so a value can sit inside a quoted SQL literal; "a'b"
            // becomes "a''b". A null input stays null, which string interpolation then writes as
            // an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        #endregion

        #endregion
    }
}
