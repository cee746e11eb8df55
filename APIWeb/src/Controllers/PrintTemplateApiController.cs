/*
 * Takes an edit request through Web API and passes it unchanged to a newly created template
 * service.
 */
using System.Net.Http;
using System.Web.Http;
using API.Web.Models;
using API.Web.Services;
using Bralalia.Core;
using Newtonsoft.Json;

namespace API.Web.Controllers
{
    public class PrintTemplateApiController : ApiController
    {
        /// <summary>
        /// The request is dynamic, so its shape is not checked before it reaches the service.
        /// </summary>
        public object Edit(dynamic request)
        {
            var _Service = new PFTemplateService();
            return _Service.Edit(request);          
        }
    }
}
