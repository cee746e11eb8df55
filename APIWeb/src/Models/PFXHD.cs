/*
 * Holds one record as a flat set of string, date and decimal properties, deriving from ModelBase,
 * adding no behaviour, and marking DJBH as its key.
 */
using System;
using Bralalia.Core;

namespace API.Web.Models
{
    public class PFXHD: ModelBase
    {
        #region Model
        /// <summary>
        /// DJBH is the only member with the PrimaryKey attribute.
        /// </summary>
        [PrimaryKey]
        public string DJBH {set;get;}
        /// <summary>
        /// RQ is a non-nullable DateTime, so when it is unset it reads as DateTime.MinValue rather
        /// than null, unlike YSRQ, RQ_4 and RQ_3.
        /// </summary>
        public DateTime RQ {set;get;}
        public string QDDM {set;get;}
        public string DM1 {set;get;}
        public string DM2 {set;get;}
        public string BYZD1 {set;get;}
        public string BYZD5 {set;get;}
        /// <summary>
        /// BYZD12 is the only non-nullable decimal, so it defaults to 0 and cannot show absence,
        /// whereas the decimal? members keep null apart from zero.
        /// </summary>
        public decimal BYZD12 {set;get;}
        public string YGDM {set;get;}
        public string DM4 {set;get;}
        public decimal? SL {set;get;}
        public decimal? JE {set;get;}
        public decimal? BZJE {set;get;}
        public decimal? JE_2 {set;get;}
        public decimal? FYJE {set;get;}
        public decimal? ZRJE {set;get;}
        public decimal? HXJE {set;get;}
        public decimal? YSJE {set;get;}
        public decimal? BYZD8 {set;get;}
        public decimal? JE_1 {set;get;}
        public string OutTradeID {set;get;}
        public string LL {set;get;}
        public string FPLX {set;get;}
        public string ZSR {set;get;}
        public string LLR {set;get;}
        public string BYZD6 {set;get;}
        public decimal? BYZD9 {set;get;}
        public string YS {set;get;}
        public DateTime? YSRQ {set;get;}
        public string YSR {set;get;}
        public string ZDR {set;get;}
        public DateTime? RQ_4 {set;get;}
        public string BYZD4 {set;get;}
        public DateTime? RQ_3 {set;get;}
        public string BZ {set;get;}
        public string SKBZ {set;get;}
        #endregion Model
    }
}
