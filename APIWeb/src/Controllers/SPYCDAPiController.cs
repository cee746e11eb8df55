/*
 * Web API actions for SPYCD bills: a paged list query, detail lookup, input-value and history
 * lookups, and save, delete, print and auto-create operations. The query actions load an XML
 * settings string into the RequestWrapper, turn it into a ParamQuery, append extra SQL conditions
 * built from request values, and pass it to a service for paged or plain execution. Lookup actions
 * first run a CheckArgument helper that returns a (success, message) tuple, and a failure becomes
 * GenRet.Error. The controller keeps no state between calls, and each action creates the services
 * it needs.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Web;
using System.Web.Http;
using API.Web.Models;
using Bralalia.Core;
using System.Configuration;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;

namespace API.Web.Controllers
{
    /// <summary>
    /// 商品移仓单接口
    /// </summary>
    public class SPYCDAPiController : ApiController
    {
        
        /// <summary>
        /// 获取商品移仓单列表
        /// </summary>
        /// <param name="request">请求对象</param>
        /// <returns>商品移仓单列表</returns>
        public object Get(RequestWrapper request)
        {
            // Validation must pass before anything else runs: rq, billstatus, allchannels,
            // stocksbrowse and usercode must all be non-empty. Later branches rely on this, for
            // example by calling ToLower on usercode without a null check.
            var checkArgument = CheckArgumentForGet(request);
            if(!checkArgument.Item1)
                return GenRet.Error(checkArgument.Item2);
            // 加载接口设置
            string setting = @"<settings defaultOrderBy='SPYCD.RQ Desc,SPYCD.DJBH Desc'>
                            <select>
                                 SPYCD.DJBH,SPYCD.RQ,SPYCD.QDDM,QUDAO.QDMC,SPYCD.FPLX,
                                 SPYCD.DM2,YRCK.CKMC as YRCKMC,SPYCD.DM1,YCCK.CKMC as YCCKMC,
                                 SPYCD.BYZD1, SPYCD.BYZD12, SPYCD.YGDM,YUANGONG.YGMC,SPYCD.DM4,FHLX.LXMC,
                                 SPYCD.SL,SPYCD.JE,SPYCD.BZJE,
                                 SPYCD.YS, SPYCD.YSR, SPYCD.YSRQ,SPYCD.SH, SPYCD.SHR, SPYCD.SHRQ,
                                 SPYCD.ZDR, SPYCD.RQ_4,SPYCD.BYZD4,SPYCD.RQ_3,SPYCD.BZ
                            </select>
                            <from>
                                 SPYCD WITH (NOLOCK)
                                 INNER JOIN QUDAO on SPYCD.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as YRCK on SPYCD.DM2 = YRCK.CKDM 
                                 INNER JOIN CANGKU as YCCK on SPYCD.DM1 = YCCK.CKDM 
                                 LEFT JOIN YUANGONG ON SPYCD.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON SPYCD.DM4 = FHLX.LXDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='SPYCD.djbh' cp='like'></field>
                                <field name='SPYCD.rq' cp='daterange'></field>
                                <field name='SPYCD.dm1' cp='equal'></field>
                                <field name='SPYCD.dm2' cp='equal'></field>
                                <field name='SPYCD.fplx' cp='equal'></field>
                                <field name='SPYCD.ygdm' cp='equal'></field>
                                <field name='SPYCD.zdr' cp='like'></field>
                                <field name='SPYCD.bz' cp='like'></field>
                            </where>
                        </settings>";
             // The settings must be loaded before ToParamQuery, because the select, from, where
             // fields and default order of the query all come from this XML.
             request.LoadSettingXmlString(setting);
            // 从RequestWrapper中创建查询参数对象
            ParamQuery param = request.ToParamQuery();
            

            // 处理单据状态(1==未审核,2==已审核,0或其它都表示全部)
            var billStatus = GConvert.To<int>(request["billstatus"]);
            // Only 1 and 2 add a filter, on the YS and SH flags. Zero, negative values and values
            // of 3 or more leave the list unfiltered by status.
            if(billStatus > 0)
                CreateStatusCondition(param,billStatus);
            
            // 处理查询的所有渠道范围
            if(!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // With allchannels equal to "0", rows are limited to channels (QDDM) listed in
                // USERCHANNELS for the request's usercode. Any other value leaves channels
                // unrestricted.
                param.AndWhere("","",data=>String.Format("Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=SPYCD.QDDM)",
                    SqlSafe(request["usercode"])));
            }

            // 处理查询的库房浏览范围
            if(!ValidateHelper.IsNull(request["stocksbrowse"]) && request["stocksbrowse"] == "0")
            {
                // With stocksbrowse equal to "0", two separate AND conditions are added, so a bill
                // is listed only when both DM2 and DM1 are in UserStocksBrowse for the user.
                // Having just one of them there is not enough.
                param.AndWhere("","",data=>String.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=SPYCD.DM2)",
                    SqlSafe(request["usercode"])));
                param.AndWhere("","",data=>String.Format("Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=SPYCD.DM1)",
                    SqlSafe(request["usercode"])));
            }
            
            // The system database name is read on every call, although only the collaborator
            // subquery uses it. The "Sys" connection string must contain a "database" keyword,
            // because the DbConnectionStringBuilder indexer throws when the key is absent.
            var connStr = ConfigurationManager.ConnectionStrings["Sys"].ConnectionString;
            var sysDB = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = connStr }["database"].ToString();
            // 处理单据编辑范围
            if(!ValidateHelper.IsNull(request["onlyeditselfbill"]) && request["onlyeditselfbill"] == "1" && !request["usercode"].ToLower().Equals("admin"))
            {
                // The user code "admin" (compared case-insensitively) skips both edit-scope
                // branches. For other users, onlyeditselfbill "1" limits bills to those whose ZDR
                // equals the request's username.
                param.AndWhere("","",cp=>string.Format("SPYCD.ZDR='{0}'",SqlSafe(request["username"])));
            }
            else if((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") 
                && !request["usercode"].ToLower().Equals("admin")
                && !ValidateHelper.IsNull(request["vDefine3"]) && request["vDefine3"] == "0" )// opersaveall权限没有,表示可编辑协作人的单据
            {
                // This runs when onlyeditselfbill is empty or "0" and vDefine3 is "0". ZDR must
                // then match a vUserName of the SM_USER rows in the system database that UserCoop
                // links to the current usercode. The database name is bracketed because it is
                // spliced into a three-part name.
                var subSql = string.Format(@"(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')",sysDB,SqlSafe(request["usercode"]));
                param.AndWhere("","",cp=>"SPYCD.ZDR in "+subSql);
            }
            
            // The goods filters take precedence in a set order: DJBH, then spdm, then ZJF. spdm
            // applies only when no DJBH is given, and it selects bills that have a SPYCDMX line
            // with that SPDM.
            if(ValidateHelper.IsNull(request["DJBH"]) && !ValidateHelper.IsNull(request["spdm"])){
                var filterCondition = string.Format("(SELECT DJBH FROM dbo.SPYCDMX WITH (NOLOCK) WHERE SPYCDMX.SPDM = '{0}')", SqlSafe(request["spdm"]));
                param.AndWhere("", 0, data => "DJBH in " + filterCondition);
            }
            // ZJF applies only when both DJBH and spdm are empty. It matches bills through their
            // detail lines joined to SHANGPIN on SPDM.
            if(ValidateHelper.IsNull(request["DJBH"]) && ValidateHelper.IsNull(request["spdm"]) && !ValidateHelper.IsNull(request["ZJF"])){
                var filterCondition = string.Format("(SELECT SPYCDMX.DJBH FROM dbo.SPYCDMX WITH (NOLOCK) INNER JOIN dbo.SHANGPIN WITH (NOLOCK) ON SPYCDMX.SPDM = SHANGPIN.SPDM WHERE SHANGPIN.ZJF = '{0}')", SqlSafe(request["ZJF"]));
                param.AndWhere("", 0, data => "DJBH in " + filterCondition);
            }
            // 处理统计数据
            param.Summary("Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE,Isnull(sum(BZJE), 0) as BZJE");
            
            // 创建SPYCDService商品移仓单服务对象
            var InService = new SPYCDService();

            // 执行带分页的动态对象查询,并返回数据集
            var List = InService.GetDynamicListWithPaging(param);
            
            // The paged result goes back inside the success envelope unchanged.
            return GenRet.Success("商品进货单列表", List);
        }

        /// <summary>
        /// 创建筛选单据状态的查询语句
        /// </summary>
        /// <param name="param">参数对象</param>
        /// <param name="billStatus">单据状态</param>
        private void CreateStatusCondition(ParamQuery param, int billStatus)
        {
            // The two cases share YS='1' and differ only in SH. Any other billStatus adds no
            // condition.
            if(billStatus == 1)
                param.AndWhere("", 0, data => "(SPYCD.YS='1' and SPYCD.SH='0')");
            else if(billStatus == 2)
                param.AndWhere("", 0, data => "(SPYCD.YS='1' and SPYCD.SH='1')");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value">原始值</param>
        /// <returns>转义后的值</returns>
        private static string SqlSafe(string value)
        {
            // Each single quote is doubled so the value can sit inside the '{0}' literals of the
            // conditions above. For example, a'b becomes a''b, and null stays null.
            return value == null ? null : value.Replace("'", "''");
        }
        
        /// <summary>
        /// 获取商品移仓单单据明细
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>商品移仓单单据明细</returns>
        public object GetDetails(RequestWrapper request)
        {
            // No arguments are checked here. The service reads everything it needs from the
            // request.
            var List = new SPYCDService().GetDetails(request);
            return GenRet.Success("商品移仓单单据明细",List);
        }
        
        /// <summary>
        /// 获取商品移仓输入值(二维码返回/产品图片/上次调出价/库存)
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>产品图片、价格、上次价格和库存</returns>
        public object GetInfo(RequestWrapper request)
        {
            // Validation has to run before the services are called, because it may write a default
            // "BZSJ" into request["pricekind"], which the lookups then see.
            var checkArgument = CheckArgumentForGetInfo(request);
            if(!checkArgument.Item1)
                return GenRet.Error(checkArgument.Item2);
            var priceInfoService = new ShangPinService();
            var spLatestService = new SPYCDService();
            var kcbService = new SPKCBService();
            // The four lookups are independent and all read the same request. Their results are
            // returned together as one anonymous object.
            var barcode = priceInfoService.GetGoodsPic(request);
            var priceInfo = priceInfoService.GetPriceInfo(request);
            var latestPrice = spLatestService.GetLatestPrice(request);
            var inventory = kcbService.GetInventory(request);
            var obj = new {
                BarCode = barcode,
                PriceInfo = priceInfo,
                LatestPrice = latestPrice,
                Inventory = inventory
            };
            return GenRet.Success("二维框取上次价和库存", obj);
        }
        /// <summary>
        /// 获取产品信息和历史移仓记录
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>产品信息和历史移仓记录</returns>
        public object GetHistorySale(RequestWrapper request)
        {
            // All of qddm, ckdm, khdm and spdm must be present. Otherwise none of the five lookups
            // below run.
            var checkArgument = CheckArgumentForGetHistorySale(request);
            if(!checkArgument.Item1)
                return GenRet.Error(checkArgument.Item2);
            
            var priceInfoService = new ShangPinService();
            var spLatestService = new SPYCDService();
            var kcbService = new SPKCBService();
            var barcode = priceInfoService.GetGoodsPic(request);
            // Stock is fetched twice: once split by CKDM and once as a single total. Both are
            // nested under TotalStock.
            var totalStockByCKDM = kcbService.GetTotalByCKDM(request);
            var totalStock = kcbService.GetTotal(request);
            var latestSale = spLatestService.GetLatestSale(request);
            // GeTotalSale supplies the count of past records, returned as LatestSaleCount next to
            // the latest records.
            var latestTotal = spLatestService.GeTotalSale(request);
            
            var obj = new 
            {
                BarCode = barcode,
                TotalStock = new
                {
                    ByCKDM = totalStockByCKDM,
                    Common = totalStock
                },
                LatestSale = latestSale,
                LatestSaleCount = latestTotal
            };
            return GenRet.Success("产品信息和历史移仓记录", obj);
        }

        /// <summary>
        /// Lists past records of one product from VW_SPYCMX with paging. The where fields take
        /// A.dm1 and A.dm2 from request keys ckdm and khdm, as their variable attributes state, and
        /// empty values are ignored.
        /// </summary>
        public object GetMoreHistorySale(RequestWrapper request)
        {
            string setting = @"<settings defaultOrderBy='A.RQ DESC, A.DJBH DESC'>
                            <select>
                                A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,A.YGDM,YUANGONG.YGMC,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,'' as ZY
                            </select>
                            <from>
                                dbo.VW_SPYCMX A WITH (NOLOCK)
                                LEFT JOIN dbo.YUANGONG on A.YGDM = YUANGONG.YGDM  
                                INNER JOIN dbo.SHANGPIN ON A.SPDM = SHANGPIN.SPDM
                            </from>
                            <where defaultIgnoreEmpty='true'>
                                <field name='A.qddm' cp='equal'></field>
                                <field name='A.dm1' cp='equal' variable='ckdm'></field>
                                <field name='A.dm2' cp='equal' variable='khdm'></field>
                                <field name='A.spdm' cp='equal'></field>
                                <field name='A.RQ' cp='daterange'></field>
                            </where>
                        </settings>";
             request.LoadSettingXmlString(setting);
            
            // 从RequestWrapper中创建查询参数对象
            ParamQuery param = request.ToParamQuery();

            // Only rows whose YS is '1' are kept. Isnull maps a null YS to '0', so rows with a
            // null YS are excluded too.
            param.AndWhere("Isnull(A.YS,'0')", "1");
            // Every non-aggregated select column is grouped, so SL and JE are summed per bill,
            // date, product, employee and price (DJ). Two lines of one bill at different prices
            // therefore stay separate rows.
            param.GroupBy("A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,A.YGDM,YUANGONG.YGMC,A.DJ");
            // 创建DKGZTService服务对象
            var InService = new DKGZTService();

            // 执行带分页的动态对象查询,并返回数据集
            var List = InService.GetDynamicListWithPaging(param);
            
            return GenRet.Success("更多移仓记录", List);
        }
        
        /// <summary>
        /// 保存(新增/修改)商品移仓主表及明细
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>保存(新增/修改)结果</returns>
        public object Edit(dynamic request)
        {
            // The service's result is returned as-is, without wrapping in GenRet.
            var service = new SPYCDService();
            var ret = service.Edit(request);
            return ret;
        }
        
        /// <summary>
        /// 删除单据(删除商品移仓主表及明细)
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>删除结果</returns>
        public object EditDelete(dynamic request)
        {
            // Success depends only on the count of affected rows: zero means failure, and any
            // positive count means success.
            var effectedCount = new SPYCDService().EditDelete(request);
            if(effectedCount > 0)
                return GenRet.Success("删除成功");
            else
                return GenRet.Error("删除失败");
        }
        
        /// <summary>
        /// 打印商品移仓单
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>打印结果</returns>
        public object EditPrint(dynamic request)
        {
            var service = new SPYCDService();
            // Like delete, a positive affected count counts as success.
            var effectedCount = service.EditPrint(request);
            if(effectedCount > 0)
                return GenRet.Success("打印成功");
            else
                return GenRet.Error("打印失败");
        }
        
        /// <summary>
        /// 根据发货/退货数据自动生成单据
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>生成结果</returns>
        public object EditAutoCreate(dynamic request)
        {
            // The request is dynamic, so GetDetailsData is bound at runtime and the request must
            // be a JObject. Count is also resolved at runtime on the returned list.
            var data = GetDetailsData(request);
            if(data.Count == 0)
                return GenRet.Error("对不起,没有销售数据");
            
            var jo = request as JObject;
            // BillType comes from the form section: 0 goes to YCJRDService and 1 to YSENDService.
            // Every other value, including fractions such as 0.5, goes to SPYCDService. Every
            // branch receives the same detail rows.
            var BillType = jo["form"].Value<decimal>("BillType");
            if(BillType == 0)
                return new YCJRDService().EditAutoCreate(request, data);
            else if(BillType == 1)
                return new YSENDService().EditAutoCreate(request, data);
            else 
                return new SPYCDService().EditAutoCreate(request, data);
        }
        
        /// <summary>
        /// 获取生成单据所需的明细数据
        /// </summary>
        /// <param name="data">请求数据</param>
        /// <returns>明细数据</returns>
        private object GetDetailsData(JObject data)
        {
            // Quantities from DKGZT_FH are added and those from DKGZT_TH are negated. SUM(A.SL)
            // therefore nets them per SPDM, GG1DM and GG2DM. For example, 10 in FH and 3 in TH
            // give 7. Only the DJBH values listed in the condition are included.
            string setting = @"<settings defaultOrderBy='A.SPDM,A.GG1DM,A.GG2DM'>
                           <select>
                                A.SPDM,A.GG1DM,A.GG2DM,SHANGPIN.BZSJ AS CKJ,1 AS ZK,SHANGPIN.BZSJ AS DJ,SUM(A.SL) AS SL
                           </select>
                            <from>
                                (
                                    select DJBH,SPDM,GG1DM,GG2DM,SL from DKGZT_FH WITH (NOLOCK) 
                                    UNION ALL 
                                    select DJBH,SPDM,GG1DM,GG2DM,-SL from DKGZT_TH WITH (NOLOCK) 
                                ) AS A 
                                INNER JOIN SHANGPIN WITH (NOLOCK) ON A.SPDM=SHANGPIN.SPDM 
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true'>
                                <field name='A.djbh' cp='in'></field>
                            </where>
                        </settings>";
            var req = RequestWrapper.Instance()
                                .LoadSettingXmlString(setting);
            // The condition object supplies the DJBH list for the 'in' field. The form object is
            // read separately below for the price choice.
            req.SetRequestData(data["condition"]);
            ParamQuery paramQuery = req.ToParamQuery();
            var priceField = "BZSJ";
            var map = new string[]{"BZJJ","JJ1","JJ2","BZSJ","BZSJ","SJ1","SJ2","SJ3","SJ4","SJ5"};
            // BYZD1 from 1 to 9 picks a SHANGPIN price column from map, while 0 or negative values
            // keep BZSJ. The value must stay below 10, the length of map. For example, BYZD1 = 5
            // selects SJ1.
            int BYZD1 = data["form"].Value<int>("BYZD1");
            if(BYZD1 > 0)
                priceField = map[BYZD1];
            // The replacement changes both BZSJ occurrences in the select, so CKJ and DJ read the
            // same column. With BYZD1 = 5, both become SHANGPIN.SJ1.
            paramQuery.GetData().Select = paramQuery.GetData().Select.Replace("BZSJ",priceField);
            // The chosen price column is added to the GROUP BY because it is selected without
            // aggregation, which the SQL grouping requires.
            paramQuery.GroupBy("A.SPDM,A.GG1DM,A.GG2DM,SHANGPIN." + priceField);
            var List = new SPYCDService().GetDynamicList(paramQuery);
            return List;
        }
        
        /// <summary>
        /// 检查参数(历史移仓记录)
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>结果:成功(true,"")/失败(false,"失败原因")</returns>
        private Tuple<bool,string> CheckArgumentForGetHistorySale(RequestWrapper request)
        {
            // The values are read once and checked in order, so only the first missing parameter
            // is reported.
            var qddm = request["qddm"];
            var ckdm = request["ckdm"];
            var khdm = request["khdm"];
            var spdm = request["spdm"];
            
            if(string.IsNullOrEmpty(qddm))
                return Tuple.Create(false,"对不起,缺少参数qddm");
            
            if(string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false,"对不起,缺少参数ckdm");

            if(string.IsNullOrEmpty(khdm))
                return Tuple.Create(false,"对不起,缺少参数khdm");

            if(string.IsNullOrEmpty(spdm))
                return Tuple.Create(false,"对不起,缺少参数spdm");

            return Tuple.Create(true,"");
        }
        
        /// <summary>
        /// 检查参数(商品移仓输入值)
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>结果:成功(true,"")/失败(false,"失败原因")</returns>
        private Tuple<bool,string> CheckArgumentForGetInfo(RequestWrapper request)
        {
            var qddm = request["qddm"];
            var ckdm = request["ckdm"];
            var khdm = request["khdm"];
            var spdm = request["spdm"];
            var PriceKind = request["pricekind"];
            var Rebate = request["rebate"];
            var dValue = request["adjustprice"];
            
            if(string.IsNullOrEmpty(qddm))
                return Tuple.Create(false,"对不起,缺少参数qddm");
            
            if(string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false,"对不起,缺少参数ckdm");

            if(string.IsNullOrEmpty(khdm))
                return Tuple.Create(false,"对不起,缺少参数khdm");

            if(string.IsNullOrEmpty(spdm))
                return Tuple.Create(false,"对不起,缺少参数spdm");
            
            // A missing pricekind is filled with "BZSJ" and returns success at once. In that case
            // rebate and adjustprice are not required, and they become mandatory only when
            // pricekind is supplied.
            if(string.IsNullOrEmpty(PriceKind))
            {
                request["pricekind"] = "BZSJ";
                return Tuple.Create(true,"");
            }

            if(string.IsNullOrEmpty(Rebate))
                return Tuple.Create(false,"对不起,缺少参数rebate");

            if(string.IsNullOrEmpty(dValue))
                return Tuple.Create(false,"对不起,缺少参数adjustprice");

            return Tuple.Create(true,"");
        }
        
        /// <summary>
        /// 检查参数(商品移仓单)
        /// </summary>
        /// <param name="request">请求参数封装对象</param>
        /// <returns>结果:成功(true,"")/失败(false,"失败原因")</returns>
        private Tuple<bool,string> CheckArgumentForGet(RequestWrapper request)
        {
            // Only presence is checked here. The content is interpreted later, for example by
            // converting billstatus to an int and comparing allchannels with "0".
            var rq = request["rq"];
            var billStatus = request["billstatus"];
            var allChannels = request["allchannels"];
            var stocksBrowse = request["stocksbrowse"];
            var userCode = request["usercode"];
            
            if(string.IsNullOrEmpty(rq))
                return Tuple.Create(false,"对不起,缺少参数rq");
            if(string.IsNullOrEmpty(billStatus))
                return Tuple.Create(false,"对不起,缺少参数billstatus");

            if(string.IsNullOrEmpty(allChannels))
                return Tuple.Create(false,"对不起,缺少参数allchannels");

            if(string.IsNullOrEmpty(stocksBrowse))
                return Tuple.Create(false,"对不起,缺少参数stocksbrowse");

            if(string.IsNullOrEmpty(userCode))
                return Tuple.Create(false,"对不起,缺少参数usercode");

            return Tuple.Create(true,"");
        }
    }
}
