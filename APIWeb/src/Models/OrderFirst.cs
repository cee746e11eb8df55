using Bralalia.Core;
using Bralalia.Data;
using System.Collections.Generic;
using Bralalia.Utils;
using System.Data.OleDb;
using System.Dynamic;

namespace API.Web.Models
{
    /// <summary>
    /// First-level row of the goods view: one product with its total quantity and amount, plus its
    /// lines.
    /// </summary>
    public class OrderFirst
    {
        /// <summary>
        /// 该商品编码
        /// </summary>
        public string SPDM { get; set; }
        /// <summary>
        /// 该商品名称
        /// </summary>
        public string SPMC { get; set; }

        /// <summary>
        /// Taken from SHANGPIN.ZJF and used as part of the grouping key.
        /// </summary>
        public string ZJF { get; set; }
        /// <summary>
        /// 单位
        /// </summary>
        public string DWMC { get; set; }

        /// <summary>
        /// 商品数量
        /// </summary>
        public decimal? SL { get; set; }

        /// <summary>
        /// 商品金额
        /// </summary>
        public decimal? JE { get; set; }

        /// <summary>
        /// 详情
        /// </summary>
        public IList<OrderDetails> Details { get; set; }

        /// <summary>
        /// 0：不判断强制授信，1：强制授信，2：仅判断信用额度
        /// </summary>
        public int SFZ { get; set; }
        /// <summary>
        /// 客户信用额度
        /// </summary>
        public decimal XYJE { get; set; }
    }
}
