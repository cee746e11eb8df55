/*
 * Declares the JTSQD data model, which derives from ModelBase and holds one record as public
 * get/set properties, with DJBH marked by the PrimaryKey attribute from Bralalia.Core.
 */
using System;
using Bralalia.Core;

namespace API.Web.Models
{
    public class JTSQD : ModelBase
    {
        /// <summary>
        /// DJBH is the only member carrying PrimaryKey; as a string it stays null until assigned.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }
        /// <summary>
        /// RQ, like BYZD12, is non-nullable, so an unassigned instance holds DateTime.MinValue here
        /// and 0 there rather than null.
        /// </summary>
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        public string DM1 { get; set; }
        public string DM2 { get; set; }
        public string BYZD1 { get; set; }
        public string BYZD5 { get; set; }
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string DM4 { get; set; }
        /// <summary>
        /// The Decimal? members default to null, so an unset SL stays distinct from an SL of 0.
        /// </summary>
        public Decimal? SL { get; set; }
        public Decimal? SL_1 { get; set; }
        public Decimal? SL_2 { get; set; }
        public Decimal? SL_3 { get; set; }
        public Decimal? JE { get; set; }
        public Decimal? JE_1 { get; set; }
        public Decimal? BZJE { get; set; }
        public DateTime? YXRQ { get; set; }
        public string LL { get; set; }
        public string FPLX { get; set; }
        public Decimal? SCQK { get; set; }
        public Decimal? JE_2 { get; set; }
        public Decimal? DJB { get; set; }
        public Decimal? JE_3 { get; set; }
        public string ZSR { get; set; }
        public string LLR { get; set; }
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
        
        /// <summary>
        /// Sets nothing, so every property keeps its type's default until assigned.
        /// </summary>
        public JTSQD()
        {
        }
    }
}
