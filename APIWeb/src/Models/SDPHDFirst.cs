namespace API.Web.Models
{
    using System.Collections.Generic;

    /// <summary>
    /// 商品种类
    /// </summary>
    public class SDPHDFirst
    {
        public string SPDM { get; set; } // 商品代码
        public string SPMC { get; set; } // 商品名称
        public decimal? SL { get; set; } // 数量
        public decimal? JE { get; set; } // 金额
        
        /// <summary>
        /// Child lines of this product summary. A null list and an empty list are distinct states
        /// for callers and for Json.NET serialization.
        /// </summary>
        public IList<SDPHDDetails> Details { get; set; }
    }

    /// <summary>
    /// Amount and quantity fields are nullable, so an unset value stays null rather than zero.
    /// </summary>
    public class SDPHDDetails
    {
        public string DJBH { get; set; } // 单据编号
        public string MXBH { get; set; } // 明细编号
        /// <summary>
        /// Plain int, so a line with no type set reads as 0, matching neither 1 nor 2.
        /// </summary>
        public int BillType { get; set; } // 单据类型 1:商品订货单 2:商品退货单
        public string SPDM { get; set; } // 商品代码
        public string SPMC { get; set; } // 商品名称
        public string ZJF { get; set; } // 助记符
        public string SPBM { get; set; } // 商品本码
        public string GG1DM { get; set; } // 颜色代码
        public string GG1MC { get; set; } // 颜色名称
        public string GG2DM { get; set; } // 尺码代码
        public string GG2MC { get; set; } // 尺码名称
        public decimal? BYZD12 { get; set; } // 吊牌价
        public decimal? CKJ { get; set; } // 参考价
        public decimal? ZK { get; set; } // 折扣
        public decimal? DJ { get; set; } // 订单单价
        public decimal? SL { get; set; } // 数量
        public decimal? SL_1 { get; set; } // 审核数量
        public decimal? SL_1N { get; set; } // 订货数量
        public decimal? JE { get; set; } // 金额
        public decimal? BZJE { get; set; } // 本位金额
        /// <summary>
        /// Free-text remark, also used to carry stock.
        /// </summary>
        public string BZ { get; set; } // 备注 暂时做库存
    }
}
