using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Text.RegularExpressions;
using System.Web.Hosting;
using Xunit;

namespace APIWeb.Tests.Jobs
{
    /// <summary>J54/J55 (MVC pages): the site is hosted in-process by ASP.NET (ApplicationHost, as xsp does) from a
    /// temp copy of 001_APIWeb's Global.asax, Web.config and Views with this test's output as bin/, and pages are
    /// rendered by their real Razor views. The statement page's data URL is then answered by the same hosted program
    /// from rows put in its database.</summary>
    public class PagesTests
    {
        [Fact]
        public void Pages_render_with_their_values_and_the_statement_url_gives_the_stored_rows()
        {
            using (var site = new Site())
            {
                Assert.StartsWith("200 ", site.Get("Home/ApiTest", ""));
                Assert.Contains("<span id=\"port\">80</span>", site.Get("Home/Index", ""));
                Assert.Contains("djlx=8&amp;djbh=XS1", site.Get("Report/BillDetail", "tenantcode=T01&djbh=XS1&djlx=8"));

                string page = site.Get("Report/KHWLZMX", "tenantcode=T01&khdm=K0001&rq_s=2024-05-01&rq_e=2024-05-31");
                Assert.StartsWith("200 ", page);
                // (System.Web's HttpUtility would switch this domain to the web configuration: Mono.)
                string url = System.Net.WebUtility.HtmlDecode(Regex.Match(page, "data-url=\"/([^\"]*)\"").Groups[1].Value);
                Assert.Equal("api/DKGZTApi/GetWLZMX?tenantcode=T01&khdm=K0001&rq_s=2024-05-01&rq_e=2024-05-31", url);

                site.Execute("INSERT INTO ShangPin (SPDM, SPMC) VALUES ('A1001', 'Shirt')");
                site.Execute("INSERT INTO PFXHD (DJBH, RQ, DM1, SL, JE, BZ) VALUES ('XS1', '2024-05-20', 'K0001', 3, 30, '')");
                site.Execute("INSERT INTO PFXHDMX (DJBH, MXBH, SPDM, CKJ, ZK, DJ, SL, JE) VALUES ('XS1', 1, 'A1001', 10, 1, 10, 3, 30)");
                string reply = site.Get(url.Split('?')[0], url.Split('?')[1]);
                Assert.StartsWith("200 ", reply);
                var data = Newtonsoft.Json.Linq.JToken.Parse(reply.Substring(4))["data"];
                Assert.Equal(30m, (decimal)data["totalForSale"]);
                Assert.Equal("XS1", (string)data["orders"]["SummaryOfDate"][0]["orders"][0]["DJBH"]);
            }
        }

        /// <summary>The temp site and the ASP.NET host in its own AppDomain.</summary>
        private sealed class Site : IDisposable
        {
            private readonly string root = Path.Combine(Path.GetTempPath(), "apiweb-site-" + Guid.NewGuid().ToString("N"));
            private readonly PageHost host;

            public Site()
            {
                string web = Path.GetFullPath(Path.Combine(SourceDir(), "..", "..", "..", "001_APIWeb"));
                Copy(Path.Combine(web, "Views"), Path.Combine(root, "Views"));
                File.Copy(Path.Combine(web, "Web.config"), Path.Combine(root, "Web.config"));
                File.Copy(Path.Combine(web, "Global.asax"), Path.Combine(root, "Global.asax"));
                Copy(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(root, "bin"));
                host = (PageHost)ApplicationHost.CreateApplicationHost(typeof(PageHost), "/", root);
            }

            /// <summary>"status body" of a GET of the page.</summary>
            public string Get(string page, string query) { return host.Get(page, query); }

            /// <summary>Runs SQL on the site's business database (the stand-in's files in the site's App_Data).</summary>
            public void Execute(string sql) { host.Execute(sql); }

            public void Dispose()
            {
                try { Directory.Delete(root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
            }

            private static string SourceDir([CallerFilePath] string file = "") { return Path.GetDirectoryName(file); }

            private static void Copy(string from, string to)
            {
                Directory.CreateDirectory(to);
                foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
                foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
            }
        }

        /// <summary>Runs inside the site's AppDomain: one request through HttpRuntime.</summary>
        public sealed class PageHost : MarshalByRefObject
        {
            public string Get(string page, string query)
            {
                var output = new StringWriter();
                var request = new Request(page, query, output);
                System.Web.HttpRuntime.ProcessRequest(request);
                return request.Status + " " + output;
            }

            public void Execute(string sql)
            {
                using (var db = Bralalia.Data.Db.Context("Bus")) db.Sql(sql).Execute();
            }

            private sealed class Request : SimpleWorkerRequest
            {
                public Request(string page, string query, TextWriter output) : base(page, query, output) { }
                public int Status { get; private set; }
                public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; base.SendStatus(statusCode, statusDescription); }
            }
        }
    }
}
