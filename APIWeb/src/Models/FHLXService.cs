/*
 * Service for FHLX shipping-type rows; it adds nothing to ServiceBase.
 */
using Bralalia.Core;
using Newtonsoft.Json.Linq;

namespace API.Web.Models
{
    public class FHLXService : Bralalia.Core.ServiceBase<FHLX>
    {
     
    }
}
