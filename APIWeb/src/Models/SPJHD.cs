/*
 * Holds one record with a string key DJBH and a flat set of string, date and decimal fields; it
 * derives from ModelBase and has no logic of its own.
 */
using Bralalia.Core;
using System;
using System.ComponentModel.DataAnnotations;

namespace API.Web.Models
{
    public class SPJHD : ModelBase
    {
        /// <summary>
        /// DJBH is the only property marked [PrimaryKey], so it identifies the record.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }

        /// <summary>
        /// RQ is the only non-nullable DateTime here, so when unset it reads as DateTime.MinValue
        /// rather than null like YXRQ, YSRQ, RQ_3 and RQ_4.
        /// </summary>
        public DateTime RQ { get; set; }

        public string QDDM { get; set; }

        public string DM1 { get; set; }

        public string DM2 { get; set; }

        public string BYZD1 { get; set; }

        public string BYZD5 { get; set; }

		/// <summary>
		/// BYZD12 is the only non-nullable decimal, so an unset value reads as 0, while every other
		/// decimal here can be null.
		/// </summary>
		public decimal BYZD12 { get; set; }

        public string YGDM { get; set; }

        public string DM4 { get; set; }

        public string LXDJ { get; set; }

        public string BYZD3 { get; set; }

        public decimal? SL { get; set; }

        public decimal? JE { get; set; }

        public decimal? BZJE { get; set; }

        public decimal? BYZD13 { get; set; }

        public DateTime? YXRQ { get; set; }

        public string LL { get; set; }

        public string FPLX { get; set; }

        public decimal? JE_2 { get; set; }

        public decimal? JE_3 { get; set; }

        public decimal? FYJE { get; set; }

        public decimal? ZRJE { get; set; }

        public decimal? HXJE { get; set; }

        public decimal? YSJE { get; set; }

        public decimal? BYZD8 { get; set; }

        public string ZSR { get; set; }

        public string LLR { get; set; }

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
