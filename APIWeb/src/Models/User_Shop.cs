/*
 * Logs a shop user in and builds their session context. Login reads credentials from a JSON object
 * and loads the user row by login name. It then checks the active flag and the encrypted password,
 * and resolves the user's organization to a shop code and shop record. The first failed check
 * returns a GenRet error; otherwise the result is a success that wraps the filled context.
 * User_Shop is the row model the login query maps into through its column aliases.
 */
using Bralalia.Core;
using Bralalia.Utils;
using System;
using System.Linq;

namespace API.Web.Models
{
    public class User_ShopService : ServiceBase<User_Shop>
    {
        public Object Login(Newtonsoft.Json.Linq.JObject data) 
        {
            var userCode = data.Value<string>("usercode");
            var password = data.Value<string>("password");
            var token = data.Value<string>("token");

            //用户登录
            ParamQuery pc = ParamQuery.Instance().Select("USER_ID AS UserID,USER_LOGIN_NAME AS UserCode,USER_NAME AS UserName,USER_LOGIN_PASSWD AS PassWord,USER_ORG_ID AS OrgID,USER_ACTIVE AS IsActive")
                .From("UR_USERS")
                .AndWhere("USER_LOGIN_NAME", userCode);
            // The column aliases in the select match User_Shop property names, which is how
            // GetModel fills the model; no matching login name gives null.
            var user = GetModel(pc);


            if (user == null)
            {
                return GenRet.Error("对不起,用户输入错误");
            }
            else if (user.IsActive == 0)
            {
                return GenRet.Error("对不起,该用户已停用");
            }

            // A missing or empty password becomes an empty string, so it only matches a stored
            // value that is empty after "/U" and "+" are removed.
            string pwdUser = string.IsNullOrEmpty(password) ? string.Empty : GEncypt.Encrypt(password);
            //密码被编码过  sqlserver 密码存在其他符号
            if (!pwdUser.Equals((user.PassWord ?? string.Empty).Replace("/U", "").Replace("+", "")))
                return GenRet.Error("对不起,密码输入错误");

            //获取用户关联门店
            pc = ParamQuery.Instance().Select("ORG_UNUSED1").From("SYS_ORGANIZATION")
                .AndWhere("ORG_ID", user.OrgID);
            // The shop code is read from the ORG_UNUSED1 column of the user's organization; null
            // or empty stops the login.
            var shopCode = GetField<string>(pc);//门店代码

            if (string.IsNullOrEmpty(shopCode))
            {
                return GenRet.Error("对不起,关联门店不存在");
            }

            //根据门店代码获取门店信息
            var ShopInfo = new ShopService().GetByCode(shopCode);
            if (ShopInfo == null)
            {
                return GenRet.Error("对不起,关联门店不存在");
            }
            AppUserContext_Shop appUserContext = new AppUserContext_Shop()
            {
                UserID=user.UserID,
                UserCode=user.UserCode,
                UserName=user.UserName,
                SYTCode="0",
                ShopInfo=ShopInfo
            };
            //应用用户
            SetUserContext(appUserContext);

            //返回user对象
            return GenRet.Success("登录成功", appUserContext);

        }

        /// <summary>
        /// Must run after ShopInfo is set, because the clerk query filters on ShopInfo.ShopCode and
        /// the price lookup reads ShopInfo.JGSD.
        /// </summary>
        private void SetUserContext(AppUserContext_Shop appUserContext)
        {
            ParamQuery pc;
            //营业员
            pc = Bralalia.Core.ParamQuery.Instance().Select("DYDM,DYMC,XZDM,Isnull(DYXB,'0') AS Sex,ZDZK")
                .From("DianYuan").AndWhere("XZDM","0").AndWhere("KHDM",appUserContext.ShopInfo.ShopCode);
            appUserContext.DianYuan = new DianYuanService().GetModelList(pc);

            //收银方式
            pc = Bralalia.Core.ParamQuery.Instance().Select("JSDM,JSMC,XZDM,JSZL");
            appUserContext.CashierWay=new PosJSService().GetModelList(pc);

            //设置价格参数
            appUserContext.UserPrice = new UserPriceService().GetUserPrice();
            // The match is case-sensitive on Code after upper-casing JGSD, so JGSD "a1" matches
            // Code "A1" but not "a1".
            appUserContext.ShopInfo.JGSDValue = appUserContext.UserPrice.Find(price => price.Code.Equals(appUserContext.ShopInfo.JGSD.ToUpper())).Value;
        }
    }
    /// <summary>
    /// Login treats IsActive 0 as a disabled account.
    /// </summary>
    public class User_Shop:ModelBase
    {
        public string UserID { get; set; }
        public string UserCode { get; set; }
        public string UserName { get; set; }
        public string PassWord { get; set; }
        public string OrgID { get; set; }
        public int IsActive { get; set; }
    }
}
