/*
 * Holds one record as public get/set properties on a ModelBase subclass, with DJBH marked as the
 * key; the class has no logic of its own.
 */
using Bralalia.Core;
using System;
using System.Web;

namespace API.Web.Models
{
    public class PSEND : ModelBase
    {
        /// <summary>
        /// The PrimaryKey attribute marks DJBH as the record's key; as a string it is null until
        /// assigned.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }
        public string YDJH { get; set; }
        /// <summary>
        /// RQ and BYZD12 are non-nullable, so an unset record reads DateTime.MinValue and 0 rather
        /// than null.
        /// </summary>
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        public string DM1 { get; set; }
        public string DM2 { get; set; }
        public string DM4 { get; set; }
        public string BYZD1 { get; set; }
        public string BYZD5 { get; set; }
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string LXDJ { get; set; }
        /// <summary>
        /// SL, JE and BZJE are nullable, so a missing amount stays distinct from zero.
        /// </summary>
        public decimal? SL { get; set; }
        public decimal? JE { get; set; }
        public decimal? BZJE { get; set; }
        /// <summary>
        /// YS, JZ, JS and SP each start a string, nullable date, string triple.
        /// </summary>
        public string YS { get; set; }
        public DateTime? YSRQ { get; set; }
        public string YSR { get; set; }
        public string JZ { get; set; }
        public DateTime? JZRQ { get; set; }
        public string JZR { get; set; }
        public string JS { get; set; }
        public DateTime? JSRQ { get; set; }
        public string JSR { get; set; }
        public string SP { get; set; }
        public DateTime? SPRQ { get; set; }
        public string SPR { get; set; }
        public string LL { get; set; }
        /// <summary>
        /// JE_2 and JE_3 are nullable like JE.
        /// </summary>
        public decimal? JE_2 { get; set; }
        public decimal? JE_3 { get; set; }
        public string FPLX { get; set; }
        public string ZDR { get; set; }
        public DateTime? RQ_4 { get; set; }
        public string BYZD4 { get; set; }
        public DateTime? RQ_3 { get; set; }
        public string BZ { get; set; }

    }
}
