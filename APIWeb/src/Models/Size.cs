/*
 * Row model keyed by the string GGDM, with a name and two integer GGWZ values.
 */
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    public class Size : ModelBase
    {
        [PrimaryKey]
        public string GGDM { get; set; }
        public string GGMC { get; set; }
        public int GGWZ1 { get; set; }
        public int GGWZ2 { get; set; }
    }
}
