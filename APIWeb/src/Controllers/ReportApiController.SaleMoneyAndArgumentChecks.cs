/*
 * Adds up a date-based sales total from two report services, and checks the query arguments that
 * report requests need. GetSaleMoneyByDate asks each service in turn for its total, using the same
 * request and date type, and sums whatever Money values come back. Each CheckArgumentFor method
 * reads named values from the RequestWrapper and tests them in a fixed order. It returns (false,
 * message) for the first value that is null or empty, and (true, empty string) when every required
 * value is present. The methods keep nothing between calls, so they can be called in any order.
 */
using System;
using System.Net.Http;
using System.Web.Http;

using API.Web.Models;
using Bralalia.Core;
using Bralalia.Utils;

namespace API.Web.Controllers
{
    ///<summary>
    ///ReportApi控制器格式
    ///</summary>
    /// <参数>方法名,开始时间,结束时间</参数>    
    public partial class ReportApiController : ApiController
    {

        ///<summary>
        ///查询按日期显示总销售金额
        ///</summary>
        /// <参数>请求参数，日期类型</参数>
        /// <返回值>总销售金额</返回值> 
        private object GetSaleMoneyByDate(RequestWrapper request, int dateType)
        {
            #region 参数赋值

            // Starts at zero, so a service that returns null adds nothing; when both services
            // return null the method returns 0.
            decimal totalSales;
            totalSales = 0;

            #endregion

            #region 电科按日期显示总销售金额

            // The result is dynamic, so Money is looked up at run time; a non-null result without
            // a Money member throws instead of adding zero.
            dynamic resultTotalSales = new DKGZTService().GetTotalByDate(request, dateType);
            if (resultTotalSales != null)
            {
                totalSales += GConvert.ToDecimal(resultTotalSales.Money);
            }
            #endregion

            #region 微拍堂按日期显示总销售金额

            dynamic resultWPPSales = new WPPHDService().GetTotalByDate(request, dateType);
            if (resultWPPSales != null)
            {
                // Example: if the first service gives Money 120.50 and this one gives 30, the
                // total is 150.50; if this call returns null the total stays 120.50.
                totalSales += GConvert.ToDecimal(resultWPPSales.Money);
            }

            #endregion

            return GConvert.ToDecimal(totalSales);
        }        
        #region 库存情况统计表(打印)
        #region 参数验证
        //检查进销存信息参数，返回Item1为Success的bool，Item2为Message的string
        private Tuple<bool, string> CheckArgumentForGetJXCLSForDJ(RequestWrapper request)
        {
            var ckdm = request["ckdm"];
            var rqlx = request["rqlx"];
            // The checks run in order, so when both ckdm and rqlx are empty only the ckdm message
            // comes back; callers branch on Item1 and show Item2.
            if (string.IsNullOrEmpty(ckdm)) return Tuple.Create(false, "对不起,缺少参数ckdm");
            if (string.IsNullOrEmpty(rqlx)) return Tuple.Create(false, "对不起,缺少参数rqlx");
            return Tuple.Create(true, "");
        }
        #endregion

        #endregion   
        #region 進銷存統計表

        #region 参数验证
        //检查获取供货商往来账参数，返回Item1为Success的bool，Item2为Message的string
        private Tuple<bool, string> CheckArgumentForGetWLZForGHS(RequestWrapper request)
        {
            var usercode = request["usercode"];
            var allchannels = request["allchannels"];
            var allareas = request["allareas"];
            var allvendors = request["allvendors"];
            // usercode is read but not required; only these three values are tested, allchannels
            // first, then allareas, then allvendors.
            if (string.IsNullOrEmpty(allchannels)) return Tuple.Create(false, "对不起,缺少参数allchannels");
            if (string.IsNullOrEmpty(allareas)) return Tuple.Create(false, "对不起,缺少参数allareas");
            if (string.IsNullOrEmpty(allvendors)) return Tuple.Create(false, "对不起,缺少参数allvendors");
            return Tuple.Create(true, "");
        }
        #endregion

        #endregion
        #region 商品库存汇总统计表

        #region 参数验证
        //检查商品库存汇总统计表参数，返回Item1为Success的bool，Item2为Message的string
        private Tuple<bool, string> CheckArgumentForGetSPKCHZTJ(RequestWrapper request)
        {
            var qddm = request["qddm"];
            var usercode = request["usercode"];
            var allchannels = request["allchannels"];
            var stocksbrowseanalyse = request["stocksbrowseanalyse"];
            // Four values are required, tested in the order qddm, usercode, allchannels,
            // stocksbrowseanalyse; a request missing both usercode and stocksbrowseanalyse gets
            // the usercode message.
            if (string.IsNullOrEmpty(qddm)) return Tuple.Create(false, "对不起,缺少参数qddm");
            if (string.IsNullOrEmpty(usercode)) return Tuple.Create(false, "对不起,缺少参数usercode");
            if (string.IsNullOrEmpty(allchannels)) return Tuple.Create(false, "对不起,缺少参数allchannels");
            if (string.IsNullOrEmpty(stocksbrowseanalyse)) return Tuple.Create(false, "对不起,缺少参数stocksbrowseanalyse");
            return Tuple.Create(true, "");
        }
        //检查经营汇总参数，返回Item1为Success的bool，Item2为Message的string
        private Tuple<bool, string> CheckArgumentForGetSummaryOfOperations(RequestWrapper request)
        {
            var qddm = request["qddm"];
            var dm2 = request["dm2"];
            if (string.IsNullOrEmpty(qddm)) return Tuple.Create(false, "对不起,缺少参数qddm");
            // dm2 is tested only once qddm is present, so an empty qddm hides a missing dm2.
            if (string.IsNullOrEmpty(dm2)) return Tuple.Create(false, "对不起,缺少参数dm2");
            return Tuple.Create(true, "");
        }
        #endregion

        #endregion

        #region 客户往来统计表

        #region 参数验证
        //检查获取往来账参数，返回Item1为Success的bool，Item2为Message的string
        private Tuple<bool, string> CheckArgumentForGetWLZForKH(RequestWrapper request)
        {
            var qddm = request["qddm"];
            var usercode = request["usercode"];
            var allareas = request["allareas"];
            var allcustomers = request["allcustomers"];
            // Only qddm is required here; usercode, allareas and allcustomers may be empty without
            // failing the check.
            if (string.IsNullOrEmpty(qddm)) return Tuple.Create(false, "对不起,缺少参数qddm");
            return Tuple.Create(true, "");
        }
        //检查获取客户往来账参数，返回Item1为Success的bool，Item2为Message的string
        private Tuple<bool, string> CheckArgumentForGetWLZMXForKH(RequestWrapper request)
        {
            var qddm = request["qddm"];
            var khdm = request["khdm"];
            if (string.IsNullOrEmpty(qddm)) return Tuple.Create(false, "对不起,缺少参数qddm");
            // khdm identifies the single customer whose detail is asked for; it is reported
            // missing only after qddm passes.
            if (string.IsNullOrEmpty(khdm)) return Tuple.Create(false, "对不起,缺少参数khdm");
            return Tuple.Create(true, "");
        }
        #endregion

        #endregion
        #region 门店零售统计表

        #region 参数验证
        //检查门店汇总数据，返回Item1为Success的bool，Item2为Message的string
        private Tuple<bool, string> CheckArgumentForGetOfStoreData(RequestWrapper request)
        {
            var qddm = request["qddm"];
            var allchannels = request["allchannels"];
            if (string.IsNullOrEmpty(qddm)) return Tuple.Create(false, "对不起,缺少参数qddm");
            // A request with qddm present but allchannels empty fails with the allchannels
            // message.
            if (string.IsNullOrEmpty(allchannels)) return Tuple.Create(false, "对不起,缺少参数allchannels");
            return Tuple.Create(true, "");
        }
        //检查获取某日的门店统计数据，返回Item1为Success的bool，Item2为Message的string
        private Tuple<bool, string> CheckArgumentForGetLSDataByStore(RequestWrapper request)
        {
            var rq = request["rq"];
            var qddm = request["qddm"];
            // rq is checked before qddm, so a request missing both reports rq.
            if (string.IsNullOrEmpty(rq)) return Tuple.Create(false, "对不起,缺少参数rq");
            if (string.IsNullOrEmpty(qddm)) return Tuple.Create(false, "对不起,缺少参数qddm");
            return Tuple.Create(true, "");
        }

        #endregion

        #endregion
    }
}
