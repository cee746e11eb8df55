/*
 * Row shape that YSYFService reuses for balance sums, customer credit fields and the MAIN2
 * FLAG7/BFLT3 pair.
 */
using Bralalia.Core;

namespace API.Web.Models
{
    public class YSYF : ModelBase
    {
        public decimal JE { get; set; }
        public decimal JE1 { get; set; }
        //是否有信用
        public int  SFZ { get; set; }
        //信用金额 如果SFZ = 0 则信用金额为0
        public decimal XYJE { get; set; }
        public int FLAG7 { get; set; }
        public decimal BFLT3 {get;set;}
    }
}
