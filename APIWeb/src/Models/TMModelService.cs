/*
 * Empty ServiceBase subclass typed on TMModel; all of its behaviour is inherited.
 */
using Bralalia.Core;
using Bralalia.Data;

namespace API.Web.Models
{
    public class TMModelService : ServiceBase<TMModel>
    {
    }
}
