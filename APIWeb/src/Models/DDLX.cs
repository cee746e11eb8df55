namespace API.Web.Models
{
    using Bralalia.Core;

    /// <summary>
    /// Order type record keyed by DDDM; XTMR and BYZD4 are the only non-string or nullable numeric
    /// distinctions.
    /// </summary>
    public class DDLX : ModelBase
    {
        /// <summary>
        /// DDDM
        /// </summary>
        [PrimaryKey]
        public string DDDM { get; set; }
        /// <summary>
        /// DDMC
        /// </summary>		
        public string DDMC { get; set; }
        /// <summary>
        /// XTMR
        /// </summary>		
        public string XTMR { get; set; }
        /// <summary>
        /// XZDM
        /// </summary>		
        public string XZDM { get; set; }
        /// <summary>
        /// BYZD1
        /// </summary>		
        public string BYZD1 { get; set; }
        /// <summary>
        /// BYZD2
        /// </summary>		
        public string BYZD2 { get; set; }
        /// <summary>
        /// BYZD4
        /// </summary>		
        public decimal? BYZD4 { get; set; }
        /// <summary>
        /// BYZD5
        /// </summary>		
        public string BYZD5 { get; set; }
    }
}
