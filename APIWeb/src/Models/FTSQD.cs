/*
 * Declares the FTSQD record as a ModelBase entity that carries column values only and holds no
 * logic.
 */
using System;
using Bralalia.Core;

namespace API.Web.Models
{
    public class FTSQD: ModelBase
    {
        /// <summary>
        /// DJBH is the only property marked PrimaryKey, so it alone identifies a record.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }
        /// <summary>
        /// RQ here and BYZD12 below are non-nullable, so if left unset they read as
        /// DateTime.MinValue and 0, never null.
        /// </summary>
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        public string DM1 { get; set; }
        public string DM2 { get; set; }
        public string BYZD1 { get; set; }
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string DM4 { get; set; }
        public string BYZD5 { get; set; }
        /// <summary>
        /// From SL onward every numeric and date field is nullable, so an absent value stays null
        /// rather than becoming 0 or MinValue.
        /// </summary>
        public decimal? SL { get; set; }
        public decimal? SL_1 { get; set; }
        public decimal? SL_2 { get; set; }
        public decimal? SL_3 { get; set; }
        public decimal? JE { get; set; }
        public decimal? JE_1 { get; set; }
        public decimal? BZJE { get; set; }
        public DateTime? YXRQ { get; set; }
        public string LL { get; set; }
        public string FPLX { get; set; }
        public decimal? SCQK{ get; set; }
        public decimal? JE_2 { get; set; }
        public decimal? DJB { get; set; }
        public decimal? JE_3 { get; set; }
        public string ZSR { get; set; }
        public string LLR { get; set; }
        public decimal? FYJE { get; set; }
        public decimal? ZRJE { get; set; }
        public decimal? YSJE { get; set; }
        public decimal? SSJE { get; set; }
        /// <summary>
        /// JZ, JS and SP are each followed by an RQ-suffixed date field and an R-suffixed string
        /// field: JZRQ/JZR, JSRQ/JSR and SPRQ/SPR.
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
        public string SKBZ { get; set; }
    }
}
