/*
 * Serves TestController's Index action, which renders its default view with no model passed.
 */
using Bralalia.Core;
using System;
using System.Web;
using System.Web.Mvc;
using System.Data.SqlClient;

namespace API.Web.Controllers
{
    public class TestController : Controller
    {
        public ActionResult Index()
        {
            var conn = new SqlConnection();
           
            return View();
        }
    }
}
