using Bralalia.Core;
using Newtonsoft.Json;
using System;

namespace API.Web.Models
{
    ///<summary>
    /// 渠道退货申请单表
    ///</summary>
    public class DTSQD : ModelBase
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
        /// 渠道代码
        /// </summary>
        public string QDDM { get; set; }    
        /// <summary>
        /// 仓库
        /// </summary>
        public string DM3 { get; set; }    
        /// <summary>
        /// 客户
        /// </summary>
        public string DM1 { get; set; }    
        /// <summary>
        /// 联系人
        /// </summary>
        public string BYZD7 { get; set; }    
        /// <summary>
        /// 客户地址
        /// </summary>
        public string DM3_1 { get; set; }    
        /// <summary>
        /// 仓库代码
        /// </summary>
        public string DM2 { get; set; }    
        /// <summary>
        /// 发运单号
        /// </summary>
        public string BYZD1 { get; set; }    
        /// <summary>
        /// 联系方式
        /// </summary>
        public string BYZD5 { get; set; }    
        /// <summary>
        /// 供货价
        /// </summary>
        public decimal BYZD12 { get; set; }    
        /// <summary>
        /// 业务员
        /// </summary>
        public string YGDM { get; set; }    
        /// <summary>
        /// 部门
        /// </summary>
        public string DM4 { get; set; }    
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? SL { get; set; }    
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? JE { get; set; }    
        /// <summary>
        /// 折扣金额
        /// </summary>
        public decimal? BZJE { get; set; }    
        /// <summary>
        /// 市场情况
        /// </summary>
        public decimal? SCQK { get; set; }    
        /// <summary>
        /// 有效日期
        /// </summary>
        public DateTime? YXRQ { get; set; }    
        /// <summary>
        /// 退货理由
        /// </summary>
        public string LL { get; set; }    
        /// <summary>
        /// 附加类型
        /// </summary>
        public string FPLX { get; set; }    
        /// <summary>
        /// 质保日期
        /// </summary>
        public string ZSR { get; set; }    
        /// <summary>
        /// 备忘事项
        /// </summary>
        public string LLR { get; set; }    
        /// <summary>
        /// 包机
        /// </summary>
        public string BYZD6 { get; set; }    
        /// <summary>
        /// 打印次数
        /// </summary>
        public decimal? BYZD9 { get; set; }    
        /// <summary>
        /// 单据状态
        /// </summary> 
        public string JZ { get; set; }    
        /// <summary>
        /// 审核日期
        /// </summary>
        public DateTime? JZRQ { get; set; }    
        /// <summary>
        /// JZR through SPRQ are stored and loaded without being used by the code in DTSQDService.
        /// </summary>
        public string JZR { get; set; }    
        public string JS { get; set; }    
        public DateTime? JSRQ { get; set; }    
        public string JSR { get; set; }    
        public string SP { get; set; }    
        public DateTime? SPRQ { get; set; }    
        /// <summary>
        /// 操作员
        /// </summary>
        public string SPR { get; set; }    
        /// <summary>
        /// 客户单号
        /// </summary>
        public string ZDR { get; set; }    
        /// <summary>
        /// 客户签收
        /// </summary>
        public DateTime? RQ_4 { get; set; }    
        /// <summary>
        /// 要求收货人
        /// </summary>
        public string BYZD4 { get; set; }    
        /// <summary>
        /// 发运单期
        /// </summary>
        public DateTime? RQ_3 { get; set; }    
        /// <summary>
        /// 备注
        /// </summary>
        public string BZ { get; set; }    

    }
}
