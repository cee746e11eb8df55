/*
 * A data model deriving from ModelBase with one key property, DJBH, marked by PrimaryKey; the
 * class holds values only and has no logic, so all behaviour around these properties lives in
 * ModelBase or its callers.
 */
using System;
using Bralalia.Core;

namespace API.Web.Models
{
    public class FSEND : ModelBase
    {
        [PrimaryKey]
        public string DJBH { get; set; }
        public string YDJH { get; set; }
        /// <summary>
        /// RQ is a non-nullable DateTime, so an unset value reads as DateTime.MinValue rather than
        /// null.
        /// </summary>
        public System.DateTime RQ { get; set; }
        public string QDDM { get; set; }
        public string DM1 { get; set; }
        public string DM2 { get; set; }
        public string DM4 { get; set; }
        public string BYZD1 { get; set; }
        public string BYZD5 { get; set; }
        /// <summary>
        /// BYZD12 is a plain decimal, so unset reads as 0 and cannot be told apart from a real
        /// zero.
        /// </summary>
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string LXDJ { get; set; }
        /// <summary>
        /// These nullable decimals stay null until assigned, unlike BYZD12.
        /// </summary>
        public Nullable<decimal> SL { get; set; }
        public Nullable<decimal> SL_1 { get; set; }
        public Nullable<decimal> SL_2 { get; set; }
        public Nullable<decimal> JE { get; set; }
        public Nullable<decimal> BZJE { get; set; }
        /// <summary>
        /// YS, JZ, JS and SP each come with a nullable date and a string property named with the
        /// same stem.
        /// </summary>
        public string YS { get; set; }
        public Nullable<System.DateTime> YSRQ { get; set; }
        public string YSR { get; set; }
        public string JZ { get; set; }
        public Nullable<System.DateTime> JZRQ { get; set; }
        public string JZR { get; set; }
        public string JS { get; set; }
        public Nullable<System.DateTime> JSRQ { get; set; }
        public string JSR { get; set; }
        public string SP { get; set; }
        public Nullable<System.DateTime> SPRQ { get; set; }
        public string SPR { get; set; }
        public Nullable<System.DateTime> YXRQ { get; set; }
        public string LL { get; set; }
        public Nullable<decimal> JE_2 { get; set; }
        public Nullable<decimal> JE_3 { get; set; }
        public string FPLX { get; set; }
        public string ZDR { get; set; }
        public Nullable<System.DateTime> RQ_4 { get; set; }
        public string BYZD4 { get; set; }
        public Nullable<System.DateTime> RQ_3 { get; set; }
        public string BZ { get; set; }
    }
}
