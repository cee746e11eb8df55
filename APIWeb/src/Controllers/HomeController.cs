/*
 * Serves MVC view pages and a JSON database connection check. Index hands the ZHttp host and port
 * to its view through ViewBag, and TestConnect runs three ExecuteSql checks in turn.
 */
using System;
using System.Web;
using System.Web.Mvc;
using Bralalia.Core;
using Bralalia.Utils;

namespace API.Web.Controllers
{
    public class HomeController : Controller
    {
        public ActionResult Index()
        {
            ViewBag.IP = ZHttp.Host;
            ViewBag.Port = ZHttp.Port;
            return View();
        }

        public ActionResult ViewPage1()
        {
            return View();
        }
        public ActionResult ApiTest()
        {
            return View();
        }

        //shopversion
        public ActionResult ShopApi()
        {
            return View();
        }

        //测试sql连接
        public ActionResult TestConnect()
        {
            // The checks run in a fixed order (system, account set, business) and stop at the
            // first false, so the error message names only the first failing configuration.
            var f = ExecuteSql.TestSys();
            if (!f)
            {
                return Json(new { flag = "error", msg = "系统库配置错误", data = "" }, JsonRequestBehavior.AllowGet);
            }

            f = ExecuteSql.TestAccinformation();
            if (!f)
            {
                return Json(new { flag = "error", msg = "账套配置错误", data = "" }, JsonRequestBehavior.AllowGet);
            }

            f = ExecuteSql.TestBus();
            if (!f)
            {
                return Json(new { flag = "error", msg = "业务库配置错误", data = "" }, JsonRequestBehavior.AllowGet);
            }

            // Reached only when all three checks pass; AllowGet lets a plain GET request read the
            // JSON.
            return Json(new { flag = "success", msg = "连接成功", data = "" }, JsonRequestBehavior.AllowGet);

        }

    }
}
