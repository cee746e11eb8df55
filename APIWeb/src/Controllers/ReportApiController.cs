/*
 * Serves report endpoints that check the request, run a query through a service and wrap the
 * result with GenRet. The goods stock summary builds its SQL in two stages: a first XML setting,
 * grouped by warehouse, goods and the two spec codes, is turned into a subquery string. That
 * string replaces the TempTable placeholder in a second setting, which joins goods attributes and
 * expands per-size columns. After paging, each row gets a picture and a cumulative figure. The
 * account statement methods share one argument check and differ only in which KHYSWLLSZService
 * query they call.
 */
using System;
using System.Linq;
using System.Security.Policy;
using System.Web;
using System.Web.Http;
using Bralalia.Core;
using System.Dynamic;
using Newtonsoft.Json.Linq;
using Bralalia.Data;
using Bralalia.Utils;
using API.Web.Models;

namespace API.Web.Controllers
{
    /// <summary>
    /// 报表API控制器
    /// </summary>
    public partial class ReportApiController : ApiController
    {
        //商品汇总扩展统计
        public object GetSPKCHZTJOfKZ(RequestWrapper request)
        {
            // The check runs before the request is touched, so a failed check returns the message
            // from Item2 without building any query.
            Tuple<bool, string> re = CheckArgumentForGetSPKCHZTJ(request);
            if(re.Item1 == false)
            {
                return GenRet.Error(re.Item2);
            }
            // qrrq is compared with lessequal, so the stock quantity is summed over movement rows
            // up to and including the given date.
            string settingXml = @"<settings defaultOrderBy='A.SPDM'>
                            <select>
                                 A.CKDM,CANGKU.CKMC,A.SPDM,A.GG1DM,A.GG2DM,SUM(SL) AS SL
                            </select>
                            <from>
                                 VW_CKJXCMX A WITH (NOLOCK) 
                                 INNER JOIN CANGKU on A.CKDM = CANGKU.CKDM
                                 INNER JOIN ShangPin ON ShangPin.SPDM = A.SPDM 
                                 LEFT JOIN FJSX1 ON FJSX1.SXDM = SHANGPIN.FJSX1
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                <field name='CANGKU.qddm' cp='equal'></field>
                                <field name='A.ckdm' cp='equal'></field>
                                <field name='A.qrrq' cp='lessequal'></field>
                                <field name='A.qr' cp='equal'></field>
                                <field name='A.spdm' cp='equal'></field>
                            </where>
                        </settings>";
            // ToParamQuery builds from the setting loaded just before it, so this first query
            // holds only the warehouse-level fields.
            request.LoadSettingXmlString(settingXml);
            ParamQuery pq = request.ToParamQuery();
            // Single quotes are doubled because the user code is placed inside the quoted literals
            // of the Exists clauses below. A missing usercode becomes an empty string.
            string safeUserCode = (request["usercode"] ?? "").Replace("'", "''");
            //过滤只能显示有权限的品牌、渠道和仓库
            if (!ValidateHelper.IsNull(request["allbreeds"]) && request["allbreeds"] == "0")
            {
                // The brand limit applies only when allbreeds is exactly "0". It keeps goods whose
                // FJSX1 appears in the user's UserBreeds rows, and an absent or other value leaves
                // every brand in.
                pq.AndWhere("", "", new Func<WhereData, string>(cp => string.Format("Exists(select top 1 1 from UserBreeds where UserBreeds.vUserCode='{0}' and UserBreeds.PPDM=ShangPin.FJSX1)", safeUserCode)));
            }
            if (!ValidateHelper.IsNull(request["allchannels"]) && request["allchannels"] == "0")
            {
                // Same pattern for channels: with allchannels "0" the warehouse's QDDM must be
                // listed for the user in UserChannels.
                pq.AndWhere("", "", new Func<WhereData, string>(data => String.Format("Exists(select top 1 1 from UserChannels where UserChannels.vUserCode='{0}' and UserChannels.QDDM=CANGKU.QDDM)", safeUserCode)));
            }
            if (!ValidateHelper.IsNull(request["stocksbrowseanalyse"]) && request["stocksbrowseanalyse"] == "0")
            {
                // With stocksbrowseanalyse "0" only warehouses listed for the user in
                // UserStocksBrowseAnalyse remain.
                pq.AndWhere("", "", new Func<WhereData, string>(data => String.Format("Exists(select top 1 1 from UserStocksBrowseAnalyse where UserStocksBrowseAnalyse.vUserCode='{0}' and UserStocksBrowseAnalyse.CKDM=A.CKDM)", safeUserCode)));
            }
            pq.GroupBy("A.CKDM,CANGKU.CKMC,A.SPDM,A.GG1DM,A.GG2DM");
            // The first query's select, from, where and group-by are stitched into a grouped
            // subquery aliased A. It is never run on its own; it is only embedded in the second
            // query's FROM.
            string subsql = String.Format("(select {0} from {1} where {2} group by {3}) as A", pq.GetData().Select, pq.GetData().From, pq.GetData().WhereSql, pq.GetData().GroupBy);
            // WZCOL and TempTable are placeholders that are replaced further down. The goods
            // attribute filters here act on the outer query.
            settingXml = @"<settings defaultOrderBy='SHANGPIN.SPDM'>
                            <select>
                                 A.CKDM,A.CKMC,SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.ZJF,GUIGe1.GGDM AS GG1DM,GUIGe1.GGMC AS GG1MC,SUM(A.SL) AS SL,WZCOL,
                                 FJSX1.SXMC AS SXMC1, FJSX2.SXMC AS SXMC2,FJSX3.SXMC AS SXMC3,FJSX4.SXMC AS SXMC4, FJSX5.SXMC AS SXMC5,FJSX6.SXMC AS SXMC6,
                                 GongHuoShang.GHSMC AS GHSMC ,SHANGPIN.dtDefine2
                            </select>
                            <from>
                                 TempTable
                                 INNER JOIN SHANGPIN WITH (NOLOCK) ON A.SPDM=SHANGPIN.SPDM 
                                 INNER JOIN dbo.GUIGe1 ON GUIGe1.GGDM = A.GG1DM 
                                 INNER JOIN dbo.GUIGe2 ON GUIGe2.GGDM = A.GG2DM 
                                 INNER JOIN dbo.FJSX1 ON FJSX1.SXDM=SHANGPIN.FJSX1 
                                 INNER JOIN dbo.FJSX2 ON FJSX2.SXDM=SHANGPIN.FJSX2 
                                 INNER JOIN dbo.FJSX3 ON FJSX3.SXDM=SHANGPIN.FJSX3 
                                 INNER JOIN dbo.FJSX4 ON FJSX4.SXDM=SHANGPIN.FJSX4 
                                 INNER JOIN dbo.FJSX5 ON FJSX5.SXDM=SHANGPIN.FJSX5 
                                 INNER JOIN dbo.FJSX6 ON FJSX6.SXDM=SHANGPIN.FJSX6 
                                 LEFT JOIN dbo.GongHuoShang ON GongHuoShang.GHSDM=SHANGPIN.vDefine5
                            </from>
                            <where defaultForAll='false' defaultCp='equal' defaultIgnoreEmpty='true' >
                                    <field name='SHANGPIN.fjsx1' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx2' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx3' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx4' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx5' cp='equal'></field>
                                    <field name='SHANGPIN.fjsx6' cp='equal'></field>
                                    <field name='SHANGPIN.vDefine5' cp='equal'></field>
                                    <field name='SHANGPIN.dtDefine2' cp='daterange'></field>
                                    <field name='SHANGPIN.SPMC' cp='like' ></field>
                            </where>
                        </settings>";
            request.LoadSettingXmlString(settingXml);
            // pq is replaced at this point, so the permission filters added earlier survive only
            // inside the subsql string.
            pq = request.ToParamQuery();

            SizeService sizeServ = new SizeService();
            // maxCol sets how many Col_ columns are generated, both in the select list and in the
            // summary.
            int maxCol = sizeServ.GetMaxCol();

            string wzColsStr = sizeServ.GenSql(maxCol, "A", "SL", "Col_");
            // The match includes the leading comma, so whatever GenSql returns takes the place of
            // that comma as well.
            pq.GetData().Select = pq.GetData().Select.Replace(",WZCOL",wzColsStr);
            pq.GetData().From = pq.GetData().From.Replace("TempTable", subsql);

            // Grouping is by warehouse, goods and first spec. The second spec is not in the list,
            // so its rows are folded into each group.
            pq.GroupBy("A.CKDM,A.CKMC,SHANGPIN.SPDM,SHANGPIN.SPMC,SHANGPIN.ZJF,GUIGe1.GGDM,GUIGe1.GGMC,FJSX1.SXMC,FJSX2.SXMC,FJSX3.SXMC,FJSX4.SXMC,FJSX5.SXMC,FJSX6.SXMC,GongHuoShang.GHSMC,SHANGPIN.dtDefine2");
            //有库存条件
            if (!ValidateHelper.IsNull(request["zerokcflag"]) && request["zerokcflag"] == "1")
            {
                // With zerokcflag "1" only groups whose summed quantity is above zero are kept, so
                // zero and negative stock drop out.
                pq.Having("SUM(A.SL) > 0");
            }
            //组合合计SQL
            string summarySql = "isnull(sum(SL),0) as SL" + sizeServ.GenSumSql(maxCol, "Col_");
            // The summary sums SL, reporting 0 when nothing matches, and adds one sum for each
            // generated size column.
            pq.Summary(summarySql);

            SPKCHZTJService service = new SPKCHZTJService();
            // Paging is done in the service, so only the current page's rows receive the per-row
            // lookups below.
            dynamic pager = service.GetDynamicListWithPaging(pq);

            //往来量数
            foreach (dynamic item in pager.rows)
            {
                ShangPinService shangpingService = new ShangPinService();
                //添加图片地址属性
                item.PIC = shangpingService.GetGoodsPicFromMulImages(item.SPDM);
                // Each row makes two further service calls, one for the picture and one for the
                // cumulative figure keyed by goods, warehouse and first spec, so the cost grows
                // with page size.
                item.LJJHS = service.GetLJFHS(request, item.SPDM, item.CKDM, item.GG1DM);
            }

            return GenRet.Success("商品汇总扩展统计", pager);
        }

        public object GetWLZForSJKH(RequestWrapper request)
        {
            // This and the next two methods reuse the same per-customer argument check.
            Tuple<bool, string> re = CheckArgumentForGetWLZForKH(request);
            if (re.Item1 == false)
            {
                return GenRet.Error(re.Item2);
            }
            var r = new KHYSWLLSZService().GetWLZForSJKH(request);
            return GenRet.Success("按上级往来账", r);
        }

        //通过上次客户查下级客户
        public object GetWLZBySJKHDM(RequestWrapper request)
        {
            Tuple<bool, string> re = CheckArgumentForGetWLZForKH(request);
            if (re.Item1 == false)
            {
                return GenRet.Error(re.Item2);
            }
            var r = new KHYSWLLSZService().GetWLZBySJKHDM(request);
            return GenRet.Success("通过上次客户查下级客户", r);
        }



        public object GetWLZForKH(RequestWrapper request)
        {
            Tuple<bool, string> re = CheckArgumentForGetWLZForKH(request);
            if (re.Item1 == false)
            {
                return GenRet.Error(re.Item2);
            }
            var r = new KHYSWLLSZService().GetWLZ(request);
            return GenRet.Success("按客户往来账", r);
        }

        public object GetWLZMXForKH(RequestWrapper request)
        {
            // The detail listing has its own argument check, separate from the one used by the
            // summary methods.
            Tuple<bool, string> re = CheckArgumentForGetWLZMXForKH(request);
            if (re.Item1 == false)
            {
                return GenRet.Error(re.Item2);
            }
            var r = new KHYSWLLSZService().GetWLZMX(request);
            return GenRet.Success("客户往来账流水", r);
        }
    }
}
