/*
 * Exposes only what ServiceBase<DDLX> provides, adding no own members.
 */
namespace API.Web.Models
{
    using Bralalia.Core;
    using Bralalia.Data;

    public class DDLXService : ServiceBase<DDLX>
    {

    }
}
