/*
 * Plain ModelBase subclass carrying three string properties: TMID, STATE and BYZD1.
 */
using Bralalia.Core;

namespace API.Web.Models
{
    /// <summary>
    /// 条码维护Model
    /// </summary>
    public class TMModel : ModelBase
    {
        public string TMID { get; set; }
        public string STATE { get; set; }
        public string BYZD1 { get; set; }
    }
}
