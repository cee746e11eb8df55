/*
 * Empty service typed to KHLB, so all of its behaviour comes from ServiceBase.
 */
using Bralalia.Core;
namespace API.Web.Models
{
    public class KHLBService : ServiceBase<KHLB>
    {
    }
}
