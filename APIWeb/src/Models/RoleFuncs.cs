using Bralalia.Core;

namespace API.Web.Models
{
    /// <summary>
    /// Role function row of the system database; RoleFuncsService reads SM_RoleFuncs by its own SQL.
    /// </summary>
    public class RoleFuncs : ModelBase
    {
    }
}
