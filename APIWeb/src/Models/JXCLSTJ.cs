/*
 * Plain data row with a row number, text fields and nullable decimal amounts and quantities,
 * deriving from ModelBase with no logic of its own.
 */
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    public class JXCLSTJ : ModelBase
    {
        public int RowNo { get; set; }
        public string RQ { get; set; }
        public string DJBH { get; set; }
        public string DJXZ { get; set; }
        public string DJMC { get; set; }
        public string DXDM { get; set; }
        public string DXMC { get; set; }
        public string BZ { get; set; }
        /// <summary>
        /// Nullable decimals let a missing value stay null instead of reading as zero.
        /// </summary>
        public decimal? SL1 { get; set; }
        public decimal? SL2 { get; set; }
        public decimal? JE1 { get; set; }
        public decimal? JE2 { get; set; }
        public decimal? SL { get; set; }
        public decimal? JE { get; set; }
        public decimal? BZJE { get; set; }
    }
}
