/*
 * Specializes ServiceBase for RKLX without adding members; behaviour comes from the base.
 */
using System.Web;

using Bralalia.Core;

namespace API.Web.Models
{
    public class RKLXService : ServiceBase<RKLX>
    { }
}
