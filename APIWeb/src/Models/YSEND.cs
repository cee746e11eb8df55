/*
 * A data model that derives from Bralalia.Core.ModelBase and is keyed by DJBH. It holds one
 * record's date, codes, text fields and amounts, mostly as auto-properties with no logic of their
 * own.
 */
using System;
using System.ComponentModel.DataAnnotations;
using System.Web;

namespace API.Web.Models
{
    public class YSEND : Bralalia.Core.ModelBase
    {
        /// <summary>
        /// DJBH is the only member marked with the PrimaryKey attribute.
        /// </summary>
        [Bralalia.Core.PrimaryKey]
        public string DJBH { get; set; }
        /// <summary>
        /// RQ is not nullable, so an unset value stays DateTime.MinValue, unlike the nullable dates
        /// further down.
        /// </summary>
        public DateTime RQ { get; set; }
        public string QDDM { get; set; }
        /// <summary>
        /// DM1
        /// </summary>
        public string DM1 { get; set; }
        /// <summary>
        /// DM2
        /// </summary>
        public string DM2 { get; set; }
        /// <summary>
        /// BYZD1
        /// </summary>
        public string BYZD1 { get; set; }
        /// <summary>
        /// 收款金额
        /// </summary>
        public decimal BYZD12 { get; set; }
        /// <summary>
        /// YGDM
        /// </summary>
        public string YGDM { get; set; }
        /// <summary>
        /// 付款方式
        /// </summary>
        public string FPLX { get; set; }
        /// <summary>
        /// DM4
        /// </summary>
        public string DM4 { get; set; }
        /// <summary>
        /// 临时单据
        /// </summary>
        public string LXDJ { get; set; }
        /// <summary>
        /// A null here is distinct from zero, while the non-nullable BYZD12 defaults to 0 when
        /// never set.
        /// </summary>
        public decimal? SL { get; set; }
        public decimal? JE { get; set; }
        public decimal? BZJE { get; set; }
        public string YS { get; set; }
        /// <summary>
        /// YS, YSRQ and YSR form a trio of string, nullable date and string, and JZ and JS repeat
        /// that pattern.
        /// </summary>
        public DateTime? YSRQ { get; set; }
        public string YSR { get; set; }
        public string JZ { get; set; }
        public DateTime? JZRQ { get; set; }
        public string JZR { get; set; }
        public string JS { get; set; }
        public DateTime? JSRQ { get; set; }
        public string JSR { get; set; }
        public string ZDR { get; set; }
        public DateTime? RQ_4 { get; set; }
        /// <summary>
        /// 支付流水号
        /// </summary>
        public string BYZD4 { get; set; }
        public DateTime? RQ_3 { get; set; }
        /// <summary>
        /// 支付宝交易号
        /// </summary>
        public string BZ { get; set; }
    }
}
