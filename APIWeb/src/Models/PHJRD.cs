using System;
using System.Web;
using Newtonsoft.Json;
using Bralalia.Core;

namespace API.Web.Models
{
    /// <summary>
    /// One business document record for the shared data layer, keyed by DJBH through the PrimaryKey
    /// attribute, so DJBH must be set and unique before the record is saved or looked up. RQ and
    /// BYZD12 are not nullable: when a value is absent they hold DateTime.MinValue and 0 instead of
    /// null, so an empty value cannot be told apart from a real zero or minimum date.
    /// </summary>
    public class PHJRD: ModelBase
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }

        /// <summary>
        /// 日期
        /// </summary>
        public DateTime RQ { get; set; }

        /// <summary>
        /// 区队代码
        /// </summary>
        public string QDDM { get; set; }

        /// <summary>
        /// 代码1
        /// </summary>
        public string DM1 { get; set; }

        /// <summary>
        /// 代码2
        /// </summary>
        public string DM2 { get; set; }

        /// <summary>
        /// 备用字段1
        /// </summary>
        public string BYZD1 { get; set; }

        /// <summary>
        /// 备用字段12
        /// </summary>
        public decimal BYZD12 { get; set; }

        /// <summary>
        /// 业管代码
        /// </summary>
        public string YGDM { get; set; }

        /// <summary>
        /// 代码4
        /// </summary>
        public string DM4 { get; set; }

        /// <summary>
        /// 备用字段5
        /// </summary>
        public string BYZD5 { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal? SL { get; set; }

        /// <summary>
        /// 数量1
        /// </summary>
        public decimal? SL_1 { get; set; }

        /// <summary>
        /// 数量2
        /// </summary>
        public decimal? SL_2 { get; set; }

        /// <summary>
        /// 数量3
        /// </summary>
        public decimal? SL_3 { get; set; }

        /// <summary>
        /// 金额
        /// </summary>
        public decimal? JE { get; set; }

        /// <summary>
        /// 金额1
        /// </summary>
        public decimal? JE_1 { get; set; }

        /// <summary>
        /// 备注金额
        /// </summary>
        public decimal? BZJE { get; set; }

        /// <summary>
        /// 有效日期
        /// </summary>
        public DateTime? YXRQ { get; set; }

        /// <summary>
        /// 流量
        /// </summary>
        public string LL { get; set; }

        /// <summary>
        /// 发票类型
        /// </summary>
        public string FPLX { get; set; }

        /// <summary>
        /// Nullable, so null means no value was given, which is distinct from 0.
        /// </summary>
        public decimal? SCQK { get; set; }

        /// <summary>
        /// 金额2
        /// </summary>
        public decimal? JE_2 { get; set; }

        /// <summary>
        /// Nullable decimal: null means no value, kept separate from 0.
        /// </summary>
        public decimal? DJB { get; set; }

        /// <summary>
        /// 金额3
        /// </summary>
        public decimal? JE_3 { get; set; }

        /// <summary>
        /// Plain string with no documented format, so an empty string and null are both possible
        /// and are not treated as the same here.
        /// </summary>
        public string ZSR { get; set; }

        /// <summary>
        /// 领料人
        /// </summary>
        public string LLR { get; set; }

        /// <summary>
        /// 记帐
        /// </summary>
        public string JZ { get; set; }

        /// <summary>
        /// 记帐日期
        /// </summary>
        public DateTime? JZRQ { get; set; }

        /// <summary>
        /// 记帐人
        /// </summary>
        public string JZR { get; set; }

        /// <summary>
        /// 结算
        /// </summary>
        public string JS { get; set; }

        /// <summary>
        /// 结算日期
        /// </summary>
        public DateTime? JSRQ { get; set; }

        /// <summary>
        /// 结算人
        /// </summary>
        public string JSR { get; set; }

        /// <summary>
        /// 审批
        /// </summary>
        public string SP { get; set; }

        /// <summary>
        /// 审批日期
        /// </summary>
        public DateTime? SPRQ { get; set; }

        /// <summary>
        /// 审批人
        /// </summary>
        public string SPR { get; set; }

        /// <summary>
        /// 制单人
        /// </summary>
        public string ZDR { get; set; }

        /// <summary>
        /// Nullable date: null means the date is unset. This field sits before RQ_3, so field order
        /// does not follow the number suffix.
        /// </summary>
        public DateTime? RQ_4 { get; set; }

        /// <summary>
        /// 备用字段4
        /// </summary>
        public string BYZD4 { get; set; }

        /// <summary>
        /// Nullable date, with null meaning unset. It follows RQ_4 and is independent of RQ.
        /// </summary>
        public DateTime? RQ_3 { get; set; }

        /// <summary>
        /// 备注
        /// </summary>
        public string BZ { get; set; }

    }
}
