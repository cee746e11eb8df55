/*
 * Serves Web API actions over DKGZT bills and over the related sale, return, transfer and purchase
 * records, turning request values into database queries and wrapping the outcome with GenRet. Most
 * list and report actions follow one path. An inline settings XML (select, from, where fields,
 * default order) is loaded into the RequestWrapper, and ToParamQuery turns it and the request
 * values into a ParamQuery. Raw SQL conditions, GROUP BY and summary columns are then added, and a
 * service runs the query with paging. Request text is placed into raw SQL only after EscapeSql,
 * and a price column name from the request must pass IsSafeColumnName. The CheckArgumentFor
 * helpers run first and return a (passed, message) pair whose message becomes the error text.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web.Http;
using System.Net.Http;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using System.Dynamic;
using API.Web.Models;
using System.Configuration;
using System.Text.RegularExpressions;

namespace API.Web.Controllers
{
	/// <summary>
	/// The controller keeps no fields, so every action creates its own service objects and
	/// ParamQuery on each call, and the controller itself shares no state between requests.
	/// </summary>
	public class DKGZTApiController : ApiController
    {
        /// <summary>
        /// 根据传递的参数返回代开单(DKGZT)列表数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Get(RequestWrapper request)
        {
            #region <settings>
            // Inner joins drop a bill whose QDDM, DM2, DM1, DM4 or SFKFS has no matching row,
            // while KHCK, YUANGONG and YHZH are left joins, so their names may be null. FHSL and
            // THSL are correlated sums over DKGZT_FH and DKGZT_TH for the same DJBH, and isnull
            // gives 0 for a bill with no lines there. Only the listed where fields become
            // automatic conditions: djbh and bz as like, rq as a date range, and the rest as
            // equality, with empty values ignored.
            string settingXmlString = @"<settings defaultOrderBy='DKGZT.RQ Desc,DKGZT.DJBH Desc'>
                            <select>
                                DKGZT.DJBH, DKGZT.RQ, DKGZT.QDDM,QUDAO.QDMC as QDMC, DKGZT.DM2,
                                CANGKU.CKMC as CKMC, DKGZT.DM1,KEHU.KHMC as KHMC, DKGZT.DM3,KHCK.CKMC as KHCKMC,
                                DKGZT.BYZD1, DKGZT.BYZD5, DKGZT.BYZD12, DKGZT.YGDM, YUANGONG.YGMC as YGMC, DKGZT.DM4,FHLX.LXMC,
                                DKGZT.SFKFS, SFKFS.FSMC as FSMC, DKGZT.JYJE, DKGZT.SCQKJE, DKGZT.FHJE, DKGZT.THJE, DKGZT.SL, DKGZT.JE, DKGZT.BYZD20, DKGZT.HXJE, DKGZT.FYJE, DKGZT.YSJE, DKGZT.YKJE,
                                DKGZT.LL, DKGZT.LLR, YHZH.ZHMC as ZHMC, DKGZT.FHDJBH, DKGZT.THDJBH, DKGZT.ZDR, DKGZT.RQ_4, DKGZT.BYZD4, DKGZT.RQ_3,
                                DKGZT.YS, DKGZT.YSR, DKGZT.YSRQ, DKGZT.PrintCount, DKGZT.BZ, DKGZT.SKBZ, DKGZT.IsGenSPYC,
                                (select isnull(SUM(SL),0) from DKGZT_FH where DJBH = DKGZT.DJBH) AS FHSL,(select isnull(SUM(SL),0) from DKGZT_TH where DJBH = DKGZT.DJBH) AS THSL
                            </select>
                            <from>
                                 DKGZT WITH (NOLOCK)
                                 inner join QUDAO on DKGZT.QDDM = QUDAO.QDDM 
                                 inner join CANGKU on DKGZT.DM2 = CANGKU.CKDM
                                 inner join KEHU on DKGZT.DM1 = KEHU.KHDM 
                                 left join CANGKU as KHCK on DKGZT.DM3 = KHCK.CKDM
                                 left join YUANGONG  on DKGZT.YGDM = YUANGONG.YGDM
                                 inner join FHLX on DKGZT.DM4 = FHLX.LXDM
                                 inner join SFKFS on DKGZT.SFKFS =  SFKFS.FSDM 
                                 left join YHZH on DKGZT.LLR = YHZH.ZHDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='DKGZT.djbh' cp='like'></field>
                                <field name='DKGZT.rq' cp='daterange'></field>
                                <field name='DKGZT.dm1' cp='equal'></field>
                                <field name='DKGZT.dm2' cp='equal'></field>
                                <field name='DKGZT.dm4' cp='equal'></field>
                                <field name='DKGZT.ygdm' cp='equal'></field>
                                <field name='DKGZT.ys' cp='equal'></field>
                                <field name='DKGZT.bz' cp='like'></field>
                                <field name='DKGZT.isgenspyc' cp='equal'></field>
                            </where>
                        </settings>";
            // Loading must come before ToParamQuery, because the query is built from whatever
            // settings the request holds at that moment.
            request.LoadSettingXmlString(settingXmlString);
            #endregion

            ParamQuery param = request.ToParamQuery();

            // Only the values 1, 2 and 3 change the result. Zero or less skips the call, and any
            // other positive number reaches CreateStatusCondition, which has no branch for it.
            int billStatus = GConvert.To<int>(request["billstatus"]);
            //根据单据状态进行过滤
            if (billStatus > 0)
                CreateStatusCondition(param, billStatus);
            // Each of the three permission switches applies only when its flag is exactly "0"; a
            // missing flag or any other value leaves that dimension open. When a switch applies, a
            // bill stays only if the matching user table links usercode to the bill's channel
            // (QDDM), customer (DM1) or warehouse (DM2).
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // The delegate ignores its argument and returns fixed SQL text. EscapeSql turns a
                // usercode such as ab'c into ab''c so it stays inside the quoted literal, and a
                // null usercode is formatted by string.Format as an empty string.
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=DKGZT.QDDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from USERCUSTOMERS where USERCUSTOMERS.VUSERCODE='{0}' and USERCUSTOMERS.KHDM=DKGZT.DM1)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                param.AndWhere("", "", data => string.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=DKGZT.DM2)", EscapeSql(request["usercode"])));
            }
            //查询主库名称
            string MainSqlServerDatabase = string.Empty;
            // The database name in the Sys connection string is read on every call, but only the
            // visible-operators branch below uses it, where it qualifies SM_USER as
            // [name].dbo.SM_USER in that other database. DbConnectionStringBuilder matches keys
            // without regard to case, so "database" finds a Database= entry.
            string sysConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            MainSqlServerDatabase = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = sysConnectionString }["database"].ToString();
            //2.6.2.1：仅自己录入的单据（所有用户生效）
            //2.6.2.2：可见操作员录入过的单据（除admin，所有用户生效）
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))//仅自己录入的单据
            {
                // In the first branch, a user whose code is not admin in any letter case and who
                // sends onlyeditselfbill "1" sees only bills whose ZDR equals the request's
                // username. For example, usercode "Admin" lowers to "admin", so neither branch
                // applies and every bill stays visible to that user.
                param.AndWhere("", "", data => String.Format("DKGZT.ZDR='{0}'", EscapeSql(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0") //可见操作员录入过的单据【参数1：0允许录入别人单据 1只允许录入自己单据】
            {
                //所有账户访问的标识
                string VUSCode = EscapeSql(request["usercode"]);
                //数据库管理可以配置单据可见操作员
                string COOPCondition = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", MainSqlServerDatabase, VUSCode);
                // The second branch needs onlyeditselfbill missing or "0", a non-admin user, and
                // vDefine3 exactly "0". It keeps bills whose ZDR is one of the user names that
                // UserCoop pairs with this usercode through SM_USER. Inside that subquery A and B
                // are UserCoop and SM_USER, not outer tables. If UserCoop has no row for the user,
                // the IN list is empty and no bill matches.
                param.AndWhere("", "", data => "DKGZT.ZDR in " + COOPCondition);
            }

            //筛选条件【明细摘要】
            if (!ValidateHelper.IsNull(request["mxzy"]))
            {
                //与搜索框要匹配的  明细摘要数据
                string condition = string.Format("(EXISTS(SELECT TOP 1 1 FROM dbo.DKGZT_FH WITH (NOLOCK) WHERE DKGZT_FH.DJBH = DKGZT.DJBH AND DKGZT_FH.BZ LIKE '%{0}%') OR EXISTS(SELECT TOP 1 1 FROM dbo.DKGZT_TH WITH (NOLOCK) WHERE DKGZT_TH.DJBH = DKGZT.DJBH AND DKGZT_TH.BZ LIKE '%{0}%'))", EscapeSql(request["mxzy"]));
                // A bill matches when any of its DKGZT_FH or DKGZT_TH lines has a BZ containing
                // the text. Only single quotes are doubled, so % and _ in the input still act as
                // LIKE wildcards. For example, mxzy "10%" yields LIKE '%10%%', which matches any
                // BZ containing 10.
                param.AndWhere("", "", data => condition);
            }

            //筛选条件【商品代码】
            if(ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"]))
            {
                //与搜索框要匹配的  商品代码
                string condition = string.Format("(SELECT DJBH FROM DKGZT_FH where SPDM='{0}' UNION ALL SELECT DJBH FROM DKGZT_TH where SPDM='{0}')", EscapeSql(request["spdm"]));
                // This is skipped whenever DJBH is supplied. The UNION ALL lists a bill once per
                // matching line in either table, but repeats do not change an IN test, so a bill
                // with the SPDM on two lines still appears once in the result.
                param.AndWhere("", 0, data => "DJBH in " + condition);
            }

            //解决整合分享—三处查询功能不一致的问题  20150202
            if (ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"]))
            {
                // This runs only when both DJBH and spdm are empty, so spdm takes precedence over
                // ZJF. A bill qualifies if the goods on any FH or TH line have ShangPin.ZJF equal
                // to the value. The inner join to ShangPin leaves out lines whose SPDM is missing
                // from ShangPin.
                string condition = string.Format("(SELECT DKGZT_FH.DJBH FROM DKGZT_FH INNER JOIN ShangPin ON DKGZT_FH.SPDM = ShangPin.SPDM where ShangPin.ZJF='{0}' UNION ALL SELECT DKGZT_TH.DJBH FROM DKGZT_TH INNER JOIN ShangPin ON DKGZT_TH.SPDM = ShangPin.SPDM where ShangPin.ZJF='{0}')", EscapeSql(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + condition);
            }

            //筛选条件【单据状态】
            if (!ValidateHelper.IsNull(request["djzt"]))
            {
                // This tests the bill's own YS through a subquery on DKGZT and is joined by AND
                // with the automatic ys field. Sending ys "1" together with djzt "0" therefore
                // leaves no rows.
                string condition = string.Format("(SELECT DJBH FROM DKGZT WHERE YS ='{0}')", EscapeSql(request["djzt"]));
                param.AndWhere("", 0, data => "DJBH in " + condition);
            }

            #region <summary>
            // Each summary expression names a select alias such as FHJE or YKJE, so renaming a
            // select column means renaming it here as well. Isnull returns 0 for each total when
            // no bill matches.
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(FHJE), 0) as FHJE,Isnull(sum(THJE), 0) as THJE,Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(BYZD20), 0) as BYZD20, Isnull(sum(FYJE), 0) as FYJE, Isnull(sum(HXJE), 0) as HXJE,Isnull(sum(YKJE), 0) as YKJE,Isnull(sum(SCQKJE), 0) as SCQKJE,Isnull(sum(JYJE), 0) as JYJE");
            #endregion

            DKGZTService dkgztService = new Models.DKGZTService();
            // The default order shows the newest RQ first and, within a date, DJBH descending.
            var result = dkgztService.GetDynamicListWithPaging(param);
            return GenRet.Success("批发单列表", result);
        }

        /// <summary>
        /// 创建状态条件
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billStatus"></param>
        private void CreateStatusCondition(ParamQuery param, int billStatus)
        {
            // The three states split bills by YKJE and PrintCount: 1 needs a nonzero YKJE and no
            // prints, 2 needs YKJE zero and at least one print, and 3 needs both at zero. A bill
            // with YKJE 5 and PrintCount 2 fits none of these and is returned only when no status
            // filter is applied.
            if (billStatus == 1) //修改后
                param.AndWhere("", 0, data => "(DKGZT.YKJE<>0 and DKGZT.PrintCount=0)");
            else if (billStatus == 2) //打印后
                param.AndWhere("", 0, data => "(DKGZT.YKJE=0 and DKGZT.PrintCount>0)");
            else if (billStatus == 3) //未修改未打印
                param.AndWhere("", 0, data => "(DKGZT.YKJE=0 and DKGZT.PrintCount=0)");
        }

        /// <summary>
        /// 根据代开单(DKGZT)的编号获取批发单明细数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetDetails(RequestWrapper request)
        {
            DKGZTService dkgztService = new DKGZTService();

            // The whole request is passed to the service, which builds its own query. The
            // controller adds no conditions and only wraps what comes back.
            var details = dkgztService.GetDetails(request);

            return GenRet.Success("单据明细", details);
        }

        /// <summary>
        /// 根据客户（KH）的代码 获取客户结余和欠款数据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetLedger(RequestWrapper request)
        {
            YSYFService yzyfService = new YSYFService();

            // The second argument, 1, is passed to GetDebtMoney unchanged. The controller checks
            // no customer code before the call, so any required parameters are handled inside the
            // service.
            var debt = yzyfService.GetDebtMoney(request, 1);

            return GenRet.Success("客户结余和欠款", debt);
        }

        /// <summary>
        /// 二维框 取上次价和库存
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetInfo(RequestWrapper request)
        {
            // Validation runs first, and a failed check returns GenRet.Error with its message
            // before any service is created. The check may also write pricekind into the request,
            // and the price lookups below then see that value.
            Tuple<bool, string> checkResult = CheckArgumentForGetInfo(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2, "");

            var shangpinService = new ShangPinService();
            var dkgztService = new DKGZTService();
            var spkcbService = new SPKCBService();

            // Six separate lookups all receive the same request: a picture, price info, the latest
            // price, real and virtual stock, and a count from PFXHDService. An exception in any
            // one of them ends the action without a partial result.
            var goodPic = shangpinService.GetGoodsPic(request);
            var shangpinPrice = shangpinService.GetPriceInfo(request);
            var latestPrice = dkgztService.GetLatestPrice(request);
            var inventories = spkcbService.GetInventory(request);
            var virtual_inventories = spkcbService.GetVirtualInventory(request);
            var count = new Models.PFXHDService().GetCount(request);
            // The property names set here are the keys of the data the client receives, so
            // renaming one changes what callers must read.
            dynamic p = new
            {
                pic = goodPic,
                shangpinPrice = shangpinPrice,
                latestPrice = latestPrice,
                inventories = inventories,
                virtual_inventories = virtual_inventories,
                count = count
            };

            return GenRet.Success("二维框取上次价和库存", p);
        }

        /// <summary>
        /// 查询库存
        /// </summary>
        public object GetInventory(RequestWrapper request)
        {
            // Only ckdm and spdm are required here, unlike GetInfo, which also needs qddm and
            // khdm.
            Tuple<bool, string> checkResult = CheckArgumentForGetInventory(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2, "");

            var spkcbService = new SPKCBService();

            // Real and virtual stock come from two calls on the same SPKCBService and are returned
            // side by side without being combined.
            var inventories = spkcbService.GetInventory(request);
            var virtual_inventories = spkcbService.GetVirtualInventory(request);

            dynamic p = new
            {
                inventories = inventories,
                virtual_inventories = virtual_inventories
            };
            return GenRet.Success("查询库存", p);
        }

        /// <summary>
        /// 产品信息框 取 产品信息和历史购买记录
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetHistorySale(RequestWrapper request)
        {
            // This needs the same four codes as GetInfo but none of its price arguments, and it
            // never rewrites pricekind.
            Tuple<bool, string> checkResult = CheckArgumentForGetHistorySale(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2, "");
            var shangpinService = new ShangPinService();
            var dkgztService = new DKGZTService();
            var spkcbService = new SPKCBService();
            var goodPic = shangpinService.GetGoodsPic(request);
            var shangpin = shangpinService.GetShangPinPrice(request);
            // totalCount and totalMoney come from two separate SPKCBService calls and are nested
            // under summary in the response.
            var summary = new
            {
                totalCount = spkcbService.GetTotalByCKDM(request),
                totalMoney = spkcbService.GetTotal(request)
            };
            // The latest sale and the total sale are separate DKGZTService calls that each receive
            // the full request.
            var latestSale = dkgztService.GetLatestSale(request);
            var totalSale = dkgztService.GeTotalSale(request);
            dynamic p = new
            {
                pic = goodPic,
                shangpin = shangpin,
                summary = summary,
                latestSale = latestSale,
                totalSale = totalSale,
            };
            return GenRet.Success("产品信息和历史购买记录", p);
        }

        /// <summary>
        /// 产品信息框 --> 更多历史购买记录
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetMoreHistorySale(RequestWrapper request)
        {
            #region <settings>
            // The query reads the VW_PFXHMX view, and the where field bound to A.dm1 carries the
            // variable khdm, so the rows belong to one customer code. Because SL and JE are
            // summed, every other select column must appear in the GroupBy below or SQL Server
            // rejects the query. View rows of one bill that share goods, sizes, staff, price and
            // BZ collapse into one line.
            string settingXmlString = @"
                <settings defaultOrderBy='A.RQ DESC, A.DJBH DESC'>
                   <select>
                        A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,GUIGE1.GGMC AS GG1MC,GUIGE2.GGMC AS GG2MC,A.YGDM,YUANGONG.YGMC,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,A.BZ
                   </select>
                    <from>
                        VW_PFXHMX A WITH (NOLOCK) 
                        LEFT JOIN dbo.YUANGONG on A.YGDM = YUANGONG.YGDM  
                        INNER JOIN dbo.ShangPin ON A.SPDM = shangpin.SPDM
                        LEFT JOIN dbo.GUIGE1 ON A.GG1DM = GUIGE1.GGDM
                        LEFT JOIN DBO.GUIGE2 ON A.GG2DM = GUIGE2.GGDM
                    </from>
                    <where defaultIgnoreEmpty='true'>
                        <field name='A.qddm' cp='equal'></field>
                        <field name='A.dm1' cp='equal' variable='khdm'></field>
                        <field name='A.spdm' cp='equal'></field>
                        <field name='A.RQ' cp='daterange'></field>
                    </where>
                </settings>";
            request.LoadSettingXmlString(settingXmlString);
            #endregion

            ParamQuery param = request.ToParamQuery();
            // This keeps rows whose YS is "1". Isnull maps a null YS to '0', so rows without a YS
            // value are excluded rather than compared as null.
            param.AndWhere("Isnull(A.YS,'0')", "1");
            // This list repeats the non-aggregated select columns one for one, using base names
            // such as GUIGE1.GGMC rather than their aliases.
            param.GroupBy("A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,GUIGE1.GGMC,GUIGE2.GGMC,A.YGDM,YUANGONG.YGMC,A.DJ,A.BZ");

            DKGZTService dkgztService = new DKGZTService();
            var result = dkgztService.GetDynamicListWithPaging(param);
            return GenRet.Success("更多销售记录", result);
        }

        /// <summary>
        /// 产品信息框 --> 更多拿货记录（根据查询天数）
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetMoreHistorySaleBySJ(RequestWrapper request)
        {
            #region <settings>
            // This differs from GetMoreHistorySale in that khdm is matched against KEHU.SJKHDM
            // rather than A.DM1. The rows therefore cover every customer whose SJKHDM equals the
            // code, and each row is labelled with its KHMC. The inner join to KEHU drops view rows
            // whose DM1 has no customer record.
            string settingXmlString = @"
                <settings defaultOrderBy='A.RQ DESC, A.DJBH DESC'>
                   <select>
                        A.DJBH,KEHU.KHMC,A.RQ,ShangPin.SPDM,ShangPin.SPMC,GUIGE1.GGMC AS GG1MC,GUIGE2.GGMC AS GG2MC,A.YGDM,YUANGONG.YGMC,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,A.BZ
                   </select>
                    <from>
                        VW_PFXHMX A WITH (NOLOCK) 
                        INNER JOIN dbo.KEHU ON A.DM1 = KEHU.KHDM 
                        INNER JOIN dbo.ShangPin ON A.SPDM = shangpin.SPDM 
                        LEFT JOIN dbo.YUANGONG on A.YGDM = YUANGONG.YGDM 
                        LEFT JOIN dbo.GUIGE1 ON A.GG1DM = GUIGE1.GGDM
                        LEFT JOIN DBO.GUIGE2 ON A.GG2DM = GUIGE2.GGDM
                    </from>
                    <where defaultIgnoreEmpty='true'>
                        <field name='A.qddm' cp='equal'></field>
                        <field name='KEHU.SJKHDM' cp='equal' variable='khdm'></field>
                        <field name='A.spdm' cp='equal'></field>
                        <field name='A.RQ' cp='daterange'></field>
                    </where>
                </settings>";
            request.LoadSettingXmlString(settingXmlString);
            #endregion

            ParamQuery param = request.ToParamQuery();
            // This uses the same YS rule as GetMoreHistorySale: a null YS counts as '0' and is
            // left out.
            param.AndWhere("Isnull(A.YS,'0')", "1");
            // KHMC is grouped because it is now selected; omitting it here while keeping it in the
            // select would make SQL Server reject the query.
            param.GroupBy("A.DJBH,KEHU.KHMC,A.RQ,ShangPin.SPDM,ShangPin.SPMC,GUIGE1.GGMC,GUIGE2.GGMC,A.YGDM,YUANGONG.YGMC,A.DJ,A.BZ");

            DKGZTService dkgztService = new DKGZTService();
            var result = dkgztService.GetDynamicListWithPaging(param);
            return GenRet.Success("更多拿货记录下级", result);
        }

        /// <summary>
        /// 获取单据信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetBillInfo(RequestWrapper request)
        {
            // Codes are compared with ordinal, case-sensitive equality, and each bill type accepts
            // several codes; for example, "33", "03" and "8" all lead to PFXHD. Because the
            // comparison is case-sensitive, "4_c" matches nothing.
            string djlx = request["djlx"];

            if (djlx.Equals("33") || djlx.Equals("03") || djlx.Equals("8")) //批发销售单
            {
                return GetBillInfoForPFXHD(request);
            }
            else if (djlx.Equals("34") || djlx.Equals("04") || djlx.Equals("9")) //批发退货单
            {
                return GetBillInfoForPFTHD(request);
            }
            else if (djlx.Equals("35") || djlx.Equals("05") || djlx.Equals("4") || djlx.Equals("4_C")) //商店配货单
            {
                return GetBillInfoForSDPHD(request);
            }
            else if (djlx.Equals("36") || djlx.Equals("06") || djlx.Equals("5") || djlx.Equals("5_C")) //商店退货单
            {
                return GetBillInfoForSDTHD(request);
            }
            else if (djlx.Equals("A_R"))
            {
                // A_R and A_C both read the SPYCD tables. The two methods differ only in whether
                // SL and JE keep or flip their sign.
                return GetBillInfoForSPYRD(request);
            }
            else if (djlx.Equals("A_C"))
            {
                return GetBillInfoForSPYCD(request);
            }
            else if (djlx.Equals("0")) //商品进货单
            {
                return GetBillInfoForSPJHD(request);
            }
            else if (djlx.Equals("1")) //商品退货单
            {
                return GetBillInfoForSPTHD(request);
            }

            // A djlx outside the listed codes returns null rather than a GenRet error, so callers
            // must handle that case themselves.
            return null;
        }

        /// <summary>
        /// 获取商品进货单信息
        /// </summary>
        private object GetBillInfoForSPJHD(RequestWrapper request)
        {
            #region <settings>
            // The header joins SPJHD to CANGKU and GONGHUOSHANG. It renames DM2 to CKDM, DM1 to
            // KHDM and the supplier name to KHMC, so every bill type here returns the same header
            // keys. Its only condition is equality on djbh, with defaultIgnoreEmpty set to false.
            string settingXmlString1 = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, GONGHUOSHANG.GHSMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ
                                </select>
                                <from>
                                    dbo.SPJHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join GONGHUOSHANG on A.DM1 = GONGHUOSHANG.GHSDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // The detail settings read SPJHDMX for the same djbh, ordered by HH and then by the
            // goods and size codes. Inner joins to SHANGPIN, GuiGe1 and GuiGe2 leave out any line
            // whose goods or size code has no match.
            string settingXmlString2 = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, A.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, A.SL, A.JE, A.BZ
                               </select>
                                <from>
                                    SPJHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            #endregion

            Models.SPJHDService spjhdService = new Models.SPJHDService();

            //单据级信息
            request.LoadSettingXmlString(settingXmlString1);
            // Each LoadSettingXmlString is followed by its own ToParamQuery. The header query is
            // built from the first settings, then the request is reloaded and param is rebuilt
            // from the second. Dropping the second ToParamQuery would run the detail call with the
            // header query.
            ParamQuery param = request.ToParamQuery();
            // GetDynamic returns the header as one object, while GetDynamicList below returns all
            // detail lines.
            object dataForOrder = spjhdService.GetDynamic(param);

            //单据级明细记录
            request.LoadSettingXmlString(settingXmlString2);
            param = request.ToParamQuery();
            var detailsForOrder = spjhdService.GetDynamicList(param);

            // Every GetBillInfoFor method returns this same order-plus-details shape.
            dynamic result = new
            {
                order = dataForOrder,
                details = detailsForOrder
            };

            return GenRet.Success("商品进货单信息", result);
        }

        /// <summary>
        /// 获取商品退货单信息
        /// </summary>
        private object GetBillInfoForSPTHD(RequestWrapper request)
        {
            #region <settings>
            // This has the same shape as the purchase bill but reads SPTHD, with SL and JE negated
            // in the select, so a stored SL of -3 is returned as 3 and a stored 3 as -3.
            string settingXmlString1 = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, GONGHUOSHANG.GHSMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, -A.SL AS SL, -A.JE AS JE, A.BZ
                                </select>
                                <from>
                                    dbo.SPTHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join GONGHUOSHANG on A.DM1 = GONGHUOSHANG.GHSDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // Detail lines are negated the same way, so the header and its lines follow one sign
            // convention.
            string settingXmlString2 = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, A.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, -A.SL AS SL, -A.JE AS JE, A.BZ
                               </select>
                                <from>
                                    SPTHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            #endregion

            // SPTHDService runs both queries in the same load-then-build order as the purchase
            // bill.
            Models.SPTHDService spthdService = new Models.SPTHDService();

            //单据级信息
            request.LoadSettingXmlString(settingXmlString1);
            ParamQuery param = request.ToParamQuery();
            object dataForOrder = spthdService.GetDynamic(param);

            //单据级明细记录
            request.LoadSettingXmlString(settingXmlString2);
            param = request.ToParamQuery();
            var detailsForOrder = spthdService.GetDynamicList(param);

            dynamic result = new
            {
                order = dataForOrder,
                details = detailsForOrder
            };

            return GenRet.Success("商品退货单信息", result);
        }

        /// <summary>
        /// 获取批发销售单(PFXHD)信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetBillInfoForPFXHD(RequestWrapper request)
        {
            #region <settings>
            // DM2 is exposed as CKDM and DM1 as KHDM, with the customer name taken from KEHU.
            // Because these are inner joins, a bill whose warehouse or customer code has no match
            // returns no header.
            string settingXmlString1 = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ
                                </select>
                                <from>
                                    dbo.PFXHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // PFXHDMX lines for the same djbh keep their stored signs and follow the HH-based
            // order.
            string settingXmlString2 = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, A.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, A.SL, A.JE, A.BZ
                               </select>
                                <from>
                                    PFXHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            #endregion

            // PFXHD queries run through DKGZTService, which also serves PFTHD below.
            DKGZTService dkgztService = new DKGZTService();

            //单据级信息
            request.LoadSettingXmlString(settingXmlString1);
            ParamQuery param = request.ToParamQuery();
            object dataForOrder = dkgztService.GetDynamic(param);

            //单据级明细记录
            request.LoadSettingXmlString(settingXmlString2);
            param = request.ToParamQuery();
            var detailsForOrder = dkgztService.GetDynamicList(param);

            dynamic result = new
            {
                order = dataForOrder,
                details = detailsForOrder
            };

            return GenRet.Success("批发销售单信息", result);
        }

        /// <summary>
        /// 获取批发退货单(PFTHD)信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetBillInfoForPFTHD(RequestWrapper request)
        {
            #region <settings>
            // This uses the same joins as PFXHD over PFTHD, but SL and JE are negated; a stored SL
            // of 2 is shown as -2, and -2 as 2.
            string settingXmlString1 = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, -A.SL AS SL, -A.JE AS JE, A.BZ
                                </select>
                                <from>
                                    dbo.PFTHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // The PFTHDMX detail lines are negated in the same way as the header.
            string settingXmlString2 = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, A.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, -A.SL AS SL, -A.JE AS JE, A.BZ
                               </select>
                                <from>
                                    PFTHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            #endregion

            // The load-then-build order must be kept here as well: both settings are loaded in
            // turn, each followed by its own ToParamQuery.
            DKGZTService dkgztService = new DKGZTService();

            //单据级信息
            request.LoadSettingXmlString(settingXmlString1);
            ParamQuery param = request.ToParamQuery();
            object dataForOrder = dkgztService.GetDynamic(param);

            //单据级明细记录
            request.LoadSettingXmlString(settingXmlString2);
            param = request.ToParamQuery();
            var detailsForOrder = dkgztService.GetDynamicList(param);

            dynamic result = new
            {
                order = dataForOrder,
                details = detailsForOrder
            };

            return GenRet.Success("批发退货单信息", result);
        }

        /// <summary>
        /// 获取商店配货单(SDPHD)信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetBillInfoForSDPHD(RequestWrapper request)
        {
            #region <settings>
            // The SDPHD header uses the same aliases as the wholesale bills and keeps stored
            // signs.
            string settingXmlString1 = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ
                                </select>
                                <from>
                                    dbo.SDPHD A 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // SDPHDMX lines for the bill, with stored signs and the shared HH-based order.
            string settingXmlString2 = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, A.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, A.SL, A.JE, A.BZ
                               </select>
                                <from>
                                    SDPHDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            #endregion

            // SDPHDService runs both the header query and the detail query.
            SDPHDService sdphdService = new SDPHDService();

            //单据级信息
            request.LoadSettingXmlString(settingXmlString1);
            ParamQuery param = request.ToParamQuery();
            object dataForOrder = sdphdService.GetDynamic(param);

            //单据级明细记录
            request.LoadSettingXmlString(settingXmlString2);
            param = request.ToParamQuery();
            var detailsForOrder = sdphdService.GetDynamicList(param);

            dynamic result = new
            {
                order = dataForOrder,
                details = detailsForOrder
            };

            return GenRet.Success("商店配货单详细信息", result);
        }

        /// <summary>
        ///  获取商店退货单(SDTHD)信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetBillInfoForSDTHD(RequestWrapper request)
        {
            #region <settings>
            // The SDTHD header negates SL and JE and adds a NOLOCK hint to the bill table; the
            // detail settings add the same hint.
            string settingXmlString1 = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM2 AS CKDM, CANGKU.CKMC as CKMC, A.DM1 AS KHDM, KEHU.KHMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, -A.SL AS SL, -A.JE AS JE, A.BZ
                                </select>
                                <from>
                                    dbo.SDTHD A WITH (NOLOCK) 
                                    inner join CANGKU on A.DM2 = CANGKU.CKDM 
                                    inner join KEHU on A.DM1 = KEHU.KHDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // SDTHDMX lines are negated like the header, so a stored SL of 1 is shown as -1.
            string settingXmlString2 = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, A.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, -A.SL AS SL, -A.JE AS JE, A.BZ
                               </select>
                                <from>
                                    SDTHDMX A WITH (NOLOCK) 
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            #endregion

            // Both SDTHD queries run through an SDPHDService instance, as they do for SDPHD.
            SDPHDService sdphdService = new SDPHDService();

            //单据级信息
            request.LoadSettingXmlString(settingXmlString1);
            ParamQuery param = request.ToParamQuery();
            object dataForOrder = sdphdService.GetDynamic(param);

            //单据级明细记录
            request.LoadSettingXmlString(settingXmlString2);
            param = request.ToParamQuery();
            var detailsForOrder = sdphdService.GetDynamicList(param);

            dynamic result = new
            {
                order = dataForOrder,
                details = detailsForOrder
            };

            return GenRet.Success("商店退货单详细信息", result);
        }

        /// <summary>
        /// 获取商品移入单(SPYCD)信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetBillInfoForSPYRD(RequestWrapper request)
        {
            #region <settings>
            // This reads SPYCD and joins CANGKU twice. YCCK resolves DM1, exposed as CKDM/CKMC,
            // and YRCK resolves DM2, exposed as KHDM/KHMC, so a transfer fits the same header keys
            // as a sale. SL and JE keep their stored sign.
            string settingXmlString1 = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM1 AS CKDM, YCCK.CKMC as CKMC, A.DM2 AS KHDM, YRCK.CKMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, A.SL, A.JE, A.BZ
                                </select>
                                <from>
                                    SPYCD A 
                                    INNER JOIN CANGKU as YRCK on A.DM2 = YRCK.CKDM 
                                    INNER JOIN CANGKU as YCCK on A.DM1 = YCCK.CKDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // SPYCDMX lines for the bill, with signs unchanged.
            string settingXmlString2 = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, A.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, A.SL AS SL, A.JE AS JE, A.BZ
                               </select>
                                <from>
                                    SPYCDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            #endregion

            // SPYCDService runs both queries, and the A_C path uses it in the same way.
            SPYCDService spycdService = new SPYCDService();

            //单据级信息
            request.LoadSettingXmlString(settingXmlString1);
            ParamQuery param = request.ToParamQuery();
            object dataForOrder = spycdService.GetDynamic(param);

            //单据级明细记录
            request.LoadSettingXmlString(settingXmlString2);
            param = request.ToParamQuery();
            var detailsForOrder = spycdService.GetDynamicList(param);

            dynamic result = new
            {
                order = dataForOrder,
                details = detailsForOrder
            };

            return GenRet.Success("移仓单详细信息", result);
        }

        /// <summary>
        /// 获取商品移出单(SPYCD)信息
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private object GetBillInfoForSPYCD(RequestWrapper request)
        {
            #region <settings>
            // This uses the same joins and aliases as GetBillInfoForSPYRD over the same SPYCD
            // tables, but SL and JE are negated. A bill with SL 4 is returned as -4 here and as 4
            // through A_R.
            string settingXmlString1 = @"<settings>
                                <select>
                                    A.DJBH, A.RQ, A.DM1 AS CKDM, YCCK.CKMC as CKMC, A.DM2 AS KHDM, YRCK.CKMC as KHMC, A.YGDM, YUANGONG.YGMC as YGMC, -A.SL AS SL, -A.JE AS JE, A.BZ
                                </select>
                                <from>
                                    SPYCD A 
                                    INNER JOIN CANGKU as YRCK on A.DM2 = YRCK.CKDM 
                                    INNER JOIN CANGKU as YCCK on A.DM1 = YCCK.CKDM 
                                    left join YUANGONG  on A.YGDM = YUANGONG.YGDM 
                                </from>
                                <where defaultIgnoreEmpty='false'>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                            </settings>";

            // SPYCDMX lines are negated to match the header.
            string settingXmlString2 = @"<settings defaultOrderBy='A.HH,A.SPDM,A.GG1DM,A.GG2DM'>
                               <select>
                                    A.DJBH, A.SPDM, SHANGPIN.SPMC as SPMC,A.GG1DM, dbo.GuiGe1.GGMC AS GG1MC, A.GG2DM, dbo.GuiGe2.GGMC AS GG2MC,
                                    A.CKJ, A.ZK, A.DJ, -A.SL AS SL, -A.JE AS JE, A.BZ
                               </select>
                                <from>
                                    SPYCDMX A
                                    INNER JOIN SHANGPIN ON A.SPDM = SHANGPIN.SPDM 
                                    INNER JOIN dbo.GuiGe1 ON A.GG1DM = dbo.GuiGe1.GGDM 
                                    INNER JOIN dbo.GuiGe2 ON A.GG2DM = dbo.GuiGe2.GGDM 
                                </from>
                                <where>
                                    <field name='A.djbh' cp='equal'></field>
                                </where>
                        </settings>";
            #endregion

            // SPYCDService runs both queries in the usual load-then-build order.
            SPYCDService spycdService = new SPYCDService();

            //单据级信息
            request.LoadSettingXmlString(settingXmlString1);
            ParamQuery param = request.ToParamQuery();
            object dataForOrder = spycdService.GetDynamic(param);

            //单据级明细记录
            request.LoadSettingXmlString(settingXmlString2);
            param = request.ToParamQuery();
            var detailsForOrder = spycdService.GetDynamicList(param);

            dynamic result = new
            {
                order = dataForOrder,
                details = detailsForOrder
            };

            return GenRet.Success("移仓单详细信息", result);
        }

        /// <summary>
        /// 按明细查询
        /// </summary>
        /// <returns></returns>
        public object GetStatisticsDetails(RequestWrapper request)
        {
            // 参数判断
            Tuple<bool, string> checkResult = CheckArgumentForGetSummaryByGoods(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2, "");

            #region <settings>
            // This lists lines from VW_PFXHMX, exposing DJXZ as DJLX and summing SL and JE over
            // view rows that share all grouped columns. Rows are ordered by RQ ascending, then
            // DJBH descending, then SPDM. The inner joins to KEHU, CANGKU and ShangPin drop
            // unmatched rows, while FJSX1 is left joined, so PPMC may be null.
            string settingXmlString = @"<settings defaultOrderBy='A.RQ,A.DJBH Desc,ShangPin.SPDM'>
                           <select>
                               A.DJXZ AS DJLX,A.RQ,A.DJBH,KEHU.KHMC,CANGKU.CKMC,SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.PIC,FJSX1.SXMC AS PPMC,
                               A.CKJ,A.ZK,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,A.ZDR,A.ZY,A.BZ 
                           </select>
                            <from>
                                VW_PFXHMX AS A WITH (NOLOCK)
                                INNER JOIN KEHU ON KEHU.KHDM = A.DM1
                                INNER JOIN CANGKU ON CANGKU.CKDM = A.DM2
                                INNER JOIN ShangPin ON ShangPin.SPDM = A.SPDM 
                                LEFT JOIN FJSX1 ON FJSX1.SXDM = SHANGPIN.FJSX1
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm2' cp='equal'></field>
                                <field name='A.rq' cp='daterange'></field>
                                <field name='A.dm1' cp='equal'></field>
                                <field name='A.spdm' cp='equal'></field>
                                <field name='A.djxz' cp='equal'></field>
                                <field name='A.ygdm' cp='equal'></field>
                                <field name='A.zdr' cp='like'></field>
                                <field name='A.ys' cp='equal'></field>
                                <field name='A.jz' cp='equal'></field>
                                <field name='A.zy' cp='like' ></field>
                                <field name='SHANGPIN.SPMC' cp='like' ></field>
                                <field name='SHANGPIN.FJSX1' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX2' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX3' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX4' cp='equal' ></field>
                            </where>
                        </settings>";
            #endregion

            // The settings are loaded before ToParamQuery, and the permission conditions below are
            // then added to that query.
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery param = request.ToParamQuery();

            //其他扩展参数
            if (!ValidateHelper.IsNull(request["allareas"]) && request["allareas"] == "0")
            {
                // Each switch filters only when its flag is "0". Areas and customers are checked
                // through KEHU.QYDM and KEHU.KHDM, channels through KEHU.QDDM rather than the
                // view's own channel, warehouses through A.DM2, and breeds through ShangPin.FJSX1.
                // The argument check does not require allbreeds, so leaving it out skips the breed
                // filter.
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserAreas where UserAreas.vUserCode='{0}' and UserAreas.QYDM=KEHU.QYDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserChannels where UserChannels.vUserCode='{0}' and UserChannels.QDDM=KEHU.QDDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowseanalyse"]) && request["stocksbrowseanalyse"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserStocksBrowseAnalyse where UserStocksBrowseAnalyse.vUserCode='{0}' and UserStocksBrowseAnalyse.CKDM=A.DM2)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserCustomers where UserCustomers.vUserCode='{0}' and UserCustomers.KHDM=KEHU.KHDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allbreeds"]) && request["allbreeds"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", EscapeSql(request["usercode"])));
            }

            #region <group by>
            // A.DM1 is grouped even though it is not selected, so two customers with the same KHMC
            // still give separate rows. The other entries match the non-aggregated select columns.
            param.GroupBy("A.DJXZ,A.RQ,A.DJBH,KEHU.KHMC,CANGKU.CKMC,SHANGPIN.SPDM,SHANGPIN.PIC,SHANGPIN.SPMC,A.CKJ,A.ZK,A.DJ,A.ZDR,A.ZY,A.BZ,FJSX1.SXMC,A.DM1");
            #endregion

            #region <summary>
            // The totals use the SL and JE aliases and come back as 0 when nothing matches.
            param.Summary("isnull(sum(SL),0) SL,isnull(sum(JE),0) JE");
            #endregion

            DKGZTService dkgztService = new DKGZTService();

            //从数据库中取出数据
            var results = dkgztService.GetDynamicListWithPaging(param);

            //为商品对象添加 要展示的图片
            foreach (var item in results.rows)
            {
                // Each row on the returned page has PIC replaced by GetGoodsPicFromMulImages for
                // its SPDM, which overwrites the selected ShangPin.PIC. This costs one new
                // ShangPinService and one lookup per row.
                ShangPinService shangpinService = new ShangPinService();
                item.PIC = shangpinService.GetGoodsPicFromMulImages(item.SPDM);
            }


            //返回成功标识
            return GenRet.Success("按明细查询", results);
        }

        /// <summary>
        /// 按商品汇总
        /// </summary>
        /// <returns></returns>
        public object GetSummaryByGoods(RequestWrapper request)
        {
            // 参数判断
            Tuple<bool, string> checkResult = CheckArgumentForGetSummaryByGoods(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2, "");

            #region <settings>
            // One row per product. CKJ is the product's BZSJ price, CKJE sums that price times SL,
            // and DJ is a 0 placeholder filled after the query. The inner join to DanWei on
            // ShangPin.DWMC drops products whose unit code has no DanWei row.
            string settingXmlString = @"<settings defaultOrderBy='ShangPin.SPDM'>
                           <select>
                               SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.SPBM,ShangPin.PIC,SHANGPIN.ZJF,DANWEI.DWMC,FJSX1.SXMC AS PPMC,
                               SHANGPIN.BZSJ AS CKJ,SUM(SHANGPIN.BZSJ * SL) AS CKJE,SUM(A.SL) AS SL,SUM(A.JE) AS JE,0 AS DJ
                           </select>
                            <from>
                                VW_PFXHMX AS A WITH (NOLOCK)
                                INNER JOIN KEHU ON A.DM1 = KEHU.KHDM 
                                INNER JOIN ShangPin ON ShangPin.SPDM = A.SPDM 
                                INNER JOIN DanWei ON DanWei.DWDM = ShangPin.DWMC
                                LEFT JOIN FJSX1 ON FJSX1.SXDM = SHANGPIN.FJSX1
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm2' cp='equal'></field>
                                <field name='A.rq' cp='daterange'></field>
                                <field name='A.dm1' cp='equal'></field>
                                <field name='A.spdm' cp='equal'></field>
                                <field name='A.djxz' cp='equal'></field>
                                <field name='A.ygdm' cp='equal'></field>
                                <field name='A.zdr' cp='like'></field>
                                <field name='A.ys' cp='equal'></field>
                                <field name='A.jz' cp='equal'></field>
                                <field name='SHANGPIN.SPMC' cp='like' ></field>
                                <field name='SHANGPIN.FJSX2' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX1' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX3' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX4' cp='equal' ></field>
                            </where>
                        </settings>";
            #endregion

            // The settings load must come first because the Replace below edits the select text
            // that ToParamQuery builds.
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery param = request.ToParamQuery();

            //全部含税含运费成本价
            string ckj = request["ckj"] ?? "BZSJ";
            // ckj picks which ShangPin price column stands in for BZSJ. A missing value falls back
            // through ?? to BZSJ. An empty value, or one with characters other than ASCII letters,
            // digits and underscore, such as "BZSJ,X", fails the check and also falls back.
            if (!IsSafeColumnName(ckj))
                ckj = "BZSJ";
            // Replace changes every BZSJ in the select, including both the CKJ column and the CKJE
            // product. For example, ckj "ABC" yields SHANGPIN.ABC AS CKJ and SUM(SHANGPIN.ABC *
            // SL).
            param.GetData().Select = param.GetData().Select.Replace("BZSJ", ckj);

            //其他扩展参数
            if (!ValidateHelper.IsNull(request["allareas"]) && request["allareas"] == "0")
            {
                // The permission switches are the same as in GetStatisticsDetails: areas, channels
                // and customers go through KEHU, warehouses through A.DM2, and breeds through
                // ShangPin.FJSX1.
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserAreas where UserAreas.vUserCode='{0}' and UserAreas.QYDM=KEHU.QYDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserChannels where UserChannels.vUserCode='{0}' and UserChannels.QDDM=KEHU.QDDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowseanalyse"]) && request["stocksbrowseanalyse"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserStocksBrowseAnalyse where UserStocksBrowseAnalyse.vUserCode='{0}' and UserStocksBrowseAnalyse.CKDM=A.DM2)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserCustomers where UserCustomers.vUserCode='{0}' and UserCustomers.KHDM=KEHU.KHDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allbreeds"]) && request["allbreeds"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", EscapeSql(request["usercode"])));
            }

            #region <group by>
            // The chosen price column is appended to the grouping through the same ckj, so it
            // matches the column now in the select. Changing the Replace without this line would
            // leave an ungrouped column.
            param.GroupBy("SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.SPBM,SHANGPIN.PIC,SHANGPIN.ZJF,FJSX1.SXMC,DANWEI.DWMC,SHANGPIN." + ckj);
            #endregion


            #region <summary>
            // The summary covers SL, JE and the CKJE alias, so the cost total follows whichever
            // price column ckj chose.
            param.Summary("isnull(sum(SL),0) SL,isnull(sum(JE),0) JE,isnull(sum(CKJE),0) CKJE");
            #endregion

            DKGZTService dkgztService = new DKGZTService();

            //从数据库中取出数据
            var results = dkgztService.GetDynamicListWithPaging(param);

            //为商品对象添加 要展示的图片
            foreach (var item in results.rows)
            {
                ShangPinService shangpinService = new ShangPinService();
                // DJ becomes JE divided by SL for the row, and an SL of 0 gives 0 instead of a
                // division by zero. For example, JE 250 and SL 4 give 62.5, which is then passed
                // to GConvert.ToDecimal with 2.
                item.DJ = GConvert.ToDecimal(item.SL != 0 ? GConvert.To<decimal>(item.JE) / GConvert.To<decimal>(item.SL) : 0, 2);
                // The picture is replaced per row as in GetStatisticsDetails, using one service
                // object and one lookup for each row.
                item.PIC = shangpinService.GetGoodsPicFromMulImages(item.SPDM);
            }

            //返回成功标识
            return GenRet.Success("按商品汇总", results);
        }

        /// <summary>
        /// 按客户汇总
        /// </summary>
        /// <returns></returns>
        public object GetSummaryByCustomer(RequestWrapper request)
        {
            // 参数判断
            Tuple<bool, string> checkResult = CheckArgumentForGetSummaryByGoods(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2, "");

            #region <settings>
            // This gives one row per customer. FHSL and FHJE sum rows with DJXZ '8', THSL and THJE
            // sum the negated values of rows with DJXZ '9', and SL and JE sum every row. For
            // example, a '9' row holding SL -2 adds 2 to THSL and -2 to SL. Customers are sorted
            // by total JE, largest first.
            string settingXmlString = @"<settings defaultOrderBy='Sum(A.JE) DESC'>
                           <select>
                               A.DM1,KeHu.KHMC,
                               SUM(CASE WHEN A.DJXZ='8' THEN A.SL ELSE 0 END ) AS FHSL,
                               SUM(CASE WHEN A.DJXZ='8' THEN A.JE ELSE 0 END ) AS FHJE,
                               SUM(CASE WHEN A.DJXZ='9' THEN -A.SL ELSE 0 END ) AS THSL,
                               SUM(CASE WHEN A.DJXZ='9' THEN -A.JE ELSE 0 END ) AS THJE,
                               SUM(A.SL) AS SL,
                               SUM(A.JE ) AS JE
                           </select>
                            <from>
                                VW_PFXHMX AS A WITH (NOLOCK)
                                INNER JOIN dbo.KeHu ON A.DM1 = KeHu.KHDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm2' cp='equal'></field>
                                <field name='A.dm1' cp='equal'></field>
                                <field name='A.rq' cp='daterange'></field>
                            </where>
                        </settings>";
            #endregion

            // The settings are loaded before ToParamQuery so that the permission conditions below
            // join the query they build.
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery param = request.ToParamQuery();

            //其他扩展参数
            if (!ValidateHelper.IsNull(request["allareas"]) && request["allareas"] == "0")
            {
                // These are the same permission switches as the goods report, except that no breed
                // filter is applied here.
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserAreas where UserAreas.vUserCode='{0}' and UserAreas.QYDM=KEHU.QYDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserChannels where UserChannels.vUserCode='{0}' and UserChannels.QDDM=KEHU.QDDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowseanalyse"]) && request["stocksbrowseanalyse"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserStocksBrowseAnalyse where UserStocksBrowseAnalyse.vUserCode='{0}' and UserStocksBrowseAnalyse.CKDM=A.DM2)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserCustomers where UserCustomers.vUserCode='{0}' and UserCustomers.KHDM=KEHU.KHDM)", EscapeSql(request["usercode"])));
            }

            #region <group by>
            // Grouping is by customer code and name only, matching the two plain select columns.
            param.GroupBy("A.DM1,dbo.KeHu.KHMC");
            #endregion


            #region <summary>
            // The totals reuse the six select aliases, so the sale and return split carries into
            // the summary.
            param.Summary("isnull(sum(FHSL),0) FHSL,isnull(sum(FHJE),0) FHJE,isnull(sum(THSL),0) THSL,isnull(sum(THJE),0) THJE,isnull(sum(SL),0) SL,isnull(sum(JE),0) JE");
            #endregion

            DKGZTService dkgztService = new DKGZTService();

            //从数据库中取出数据
            var results = dkgztService.GetDynamicListWithPaging(param);

            //返回成功标识
            return GenRet.Success("按客户汇总", results);
        }

        /// <summary>
        /// 按店员汇总
        /// </summary>
        /// <returns></returns>
        public object GetSummaryBySalesMan(RequestWrapper request)
        {
            // 参数判断
            Tuple<bool, string> checkResult = CheckArgumentForGetSummaryBySalesMan(request);
            if (!checkResult.Item1)
                return GenRet.Error(checkResult.Item2, "");

            #region <settings>
            // This uses the same sale/return split, per employee code. The LEFT JOIN keeps rows
            // whose YGDM has no YuanGong match, so that group has a null YGMC. Unlike the customer
            // report, the where fields include ys.
            string settingXmlString = @"<settings defaultOrderBy='Sum(A.JE) DESC'>
                           <select>
                               A.YGDM,YuanGong.YGMC,
                               SUM(CASE WHEN A.DJXZ='8' THEN A.SL ELSE 0 END ) AS FHSL,
                               SUM(CASE WHEN A.DJXZ='8' THEN A.JE ELSE 0 END ) AS FHJE,
                               SUM(CASE WHEN A.DJXZ='9' THEN -A.SL ELSE 0 END ) AS THSL,
                               SUM(CASE WHEN A.DJXZ='9' THEN -A.JE ELSE 0 END ) AS THJE,
                               SUM(A.SL) AS SL,
                               SUM(A.JE ) AS JE
                           </select>
                            <from>
                                VW_PFXHMX AS A WITH (NOLOCK)
                                LEFT JOIN YuanGong ON A.YGDM = YuanGong.YGDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm2' cp='equal'></field>
                                <field name='A.ygdm' cp='equal'></field>
                                <field name='A.rq' cp='daterange'></field>
                                <field name='A.ys' cp='equal'></field>
                            </where>
                        </settings>";
            #endregion

            request.LoadSettingXmlString(settingXmlString);
            ParamQuery param = request.ToParamQuery();

            //其他扩展参数
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // The channel is checked against the view's own A.QDDM, since this query does not
                // join KEHU.
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserChannels where UserChannels.vUserCode='{0}' and UserChannels.QDDM=A.QDDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowseanalyse"]) && request["stocksbrowseanalyse"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserStocksBrowseAnalyse where UserStocksBrowseAnalyse.vUserCode='{0}' and UserStocksBrowseAnalyse.CKDM=A.DM2)", EscapeSql(request["usercode"])));
            }

            //查询主库名称
            string sysConnectionString = System.Configuration.ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            // As in Get, this database name qualifies SM_USER in the visible-operators subquery
            // below.
            string sysDatabaseName = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = sysConnectionString }["database"].ToString();

            //仅自己录入的单据（所有用户生效）
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))//仅自己录入的单据
            {
                // This applies the same bill-entry rule as Get to A.ZDR. A non-admin user with
                // onlyeditselfbill "1" sees only rows entered under their username, which is why
                // the argument check requires username.
                param.AndWhere("", "", data => String.Format("A.ZDR='{0}'", EscapeSql(request["username"])));
            }
            //可见操作员录入过的单据（除admin，所有用户生效）
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") && !request["usercode"].ToLower().Equals("admin") && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0")
            {
                // Inside this subquery the alias A means UserCoop, not the view, so A.USDM and
                // A.VUSCode are UserCoop columns even though the outer query also calls the view
                // A.
                string condition = string.Format("(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')", sysDatabaseName, EscapeSql(request["usercode"]));
                param.AndWhere("", "", data => "A.ZDR in " + condition);
            }

            #region <group by>
            // Grouping by YGDM and YGMC gives rows with no matching employee a single group with a
            // null name.
            param.GroupBy("A.YGDM,YuanGong.YGMC");
            #endregion


            #region <summary>
            // The totals reuse the six aliases defined in the select.
            param.Summary("isnull(sum(FHSL),0) FHSL,isnull(sum(FHJE),0) FHJE,isnull(sum(THSL),0) THSL,isnull(sum(THJE),0) THJE,isnull(sum(SL),0) SL,isnull(sum(JE),0) JE");
            #endregion

            DKGZTService dkgztService = new DKGZTService();

            //从数据库中取出数据
            var results = dkgztService.GetDynamicListWithPaging(param);

            //返回成功标识
            return GenRet.Success("按店员汇总", results);
        }

        /// <summary>
        /// 扩展统计
        /// </summary>
        /// <returns></returns>
        public object GetSummaryByExtend(RequestWrapper request)
        {
            #region <settings>
            // This works like the goods report but groups per product and GG1DM, and WZCOL in the
            // select is a marker replaced below by per-size quantity columns. GUIGe2 is inner
            // joined even though none of its columns are selected, so rows with an unmatched GG2DM
            // are dropped. No argument check runs first, so each permission filter applies only
            // when its flag is present and "0".
            string settingXmlString = @"<settings defaultOrderBy='SHANGPIN.SPDM,A.GG1DM'>
                           <select>
                               SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.ZJF,DANWEI.DWMC,A.GG1DM,GUIGe1.GGMC AS GG1MC,WZCOL,FJSX1.SXMC AS PPMC,
                               SHANGPIN.BZSJ AS CKJ,SUM(SHANGPIN.BZSJ * SL) AS CKJE,SUM(A.SL) AS SL,SUM(A.JE) AS JE,0 AS DJ
                           </select>
                            <from>
                                VW_PFXHMX AS A WITH (NOLOCK) 
                                INNER JOIN KEHU ON A.DM1 = KEHU.KHDM 
                                INNER JOIN SHANGPIN WITH (NOLOCK) ON A.SPDM=SHANGPIN.SPDM 
                                INNER JOIN dbo.GUIGe1 ON A.GG1DM=GUIGe1.GGDM 
                                INNER JOIN dbo.GUIGe2 ON A.GG2DM=GUIGe2.GGDM 
                                INNER JOIN DanWei ON DanWei.DWDM = ShangPin.DWMC 
                                LEFT JOIN FJSX1 ON FJSX1.SXDM = SHANGPIN.FJSX1
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm2' cp='equal'></field>
                                <field name='A.rq' cp='daterange'></field>
                                <field name='A.dm1' cp='equal'></field>
                                <field name='A.spdm' cp='equal'></field>
                                <field name='A.djxz' cp='equal'></field>
                                <field name='A.ygdm' cp='equal'></field>
                                <field name='A.zdr' cp='like'></field>
                                <field name='A.ys' cp='equal'></field>
                                <field name='A.jz' cp='equal'></field>
                                <field name='SHANGPIN.SPMC' cp='like' ></field>
                                <field name='SHANGPIN.FJSX1' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX2' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX3' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX4' cp='equal' ></field>
                            </where>
                        </settings>";
            #endregion

            // The settings must be loaded before ToParamQuery, because both Replace calls below
            // edit the select text that it builds.
            request.LoadSettingXmlString(settingXmlString);
            ParamQuery param = request.ToParamQuery();

            //其他扩展参数
            if (!ValidateHelper.IsNull(request["allareas"]) && request["allareas"] == "0")
            {
                // The permission switches match GetSummaryByGoods, with areas, channels and
                // customers checked through KEHU.
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserAreas where UserAreas.vUserCode='{0}' and UserAreas.QYDM=KEHU.QYDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserChannels where UserChannels.vUserCode='{0}' and UserChannels.QDDM=KEHU.QDDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowseanalyse"]) && request["stocksbrowseanalyse"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserStocksBrowseAnalyse where UserStocksBrowseAnalyse.vUserCode='{0}' and UserStocksBrowseAnalyse.CKDM=A.DM2)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allcustomers"]) && request["allcustomers"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserCustomers where UserCustomers.vUserCode='{0}' and UserCustomers.KHDM=KEHU.KHDM)", EscapeSql(request["usercode"])));
            }
            if (!ValidateHelper.IsNull(request["allbreeds"]) && request["allbreeds"] == "0")
            {
                param.AndWhere("", "", cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", EscapeSql(request["usercode"])));
            }

            //全部含税含运费成本价
            string ckj = request["ckj"] ?? "BZSJ";
            // The price column is chosen the same way as in GetSummaryByGoods and is replaced
            // before the size columns are inserted, so any BZSJ text inside colSql is left
            // untouched.
            if (!IsSafeColumnName(ckj))
                ckj = "BZSJ";
            param.GetData().Select = param.GetData().Select.Replace("BZSJ", ckj);

            //尺码
            Models.SizeService sizeService = new Models.SizeService();
            // GetMaxCol supplies the count that GenSql receives together with the view alias A,
            // the measure SL and the prefix Col_. The generated text replaces ",WZCOL" including
            // its comma, so it has to supply its own separator.
            int maxColCount = sizeService.GetMaxCol();
            string colSql = sizeService.GenSql(maxColCount, "A", "SL", "Col_");
            param.GetData().Select = param.GetData().Select.Replace(",WZCOL", colSql);

            #region <group by>
            // A.GG1DM and GUIGe1.GGMC are grouped so each product and size pair stays a separate
            // row, and the chosen price column is appended as in the goods report.
            param.GroupBy("SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.ZJF,DANWEI.DWMC,A.GG1DM,FJSX1.SXMC,GUIGe1.GGMC,SHANGPIN." + ckj);
            #endregion


            #region <summary>
            // The summary covers SL, JE and the CKJE built from the chosen price column.
            param.Summary("isnull(sum(SL),0) SL,isnull(sum(JE),0) JE,isnull(sum(CKJE),0) CKJE");
            #endregion

            DKGZTService dkgztService = new DKGZTService();

            //从数据库中取出数据
            var results = dkgztService.GetDynamicListWithPaging(param);

            //计算单价
            foreach (var item in results.rows)
            {
                // This fills DJ as JE divided by SL with the same zero guard as the goods report;
                // no pictures are looked up in this report.
                item.DJ = GConvert.ToDecimal(item.SL != 0 ? GConvert.To<decimal>(item.JE) / GConvert.To<decimal>(item.SL) : 0, 2);
            }

            //返回成功标识
            return GenRet.Success("扩展统计", results);
        }

        /// <summary>
        /// 往来账 记录
        /// </summary>
        /// <returns></returns>
        public object GetWLZMX(RequestWrapper request)
        {
            // GetSaleDetails returns typed OrderDetails rows. DJXZ 8 and 9 split them into sales
            // and returns, and rows with any other DJXZ are left out of both lists and both
            // totals.
            var orderDetails = new DKGZTService().GetSaleDetails(request);
            var saleOrderDetails = orderDetails.Where(details => details.DJXZ == 8).ToList(); //得到销售单(类型为8))
            var SaleReturnOrderDetails = orderDetails.Where(details => details.DJXZ == 9).ToList(); ////得到退货单(类型为9)
            // Summing nullable JE skips null values and returns 0 for an empty list, so a customer
            // with no returns gets totalForSaleReturn 0 rather than null.
            decimal? totalForSale = saleOrderDetails.Sum(details => details.JE);
            decimal? totalForSaleReturn = SaleReturnOrderDetails.Sum(details => details.JE);

            // Each list is grouped by date separately, and orders and orderRetings share the same
            // structure.
            dynamic result = new
            {
                orders = GetDetailByDateGroup(saleOrderDetails),
                orderRetings = GetDetailByDateGroup(SaleReturnOrderDetails),
                totalForSale = totalForSale,
                totalForSaleReturn = totalForSaleReturn
            };

            return GenRet.Success("往来账明细", result);
        }

        /// <summary>
        /// 按照销售日期分组
        /// </summary>
        /// <param name="orderDetailsList"></param>
        /// <returns></returns>
        private dynamic GetDetailByDateGroup(List<OrderDetails> orderDetailsList)
        {
            // An ExpandoObject allows Quantity, Money and SummaryOfDate to be set as dynamic
            // members. They start at zero and an empty list, so a null or empty input still
            // returns the full shape.
            dynamic orders = new ExpandoObject();

            orders.Quantity = decimal.Zero;
            orders.Money = decimal.Zero;

            orders.SummaryOfDate = new List<object>();
            if ((orderDetailsList == null) || (orderDetailsList.Count == 0))
                return orders;

            // These totals cover the whole input list, while the loop below totals each date
            // separately.
            orders.Quantity = orderDetailsList.Sum(details => details.SL);
            orders.Money = orderDetailsList.Sum(details => details.JE);

            List<object> summaries = new List<object>();

            // Distinct keeps first-seen order, so the groups follow the order of the input. RQ is
            // compared as a full DateTime, so two rows on one day with different times become two
            // entries with the same date string. For example, RQ values d1, d2, d1 give two
            // entries: d1 with two rows, then d2.
            IEnumerable<DateTime> dateTimes = orderDetailsList.Select(details => details.RQ).Distinct();
            foreach (DateTime date in dateTimes)
            {
                List<OrderDetails> details = orderDetailsList.Where(det => det.RQ == date).ToList();

                if ((details == null) || (details.Count == 0))
                {
                    continue;
                }

                // The per-date totals add up the nullable SL and JE of that date's rows.
                decimal? quantity = details.Sum(det => det.SL);
                decimal? money = details.Sum(det => det.JE);

                // Each entry carries the date as yyyy-MM-dd, its totals, and the original rows for
                // that date.
                summaries.Add(new
                {
                    date = date.ToString("yyyy-MM-dd"),
                    quantity = quantity,
                    money = money,
                    orders = details
                });
            }
            orders.SummaryOfDate = summaries;
            return orders;
        }

        /// <summary>
        ///  修改单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object Edit(dynamic request)
        {
            DKGZTService dkgztService = new DKGZTService();
            // The dynamic request goes to the service unchanged, and its result is returned as it
            // is, with no argument check and no GenRet wrapping.
            var result = dkgztService.Edit(request);
            return result;
        }

        /// <summary>
        /// 打印次数
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditPrint(dynamic request)
        {
            DKGZTService dkgztService = new DKGZTService();
            var result = dkgztService.EditPrint(request);
            // Any result above zero is reported as success, and zero or below gives the failure
            // message.
            if (result > 0)
                return GenRet.Success("打印成功", "");
            else
                return GenRet.Error("打印失败", "");
        }

        /// <summary>
        ///  删除单据
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object EditDelete(dynamic request)
        {
            // djbh must be present before the service is called; when it is missing, the error is
            // returned and the service is not created.
            Tuple<bool, string> rt = CheckArgumentForEditDelete(request);
            if (rt.Item1 == false)
                return GenRet.Error(rt.Item2, "");

            DKGZTService dkgztService = new DKGZTService();
            var result = dkgztService.EditDelete(request);
            // As with EditPrint, only a result above zero counts as a successful delete.
            if (result > 0)
                return GenRet.Success("删除成功", "");
            else
                return GenRet.Error("删除失败", "");
        }

        /// <summary>
        /// 取得批发销售单,商店配货单列表(用于批发退货单和商店退货单选择单据进行生成退货单)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetSells(RequestWrapper request)
        {
            string type = request["type"];

            object result = GenRet.Success("获取成功", null);
            // type is compared after ToUpper, so "pf" and "Pf" both choose PFXHDService. Any other
            // value returns the initial success with null data.
            if (type.ToUpper().Equals("PF"))
            {
                var pfxhdService = new Models.PFXHDService();
                result = pfxhdService.GetSells(request);
            }
            else if (type.ToUpper().Equals("PH"))
            {
                var sdphdService = new Models.SDPHDService();
                result = sdphdService.GetSells(request);
            }

            return result;
        }

        /// <summary>
        /// 取得批发销售单,商店配货单列表(用于批发退货单和商店退货单选择商品)
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetSellRecord(RequestWrapper request)
        {
            string billType = request["billtype"];
            string type = request["type"];

            object result = GenRet.Success("获取成功", null);
            // The service is chosen by billtype, compared after ToUpper. An unknown billtype
            // returns the initial success with null data.
            if (billType.ToUpper().Equals("PF"))
            {
                var pfxhdService = new Models.PFXHDService();
                result = pfxhdService.GetSellRecord(request);
            }
            else if (billType.ToUpper().Equals("PH"))
            {
                var sdphdService = new Models.SDPHDService();
                result = sdphdService.GetSellRecord(request);
            }

            return result;
        }

        /// <summary>
        /// 二维框 获取参数判断
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForGetInfo(Bralalia.Core.RequestWrapper request)
        {
            // The checks run in a fixed order, and the first missing value decides the message; a
            // request missing both ckdm and spdm reports ckdm.
            string qddm = request["qddm"];
            string ckdm = request["ckdm"];
            string khdm = request["khdm"];
            string spdm = request["spdm"];

            string pricekind = request["pricekind"];
            string rebate = request["rebate"];
            string adjustprice = request["adjustprice"];

            if (string.IsNullOrEmpty(qddm))
                return Tuple.Create(false, "对不起,缺少参数qddm");

            if (string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false, "对不起,缺少参数ckdm");

            if (string.IsNullOrEmpty(khdm))
                return Tuple.Create(false, "对不起,缺少参数khdm");

            if (string.IsNullOrEmpty(spdm))
                return Tuple.Create(false, "对不起,缺少参数spdm");

            if (string.IsNullOrEmpty(pricekind))
            {
                //如果第三方软件未传价格类型，则默认传执行价
                request["pricekind"] = "BZSJ";
                // A missing pricekind is filled with BZSJ in the request, and the check then
                // passes at once, so rebate and adjustprice are no longer required. When pricekind
                // is supplied, both become mandatory.
                return Tuple.Create(true, "");
            }
            if (string.IsNullOrEmpty(rebate))
                return Tuple.Create(false, "对不起,缺少参数rebate");

            if (string.IsNullOrEmpty(adjustprice))
                return Tuple.Create(false, "对不起,缺少参数adjustprice");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 获取产品信息和历史拿货信息的参数判断
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForGetHistorySale(RequestWrapper request)
        {
            string qddm = request["qddm"];
            string ckdm = request["ckdm"];
            string khdm = request["khdm"];
            string spdm = request["spdm"];

            // Only the four codes are checked; any price arguments are left to the services.
            if (string.IsNullOrEmpty(qddm))
                return Tuple.Create(false, "对不起,缺少参数qddm");

            if (string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false, "对不起,缺少参数ckdm");

            if (string.IsNullOrEmpty(khdm))
                return Tuple.Create(false, "对不起,缺少参数khdm");

            if (string.IsNullOrEmpty(spdm))
                return Tuple.Create(false, "对不起,缺少参数spdm");

            return Tuple.Create(true, "");
        }

        private Tuple<bool, string> CheckArgumentForEditDelete(object request)
        {
            // The request is read as a JObject, and djbh is taken with Value<string>; an empty
            // string counts as missing.
            JObject req = request as JObject;
            string djbh = req.Value<string>("djbh");
            if (string.IsNullOrEmpty(djbh))
                return Tuple.Create(false, "对不起,缺少参数djbh");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 按商品汇总参数判断
        /// </summary>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForGetSummaryByGoods(RequestWrapper request)
        {
            // This check is shared by GetStatisticsDetails, GetSummaryByGoods and
            // GetSummaryByCustomer. It requires the four flags those reports read plus usercode,
            // which goes into their permission subqueries; allbreeds is not checked.
            string allareas = request["allareas"];
            string allchannels = request["allchannels"];
            string stocksbrowseanalyse = request["stocksbrowseanalyse"];
            string allcustomers = request["allcustomers"];
            string usercode = request["usercode"];

            if (string.IsNullOrEmpty(allareas))
                return Tuple.Create(false, "对不起,缺少参数allareas");

            if (string.IsNullOrEmpty(allchannels))
                return Tuple.Create(false, "对不起,缺少参数allchannels");

            if (string.IsNullOrEmpty(stocksbrowseanalyse))
                return Tuple.Create(false, "对不起,缺少参数stocksbrowseanalyse");

            if (string.IsNullOrEmpty(allcustomers))
                return Tuple.Create(false, "对不起,缺少参数allcustomers");

            if (string.IsNullOrEmpty(usercode))
                return Tuple.Create(false, "对不起,缺少参数usercode");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 按店员汇总参数判断
        /// </summary>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForGetSummaryBySalesMan(RequestWrapper request)
        {
            // username is required because GetSummaryBySalesMan matches ZDR against it in its
            // onlyeditselfbill branch.
            string allchannels = request["allchannels"];
            string stocksbrowseanalyse = request["stocksbrowseanalyse"];
            string usercode = request["usercode"];
            string username = request["username"];

            if (string.IsNullOrEmpty(allchannels))
                return Tuple.Create(false, "对不起,缺少参数allchannels");

            if (string.IsNullOrEmpty(stocksbrowseanalyse))
                return Tuple.Create(false, "对不起,缺少参数stocksbrowseanalyse");

            if (string.IsNullOrEmpty(usercode))
                return Tuple.Create(false, "对不起,缺少参数usercode");

            if (string.IsNullOrEmpty(username))
                return Tuple.Create(false, "对不起,缺少参数username");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 库存查询参数判断
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForGetInventory(RequestWrapper request)
        {
            string ckdm = request["ckdm"];
            string spdm = request["spdm"];
            // Only the warehouse and goods codes are required, and ckdm is checked before spdm.
            if (string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(spdm))
                return Tuple.Create(false, "对不起,缺少参数spdm");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string EscapeSql(string value)
        {
            // Each single quote is doubled so the value can sit inside a '...' literal; for
            // example, ab'c becomes ab''c. A null input stays null, and string.Format then renders
            // it as an empty string.
            return value == null ? null : value.Replace("'", "''");
        }

        /// <summary>
        /// 判断价格列名是否合法
        /// </summary>
        /// <param name="columnName"></param>
        /// <returns></returns>
        private static bool IsSafeColumnName(string columnName)
        {
            // Only nonempty strings made entirely of ASCII letters, digits and underscores are
            // accepted. "BZSJ" passes, while "" or "BZSJ DESC" fail, and the callers then fall
            // back to BZSJ.
            return !string.IsNullOrEmpty(columnName) && Regex.IsMatch(columnName, "^[A-Za-z0-9_]+$");
        }
    }
}
