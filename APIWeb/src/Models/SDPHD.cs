/*
 * Holds one record of values as settable properties on a class derived from ModelBase, with the
 * PrimaryKey attribute marking DJBH as its key.
 */
using Bralalia.Core;
using System;
namespace API.Web.Models {
    public class SDPHD : ModelBase {

        /// <summary>
        /// As a string, this key is null until it is assigned.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }

        /// <summary>
        /// Non-nullable, so an unset value reads as DateTime.MinValue rather than null, unlike
        /// YSRQ, RQ_4 and RQ_3.
        /// </summary>
        public DateTime RQ { get; set; }

        public string QDDM { get; set; }

        public string DM1 { get; set; }

        public string DM2 { get; set; }

        public string BYZD1 { get; set; }

        public string BYZD5 { get; set; }

        /// <summary>
        /// Non-nullable, so it defaults to 0, while the other decimal fields can hold null.
        /// </summary>
        public decimal BYZD12 { get; set; }

        public string YGDM { get; set; }

        public string DM4 { get; set; }

        /// <summary>
        /// From here the decimals are nullable, so a missing value stays distinct from zero.
        /// </summary>
        public decimal? SL { get; set; }

        public decimal? JE { get; set; }

        public decimal? BZJE { get; set; }

        public decimal? JE_2 { get; set; }

        public decimal? FYJE { get; set; }

        public decimal? ZRJE { get; set; }

        public decimal? HXJE { get; set; }

        public decimal? YSJE { get; set; }

        public decimal? BYZD8 { get; set; }

        public decimal? JE_1 { get; set; }

        public string OutTradeID { get; set; }

        public string LL { get; set; }

        public string FPLX { get; set; }

        public string ZSR { get; set; }

        public string LLR { get; set; }

        public string BYZD6 { get; set; }

        public decimal? BYZD9 { get; set; }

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
