using Bralalia.Core;
using Newtonsoft.Json;

namespace API.Web.Models
{
    ///<summary>
    /// 发货类型表
    ///</summary>
    public class FHLX : ModelBase
    { 
        /// <summary>
        /// 类型代码
        /// </summary>
        public string LXDM { get; set; }    
        /// <summary>
        /// 类型名称
        /// </summary>
        public string LXMC { get; set; }    
        /// <summary>
        /// 默认
        /// </summary>
        public int XTMR { get; set; }    

    }
}
