/*
 * Plain data model derived from ModelBase that holds string, date and decimal values, with DJBH
 * marked by the PrimaryKey attribute and no behaviour of its own.
 */
using System;
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    public class JTSND:ModelBase
    {

        /// <summary>
        /// DJBH is the only key-marked property; as a string it is null until assigned.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }

        /// <summary>
        /// RQ is non-nullable, so an unset value reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime RQ { get; set; }

        public string QDDM { get; set; }

        public string DM1 { get; set; }

        public string DM2 { get; set; }

        public string BYZD1 { get; set; }

        public string BYZD5 { get; set; }

        /// <summary>
        /// Unlike SL and JE, BYZD12 is a non-nullable decimal that defaults to 0, so an unset value
        /// cannot be told apart from zero.
        /// </summary>
        public decimal BYZD12 { get; set; }

        public string YGDM { get; set; }

        public string DM4 { get; set; }

        public string LXDJ { get; set; }

        /// <summary>
        /// SL and the nullable amounts below stay null when no value is given, which differs from
        /// zero.
        /// </summary>
        public decimal? SL { get; set; }

        public decimal? JE { get; set; }

        public decimal? BZJE { get; set; }

        public DateTime? YXRQ { get; set; }

        public string LL { get; set; }

        public string FPLX { get; set; }

        public decimal? JE_2 { get; set; }

        public decimal? JE_3 { get; set; }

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
