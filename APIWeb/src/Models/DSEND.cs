/*
 * Maps the DSEND header, keyed by DJBH, which DSENDService edits together with its DSENDMX lines.
 */
using Bralalia.Core;
using System;

namespace API.Web.Models
{
    public class DSEND : ModelBase
    {
        // BASE
        [PrimaryKey]
        public string DJBH { get; set; }
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        public string DM3 { get; set; }
        public string DM1 { get; set; }
        public string BYZD7 { get; set; }
        public string DM3_1 { get; set; }
        /// <summary>
        /// DSENDService reads DM2 as the warehouse code (CKDM) when it looks up stock for the
        /// lines.
        /// </summary>
        public string DM2 { get; set; }
        public string BYZD1 { get; set; }
        public string BYZD5 { get; set; }
        /// <summary>
        /// Unlike the nullable amounts, BYZD12 defaults to 0.
        /// </summary>
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string DM4 { get; set; }
        public decimal? SL { get; set; }
        public decimal? JE { get; set; }
        public decimal? BZJE { get; set; }
        public decimal? SCQK { get; set; }

        public DateTime? YXRQ { get; set; }

        public string LL { get; set; }
        public string FPLX { get; set; }
        public string BYZD6 { get; set; }
        /// <summary>
        /// EditPrint adds the printed count to BYZD9.
        /// </summary>
        public decimal? BYZD9 { get; set; }

        /// <summary>
        /// YS becomes '1' when a bill is audited, and VerifyStatus refuses edits while it is '1',
        /// treating NULL as '0'.
        /// </summary>
        public string YS { get; set; }
        public DateTime? YSRQ { get; set; }
        public string YSR { get; set; }
        public string ZDR { get; set; }
        public DateTime? RQ_4 { get; set; }
        public string BYZD4 { get; set; }
        public DateTime? RQ_3 { get; set; }
        public string BZ { get; set; }
    }
}
