/*
 * Builds a business summary report as a dynamic object and returns it in a success wrapper, or an
 * error wrapper if the request fails argument checks. After validation it fills customer and
 * supplier debt totals, sale money for period codes 0 to 3, a per-account income total with a text
 * breakdown, and quantity and money totals from three services queried with code 99.
 */
using System.Dynamic;
using System.Net.Http;
using System.Web.Http;
using Bralalia.Core;
using API.Web.Models;
using Bralalia.Utils;

namespace API.Web.Controllers
{
    public partial class ReportApiController : ApiController
    {
        public object GetSummaryOfOperations(RequestWrapper request)
        {
            var checkArgument = CheckArgumentForGetSummaryOfOperations(request);
            // Item1 is the pass flag and Item2 the message, so a failed check returns before any
            // service is queried.
            if (!checkArgument.Item1)
                return GenRet.Error(checkArgument.Item2, "");
            // Every field gets a default first, so the result keeps the same shape when a service
            // returns null.
            dynamic ret = new ExpandoObject();
            ret.TotalStockMoney = 0.0;
            var ysyf = new YSYFService();
            ret.TotalCustomerDebt = ysyf.GetTotalDebtMoneyOfCustomer();
            ret.TotalSupplierDebt = ysyf.GetTotalDebtMoneyOfVendors();
            ret.TodaySaleMoney = GetSaleMoneyByDate(request, 0);
            ret.YesterdaySaleMoney = GetSaleMoneyByDate(request, 1);
            ret.SevenDaysMoney = GetSaleMoneyByDate(request, 2);
            ret.OneMonthMoney = GetSaleMoneyByDate(request, 3);
            // Starts as int 0; adding a decimal through dynamic makes it decimal. For example,
            // rows A with JE 100 and B with JE 50.5 give 150.5 and "A:100, B:50.5".
            ret.SaleTotalIncome = 0;
            ret.SaleTotalIncomeDescribe = "";
            dynamic xhsks = new XHSKDService().GetSummaryByZHDM(request);
            if (xhsks != null) {
                foreach(var row in xhsks) {
                    ret.SaleTotalIncome += GConvert.ToDecimal(row.JE);
                    // Adds the separator only before the second and later entries, so there is no
                    // leading comma.
                    if(!string.IsNullOrEmpty(ret.SaleTotalIncomeDescribe)) {
                        ret.SaleTotalIncomeDescribe += ", ";
                    }
                    ret.SaleTotalIncomeDescribe += string.Format("{0}:{1}", row.ZHMC, GConvert.ToDecimal(row.JE));
                }
            }
            ret.PFXHDOfCount = 0;
            ret.PFXHDOfQuantity = 0;
            ret.PFXHDOfMoney = 0.0;
            dynamic dkzfxhd = new DKGZTService().GetTotalByDate(request, 99);
            // Defaults are overwritten only when a total exists, and a null Quantity falls back to
            // 0.
            if (dkzfxhd != null) {
                ret.PFXHDOfQuantity = dkzfxhd.Quantity ?? 0;
                ret.PFXHDOfMoney = GConvert.ToDecimal(dkzfxhd.Money);
            }
            ret.SDPHDOfCount = 0;
            ret.SDPHDOfQuantity = 0;
            ret.SDPHDOfMoney = 0;
            dynamic wppfxhd = new WPPHDService().GetTotalByDate(request, 99);
            if (wppfxhd != null) {
                ret.SDPHDOfQuantity = wppfxhd.Quantity ?? 0;
                ret.SDPHDOfMoney = GConvert.ToDecimal(wppfxhd.Money);
            }
            ret.RetailOfQuantity = 0;
            ret.RetailOfMoney = 0;
            dynamic lsxhd = new LSXHFXService().GetTotalByDate(request, 99);
            if (lsxhd != null)
            {
                ret.RetailOfQuantity = lsxhd.Quantity ?? 0;
                ret.RetailOfMoney = GConvert.ToDecimal(lsxhd.Money);
            }
            return GenRet.Success("经营概况", ret);
        }
    }
}
