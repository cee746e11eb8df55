namespace API.Web.Models
{
    using Bralalia.Core;

    /// <summary>
    /// Staff record keyed by DYDM; Sex and XZDM are non-nullable ints, so missing values read as 0.
    /// </summary>
    public class DianYuan : ModelBase
    {
        /// <summary>
        /// 店员代码
        /// </summary>
        [PrimaryKey]
        public string DYDM { get; set; }
        /// <summary>
        /// 店员名称
        /// </summary>
        public string DYMC { get; set; }
        /// <summary>
        /// 性别 1：男，2：女
        /// </summary>
        public int Sex { get; set; }
        /// <summary>
        /// 职别代码
        /// </summary>
        public int XZDM { get; set; }
        /// <summary>
        /// 最大折扣
        /// </summary>
        public decimal ZDZK { get; set; }
    }
}
