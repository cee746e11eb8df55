/*
 * Model of two strings and a non-nullable int XTMR defaulting to 0, with no [PrimaryKey] property.
 */
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    public class RKLX : ModelBase
    {
        public string LXDM { get; set; }
        public string LXMC { get; set; }
        public int XTMR { get; set; }
    }
}
