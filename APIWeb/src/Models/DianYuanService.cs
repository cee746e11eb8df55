/*
 * Exposes only what ServiceBase<DianYuan> provides, adding no own members.
 */
namespace API.Web.Models
{
    using Bralalia.Core;

    public class DianYuanService : ServiceBase<DianYuan>
    {       
    }
}
