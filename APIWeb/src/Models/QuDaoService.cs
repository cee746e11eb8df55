/*
 * Binds ServiceBase to QuDao and adds nothing, so all behaviour is inherited.
 */
using System.Web;

using Bralalia.Core;

namespace API.Web.Models
{
    public class QuDaoService : ServiceBase<QuDao>
    { }
}
