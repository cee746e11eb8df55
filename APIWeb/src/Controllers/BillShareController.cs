/*
 * Serves the BillShare index page by returning its default view.
 */
using System.Web.Mvc;

namespace API.Web.Controllers {
    public class BillShareController : Controller {
        // GET: /BillShare/

        public ActionResult Index() {
            return View();
        }

    }
}
