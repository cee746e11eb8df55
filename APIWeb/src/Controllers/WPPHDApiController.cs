/*
 * Serves the ASP.NET Web API endpoints for 网铺配货单 bills: the bill list, bill details, per-goods
 * lookups, detail and per-goods statistics, and edit, print and delete. Each list endpoint loads
 * an XML settings string into the RequestWrapper, turns it into a ParamQuery, and adds raw SQL
 * conditions driven by permission flags such as channels, warehouses, brands or own bills. It can
 * then add grouping and a totals summary before a service runs the query with paging. Lookup
 * endpoints first run a Check… method that returns a (success, message) tuple, then merge several
 * service results into one anonymous object. Edit endpoints pass the dynamic JSON body to
 * WPPHDService, and nothing is shared between calls because each one creates its own service
 * instances.
 */
using System;
using System.Linq;
using System.Text.RegularExpressions;
using System.Web;
using System.Web.Http;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using C = System.Configuration.ConfigurationManager;

namespace API.Web.Controllers
{
    /// <summary>
    /// 网铺配货单
    /// </summary>
    public class WPPHDApiController : ApiController
    {
        /// <summary>
        /// 配货单列表
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public object Get(RequestWrapper request)
        {
            // Validation runs before any query is built. A missing required parameter returns
            // GenRet.Error with the message and empty data. It also guarantees that usercode is
            // non-empty, which the later ToLower calls depend on.
            var tuple = CheckArgumentForGet(request);
            if (tuple.Item1 == false)
                return GenRet.Error(tuple.Item2, "");

            // In the where block, defaultIgnoreEmpty='true' means a request that leaves a field
            // empty adds no condition for it. The INNER JOINs drop bills that have no matching
            // QUDAO, CANGKU, FHLX or FPLX row. The LEFT JOINs keep bills even when YUANGONG, SFKFS
            // or YHZH have no match.
            var setting =
                @"<settings defaultOrderBy='WangPuPH.RQ Desc,WangPuPH.DJBH Desc'>
                            <select>
                                 WangPuPH.DJBH, WangPuPH.RQ,WangPuPH.QDDM,QUDAO.QDMC,
                                 WangPuPH.DM1,DRCK.CKMC as DRCKMC,WangPuPH.DM2, DCCK.CKMC as DCCKMC,
                                 WangPuPH.BYZD1, WangPuPH.BYZD12, WangPuPH.YGDM,YUANGONG.YGMC,WangPuPH.DM4,FHLX.LXMC,WangPuPH.FPLX,FPLX.FPMC,WangPuPH.BYZD13,
                                 WangPuPH.SL,WangPuPH.JE,WangPuPH.FHSL,WangPuPH.FHJE,WangPuPH.THSL,WangPuPH.THJE,WangPuPH.ZRJE,WangPuPH.FYJE,WangPuPH.HXJE,WangPuPH.YSJE,WangPuPH.SSJE,
                                 WangPuPH.PHDJBH,WangPuPH.THDJBH,
                                 WangPuPH.LL,WangPuPH.ZSR, SFKFS.FSMC,WangPuPH.LLR,YHZH.ZHMC,WangPuPH.JE_2,WangPuPH.JE_3,
                                 WangPuPH.ZDR, WangPuPH.RQ_4,WangPuPH.BYZD4,WangPuPH.RQ_3,WangPuPH.YS, WangPuPH.YSR, WangPuPH.YSRQ,WangPuPH.PrintCount,WangPuPH.BZ
                            </select>
                            <from>
                                 WangPuPH WITH (NOLOCK)
                                 INNER JOIN QUDAO ON WangPuPH.QDDM = QUDAO.QDDM 
                                 INNER JOIN CANGKU as DRCK ON WangPuPH.DM1 = DRCK.CKDM 
                                 INNER JOIN CANGKU as DCCK ON WangPuPH.DM2 = DCCK.CKDM 
                                 LEFT JOIN YUANGONG ON WangPuPH.YGDM = YUANGONG.YGDM 
                                 INNER JOIN FHLX ON WangPuPH.DM4 = FHLX.LXDM 
                                 INNER JOIN FPLX ON WangPuPH.FPLX = FPLX.FPDM 
                                 LEFT JOIN SFKFS ON WangPuPH.ZSR = SFKFS.FSDM 
                                 LEFT JOIN YHZH ON WangPuPH.LLR = YHZH.ZHDM
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='WangPuPH.djbh' cp='like'></field>
                                <field name='WangPuPH.rq' cp='daterange'></field>
                                <field name='WangPuPH.dm2' cp='equal'></field>
                                <field name='WangPuPH.dm1' cp='equal'></field>
                                <field name='WangPuPH.ygdm' cp='equal'></field>
                                <field name='WangPuPH.zdr' cp='like'></field>
                                <field name='WangPuPH.bz' cp='like'></field>
                            </where>
                        </settings>";

            // The settings are loaded first and then turned into the ParamQuery. Every later
            // AndWhere and Summary call extends that object, so this order is required.
            request.LoadSettingXmlString(setting);
            var param = request.ToParamQuery();
            var billStatus = GConvert.To<int>(request["billstatus"]);
            // Only a positive status adds a filter. CreateStatusCondition handles only 1, 2 and 3,
            // so any other positive value adds nothing.
            if (billStatus > 0)
                CreateStatusCondition(param, billStatus);

            if (!ValidateHelper.IsNull(request["allchannels"]) &&
                request["allchannels"] == "0")
            {
                // The lambda returns a raw SQL fragment that is ANDed into the where clause. With
                // allchannels "0", only bills whose QDDM appears in USERCHANNELS for this usercode
                // are returned.
                param.AndWhere("", "",
                               data =>
                                   string.Format(
                                       "Exists(select top 1 1 from USERCHANNELS where USERCHANNELS.VUSERCODE='{0}' and USERCHANNELS.QDDM=WangPuPH.QDDM)",
                                       SqlEscape(request["usercode"])));
            }

            if (!ValidateHelper.IsNull(request["stocksbrowse"]) &&
                request["stocksbrowse"] == "0")
            {
                // With stocksbrowse "0", only bills whose DM2 warehouse is listed in
                // UserStocksBrowse for this usercode are returned.
                param.AndWhere("", "",
                               data =>
                                   string.Format(
                                       "Exists(select top 1 1 from UserStocksBrowse where UserStocksBrowse.VUSERCODE='{0}' and UserStocksBrowse.CKDM=WangPuPH.DM2)",
                                       SqlEscape(request["usercode"])));
            }

            //求dbname
            var conn = C.ConnectionStrings["Sys"].ConnectionString;
            // Reads the "database" keyword from the Sys connection string. The co-op subquery
            // below needs it to qualify SM_USER with that database name.
            var dbname = new System.Data.Common.DbConnectionStringBuilder { ConnectionString = conn }["database"].ToString();
            // Owner filtering skips the user code admin, compared case-insensitively.
            // onlyeditselfbill "1" limits results to bills made by this user. A value other than
            // empty, "0" or "1" matches neither branch and adds no owner filter.
            if (!ValidateHelper.IsNull(request["onlyeditselfbill"]) &&
                request["onlyeditselfbill"] == "1" &&
                !request["usercode"].ToLower().Equals("admin"))
            {
                // Compares ZDR with the request's username, not its usercode.
                param.AndWhere("", "", cp => string.Format("WangPuPH.ZDR='{0}'", SqlEscape(request["username"])));
            }
            else if ((ValidateHelper.IsNull(request["onlyeditselfbill"]) || request["onlyeditselfbill"] == "0") &&
                     (!request["usercode"].ToLower().Equals("admin") &&
                      !ValidateHelper.IsNull(request["vDefine3"]) &&
                      request["vDefine3"] == "0"))
            {
                // Selects the vUserName of every user linked to this usercode through UserCoop.
                // The vUserCode of those users is looked up in SM_USER of the Sys database.
                var condition = string.Format(
                    @"(SELECT b.vUserName FROM UserCoop A,[{0}].dbo.SM_USER B Where A.USDM=B.vUserCode And A.VUSCode='{1}')",
                    dbname, SqlEscape(request["usercode"]));
                // If the subquery returns no names, IN matches nothing, so the user sees no bills
                // at all.
                param.AndWhere("", "", cp => "WangPuPH.ZDR in " + condition);
            }

            // Adds a totals row over the filtered bills. ISNULL turns the sum over an empty result
            // into 0 rather than NULL.
            param.Summary("Isnull(sum(YSJE), 0) as YSJE,Isnull(sum(SSJE), 0) as SSJE,Isnull(sum(SL), 0) as SL,Isnull(sum(JE), 0) as JE, Isnull(sum(ZRJE), 0) as ZRJE,Isnull(sum(FYJE), 0) as FYJE, Isnull(sum(HXJE), 0) as HXJE,Isnull(sum(FHSL), 0) as FHSL,Isnull(sum(FHJE), 0) as FHJE,Isnull(sum(THSL), 0) as THSL,Isnull(sum(THJE), 0) as THJE");
            var service = new Models.WPPHDService();
            var list = service.GetDynamicListWithPaging(param);
            return GenRet.Success("配货单列表", list);
        }

        /// <summary>
        /// 根据单据状态生成条件
        /// </summary>
        /// <param name="param"></param>
        /// <param name="billStatus"></param>
        private void CreateStatusCondition(ParamQuery param, int billStatus)
        {
            // Each status is a fixed combination of SSJE and PrintCount. For example, status 2
            // keeps bills with SSJE=0 that have been printed at least once.
            if (billStatus == 1)
                param.AndWhere("", 0, data => "(WangPuPH.SSJE<>0 and WangPuPH.PrintCount=0)");
            else if (billStatus == 2)
                param.AndWhere("", 0, data => "(WangPuPH.SSJE=0 and WangPuPH.PrintCount>0)");
            else if (billStatus == 3)
                param.AndWhere("", 0, data => "(WangPuPH.SSJE=0 and WangPuPH.PrintCount=0)");
        }

        /// <summary>
        /// 配货单据明细
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public object GetDetails(RequestWrapper request)
        {
            // Forwards the whole request to the service without validation and wraps the service's
            // result.
            var service = new Models.WPPHDService();
            var data = service.GetDetails(request);
            return GenRet.Success("配货单据明细", data);
        }

        /// <summary>
        /// 二维框入口,防止网络不好时访问太慢
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetInfo(RequestWrapper request)
        {
            // Validation can also write a default pricekind into the request, and the service
            // calls below then read that value.
            var tuple = CheckArgumentForGetInfo(request);
            if (tuple.Item1 == false)
                return GenRet.Error(tuple.Item2, "");

            // Every service call receives the same request and its own new service instance. The
            // anonymous object exposes lastPrice under the name price, and the other values keep
            // their variable names.
            var goodspicsrc = new Models.ShangPinService().GetGoodsPic(request);
            var priceinfo = new Models.ShangPinService().GetPriceInfo(request);
            var lastPrice = new Models.WPPHDService().GetLatestPrice(request);
            var inventory = new Models.SPKCBService().GetInventory(request);
            var virtualInventory = new Models.SPKCBService().GetVirtualInventory(request);
            var count = new Models.SDPHDService().GetCount(request);
            var data = new {goodspicsrc, priceinfo, price = lastPrice, inventory, virtualInventory, count};

            return GenRet.Success("二维框取上次价和库存", data);
        }

        /// <summary>
        /// 二维框库存入口
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetInventory(RequestWrapper request)
        {
            // Requires only ckdm and spdm, then returns real and virtual inventory together.
            var tuple = CheckArgumentForGetInventory(request);
            if (tuple.Item1 == false)
                return GenRet.Error(tuple.Item2, "");

            var inventory = new Models.SPKCBService().GetInventory(request);
            var virtualInventory = new Models.SPKCBService().GetVirtualInventory(request);
            var data = new {inventory, virtualInventory};
            return GenRet.Success("查询库存", data);
        }

        /// <summary>
        /// 产品信息和历史购买记录
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetHistorySale(RequestWrapper request)
        {
            // Requires qddm, ckdm, khdm and spdm before any lookup runs.
            var tuple = CheckArgumentForGetHistorySale(request);
            if (tuple.Item1 == false)
                return GenRet.Error(tuple.Item2, "");

            // One SPKCBService instance serves both inventory totals: ckTotal from GetTotalByCKDM
            // and total from GetTotal.
            Models.SPKCBService service= new Models.SPKCBService();
            var goodspicsrc = new Models.ShangPinService().GetGoodsPic(request);
            var goodspriceinfo = new Models.ShangPinService().GetShangPinPrice(request);
            var latest = new Models.WPPHDService().GetLatestSale(request);
            var goodsTotal = new Models.WPPHDService().GeTotalSale(request);
            var inventory = new {ckTotal = service.GetTotalByCKDM(request), total = service.GetTotal(request)};
            // Combines the goods picture, price, inventory totals, latest sale and total sale into
            // one object. The latest sale is exposed as latestsaleinfo.
            var data = new
                           {
                               goodspicsrc,
                               goodspriceinfo,
                               inventory,
                               latestsaleinfo = latest,
                               goodsTotal
                           };
            
            return GenRet.Success("产品信息和历史购买记录", data);
        }

        /// <summary>
        /// 更多销售记录
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetMoreHistorySale(RequestWrapper request)
        {
            // variable='khdm' makes the A.dm1 condition read its value from the khdm request
            // parameter. Because defaultIgnoreEmpty is true, an empty qddm, khdm, spdm or RQ adds
            // no condition.
            var setting = @"
                <settings defaultOrderBy='A.RQ DESC, A.DJBH DESC'>
                   <select>
                        A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,GUIGE1.GGMC AS GG1MC,GUIGE2.GGMC AS GG2MC,A.YGDM,YUANGONG.YGMC,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,A.BZ
                   </select>
                    <from>
                        VW_SDPHMX A WITH (NOLOCK)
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

            request.LoadSettingXmlString(setting);
            var param = request.ToParamQuery();
            // Adds a condition on Isnull(A.YS,'0') with the value "1". Rows whose YS is NULL are
            // compared as '0'.
            param.AndWhere("Isnull(A.YS,'0')", "1");
            // The GROUP BY lists every non-aggregated select column, so SUM(A.SL) and SUM(A.JE)
            // collapse the detail rows into one row per bill, goods, specification pair, employee,
            // price and remark.
            param.GroupBy("A.DJBH,A.RQ,ShangPin.SPDM,ShangPin.SPMC,GUIGE1.GGMC,GUIGE2.GGMC,A.YGDM,YUANGONG.YGMC,A.DJ,A.BZ");
            // This query is paged through DKGZTService, not WPPHDService.
            var list = new Models.DKGZTService().GetDynamicListWithPaging(param);
            return GenRet.Success("更多销售记录", list);
        }

        /// <summary>
        /// 按明细查询
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetStatisticsDetails(RequestWrapper request)
        {
            // Uses the same view as the other statistics queries and returns one row per bill
            // line. CANGKU is joined twice: once on DM1 and once on DM2, the second time as CKC.
            var setting =
                @"<settings defaultOrderBy='ShangPin.SPDM'>
                           <select>
                               A.DJXZ AS DJLX,A.DJBH,A.RQ,CANGKU.CKMC,CKC.CKMC AS CKCMC,SHANGPIN.SPDM,SHANGPIN.PIC,SHANGPIN.SPMC,FJSX1.SXMC AS PPMC,
                               A.CKJ,A.ZK,A.DJ,SUM(A.SL) AS SL,SUM(A.JE) AS JE,A.ZDR,A.ZY,A.BZ 
                           </select>
                            <from>
                                VW_SDPHMX AS A WITH (NOLOCK)
                                INNER JOIN CANGKU ON CANGKU.CKDM = A.DM1
                                INNER JOIN CANGKU AS CKC ON CKC.CKDM = A.DM2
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
                                <field name='SHANGPIN.SPMC' cp='like' ></field>
                                <field name='SHANGPIN.FJSX1' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX2' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX3' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX4' cp='equal' ></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(setting);
            var param = request.ToParamQuery();
            //按可浏览品牌过滤
            if (!ValidateHelper.IsNull(request["allbreeds"]) &&
                request["allbreeds"] == "0")
            {
                // With allbreeds "0", only goods whose FJSX1 is listed in UserBreeds for this
                // usercode are kept.
                param.AndWhere("", "",
                               cp =>
                               string.Format(
                                   "Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)",
                                   SqlEscape(request["usercode"]))); //品牌过滤
            }
            // The grouping also includes A.DM1, which is not selected. Lines from two warehouses
            // that happen to share the same CKMC therefore stay as separate rows.
            param.GroupBy("A.DJXZ,A.DJBH,A.RQ,CANGKU.CKMC,CKC.CKMC,SHANGPIN.SPDM,SHANGPIN.PIC,SHANGPIN.SPMC,A.CKJ,A.ZK,A.DJ,A.ZDR,A.ZY,A.BZ,FJSX1.SXMC,A.DM1");
            // The totals row sums the grouped SL and JE columns, with ISNULL giving 0 when no rows
            // match.
            param.Summary("isnull(sum(SL),0) SL,isnull(sum(JE),0) JE");
            var service = new Models.WPPHDService();
            var list = service.GetDynamicListWithPaging(param);
            return GenRet.Success("按明细查询", list);
        }

        /// <summary>
        /// 按商品汇总
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object GetSummaryByGoods(RequestWrapper request)
        {
            // 0 AS DJ only reserves the column. DJ is computed per row after the query runs. The
            // literal BZSJ in this select is replaced below by the requested ckj column.
            var setting =
                @"<settings defaultOrderBy='ShangPin.SPDM'>
                           <select>
                               SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.SPBM,SHANGPIN.PIC,SHANGPIN.ZJF,DANWEI.DWMC,FJSX1.SXMC AS PPMC,
                               SHANGPIN.BZSJ AS CKJ,SUM(SHANGPIN.BZSJ * SL) AS CKJE,SUM(A.SL) AS SL,SUM(A.JE) AS JE,0 AS DJ
                           </select>
                            <from>
                                VW_SDPHMX AS A WITH (NOLOCK)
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
                                <field name='SHANGPIN.FJSX1' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX2' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX3' cp='equal' ></field>
                                <field name='SHANGPIN.FJSX4' cp='equal' ></field>
                            </where>
                        </settings>";

            request.LoadSettingXmlString(setting);
            var param = request.ToParamQuery();
            //按可浏览品牌过滤
            if (!ValidateHelper.IsNull(request["allbreeds"]) &&
                request["allbreeds"] == "0")
            {
                // Same brand filter as the detail statistics: with allbreeds "0", only FJSX1
                // values listed in UserBreeds for this user are kept.
                param.AndWhere("", "",
                               cp =>
                               string.Format(
                                   "Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)",
                                   SqlEscape(request["usercode"]))); //品牌过滤
            }

            // A null ckj falls back to BZSJ. An empty or non-word value such as "A B" also falls
            // back, because ^\w+$ needs one or more word characters. This keeps the column name a
            // single identifier before it is spliced into SQL.
            var ckj = request["ckj"] ?? "BZSJ";
            if (!Regex.IsMatch(ckj, @"^\w+$"))
                ckj = "BZSJ";
            // Every occurrence of BZSJ is replaced. With ckj "XYZ", the select becomes
            // SHANGPIN.XYZ AS CKJ and SUM(SHANGPIN.XYZ * SL) AS CKJE.
            param.GetData().Select = param.GetData().Select.Replace("BZSJ", ckj);//替换成跟取不同的吊牌价或标准售价
            // The chosen price column is not aggregated, so it must also appear in the GROUP BY.
            param.GroupBy("SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.PIC,SHANGPIN.SPBM,SHANGPIN.ZJF,FJSX1.SXMC,DANWEI.DWMC,SHANGPIN." + ckj);
            // The totals row also includes CKJE, the sum of price times SL.
            param.Summary("isnull(sum(SL),0) SL,isnull(sum(JE),0) JE,isnull(sum(CKJE),0) CKJE");
            var service = new Models.WPPHDService();
            var list = service.GetDynamicListWithPaging(param);

            // DJ is computed row by row as JE divided by SL and passed to GConvert.ToDecimal with
            // 2. For example, JE 250 and SL 4 give 62.5. A row with SL 0 gets 0 instead of a
            // division by zero.
            foreach (dynamic item in list.rows)
            {
                item.DJ = GConvert.ToDecimal(item.SL != 0 ? (GConvert.To<decimal>(item.JE) / GConvert.To<decimal>(item.SL)) : 0, 2);
            }

            return GenRet.Success("按商品汇总", list);
        }

        /// <summary>
        /// 单据编辑
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public object Edit(dynamic request)
        {
            // The dynamic body goes straight to the service, and its result is returned as is,
            // without GenRet wrapping or validation here.
            var service = new Models.WPPHDService();
            var data = service.Edit(request);

            return data;
        }

        /// <summary>
        /// 打印
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public object EditPrint(dynamic request)
        {
            var service = new Models.WPPHDService();

            // The service returns a number, and only a positive value counts as a successful
            // print.
            var data = service.EditPrint(request);

            if (data > 0)
                return GenRet.Success("打印成功", "");
            else
                return GenRet.Error("打印失败", "");
        }

        /// <summary>
        /// 单据删除
        /// </summary>
        /// <param name="request">请求参数</param>
        /// <returns></returns>
        public object EditDelete(dynamic request)
        {
            // djbh must be present before anything is deleted.
            var result = CheckArgumentForEditDelete(request);
            if (result.Item1 == false)
                return GenRet.Error(result.Item2, "");

            var service = new Models.WPPHDService();
            var data = service.EditDelete(request);

            // A result of zero or less, such as when no bill matched, is reported as a failed
            // delete.
            if (data > 0)
                return GenRet.Success("删除成功", "");
            else
                return GenRet.Error("删除失败", "");
        }

        /// <summary>
        /// 验证Get接口请求参数
        /// </summary>
        /// <param name="request">请求的参数</param>
        /// <returns></returns>
        private Tuple<bool, string> CheckArgumentForGet(RequestWrapper request)
        {
            // Checks run in a fixed order, and only the first missing parameter is reported. Only
            // presence is checked, not format or allowed values.
            var rq = request["rq"];
            var billstatus = request["billstatus"];
            var allchannels = request["allchannels"];
            var stocksbrowse = request["stocksbrowse"];
            var usercode = request["usercode"];
            if (string.IsNullOrEmpty(rq))
                return Tuple.Create(false, "对不起,缺少参数rq");
            if (string.IsNullOrEmpty(billstatus))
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
        /// Checks qddm, ckdm, khdm and spdm in order, then handles pricekind.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGetInfo(RequestWrapper request)
        {
            var qddm = request["qddm"];
            var ckdm = request["ckdm"];
            var khdm = request["khdm"];
            var spdm = request["spdm"];
            var pricekind = request["pricekind"];
            var rebate = request["rebate"];
            var adjustprice = request["adjustprice"];

            if (string.IsNullOrEmpty(qddm))
                return Tuple.Create(false, "对不起,缺少参数qddm");
            if (string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(khdm))
                return Tuple.Create(false, "对不起,缺少参数khdm");
            if (string.IsNullOrEmpty(spdm))
                return Tuple.Create(false, "对不起,缺少参数spdm");
            // An empty pricekind is set to BZSJ in the request, and validation succeeds
            // immediately. In that case rebate and adjustprice are not required; they are checked
            // only when pricekind is supplied.
            if (string.IsNullOrEmpty(pricekind))
            {
                request["pricekind"] = "BZSJ";
                return Tuple.Create(true, "");
            }
            if (string.IsNullOrEmpty(rebate))
                return Tuple.Create(false, "对不起,缺少参数rebate");
            if (string.IsNullOrEmpty(adjustprice))
                return Tuple.Create(false, "对不起,缺少参数adjustprice");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Requires ckdm and spdm, returning the first one that is missing.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGetInventory(RequestWrapper request)
        {
            var ckdm = request["ckdm"];
            var spdm = request["spdm"];

            if (string.IsNullOrEmpty(ckdm))
                return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(spdm))
                return Tuple.Create(false, "对不起,缺少参数spdm");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// Requires qddm, ckdm, khdm and spdm, in that order.
        /// </summary>
        private Tuple<bool, string> CheckArgumentForGetHistorySale(RequestWrapper request)
        {
            var qddm = request["qddm"];
            var ckdm = request["ckdm"];
            var khdm = request["khdm"];
            var spdm = request["spdm"];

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


        private Tuple<bool, string> CheckArgumentForEditDelete(dynamic request)
        {
            // Reads djbh as a string from the JSON body. A missing or empty djbh returns the error
            // tuple.
            var jrequest = request as JObject;
            var djbh = ((JToken)jrequest).Value<string>("djbh");

            if (string.IsNullOrEmpty(djbh))
                return Tuple.Create(false, "对不起,缺少参数djbh");

            return Tuple.Create(true, "");
        }

        /// <summary>
        /// 转义SQL字符串中的单引号
        /// </summary>
        /// <param name="value"></param>
        /// <returns></returns>
        private static string SqlEscape(string value)
        {
            // Doubles each single quote so the value stays inside a single-quoted SQL literal. For
            // example, O'Neil becomes O''Neil. Null stays null, and string.Format then renders it
            // as an empty string, giving ''.
            return value == null ? null : value.Replace("'", "''");
        }
    }
}
