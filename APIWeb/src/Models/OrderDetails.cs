using System;
using System.Web;

namespace API.Web.Models
{
    /// <summary>
    /// One line of a bill; DJBH plus HH or MXBH places the row within its bill. Quantity and money
    /// fields are nullable, so an unset value arrives as null rather than zero.
    /// </summary>
    public class OrderDetails
    {
        /// <summary>
        /// 单据编号
        /// </summary>
        public string DJBH { get; set; }
        /// <summary>
        /// 明细编号
        /// </summary>
        public string MXBH { get; set; }
        /// <summary>
        /// 单据行号
        /// </summary>
        public decimal HH { get; set; }
        /// <summary>
        /// 单据类型
        /// </summary>
        public int BillType { get; set; }
        /// <summary>
        /// 商品代码
        /// </summary>
        public string SPDM { get; set; }
        /// <summary>
        /// 商品名称
        /// </summary>
        public string SPMC { get; set; }
        /// <summary>
        /// 助记符
        /// </summary>
        public string ZJF { get; set; }
        /// <summary>
        /// 统一编码
        /// </summary>
        public string SPBM { get; set; }
        /// <summary>
        /// 品牌代码
        /// </summary>
        public string PPDM { get; set; }
        /// <summary>
        /// 单位名称
        /// </summary>
        public string DWMC { get; set; }
        /// <summary>
        /// 规格1编码
        /// </summary>
        public string GG1DM { get; set; }
        /// <summary>
        /// 规格1名称
        /// </summary>
        public string GG1MC { get; set; }
        /// <summary>
        /// 规格2编码
        /// </summary>
        public string GG2DM { get; set; }
        /// <summary>
        /// 规格2名称
        /// </summary>
        public string GG2MC { get; set; }
        /// <summary>
        /// 包装尺寸
        /// </summary>
        public int GGWZ2 { get; set; }
        /// <summary>
        /// 折扣价
        /// </summary>
        public decimal? BYZD12 { get; set; }
        /// <summary>
        /// 二次折扣价
        /// </summary>
        public decimal? CKJ { get; set; }
        /// <summary>
        /// 折扣
        /// </summary>
        public decimal? ZK { get; set; }
        /// <summary>
        /// 单价
        /// </summary>
        public decimal? DJ { get; set; }
        /// <summary>
        /// 数量
        /// </summary>
        public decimal? SL { get; set; }
        /// <summary>
        /// 第一计量单位数量
        /// </summary>
        public decimal? SL_1 { get; set; }
        /// <summary>
        /// 第一计量单位数量带小数
        /// </summary>
        public decimal? SL_1N { get; set; }
        /// <summary>
        /// 第二计量单位数量
        /// </summary>
        public decimal? SL_2 { get; set; }
        /// <summary>
        /// 第二计量单位数量带小数
        /// </summary>
        public decimal? SL_2N { get; set; }
        /// <summary>
        /// 第三计量单位数量
        /// </summary>
        public decimal? SL_3 { get; set; }
        /// <summary>
        /// 第三计量单位数量
        /// </summary>
        public decimal? SL_3N { get; set; }
        /// <summary>
        /// 允退货数量
        /// </summary>
        public decimal? DifferenceSL { get; set; }
        /// <summary>
        /// 金额
        /// </summary>
        public decimal? JE { get; set; }
        /// <summary>
        /// 本位金额
        /// </summary>
        public decimal? BZJE { get; set; }
        /// <summary>
        /// 备注
        /// </summary>
        public string BZ { get; set; }
        /// <summary>
        /// 无货标识
        /// </summary>
        public char BYZD1 { get; set; }
        /// <summary>
        /// 订金性质
        /// </summary>
        public int DJXZ { get; set; }
        /// <summary>
        /// 交货日期
        /// </summary>
        public DateTime RQ { get; set; }

        /// <summary>
        /// Not described alongside the other fields; it is nullable like the other quantities, so
        /// absence stays distinguishable from zero.
        /// </summary>
        public decimal? AvailableSL { get; set; }
    }
}
