/*
 * Web API controller that fetches tokens and a template result from a remote HTTP service and
 * returns them wrapped by GenRet.Success. GetSign sends a signed GET whose query carries an expiry
 * and scope, then returns the token from the JSON reply. GetTemplate first posts login fields to
 * get a token, then posts that token with a template string. Both POSTs go through
 * CreatePostHttpResponse, which form-encodes the body and parses the reply as a JSON object. Every
 * URL is a host plus a path, each read from SonmaService.GetInfoFromXML by key.
 */
using System.Web.Http;
using Bralalia.Core;
using System;using System.Net.Http;using System.Net;
using System.IO;
using System.Collections.Generic;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using System.Text;
using System.Security.Cryptography; 


    
using System.Web;
using API.Web.Models;




namespace API.Web.Controllers
{
    public class SONMAApiController : ApiController
    {
        /// <summary>
        /// 获取SONMA接口获取商家信息相应token
        /// </summary>
        /// <returns></returns>
        public dynamic  GetSign(RequestWrapper requests)
        {
            var s = new SonmaService();
            // The token URL joins the HostUrl and TokenUrl values read by key.
            string url= s.GetInfoFromXML("HostUrl") +s.GetInfoFromXML("TokenUrl");
            //获取当前时间戳，计算过期时间
            TimeSpan ts = (TimeSpan)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0));
            string timestamp = string.Empty;
            // The exp value is the current Unix seconds plus 2,592,000 (30 days), so 1,700,000,000
            // gives 1,702,592,000; Convert.ToInt64 rounds any fractional seconds.
            timestamp = (Convert.ToInt64(ts.TotalSeconds) + 60 * 60 * 24 * 30).ToString();//一个月
            Dictionary<string, string> bodys = new Dictionary<string, string>();
            bodys.Add("exp", timestamp);
            bodys.Add("scope", "*");
            //获取当前时间戳
            ts = (TimeSpan)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, 0));
            // The timestamp is taken again without the offset; this same string is signed and sent
            // in the Timestamp header, so the two must match.
            timestamp = Convert.ToInt64(ts.TotalSeconds).ToString();
            // The query string built here is both signed and appended to the URL, so the signed
            // text and the sent text are identical.
            string queryBody = s.CreateQueryString(bodys);
            string hex = s.CreateAuthorization(timestamp, queryBody);//导出key

            //创建HttpWebRequest对象//返回token，用query发送请求
            HttpWebRequest webRequest = (HttpWebRequest)WebRequest.Create(url + (queryBody == "" ? "" : "?") + queryBody);
            webRequest.Method = "GET";
            webRequest.ContentType = "application/x-www-form-urlencoded";
            webRequest.CookieContainer = new CookieContainer();
            webRequest.Headers["Authorization"] = hex;
            webRequest.Headers["Timestamp"] = timestamp;
            if (webRequest.GetResponse() == null)
            {
                return GenRet.Error("鉴权获取失败,请重新获取", "");
            }

            // The body is read as UTF-8 and must be a JSON object with a token property, or the
            // lookup below yields null and ToString throws.
            HttpWebResponse response = (HttpWebResponse)webRequest.GetResponse();
            Stream responseStream = response.GetResponseStream();
            StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8"));
            string retString = reader.ReadToEnd();
            JObject jsonObject = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(retString);
            retString = jsonObject["token"].ToString();
            reader.Close();
            responseStream.Close();

            //返回token
            var result = new Dictionary<string, string>();
            result.Add("token", retString);
            return GenRet.Success("请求成功",result);
        }

        /// <summary>
        /// 获取模板
        /// </summary>
        /// <returns></returns>
        public dynamic GetTemplate()
        {
            var s = new SonmaService();
            Dictionary<string, string> bodys1 = new Dictionary<string, string>();
            bodys1.Add("username", "示例商户");
            bodys1.Add("password", "<password>");

            //获取授权
           string  url = s.GetInfoFromXML("HostUrl") + s.GetInfoFromXML("LoginUrl");
            // The login reply must hold a token property for the next step.
            var sign = CreatePostHttpResponse(url, bodys1);



            //返回token
          string token = sign["token"].ToString(); 

            Dictionary<string, string> bodys = new Dictionary<string, string>();
            bodys.Add("token", token);
            // The template value is the string from SonmaService.ConvertXmlToString, sent
            // form-encoded with the token.
            bodys.Add("template",s.ConvertXmlToString());//模板编号，包装模板编号

            //模板回传
            url= s.GetInfoFromXML("HostUrl") + s.GetInfoFromXML("TemplateUrl");
            JObject jsonObject = CreatePostHttpResponse(url, bodys);

            // Only top-level properties become dictionary entries; nested objects and arrays stay
            // as JSON tokens.
            Dictionary<string, object> result = jsonObject.ToObject<Dictionary<string, object>>();
           
            return GenRet.Success("请求成功",result);
        }

        private JObject CreatePostHttpResponse(string url, IDictionary<string, string> parameters)
        {
          
            HttpWebRequest request = WebRequest.Create(url) as HttpWebRequest;
            request.Method = "POST";
            request.ContentType = "application/x-www-form-urlencoded";
                // With null or empty parameters no body is written and ContentLength is left
                // unset.
                if (parameters != null && parameters.Count != 0)
                {
                    StringBuilder buffer = new StringBuilder();
                    // The flag puts "&" before every pair but the first, so {a:"1", b:"x y"}
                    // becomes "a=1&b=x+y"; values are URL-encoded, keys are not.
                    bool flag = true;
                    foreach (string current in parameters.Keys)
                    {
                        if (!flag)
                        {
                            buffer.AppendFormat("&{0}={1}", current, HttpUtility.UrlEncode(parameters[current]));
                        }
                        else
                        {
                            buffer.AppendFormat("{0}={1}", current, HttpUtility.UrlEncode(parameters[current]));
                            flag = false;
                        }
                    }
                    byte[] data = Encoding.UTF8.GetBytes(buffer.ToString());
                    // ContentLength is the UTF-8 byte count, not the character count, and is set
                    // before the request stream is opened.
                    request.ContentLength = (long)data.Length;
                    using (Stream outStream = request.GetRequestStream())
                    {
                        outStream.Write(data, 0, data.Length);
                    }
                }

            // The using blocks dispose the response and readers; the cast throws if the reply's
            // top level is not a JSON object.
            using (HttpWebResponse response = (request.GetResponse() as HttpWebResponse))
            using (Stream responseStream = response.GetResponseStream())
            using (StreamReader reader = new StreamReader(responseStream, Encoding.GetEncoding("utf-8")))
            {
                string retString = reader.ReadToEnd();
                JObject jsonObject = (Newtonsoft.Json.Linq.JObject)JsonConvert.DeserializeObject(retString);
                return jsonObject;
            }
        }


    }
 
}
