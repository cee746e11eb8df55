/*
 * Plain data holders with no logic. AppUserContext carries a user's codes and name, an IsAdmin
 * flag, a store code and name, lists of lookup records, several untyped List<object> sets and
 * single settings objects. AppUserContext_Shop is a smaller, shop-oriented variant with a user ID,
 * codes, a Shop, staff and cashier lists and the same UserPrice list type. Nothing here fills or
 * checks the values, so every property starts as null, except IsAdmin (false) and StoreCode (0).
 */
using Bralalia.Core;
using Bralalia.Data;
using System.Collections.Generic;
using Bralalia.Utils;
using System.Data.OleDb;
using System.Dynamic;

namespace API.Web.Models
{
    public class AppUserContext
    {
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public bool IsAdmin { get; set; }
        public string YGDM { get; set; }
        public string YGMC { get; set; }
        public int StoreCode { get; set; }
        public string StoreName { get; set; }

        public List<UserPrice> UserPrice { get; set; }
        public List<YuanGong> YuanGong { get; set; }
        public List<TMModel> TMRules { get; set; }
        public List<DDLX> DDLX { get; set; }
        public List<FHLX> FHLX { get; set; }
        public List<RKLX> RKLX { get; set; }
        public List<YHZH> YHZH { get; set; }
        public List<FYKM> FYKM { get; set; }
        public List<GHSLB> GHSLB { get; set; }
        public List<DanWei> DanWei { get; set; }

        public UserParams UserParams { get; set; }
        /// <summary>
        /// These lists are untyped, so each reader must know the element shape that was stored.
        /// </summary>
        public List<object> UserAreas { get; set; }
        public List<object> UserChannels { get; set; }
        public List<object> UserBreeds { get; set; }
        public List<object> UserStocksBrowse { get; set; }
        public List<object> UserStocksBrowseAnalyse { get; set; }
        public List<object> UserStocks { get; set; }
        public List<object> UserCustomers { get; set; }
        public List<object> UserVendors { get; set; }
        public ZXMAIN ZXMAIN { get; set; }
        public List<Function> Functions { get; set; }
        public ParamSetting ParamSetting { get; set; }
        public List<UIConfigure> UIConfigure { get; set; }
        public PFTemplate PFTemplate { get; set; }
    }

    public class AppUserContext_Shop
    {
        public string UserID { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public string SYTCode { get; set; }
        public Shop ShopInfo { get; set; }
        public List<DianYuan> DianYuan { get; set; }
        public List<PosJS> CashierWay { get; set; }
        public List<UserPrice> UserPrice { get; set; }
    }
}
