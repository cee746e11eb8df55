/*
 * Passes a dynamic edit payload to UIConfigureService and returns the service's result unchanged.
 */
using Bralalia.Core;
using System.Net.Http;
using System.Web.Http;
using API.Web.Models;

namespace API.Web.Controllers
{
    public class UIConfigureApiController : ApiController
    {
        public dynamic Edit(dynamic request)
        {
            UIConfigureService service = new UIConfigureService();
            dynamic result = service.Edit(request);
            return result;
        }
    }
}
