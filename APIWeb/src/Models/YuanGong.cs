/*
 * ModelBase subclass holding two string properties, YGDM and YGMC.
 */
using Bralalia.Core;

namespace API.Web.Models
{
    public class YuanGong : ModelBase
    {
        public string YGDM { get; set; }
        public string YGMC { get; set; }
    }
}
