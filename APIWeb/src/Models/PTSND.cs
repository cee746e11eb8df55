using System;
using Bralalia.Core;

namespace API.Web.Models
{
    /// <summary>
    /// Record for one business document, keyed by DJBH through the [PrimaryKey] attribute, so DJBH
    /// is the field that identifies a row. RQ and BYZD12 are non-nullable, so a record built
    /// without them carries DateTime.MinValue and 0 rather than null; if a missing value must stay
    /// distinguishable, they would have to become nullable. SL, JE, BZJE, JE_2 and JE_3 are
    /// nullable, so null means no value given, which is different from an explicit 0. The status
    /// groups YS/YSRQ/YSR, JZ/JZRQ/JZR, JS/JSRQ/JSR and SP/SPRQ/SPR each pair a flag string with a
    /// date and a person, but this class never enforces that they are filled together: any one of
    /// them can be set or left null on its own. Renaming a property changes the name it binds and
    /// serializes under, so clients using the current names would stop matching.
    /// </summary>
    public class PTSND : ModelBase
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }
        /// <summary>
        /// 移动终端编号
        /// </summary>
        public string YDJH { get; set; }
        /// <summary>
        /// 日期       
        /// </summary>
        public DateTime RQ { get; set; }
        /// <summary>
        /// 渠道代码
        /// </summary>
        public string QDDM { get; set; }
        /// <summary>
        /// 代码
        /// </summary>
        public string DM1 { get; set; }
        /// <summary>
        /// 代码2
        /// </summary>
        public string DM2 { get; set; }
        /// <summary>
        /// 代码4
        /// </summary>
        public string DM4 { get; set; }
        /// <summary>
        /// BYZD1
        /// </summary>
        public string BYZD1 { get; set; }
        /// <summary>
        /// BYZD5
        /// </summary>
        public string BYZD5 { get; set; }
        /// <summary>
        /// BYZD12
        /// </summary>
        public decimal BYZD12 { get; set; }
        /// <summary>
        /// 员工代码
        /// </summary>
        public string YGDM { get; set; }
        /// <summary>
        /// 类型等级
        /// </summary>
        public string LXDJ { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? SL { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? JE { get; set; }
        /// <summary>
        /// BZJE
        /// </summary>
        public decimal? BZJE { get; set; }
        /// <summary>
        /// 用舌
        /// </summary>
        public string YS { get; set; }
        /// <summary>
        /// 用舌日期
        /// </summary>
        public DateTime? YSRQ { get; set; }
        /// <summary>
        /// 用舌人
        /// </summary>
        public string YSR { get; set; }
        /// <summary>
        /// 记帳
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
        /// 结舌
        /// </summary>
        public string JS { get; set; }
        /// <summary>
        /// 结账日期
        /// </summary>
        public DateTime? JSRQ { get; set; }
        /// <summary>
        /// 结账人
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
        /// LL
        /// </summary>
        public string LL { get; set; }
        /// <summary>
        /// JE_2
        /// </summary>
        public decimal? JE_2 { get; set; }
        /// <summary>
        /// JE_3
        /// </summary>
        public decimal? JE_3 { get; set; }
        /// <summary>
        /// FPLX
        /// </summary>
        public string FPLX { get; set; }
        /// <summary>
        /// 制单人
        /// </summary>
        public string ZDR { get; set; }
        /// <summary>
        /// RQ_4
        /// </summary>
        public DateTime? RQ_4 { get; set; }
        /// <summary>
        /// BYZD4
        /// </summary>
        public string BYZD4 { get; set; }
        /// <summary>
        /// RQ_3
        /// </summary>
        public DateTime? RQ_3 { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string BZ { get; set; }
    }
}
