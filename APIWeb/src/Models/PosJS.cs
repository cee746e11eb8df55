/*
 * PosJS model with four string columns, served by a ServiceBase subclass that adds no members of
 * its own.
 */
using Bralalia.Core;

namespace API.Web.Models
{
    public class PosJSService : ServiceBase<PosJS>
    {
    }

    /// <summary>
    /// 收银方式 (cashier settlement method)
    /// </summary>
    public class PosJS : ModelBase
    {
        public string JSDM { get; set; }
        public string JSMC { get; set; }
        public string XZDM { get; set; }
        public string JSZL { get; set; }
    }
}
