/*
 * Reads settings from Config/Sonma.xml and uses them to sign requests. Every lookup reloads the
 * file, so edits apply without a restart. Callers build a query string, then sign it together with
 * a timestamp using the AppSecret setting.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Security.Cryptography;
using System.Text;
using System.Xml;

namespace API.Web.Models
{
    /// <summary>
    /// SONMA接口设置：Config/Sonma.xml（HostUrl、TokenUrl、LoginUrl、TemplateUrl、AppSecret、Template）
    /// </summary>
    public class SonmaService
    {
        //站点根目录（ASP.NET下应用程序域的BaseDirectory即站点目录）下的Config/Sonma.xml
        private static string SettingFile
        {
            get { return Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Sonma.xml"); }
        }

        private XmlElement GetSettings()
        {
            XmlDocument doc = new XmlDocument();
            doc.Load(SettingFile);
            return doc.DocumentElement;
        }

        /// <summary>
        /// 读取设置文件中的一项，没有则返回空串
        /// </summary>
        public string GetInfoFromXML(string key)
        {
            // The key is an XPath relative to the root element, so "AppSecret" finds a direct
            // child; an absent node returns "".
            XmlNode node = GetSettings().SelectSingleNode(key);
            return node == null ? "" : node.InnerText.Trim();
        }

        /// <summary>
        /// 生成查询串：key=value&amp;key=value（按加入顺序，键和值做URL编码）
        /// </summary>
        public string CreateQueryString(Dictionary<string, string> parameters)
        {
            // Pairs follow the dictionary's enumeration order, and a null value becomes empty; for
            // example, a="x y" and b=null give a=x%20y&b=.
            return string.Join("&", parameters.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value ?? "")));
        }

        /// <summary>
        /// 签名：HMAC-SHA256(AppSecret, timestamp + "\n" + queryBody)，小写十六进制
        /// </summary>
        public string CreateAuthorization(string timestamp, string queryBody)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(GetInfoFromXML("AppSecret"))))
            {
                byte[] hash = hmac.ComputeHash(Encoding.UTF8.GetBytes(timestamp + "\n" + queryBody));
                // Each hash byte becomes two lowercase hex digits, 64 characters in all.
                return string.Concat(hash.Select(b => b.ToString("x2")));
            }
        }

        /// <summary>
        /// 设置文件中Template节点下的模板（包装模板）转成字符串
        /// </summary>
        public string ConvertXmlToString()
        {
            // InnerXml keeps the child markup under Template, not just its text.
            XmlNode node = GetSettings().SelectSingleNode("Template");
            return node == null ? "" : node.InnerXml.Trim();
        }
    }
}
