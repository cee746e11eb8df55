using System.Collections.Generic;
using System.Linq;
using Bralalia.Core;

namespace API.Web.Models
{
    public class YHZHService : ServiceBase<YHZH>
    {
        /// <summary>
        /// 设置银行帐户是否可用: an account is disabled (IsEnable 0) when the client configuration
        /// (WangPu_UIConfigure, TableName 'YHZH', NameKey = ZHDM) hides it; every other account is enabled.
        /// </summary>
        public void SetBankEnable(List<YHZH> list)
        {
            if (list == null || list.Count == 0) return;

            string sql = "SELECT NameKey FROM WangPu_UIConfigure WHERE TableName = @0 AND IsVisible = 0";
            List<string> hidden = db.Sql(sql, "YHZH").QueryMany<string>();

            foreach (YHZH item in list)
                item.IsEnable = hidden.Any(code => string.Equals(code, item.ZHDM, System.StringComparison.OrdinalIgnoreCase)) ? 0 : 1;
        }
    }

    /// <summary>
    /// 银行帐户
    /// </summary>
    public class YHZH : ModelBase
    {
        public string ZHDM { get; set; }
        public string ZHMC { get; set; }
        /// <summary>
        /// 1 = usable, 0 = not usable (set by YHZHService.SetBankEnable)
        /// </summary>
        public int IsEnable { get; set; }
    }
}
