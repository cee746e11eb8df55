using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Net.Http;
using System.Web.Http;
using Xunit;

// Tests share one AppDomain setting (DataDirectory), so they run one after another.
[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace APIWeb.Tests
{
    /// <summary>
    /// The program as Application_Start sets it up, in memory: a Web API HttpServer configured by the app's own
    /// WebApiConfig.Register, an HttpClient on it, and a fresh, empty data folder ("DataDirectory") per instance,
    /// in which the SQL Server stand-in creates its databases (connection strings Sys/Bus and actID come from App.config).
    /// Use: <c>using (var app = new TestApp()) { var r = app.Get("api/SupplierApi?pageindex=0&amp;pagesize=10"); }</c>
    /// </summary>
    public sealed class TestApp : IDisposable
    {
        public string DataDirectory { get; }
        private readonly HttpServer server;
        private readonly HttpClient client;

        public TestApp()
        {
            KeepAppConfig();
            DataDirectory = Path.Combine(Path.GetTempPath(), "apiweb-tests-" + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(DataDirectory);
            AppDomain.CurrentDomain.SetData("DataDirectory", DataDirectory);

            var config = new HttpConfiguration();
            API.Web.WebApiConfig.Register(config);
            config.IncludeErrorDetailPolicy = IncludeErrorDetailPolicy.Always;
            server = new HttpServer(config);
            client = new HttpClient(server) { BaseAddress = new Uri("http://localhost/") };
        }

        /// <summary>
        /// Mono: once System.Web starts in this AppDomain (ApplicationHost, HttpRuntime, HttpUtility), ConfigurationManager
        /// reads the web configuration (outside a site: machine.config only) instead of App.config. Puts App.config back.
        /// </summary>
        private static void KeepAppConfig()
        {
            // Starts System.Web here: ImageUtil reads HostingEnvironment inside a request, which would switch it mid-test.
            if (System.Web.Hosting.HostingEnvironment.IsHosted) return;
            if (ConfigurationManager.ConnectionStrings["Sys"] != null) return;
            var client = typeof(ConfigurationManager).Assembly.GetType("System.Configuration.ClientConfigurationSystem");
            var change = typeof(ConfigurationManager).GetMethod("ChangeConfigurationSystem", BindingFlags.NonPublic | BindingFlags.Static);
            change.Invoke(null, new[] { Activator.CreateInstance(client, true) });
        }

        /// <summary>Runs the start-up calls of Application_Start that create/upgrade the tables.</summary>
        public TestApp Start()
        {
            Bralalia.Core.ExecuteSql.GenarateLogTable();
            Bralalia.Core.ExecuteSql.GenColumnOfLastTimeStamp();
            return this;
        }

        /// <summary>GET; returns status and body text.</summary>
        public Reply Get(string url) { return Send(new HttpRequestMessage(HttpMethod.Get, url)); }

        /// <summary>POST of a JSON text body.</summary>
        public Reply PostJson(string url, string json)
        {
            return Send(new HttpRequestMessage(HttpMethod.Post, url)
            {
                Content = new StringContent(json ?? "", System.Text.Encoding.UTF8, "application/json")
            });
        }

        public Reply Send(HttpRequestMessage request)
        {
            using (var response = client.SendAsync(request).GetAwaiter().GetResult())
            {
                return new Reply((int)response.StatusCode,
                    response.Content == null ? "" : response.Content.ReadAsStringAsync().GetAwaiter().GetResult());
            }
        }

        public void Dispose()
        {
            client.Dispose();
            server.Dispose();
            try { Directory.Delete(DataDirectory, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        public sealed class Reply
        {
            public Reply(int status, string body) { Status = status; Body = body; }
            public int Status { get; }
            public string Body { get; }
            /// <summary>The body parsed as JSON.</summary>
            public Newtonsoft.Json.Linq.JToken Json { get { return Newtonsoft.Json.Linq.JToken.Parse(Body); } }
            public override string ToString() { return Status + " " + Body; }
        }
    }
}
