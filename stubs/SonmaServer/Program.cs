// Stand-in of the SONMA server (not the real service), for SONMAApiController/SonmaService to talk to on 127.0.0.1.
// It reads TokenUrl, LoginUrl, TemplateUrl and AppSecret from the app's settings file (APIWeb/Config/Sonma.xml):
//   GET  TokenUrl?exp=..&scope=..  checks the Timestamp header (within 5 minutes) and the Authorization header
//                                  (hex HMAC-SHA256 with AppSecret of timestamp + "\n" + query) and answers {"token": ...}
//                                  issued for that request (valid until exp, for that scope);
//   POST LoginUrl   username=..&password=..  a plain sign-in: answers {"token": ...} for the posted user;
//   POST TemplateUrl token=..&template=..    checks the token and stores the template, answering what it stored.
// Start: mono SonmaServer.exe <port> <path of Sonma.xml>; it prints
// "SonmaServer listening on http://127.0.0.1:<port>/" once it accepts requests.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Net;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Web.Script.Serialization;
using System.Xml;

namespace SonmaServer
{
    public class Program
    {
        class Token
        {
            public string Subject;
            public long Exp;
        }

        static readonly ConcurrentDictionary<string, Token> tokens = new ConcurrentDictionary<string, Token>();
        static readonly List<Dictionary<string, object>> templates = new List<Dictionary<string, object>>();
        static string tokenUrl, loginUrl, templateUrl, secret;

        public static int Main(string[] args)
        {
            if (args.Length < 2)
            {
                Console.Error.WriteLine("usage: SonmaServer.exe <port> <path of Sonma.xml>");
                return 2;
            }
            string port = args[0], settings = args[1];
            XmlDocument doc = new XmlDocument();
            doc.Load(settings);
            Func<string, string> get = key => { XmlNode n = doc.DocumentElement.SelectSingleNode(key); return n == null ? "" : n.InnerText.Trim(); };
            tokenUrl = get("TokenUrl"); loginUrl = get("LoginUrl"); templateUrl = get("TemplateUrl"); secret = get("AppSecret");

            HttpListener listener = new HttpListener();
            string prefix = "http://127.0.0.1:" + int.Parse(port) + "/";
            listener.Prefixes.Add(prefix);
            listener.Start();
            Console.WriteLine("SonmaServer listening on " + prefix);
            Console.Out.Flush();
            while (true)
            {
                HttpListenerContext ctx = listener.GetContext();
                ThreadPool.QueueUserWorkItem(_ => Handle(ctx));
            }
        }

        static void Handle(HttpListenerContext ctx)
        {
            int status = 200;
            object answer;
            try
            {
                string path = ctx.Request.Url.AbsolutePath.TrimEnd('/');
                string method = ctx.Request.HttpMethod;
                if (path == tokenUrl.TrimEnd('/') && method == "GET") answer = IssueToken(ctx.Request, ref status);
                else if (path == loginUrl.TrimEnd('/') && method == "POST") answer = Login(ReadForm(ctx.Request), ref status);
                else if (path == templateUrl.TrimEnd('/') && method == "POST") answer = StoreTemplate(ReadForm(ctx.Request), ref status);
                else { status = 404; answer = Error("no such url: " + method + " " + path); }
            }
            catch (Exception e)
            {
                status = 500;
                answer = Error(e.Message);
            }
            Console.WriteLine("{0} {1} -> {2}", ctx.Request.HttpMethod, ctx.Request.Url.PathAndQuery, status);
            byte[] data = Encoding.UTF8.GetBytes(new JavaScriptSerializer().Serialize(answer));
            ctx.Response.StatusCode = status;
            ctx.Response.ContentType = "application/json; charset=utf-8";
            ctx.Response.ContentLength64 = data.Length;
            ctx.Response.OutputStream.Write(data, 0, data.Length);
            ctx.Response.Close();
        }

        static object IssueToken(HttpListenerRequest request, ref int status)
        {
            long timestamp, now = Now();
            if (!long.TryParse(request.Headers["Timestamp"], out timestamp) || Math.Abs(now - timestamp) > 300)
            {
                status = 401;
                return Error("Timestamp missing or not within 5 minutes of " + now);
            }
            // The query is signed in its canonical form: pairs in the order sent, key and value escaped as by Uri.EscapeDataString.
            string raw = request.Url.Query.TrimStart('?');
            var pairs = raw.Length == 0 ? new KeyValuePair<string, string>[0] : raw.Split('&').Select(p =>
            {
                int i = p.IndexOf('=');
                string k = i < 0 ? p : p.Substring(0, i), v = i < 0 ? "" : p.Substring(i + 1);
                return new KeyValuePair<string, string>(Uri.UnescapeDataString(k), Uri.UnescapeDataString(v));
            }).ToArray();
            string query = string.Join("&", pairs.Select(p => Uri.EscapeDataString(p.Key) + "=" + Uri.EscapeDataString(p.Value)));
            if (!string.Equals(Sign(timestamp.ToString(), query), request.Headers["Authorization"] ?? "", StringComparison.OrdinalIgnoreCase))
            {
                status = 401;
                return Error("Authorization does not match the signature of the request");
            }
            var values = pairs.GroupBy(p => p.Key).ToDictionary(g => g.Key, g => g.First().Value);
            string scope = values.ContainsKey("scope") ? values["scope"] : "";
            long exp;
            if (!values.ContainsKey("exp") || !long.TryParse(values["exp"], out exp) || exp <= now)
            {
                status = 400;
                return Error("exp missing or not in the future");
            }
            string token = NewToken("scope:" + scope, exp);
            return new Dictionary<string, object> { { "token", token }, { "exp", exp }, { "scope", scope } };
        }

        static object Login(NameValueCollection form, ref int status)
        {
            string user = form["username"];
            if (string.IsNullOrEmpty(user))
            {
                status = 400;
                return Error("username missing");
            }
            long exp = Now() + 2 * 60 * 60;
            return new Dictionary<string, object> { { "token", NewToken(user, exp) }, { "username", user }, { "exp", exp } };
        }

        static object StoreTemplate(NameValueCollection form, ref int status)
        {
            Token token;
            if (string.IsNullOrEmpty(form["token"]) || !tokens.TryGetValue(form["token"], out token) || token.Exp <= Now())
            {
                status = 401;
                return Error("token unknown or expired");
            }
            if (string.IsNullOrEmpty(form["template"]))
            {
                status = 400;
                return Error("template missing");
            }
            lock (templates)
            {
                var stored = new Dictionary<string, object>
                {
                    { "id", templates.Count + 1 }, { "user", token.Subject }, { "template", form["template"] },
                    { "time", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss") }
                };
                templates.Add(stored);
                return stored;
            }
        }

        static NameValueCollection ReadForm(HttpListenerRequest request)
        {
            using (StreamReader reader = new StreamReader(request.InputStream, Encoding.UTF8))
                return HttpUtility.ParseQueryString(reader.ReadToEnd(), Encoding.UTF8);
        }

        static string NewToken(string subject, long exp)
        {
            byte[] bytes = new byte[16];
            using (RandomNumberGenerator rng = RandomNumberGenerator.Create()) rng.GetBytes(bytes);
            string token = string.Concat(bytes.Select(b => b.ToString("x2")));
            tokens[token] = new Token { Subject = subject, Exp = exp };
            return token;
        }

        static string Sign(string timestamp, string query)
        {
            using (HMACSHA256 hmac = new HMACSHA256(Encoding.UTF8.GetBytes(secret)))
                return string.Concat(hmac.ComputeHash(Encoding.UTF8.GetBytes(timestamp + "\n" + query)).Select(b => b.ToString("x2")));
        }

        static long Now()
        {
            return (long)(DateTime.UtcNow - new DateTime(1970, 1, 1, 0, 0, 0, DateTimeKind.Utc)).TotalSeconds;
        }

        static Dictionary<string, object> Error(string message)
        {
            return new Dictionary<string, object> { { "error", message } };
        }
    }
}
