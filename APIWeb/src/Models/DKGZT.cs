/*
 * Maps a header record, keyed by DJBH through the [PrimaryKey] attribute, onto ModelBase as plain
 * auto-properties with no logic of its own.
 */
using Bralalia.Core;
using System;

namespace API.Web.Models
{
    public class DKGZT : ModelBase
    {
        // BASE
        [PrimaryKey]
        public string DJBH { get; set; }
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        public string DM1 { get; set; }
        public string DM2 { get; set; }
        public string DM3 { get; set; }
        public string BYZD1 { get; set; }
        public string YGDM { get; set; }
        public string DM4 { get; set; }
        public string SFKFS { get; set; }
        public string BYZD5 { get; set; }
        /// <summary>
        /// The quantity and amount fields are nullable, so a database NULL can stay null instead of
        /// becoming 0.
        /// </summary>
        public decimal? SL { get; set; }
        public decimal? JE { get; set; }
        /// <summary>
        /// BYZD12 is the one non-nullable decimal, so it always holds a value and is 0 when never
        /// set.
        /// </summary>
        public decimal BYZD12 { get; set; }
        public string LLR { get; set; }
        public string LL { get; set; }
        public decimal? JYJE { get; set; }
        public decimal? SCQKJE { get; set; }
        public decimal? FHJE { get; set; }
        public decimal? THJE { get; set; }
        public decimal? BYZD20 { get; set; }
        public decimal? FYJE { get; set; }
        public decimal? HXJE { get; set; }
        public decimal? YSJE { get; set; }
        public decimal? YKJE { get; set; }

        public string OutTradeID { get; set; }

        public string ZDR { get; set; }
        /// <summary>
        /// The dates other than RQ are nullable and may be left empty, while RQ always has a value.
        /// </summary>
        public DateTime? RQ_4 { get; set; }
        public string BYZD4 { get; set; }
        public DateTime? RQ_3 { get; set; }
        public string YS { get; set; }
        public DateTime? YSRQ { get; set; }
        public string YSR { get; set; }
        public string BZ { get; set; }
        public string SKBZ { get; set; }
    }
}
