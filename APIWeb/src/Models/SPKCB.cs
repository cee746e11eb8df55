using Bralalia.Core;
using System.ComponentModel.DataAnnotations;

namespace API.Web.Models
{
    /// <summary>
    /// One stock row per size and colour. SL_1 carries the computed available quantity, not the raw
    /// column.
    /// </summary>
    public class SPKCB : ModelBase
    {
        /// <summary>
        /// 商品代码
        /// </summary>
        public string SPDM { get; set; }

        /// <summary>
        /// 规格1代码
        /// </summary>
        public string GG1DM { get; set; }

        /// <summary>
        /// 规格2代码
        /// </summary>
        public string GG2DM { get; set; }

        /// <summary>
        /// 数量
        /// </summary>
        public decimal SL { get; set; }

        /// <summary>
        /// 可用量
        /// </summary>
        public decimal SL_1 { get; set; }
    }
}
