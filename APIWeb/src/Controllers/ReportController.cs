/*
 * Renders four report pages by copying named query-string parameters into an anonymous model for
 * each action's default view. No data is loaded or checked here, so the views receive the raw
 * parameter values.
 */
using System.Web.Mvc;
using Bralalia.Utils;

namespace API.Web.Controllers
{
    /// <summary>
    /// 报表控制器
    /// </summary>
    public class ReportController : Controller
    {
        /// <summary>
        /// 客户往来账汇总
        /// </summary>
        /// <returns></returns>
        public ActionResult KHWLZLS()
        {
            // Forwards seven parameters, the most of any action here. The view must read these
            // exact property names, such as rq_s and rq_e, because the renamed keys exist only in
            // this object.
            return View(new { tenantcode = ZHttp.GetQueryString("tenantcode"),khdm = ZHttp.GetQueryString("khdm"), khmc = ZHttp.GetQueryString("khmc"), qkje = ZHttp.GetQueryString("qkje"), qddm = ZHttp.GetQueryString("qddm"), rq_s = ZHttp.GetQueryString("rq_s"), rq_e = ZHttp.GetQueryString("rq_e") });
        }
        /// <summary>
        /// 客户往来帐明细
        /// </summary>
        /// <returns></returns>
        public ActionResult KHWLZMX()
        {
            // Uses the tenantcode, khdm and date-range keys from KHWLZLS, without khmc, qkje or
            // qddm.
            return View(new { tenantcode = ZHttp.GetQueryString("tenantcode"), khdm = ZHttp.GetQueryString("khdm"), rq_s = ZHttp.GetQueryString("rq_s"), rq_e = ZHttp.GetQueryString("rq_e") });
        }
        /// <summary>
        /// 分享单据明细
        /// </summary>
        /// <returns></returns>
        public ActionResult BillDetail()
        {
            // The only action keyed by djbh and djlx rather than by khdm and a date range.
            return View(new { tenantcode = ZHttp.GetQueryString("tenantcode"), djbh = ZHttp.GetQueryString("djbh"), djlx = ZHttp.GetQueryString("djlx") });
        }
        /// <summary>
        /// 客户对账
        /// </summary>
        /// <returns></returns>
        public ActionResult KHDZFX()
        {
            // Forwards the parameters of KHWLZLS minus qkje and qddm.
            return View(new { tenantcode = ZHttp.GetQueryString("tenantcode"), khdm = ZHttp.GetQueryString("khdm"), khmc = ZHttp.GetQueryString("khmc"), rq_s = ZHttp.GetQueryString("rq_s"), rq_e = ZHttp.GetQueryString("rq_e") });
        }
    }

}
