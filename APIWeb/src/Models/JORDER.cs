/*
 * Holds one order header row as plain settable properties on a ModelBase subclass, with DJBH
 * tagged by PrimaryKeyAttribute; the class itself declares data only, with no checks or behaviour.
 */
using System;
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    /// <summary>
    /// 订货单主表
    /// </summary>
    public class JORDER : ModelBase
    {
        /// <summary>
        /// 单据编号,如销售发票电报号
        /// </summary>
        [PrimaryKeyAttribute]
        public string DJBH { get; set; }
        /// <summary>
        /// 单据日期
        /// </summary>
        public DateTime RQ { get; set; }
        /// <summary>
        /// 渠道代码
        /// </summary>
        public string QDDM { get; set; }
        /// <summary>
        /// 票类型代码
        /// </summary>
        public string DM1 { get; set; }
        /// <summary>
        /// 卷烟类型代码
        /// </summary>
        public string DM2 { get; set; }
        /// <summary>
        /// 用途
        /// </summary>
        public string BYZD1 { get; set; }
        public string BYZD5 { get; set; }
        /// <summary>
        /// Unlike the decimals below, this one is not nullable, so an unset value reads as 0 rather
        /// than null.
        /// </summary>
        public decimal BYZD12 { get; set; }
        public string YGDM { get; set; }
        public string DM4 { get; set; }
        /// <summary>
        /// From here on, numbers and dates are nullable, so null can mark an absent value distinct
        /// from 0.
        /// </summary>
        public decimal? SL { get; set; }
        public decimal? SL_1 { get; set; }
        public decimal? SL_2 { get; set; }
        public decimal? SL_3 { get; set; }
        public decimal? JE { get; set; }
        public decimal? JE_1 { get; set; }
        public decimal? BZJE { get; set; }
        public DateTime? YXRQ { get; set; }
        public string LL { get; set; }
        public string FPLX { get; set; }
        public decimal? SCQK { get; set; }
        public decimal? JE_2 { get; set; }
        public decimal? DJB { get; set; }
        public decimal? JE_3 { get; set; }
        public string ZSR { get; set; }
        public string LLR { get; set; }
        public string JZ { get; set; }
        /// <summary>
        /// JZRQ, JSRQ and SPRQ are independent properties; setting one changes no neighbouring
        /// field.
        /// </summary>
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
        /// <summary>
        /// No length or null limit is set on this string by the class itself.
        /// </summary>
        public string BZ { get; set; }

    }
}
