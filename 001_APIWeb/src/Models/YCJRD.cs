namespace API.Web.Models
{
    using Bralalia.Core;
    using System;

    /// <summary>
    /// 商品移仓申请单 (YCJRD header, YCJRDMX lines), keyed by DJBH, which is generated when the
    /// request is first saved.
    /// </summary>
    public class YCJRD : ModelBase
    {
        [PrimaryKey]
        public string DJBH { get; set; }
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        /// <summary>
        /// DM1 is the warehouse moved out of, DM2 the warehouse moved into.
        /// </summary>
        public string DM1 { get; set; }
        public string DM2 { get; set; }
        public string BYZD1 { get; set; }
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string FPLX { get; set; }
        public string DM4 { get; set; }
        public decimal? SL { get; set; }
        public decimal? SL_1 { get; set; }
        public decimal? SL_2 { get; set; }
        public decimal? SL_3 { get; set; }
        public decimal? JE { get; set; }
        public decimal? BZJE { get; set; }
        /// <summary>
        /// BYZD9 holds the accumulated print count added by EditPrint.
        /// </summary>
        public decimal? BYZD9 { get; set; }
        /// <summary>
        /// JZ is stored as text; "1" means approved, which blocks further edits.
        /// </summary>
        public string JZ { get; set; }
        public DateTime? JZRQ { get; set; }
        public string JZR { get; set; }
        public string JS { get; set; }
        public DateTime? JSRQ { get; set; }
        public string JSR { get; set; }
        public string SP { get; set; }
        public DateTime? SPRQ { get; set; }
        public string SPR { get; set; }
        public string ZDR { get; set; }
        public DateTime? RQ_4 { get; set; }
        public string BYZD4 { get; set; }
        public DateTime? RQ_3 { get; set; }
        public string BZ { get; set; }
    }
}
