/*
 * Exposes login endpoints for two account kinds. The VerifyLogin pair rejects clients whose
 * version, flattened to an integer by ConvertVersion, is below that of V1.2.9, and otherwise
 * passes the raw JSON to UserService.Login. The VerifyLoginShop pair passes the request straight
 * to User_ShopService.Login with no version check. Each method returns the service result
 * unchanged.
 */
using System;
using System.Net.Http;
using System.Web.Http;
using API.Web.Models;
using Newtonsoft.Json.Linq;
using Bralalia.Core;
using Bralalia.Utils;

namespace API.Web.Controllers
{
    public class LoginApiController :ApiController
    {
        /// <summary>
        /// 验证服务端登录账户
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public object VerifyLogin(
            [JsonParam]
            dynamic request)
        {
            JObject requestObj = request as JObject;
            // The version field is read from the JSON body; a missing field yields null, which
            // ConvertVersion treats as an empty string.
            string version = requestObj.Value<string>("version");
            //版本差异化处理
            if (ConvertVersion(version) < ConvertVersion("V1.2.9"))
                return GenRet.Error("对不起,App版本过低,请升级!", "");

            var result = new UserService().Login(request);
            return result;
        }


        /// <summary>
        /// 验证服务端登录账户
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object VerifyLogin1(
            [JsonParam]
            dynamic request)
        {
            JObject requestObj = request as JObject;
            string version = requestObj.Value<string>("version");
            // Same threshold as VerifyLogin; only the error message returned differs.
            if (ConvertVersion(version) < ConvertVersion("V1.2.9"))
                return GenRet.Error("参数传递错误!", "");

            var result = new UserService().Login(request);
            return result;
        }

        /// <summary>
        /// 把版本号转换为可以比较大小的数
        /// example: V1.2.2 -->122
        /// </summary>
        /// <param name="version"></param>
        /// <returns></returns>
        private int ConvertVersion(string version)
        {
            // Strips both cases of the prefix letter and every dot before parsing, so V1.2.9
            // becomes 129 and v1.3.0 becomes 130, which passes the check against 129.
            string tempVersion = (version ?? "").Replace("v", "").Replace("V", "").Replace(".", "");
            // Any other leftover character makes the result 0, which is below 129, so both
            // VerifyLogin methods reject such requests.
            if (!tempVersion.IsNumber())
                return 0;

            return tempVersion.To<int>();
        }


        /// <summary>
        /// 验证服务端门店登录账户
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        [System.Web.Mvc.HttpPost]
        public object VerifyLoginShop(
            [JsonParam]
            dynamic request)
        {
            var result = new User_ShopService().Login(request);
            return result;
        }


        /// <summary>
        /// 验证服务端门店登录账户
        /// </summary>
        /// <param name="request"></param>
        /// <returns></returns>
        public object VerifyLoginShop1(
            [JsonParam]
            dynamic request)
        {
            var result = new User_ShopService().Login(request);
            return result;
        }

    }
}
