/*
 * Routes a bill-detail query to a handler chosen by the request's table code, passing the whole
 * request through unchanged. GetBillInfo checks the code against fixed values in order and returns
 * the first matching handler's result. Several codes share one handler, and an unknown code yields
 * null.
 */
using Bralalia.Core;
using Bralalia.Utils;
using System;
using System.Web;
using System.Web.Http;

namespace API.Web.Controllers
{
    public partial class BillShareApiController : ApiController
    {
        /// <summary>
        /// 根据条件查询订单详细信息
        /// </summary>
        public object GetBillInfo(RequestWrapper request)
        {
            // The table code alone picks the handler. Each comparison below is ordinal and
            // case-sensitive, so "DKGZT" matches nothing.
            string tb = request["table"];
            int billtype = GConvert.To<int>(request["billtype"], 0);
            if (tb.Equals("dkgzt"))//贷款跟踪单
            {
                return GetBillInfoForDKGZT(request);
            }
            else if (tb.Equals("pfxhd"))//派发许可证
            {
                return GetBillInfoForPFXHD(request);
            }
            else if (tb.Equals("pfthd"))//派发退货单
            {
                return GetBillInfoForPFTHD(request);
            }
            else if (tb.Equals("fsend") || tb.Equals("ftsnd"))//派发通知单
            {
                return GetBillInfoForPFTZD(request);
            }
            else if (tb.Equals("pfjrd") || tb.Equals("ftsqd"))//派发订单
            {
                return GetBillInfoForPFDD(request);
            }
            else if (tb.Equals("spjhd"))//收配进货单
            {
                return GetBillInfoForSPJHD(request);
            }
            else if (tb.Equals("spthd"))//收配退货单
            {
                return GetBillInfoForSPTHD(request);
            }
            else if (tb.Equals("jsend") || tb.Equals("jtsnd"))//加盟通知单
            {
                return GetBillInfoForJHTZD(request);
            }
            else if (tb.Equals("jorder") || tb.Equals("jtsqd"))//加盟订单
            {
                return GetBillInfoForJHDD(request);
            }
            else if (tb.Equals("qddbd") || tb.Equals("qdthd"))//区店调拨单
            {
                return GetBillInfoForQDDBD(request);
            }
            else if (tb.Equals("dsend") || tb.Equals("dtsnd"))//区店通知单
            {
                return GetBillInfoForQDTZD(request);
            }
            else if (tb.Equals("dbjrd") || tb.Equals("dtsqd"))//区店订单
            {
                return GetBillInfoForQDDD(request);
            }
            else if (tb.Equals("sdphd"))//收店配货单
            {
                return GetBillInfoForSDPHD(request);
            }
            else if (tb.Equals("sdthd"))//收店退货单
            {
                return GetBillInfoForSDTHD(request);
            }
            else if (tb.Equals("psend") || tb.Equals("ptsnd"))//配送通知单
            {
                return GetBillInfoForPFTZD(request);
            }
            else if (tb.Equals("phjrd") || tb.Equals("ptsqd"))//配送订单
            {
                return GetBillInfoForPFDD(request);
            }
            else if (tb.Equals("spycd") || tb.Equals("ysend")||tb.Equals("ycjrd"))//收配移仓单
            {
                return GetBillInfoForSPYCD(request);
            }
            // Reached only when the code matches none of the listed values, so the caller gets
            // null instead of an error.
            return null;
        }
    }
}
