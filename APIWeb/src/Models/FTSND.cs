/*
 * Holds one record as a plain data class: string, date and decimal properties on a ModelBase
 * subclass, with DJBH marked by the PrimaryKey attribute.
 */
using System;
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    public class FTSND : ModelBase
    {
        /// <summary>
        /// DJBH is the only property carrying the PrimaryKey attribute, and it is a reference type,
        /// so it stays null until assigned.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }
        public string YDJH { get; set; }
        /// <summary>
        /// RQ is a non-nullable DateTime, so an unset value reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        public string DM1 { get; set; }
        public string DM2 { get; set; }
        public string DM4 { get; set; }
        public string BYZD1 { get; set; }
        public string BYZD5 { get; set; }
        /// <summary>
        /// BYZD12 defaults to 0 when unset, so a missing value looks the same as a real zero.
        /// </summary>
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string LXDJ { get; set; }
        /// <summary>
        /// Nullable decimals such as SL keep null apart from 0.
        /// </summary>
        public Nullable<decimal> SL { get; set; }
        public Nullable<decimal> JE { get; set; }
        public Nullable<decimal> BZJE { get; set; }
        public string YS { get; set; }
        public Nullable<DateTime> YSRQ { get; set; }
        public string YSR { get; set; }
        public string JZ { get; set; }
        public Nullable<DateTime> JZRQ { get; set; }
        public string JZR { get; set; }
        public string JS { get; set; }
        public Nullable<DateTime> JSRQ { get; set; }
        public string JSR { get; set; }
        public string SP { get; set; }
        public Nullable<DateTime> SPRQ { get; set; }
        public string SPR { get; set; }
        public Nullable<DateTime> YXRQ { get; set; }
        public string LL { get; set; }
        public Nullable<decimal> JE_2 { get; set; }
        public Nullable<decimal> JE_3 { get; set; }
        public string FPLX { get; set; }
        public string ZDR { get; set; }
        /// <summary>
        /// RQ_4 and RQ_3 can be null, unlike RQ.
        /// </summary>
        public Nullable<DateTime> RQ_4 { get; set; }
        public string BYZD4 { get; set; }
        public Nullable<DateTime> RQ_3 { get; set; }
        public string BZ { get; set; }
    }
}
