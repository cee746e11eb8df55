/*
 * Exposes three report endpoints that each build a new service, hand it the whole request, and
 * wrap its dynamic result in a success envelope with a caption. Only the first validates arguments
 * beforehand.
 */
using Bralalia.Core;
using System;
using System.Net.Http;
using System.Web.Http;
using API.Web.Models;

namespace API.Web.Controllers
{
    public partial class ReportApiController : ApiController
    {
        public object GetWLZForGHS(RequestWrapper request)
        {
            Tuple<bool, string> tuple = this.CheckArgumentForGetWLZForGHS(request);
            // A failed check returns an error envelope with the check's message, and no service
            // call is made.
            if (tuple.Item1 == false)
            {
                return GenRet.Error(tuple.Item2, "");
            }

            GHSWLZService reportS = new GHSWLZService();
            dynamic result = reportS.GetWLZ(request);

            return GenRet.Success("厂商往来账", result);
        }

        /// <summary>
        /// Passes the request straight to the service, with no argument check.
        /// </summary>
        public object GetWLZMXForGHS(RequestWrapper request)
        {
            GHSWLZService reportS = new GHSWLZService();
            dynamic result = reportS.GetWLZMX(request);
            return GenRet.Success("厂商对账单流水", result);
        }

        public object GetSKLSZ(RequestWrapper request)
        {
            SKLSZService reportS = new SKLSZService();
            dynamic result = reportS.GetSKLSZ(request);
            return GenRet.Success("资金流水账", result);
        }

    }
}
