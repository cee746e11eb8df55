/*
 * Authenticates a user and builds the session context sent back to the client. Login looks the
 * user up by code and rejects unknown users, stopped users and password mismatches. It then fills
 * an AppUserContext with default store values, which a registered device may override.
 * SetUserContext loads reference lists, the user's restriction lists, functions, parameters, UI
 * configuration and a print template into that same object. Every lookup is a ParamQuery builder
 * handed to a service class, and the context is returned only after all of it is loaded.
 */
using System;
using System.Data;
using System.Linq;
using Bralalia.Core;
using Bralalia.Utils;
using Newtonsoft.Json.Linq;
using API.Web.Services;

namespace API.Web.Models
{
    [ModuleAttribute("Sys")]
    public class UserService : ServiceBase<SM_USER>
    {

        public object Login(JObject data)
        {
            // All three inputs come from the posted JSON; the token is used with the user name to
            // look up the device and its store.
            string userCode = data.Value<string>("usercode"), password = data.Value<string>("password"), deviceToken = data.Value<string>("token");

            ParamQuery pm = ParamQuery.Instance()
                .Select("vUserCode as UserCode, vUserName as UserName, vPassword as Password, bAdmin as Admin, bStop as Stop")
                .From("SM_USER")
                .AndWhere("vUserCode", userCode);

            // A null result means no SM_USER row has this user code.
            SM_USER user = GetModel(pm);

            if (user == null)
                return GenRet.Error("对不起,用户输入错误");

            if (user.Stop)
            {
                string text = string.Format("对不起,用户[{0}]已停用", userCode);
                return GenRet.Error(text);
            }

            // An empty or missing password is not encrypted but compared as an empty string;
            // otherwise the encrypted form is compared with the stored value after every "/U" and
            // "+" is removed from the stored side only.
            string pwdUser = string.IsNullOrEmpty(password) ? string.Empty : GEncypt.Encrypt(password);
            //密码被编码过  sqlserver 密码存在其他符号
            if (!pwdUser.Equals(user.PassWord.Replace("/U", "").Replace("+", "")))
                return GenRet.Error("对不起,密码输入错误");

            // Defaults: no employee, store code 1 and an undefined store name, kept when no device
            // record is found.
            AppUserContext appUserContext = new AppUserContext()
            {
                UserCode = user.UserCode,
                UserName = user.UserName,
                IsAdmin = user.Admin,
                YGDM = "",
                YGMC = "",
                StoreCode = 1,
                StoreName = "未定义"
            };

            // When the device is known, its store code replaces the default and the store name is
            // looked up; if WangPu_Store has no such row, the name stays at the default.
            DeviceInfo device = new DeviceInfoService().Get(deviceToken, user.UserName);
            if (device != null)
            {
                appUserContext.StoreCode = device.StoreCode;
                pm = ParamQuery.Instance().Select("StoreName").From("WangPu_Store")
                    .AndWhere("StoreCode", appUserContext.StoreCode);
                Store st = new StoreService().GetModel(pm);
                if (st != null)
                    appUserContext.StoreName = st.StoreName;
            }

            // Must run after the store is settled, because the print template loaded at the end of
            // SetUserContext is chosen by StoreCode.
            SetUserContext(appUserContext);

            return GenRet.Success("登录成功", appUserContext);
        }

        /// <summary>
        /// Fills the rest of the context in place; each block sets one property from one query.
        /// </summary>
        private void SetUserContext(AppUserContext appUserContext)
        {
            //用户价格
            appUserContext.UserPrice = new UserPriceService().GetUserPrice(appUserContext.UserCode);

            // Only employees with bWorkMan = 1 are loaded.
            ParamQuery pm = ParamQuery.Instance()
                .Select("YGDM,YGMC")
                .From("YuanGong")
                .AndWhere("bWorkMan", 1);
            appUserContext.YuanGong = new YuanGongService().GetModelList(pm);


            // Barcode rules: only TMID, STATE and BYZD1 are read from the VW_TM view.
            pm = ParamQuery.Instance().Select("TMID,STATE,BYZD1").From("VW_TM");
            appUserContext.TMRules = new TMModelService().GetModelList(pm);


            //单据类型
            pm = ParamQuery.Instance()
                .Select("DDDM,DDMC,XTMR,XZDM,BYZD1,BYZD2,BYZD4,BYZD5")
                .From("DDLX");
            appUserContext.DDLX = new DDLXService().GetModelList(pm);

            //出货方式
            pm = ParamQuery.Instance()
                .Select("LXDM,LXMC,XTMR")
                .From("FHLX");
            appUserContext.FHLX = new FHLXService().GetModelList(pm);

            //入库方式
            pm = ParamQuery.Instance()
                .Select("LXDM,LXMC,XTMR")
                .From("RKLX");
            appUserContext.RKLX = new RKLXService().GetModelList(pm);

            //银行账号
            pm = ParamQuery.Instance()
                .Select("ZHDM,ZHMC,1 AS IsEnable")
                .From("YHZH");
            // Every account is selected with IsEnable 1, and the same list the context holds is
            // then passed to SetBankEnable.
            YHZHService YHZHService = new YHZHService();
            appUserContext.YHZH = YHZHService.GetModelList(pm);
            YHZHService.SetBankEnable(appUserContext.YHZH);

            //费用科目
            pm = ParamQuery.Instance()
                .Select("KMDM,KMMC")
                .From("FYKM")
                .OrderBy("KMDM Asc");
            appUserContext.FYKM = new FYKMService().GetModelList(pm);


            pm = ParamQuery.Instance()
                .Select("LBDM, LBMC, XTMR")
                .From("GHSLB");
            appUserContext.GHSLB = new GHSLBService().GetModelList(pm);

            pm = ParamQuery.Instance()
                .Select("DWDM,DWMC")
                .From("DanWei")
                .OrderBy("DWDM");
            appUserContext.DanWei = new DanWeiService().GetModelList(pm);

            // BYZD3 becomes OnlyEditSelfBill with NULL and empty string both mapped to 0, so NULL
            // gives 0, '' gives 0 and 1 stays 1.
            pm = ParamQuery.Instance()
                .Select("UserParams.bAllAreas as AllAreas, UserParams.bAllChannels as AllChannels, UserParams.bAllBreeds as AllBreeds, UserParams.bAllStocks as AllStocks, UserParams.bAllCustomers as AllCustomers, UserParams.bAllVendors as AllVendors, UserParams.BYZD10 as StocksBrowse, UserParams.BYZD12 as StocksBrowseAnalyse,(CASE isnull(BYZD3,0) WHEN '' THEN 0 ELSE isnull(BYZD3,0) END) AS OnlyEditSelfBill,vDefine3")
                .From("UserParams")
                .AndWhere("vUserCode", appUserContext.UserCode);
            appUserContext.UserParams = new UserParamsService().GetModel(pm);

            // With no UserParams row for the user a new object stands in, so the flag checks below
            // never read from null.
            if (appUserContext.UserParams == null)
                appUserContext.UserParams = new UserParams();

            // A flag of 0 means the user is restricted, so the allowed area codes are loaded; with
            // a nonzero flag UserAreas is not loaded here. The blocks below follow the same
            // pattern for channels, breeds, stocks, browse stocks, customers and vendors.
            if (appUserContext.UserParams.AllAreas == 0)
            {
                pm = ParamQuery.Instance()
                    .Select("vUserCode AS UserCode,QYDM")
                    .From("UserAreas")
                    .AndWhere("vUserCode", appUserContext.UserCode);
                appUserContext.UserAreas = new UserParamsService().GetDynamicList(pm);
            }

            if (appUserContext.UserParams.AllChannels == 0)
            {
                pm = ParamQuery.Instance()
                    .Select("vUserCode AS UserCode,QDDM")
                    .From("USERCHANNELS")
                    .AndWhere("vUserCode", appUserContext.UserCode);
                appUserContext.UserChannels = new UserParamsService().GetDynamicList(pm);
            }

            if (appUserContext.UserParams.AllBreeds == 0)
            {
                pm = ParamQuery.Instance()
                    .Select("vUserCode AS UserCode,PPDM")
                    .From("UserBreeds")
                    .AndWhere("vUserCode", appUserContext.UserCode);
                appUserContext.UserBreeds = new UserParamsService().GetDynamicList(pm);
            }

            if (appUserContext.UserParams.AllStocks == 0)
            {
                // Stock rows also carry IKIND besides the stock code.
                pm = ParamQuery.Instance()
                    .Select("vUserCode AS UserCode,CKDM,IKIND")
                    .From("USERSTOCKS")
                    .AndWhere("vUserCode", appUserContext.UserCode);
                appUserContext.UserStocks = new UserParamsService().GetDynamicList(pm);
            }

            if (appUserContext.UserParams.StocksBrowse == 0)
            {
                pm = ParamQuery.Instance()
                    .Select("vUserCode AS UserCode,CKDM")
                    .From("UserStocksBrowse")
                    .AndWhere("vUserCode", appUserContext.UserCode);
                appUserContext.UserStocksBrowse = new UserParamsService().GetDynamicList(pm);
            }

            if (appUserContext.UserParams.StocksBrowseAnalyse == 0)
            {
                pm = ParamQuery.Instance()
                    .Select("vUserCode AS UserCode,CKDM")
                    .From("UserStocksBrowseAnalyse")
                    .AndWhere("vUserCode", appUserContext.UserCode);
                appUserContext.UserStocksBrowseAnalyse = new UserParamsService().GetDynamicList(pm);
            }

            if (appUserContext.UserParams.AllCustomers == 0)
            {
                pm = ParamQuery.Instance()
                    .Select("vUserCode AS UserCode,KHDM")
                    .From("USERCUSTOMERS")
                    .AndWhere("vUserCode", appUserContext.UserCode);
                appUserContext.UserCustomers = new UserParamsService().GetDynamicList(pm);
            }

            if (appUserContext.UserParams.AllVendors == 0)
            {
                pm = ParamQuery.Instance()
                    .Select("vUserCode AS UserCode,GHSDM")
                    .From("UserVendors")
                    .AndWhere("vUserCode", appUserContext.UserCode);
                appUserContext.UserVendors = new UserParamsService().GetDynamicList(pm);
            }

            //调整主表 WangPu_ZXMAIN
            appUserContext.ZXMAIN = new ZXMAINService().Set(appUserContext.UserCode);

            //权限
            pm = ParamQuery.Instance()
                .Select("FuncCode")
                .From("WangPu_Function");
            // The full function list is loaded first because the next call receives it together
            // with the user code to apply role and report rights.
            appUserContext.Functions = new FunctionService().GetModelList(pm);

            //报表和功能权限
            new RoleFuncsService().GetReportRight(appUserContext.Functions, appUserContext.UserCode);

            //参数
            pm = ParamQuery.Instance()
                .Select("*")
                .From("WangPu_ParamSetting")
                .AndWhere("ID", 1);
            // Only the parameter row with ID 1 is read, with all its columns.
            appUserContext.ParamSetting = new ParamSettingService().GetModel(pm);

            //客户端配置
            pm = ParamQuery.Instance()
                .Select("TableName,NameKey,CaptionName,IsVisible")
                .From("WangPu_UIConfigure");
            // All UI configuration rows are loaded, the same table that UIConfigureService.Edit
            // rewrites per table name.
            appUserContext.UIConfigure = new UIConfigureService().GetModelList(pm);

            //打印模版
            appUserContext.PFTemplate = new PFTemplateService().Get(appUserContext.StoreCode);
        }

    }

    /// <summary>
    /// Filled by Login from SM_USER with columns aliased to these names, e.g. vPassword for the
    /// password and bStop for the stopped check.
    /// </summary>
    public class SM_USER : ModelBase
    {
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public bool Admin { get; set; }
        public bool Stop { get; set; }
    }
}
