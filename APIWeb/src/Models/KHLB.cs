/*
 * Data model deriving from ModelBase that holds a code and a name as two strings, with no logic.
 */
using System.Web;
using Bralalia.Core;
using Bralalia.Data;

namespace API.Web.Models
{
    public class KHLB : ModelBase
    {
        public string LBDM { get; set; }
        public string LBMC { get; set; }
    }
}
