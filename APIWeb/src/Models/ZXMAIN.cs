/*
 * Settings bag that ZXMAINService.Set fills afresh for each user. Int properties hold single flags
 * read from configuration tables. Object properties hold whole query rows or RoleFuncsService
 * results, and callers read their members by the names the queries give them.
 */
using Bralalia.Core;
using System;

namespace API.Web.Models
{
    public class ZXMAIN : ModelBase
    {
        #region [单据调整控制]
        public int LatestPriceForJH { get; set; }
        public int LatestPriceForPF { get; set; }
        public int LatestPriceForPH { get; set; }
        public Object KCControlForPH { get; set; }
        public Object KCControlForPF { get; set; }
        /// <summary>
        /// These stay 0 when MAIN row '0' is missing, since no conversion runs in that case.
        /// </summary>
        public int KCVerifyFlagForFHD { get; set; }
        public int KCVerifyFlagForTZD { get; set; }
        #endregion
        public Object PricePrivilege { get; set; }
        public Object BillDateLimit { get; set; }
        public Object UserRight { get; set; }
        public Object GoodsAttriName { get; set; }
        public Object PricePrecision { get; set; }
        public int AutoCodeForShangPin { get; set; }
        public int YSForBills { get; set; }
        public int UseXYSH { get; set; }
        public int XYControlPoint {get;set;}
        public int XYSHControl { get; set; }
        public int SearchWay { get; set; }
    }
}
