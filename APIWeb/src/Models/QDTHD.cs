/*
 * Plain data model with one string key marked [PrimaryKey], a mix of string, date and decimal
 * fields, and no behaviour of its own beyond what ModelBase supplies. Non-nullable value fields
 * always hold a value, while the nullable ones can be absent.
 */
using System;
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    public class QDTHD : ModelBase
    {
        /// <summary>
        /// DJBH is the only property marked as primary key, so it alone identifies a record.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }
        /// <summary>
        /// Not nullable, so an unset RQ reads as DateTime.MinValue rather than null.
        /// </summary>
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        public string DM3 { get; set; }
        public string DM1 { get; set; }
        public string BYZD7 { get; set; }
        public string DM3_1 { get; set; }
        public string DM2 { get; set; }
        public string BYZD1 { get; set; }
        public string BYZD5 { get; set; }
        /// <summary>
        /// Unlike the other decimal fields, BYZD12 is not nullable and defaults to 0, so zero and
        /// unset cannot be told apart.
        /// </summary>
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string DM4 { get; set; }
        public decimal? SL { get; set; }
        public decimal? JE { get; set; }
        public decimal? BZJE { get; set; }
        public decimal? JE_2 { get; set; }
        public decimal? FYJE { get; set; }
        public decimal? ZRJE { get; set; }
        public decimal? HXJE { get; set; }
        public decimal? YSJE { get; set; }
        public decimal? SSJE { get; set; }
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
        public string SH { get; set; }
        public DateTime? SHRQ { get; set; }
        public string SHR { get; set; }
        public string ZDR { get; set; }
        public DateTime? RQ_4 { get; set; }
        public string BYZD4 { get; set; }
        public DateTime? RQ_3 { get; set; }
        public string BZ { get; set; }
        public string SKBZ { get; set; }
    }
}
