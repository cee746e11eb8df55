using Bralalia.Core;

namespace API.Web.Models
{
    /// <summary>
    /// One barcode rule row keyed by TMID. Fields P1 to C1 form one group, and the same group
    /// repeats as P2 to C6, so a rule holds at most six groups.
    /// </summary>
    public class TM : ModelBase
    {
        /// <summary>
        /// 条码
        /// </summary>
        [PrimaryKey]
        public string TMID { get; set; }
        /// <summary>
        /// 规则类型 标明规则类型 TM5 TM7 等
        /// </summary>
        public string GRADE { get; set; }
        /// <summary>
        /// 编码模式 0 数字 1 日期 2 批量日期 3 检验
        /// </summary>
        public int MODE { get; set; }
        /// <summary>
        /// 货号码长度 以下都是code 128
        /// </summary>
        public int? MINLEN { get; set; }
        /// <summary>
        /// 最大长度含前缀
        /// </summary>
        public int? MAXLEN { get; set; }
        /// <summary>
        /// 分隔符 ,2H等
        /// </summary>
        public string SEPA { get; set; }
        /// <summary>
        /// 最后一个分解数值的补充
        /// </summary>
        public string LASTDEF { get; set; }
        /// <summary>
        /// L1, D1, F1 and C1 below belong to the same group as P1.
        /// </summary>
        public int? P1 { get; set; }
        /// <summary>
        /// 截取的长度
        /// </summary>
        public int? L1 { get; set; }
        /// <summary>
        /// 字段
        /// </summary>
        public string D1 { get; set; }
        /// <summary>
        /// 属性
        /// </summary>
        public string F1 { get; set; }
        /// <summary>
        /// 数组欢迎 1,2,3 这些数组在属性配置表
        /// </summary>
        public string C1 { get; set; }
        /// <summary>
        /// Groups 2 to 6 copy the layout and meaning of group 1. Every member is nullable or a
        /// string, so unused groups can stay null.
        /// </summary>
        public int? P2 { get; set; }
        public int? L2 { get; set; }
        public string D2 { get; set; }
        public string F2 { get; set; }
        public string C2 { get; set; }
        public int? P3 { get; set; }
        public int? L3 { get; set; }
        public string D3 { get; set; }
        public string F3 { get; set; }
        public string C3 { get; set; }
        public int? P4 { get; set; }
        public int? L4 { get; set; }
        public string D4 { get; set; }
        public string F4 { get; set; }
        public string C4 { get; set; }
        public int? P5 { get; set; }
        public int? L5 { get; set; }
        public string D5 { get; set; }
        public string F5 { get; set; }
        public string C5 { get; set; }
        public int? P6 { get; set; }
        public int? L6 { get; set; }
        public string D6 { get; set; }
        public string F6 { get; set; }
        public string C6 { get; set; }

    }
}
