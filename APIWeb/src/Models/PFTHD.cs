/*
 * Holds one record as a flat set of public get/set auto-properties on a ModelBase subclass, with
 * no logic of its own. Values are stored and read as given, so no check, conversion or cross-field
 * rule applies when they are set.
 */
using System;
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    public class PFTHD : ModelBase
    {
        /// <summary>
        /// DJBH is the only property carrying the PrimaryKey attribute; this class itself does not
        /// stop a null or duplicate value.
        /// </summary>
        [PrimaryKey]
        public string DJBH
        {
            get;
            set;
        }
        /// <summary>
        /// RQ is a non-nullable DateTime, so an instance where it was never set reads
        /// DateTime.MinValue instead of null, unlike the nullable dates YSRQ, RQ_4 and RQ_3 further
        /// down.
        /// </summary>
        public DateTime RQ
        {
            get;
            set;
        }
        public string QDDM
        {
            get;
            set;
        }
        public string DM1
        {
            get;
            set;
        }
        public string DM2
        {
            get;
            set;
        }
        public string BYZD1
        {
            get;
            set;
        }
        public string BYZD5
        {
            get;
            set;
        }
        /// <summary>
        /// BYZD12 is a plain decimal and reads 0 when unset, while the other decimals in this class
        /// are nullable, so for them a missing value stays null and can be told apart from zero.
        /// </summary>
        public decimal BYZD12
        {
            get;
            set;
        }
        public string YGDM
        {
            get;
            set;
        }
        public string LXDJ
        {
            get;
            set;
        }
        public string BYZD3
        {
            get;
            set;
        }
        public string DM4
        {
            get;
            set;
        }
        /// <summary>
        /// Arithmetic on these nullable decimals is lifted in C#, so adding SL = 5 to a null JE
        /// gives null rather than 5; callers summing them must handle null first.
        /// </summary>
        public decimal? SL
        {
            get;
            set;
        }
        public decimal? JE
        {
            get;
            set;
        }
        public decimal? BZJE
        {
            get;
            set;
        }
        public decimal? JE_2
        {
            get;
            set;
        }
        public decimal? FYJE
        {
            get;
            set;
        }
        public decimal? ZRJE
        {
            get;
            set;
        }
        public decimal? HXJE
        {
            get;
            set;
        }
        public decimal? YSJE
        {
            get;
            set;
        }
        public decimal? BYZD8
        {
            get;
            set;
        }
        public decimal? JE_1
        {
            get;
            set;
        }
        public string OutTradeID
        {
            get;
            set;
        }
        public string LL
        {
            get;
            set;
        }
        public string FPLX
        {
            get;
            set;
        }
        public string ZSR
        {
            get;
            set;
        }
        public string LLR
        {
            get;
            set;
        }
        public decimal? JE_3
        {
            get;
            set;
        }
        public string BYZD6
        {
            get;
            set;
        }
        public decimal? BYZD9
        {
            get;
            set;
        }
        public string YS
        {
            get;
            set;
        }
        public DateTime? YSRQ
        {
            get;
            set;
        }
        public string YSR
        {
            get;
            set;
        }
        public string ZDR
        {
            get;
            set;
        }
        public DateTime? RQ_4
        {
            get;
            set;
        }
        public string BYZD4
        {
            get;
            set;
        }
        public DateTime? RQ_3
        {
            get;
            set;
        }
        public string BZ
        {
            get;
            set;
        }
        /// <summary>
        /// Like every string property here, SKBZ defaults to null, not to an empty string.
        /// </summary>
        public string SKBZ
        {
            get;
            set;
        }
    }
}
