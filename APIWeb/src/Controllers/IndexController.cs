/*
 * Index renders its default view and passes it no data.
 */
using System;
using System.Web;
using System.Web.Mvc;

namespace API.Web.Controllers
{
    public class IndexController : Controller
    {
        public ActionResult Index()
        {
            return View();
        }

    }
}
