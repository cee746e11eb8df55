namespace API.Web.Models
{
    using Bralalia.Core;

    /// <summary>
    /// 商品移仓申请单 (YCJRD header, YCJRDMX lines), keyed by DJBH, which is generated when the
    /// request is first saved.
    /// </summary>
    public class YCJRD : ModelBase
    {
    }
}
