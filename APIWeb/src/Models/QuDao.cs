/*
 * Model keyed by the [PrimaryKey] string QDDM, with two more string fields.
 */
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    public class QuDao : ModelBase
    {
        [PrimaryKey]
        public string QDDM { get; set; }
        public string QDMC { get; set; }
        public string DH2 { get; set; }
    }
}
