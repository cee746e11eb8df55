/*
 * Empty specialization of ServiceBase for QuYu; every member is inherited.
 */
using System.Web;

using Bralalia.Core;

namespace API.Web.Models
{
    public class QuYuService : ServiceBase<QuYu>
    { }
}
