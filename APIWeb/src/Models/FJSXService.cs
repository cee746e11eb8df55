/*
 * Service over plain ModelBase records; it adds nothing to ServiceBase.
 */
using Bralalia.Core;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    public class FJSXService : Bralalia.Core.ServiceBase<ModelBase>
    {
     
    }
}
