/*
 * DanWei model with two string columns, served by an otherwise empty ServiceBase subclass.
 */
using Bralalia.Core;

namespace API.Web.Models
{
    public class DanWeiService : ServiceBase<DanWei>
    {
    }

    /// <summary>
    /// 计量单位
    /// </summary>
    public class DanWei : ModelBase
    {
        public string DWDM { get; set; }
        public string DWMC { get; set; }
    }
}
