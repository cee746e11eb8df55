/*
 * Serves four report endpoints. Each one builds a service, passes the request through unchanged
 * and wraps the result with GenRet.Success. Only the sluggish-sales endpoint changes the returned
 * rows before sending them.
 */
using System.Net.Http;
using System.Web.Http;
using Bralalia.Core;
using Bralalia.Data;
using Bralalia.Utils;
using API.Web.Models;
using System.Web;
using Newtonsoft.Json;

namespace API.Web.Controllers
{
    public partial class ReportApiController : ApiController
    {
        public object GetSluggishSales(RequestWrapper request)
        {
            var data = new ReportService().GetSluggishSales(request);
            foreach (var i in data.rows)
            {
                // A new ShangPinService is created for each row inside the loop.
                var ShangPinService = new ShangPinService();
                i.PIC = ShangPinService.GetGoodsPicFromMulImages(i.spdm);
                // The second picture lookup runs only when the first returns an empty PIC. Rows
                // that already have a picture keep PICDATA unset.
                if (i.PIC.Length == 0) i.PICDATA = ShangPinService.GetGoodsPicFrom3000(i.spdm);
            }
            return GenRet.Success("批发畅滞销统计列表", data);
        }

        public object GetKHSL(RequestWrapper request)
        {
            var data = new ReportService().GetKHSL(request);

            return GenRet.Success("客户数量", data);
        }

        public object GetKCSL(RequestWrapper request)
        {
            var data = new ReportService().GetKCSL(request);

            return GenRet.Success("客户数量", data);
        }

        public object GetKHDZFX(RequestWrapper request)
        {
            // This endpoint uses KHYSWLLSZService instead of ReportService.
            var data = new KHYSWLLSZService().GetKHDZFX(request);

            return GenRet.Success("客户对账分析", data);
        }

    }
}
