using System;
using System.Web;
using Bralalia.Core;

namespace API.Web.Models
{
    /// <summary>
    /// Unlike BYZD12, the amount and quantity fields are nullable decimals, so null and zero are
    /// distinct states. Sums over them must handle null.
    /// </summary>
    public class SPTHD : ModelBase
    {
        /// <summary>
        /// Marks the document number as the record's key. Two returns sharing a number are treated
        /// as the same record, so the number must be unique.
        /// </summary>
        [PrimaryKey]
        public string DJBH { get; set; }
        /// <summary>
        /// This is not nullable. If a payload leaves it out, it holds DateTime.MinValue rather than
        /// null, so an unset date cannot be told apart by a null check.
        /// </summary>
        public DateTime RQ { get; set; }
        /// <summary>
        /// 门店代码
        /// </summary>        
        public string QDDM { get; set; }
        /// <summary>
        /// 供应商代码
        /// </summary>
        public string DM1 { get; set; }
        /// <summary>
        /// 仓库代码
        /// </summary>        
        public string DM2 { get; set; }
        /// <summary>
        /// 财务退货日期
        /// </summary>        
        public string BYZD1 { get; set; }
        /// <summary>
        /// 备用字段5
        /// </summary>        
        public string BYZD5 { get; set; }
        /// <summary>
        /// 备用字段12
        /// </summary>        
        public decimal BYZD12 { get; set; }
        /// <summary>
        /// 员工代码
        /// </summary>        
        public string YGDM { get; set; }
        /// <summary>
        /// 备用字段4
        /// </summary>        
        public string DM4 { get; set; }
        /// <summary>
        /// 发票类型
        /// </summary>        
        public string LXDJ { get; set; }
        /// <summary>
        /// 备用字段3
        /// </summary>        
        public string BYZD3 { get; set; }
        /// <summary>
        /// 退货数量
        /// </summary>        
        public decimal? SL { get; set; }
        /// <summary>
        /// 退货金额
        /// </summary>        
        public decimal? JE { get; set; }
        /// <summary>
        /// 不含税退货金额
        /// </summary>        
        public decimal? BZJE { get; set; }
        /// <summary>
        /// 备用字段13
        /// </summary>        
        public decimal? BYZD13 { get; set; }
        /// <summary>
        /// This is nullable, unlike RQ, so a missing value stays null.
        /// </summary>
        public DateTime? YXRQ { get; set; }
        /// <summary>
        /// 退货类型
        /// </summary>        
        public string LL { get; set; }
        /// <summary>
        /// 发票类型
        /// </summary>        
        public string FPLX { get; set; }
        /// <summary>
        /// 退扣量金额
        /// </summary>        
        public decimal? JE_2 { get; set; }
        /// <summary>
        /// 退扣量金额
        /// </summary>        
        public decimal? JE_3 { get; set; }
        /// <summary>
        /// 返利挂账金额
        /// </summary>        
        public decimal? FYJE { get; set; }
        /// <summary>
        /// 本次实付金额
        /// </summary>        
        public decimal? ZRJE { get; set; }
        /// <summary>
        /// 已实付金额
        /// </summary>        
        public decimal? HXJE { get; set; }
        /// <summary>
        /// 本次欠款金额
        /// </summary>        
        public decimal? YSJE { get; set; }
        /// <summary>
        /// 备用8
        /// </summary>        
        public decimal? BYZD8 { get; set; }
        /// <summary>
        /// 商品主管
        /// </summary>        
        public string ZSR { get; set; }
        /// <summary>
        /// 门店负责人
        /// </summary>        
        public string LLR { get; set; }
        /// <summary>
        /// 备用字段
        /// </summary>        
        public string YS { get; set; }
        /// <summary>
        /// Nullable. Null means no value was given; it is not a default date.
        /// </summary>
        public DateTime? YSRQ { get; set; }
        /// <summary>
        /// 采购员
        /// </summary>        
        public string YSR { get; set; }
        /// <summary>
        /// Kept as free text. Nothing here ties it to the staff code in YGDM.
        /// </summary>
        public string ZDR { get; set; }
        /// <summary>
        /// 审核日期
        /// </summary>        
        public DateTime? RQ_4 { get; set; }
        /// <summary>
        /// 备用字段4
        /// </summary>        
        public string BYZD4 { get; set; }
        /// <summary>
        /// Nullable like RQ_4. Check for null before comparing or formatting it.
        /// </summary>
        public DateTime? RQ_3 { get; set; }
        public string BZ { get; set; }

    }
}
