using System;
using System.IO;
using System.Runtime.CompilerServices;
using System.Web.Hosting;
using Bralalia.Data;

namespace APIWeb.Tests
{
    /// <summary>
    /// The site as ASP.NET hosts it, in its own AppDomain (ApplicationHost, as xsp does): a temp copy of APIWeb's
    /// Global.asax, Web.config and Views with this test's output as bin/. Requests go through HttpRuntime, so actions that
    /// read HttpContext (uploads) and the Razor views run as on the server; the stand-in's files are in the site's App_Data.
    /// </summary>
    public sealed class TestSite : IDisposable
    {
        public string Root { get; } = Path.Combine(Path.GetTempPath(), "apiweb-site-" + Guid.NewGuid().ToString("N"));
        private readonly Host host;

        public TestSite()
        {
            string web = Path.GetFullPath(Path.Combine(SourceDir(), "..", "..", "APIWeb"));
            Copy(Path.Combine(web, "Views"), Path.Combine(Root, "Views"));
            File.Copy(Path.Combine(web, "Web.config"), Path.Combine(Root, "Web.config"));
            File.Copy(Path.Combine(web, "Global.asax"), Path.Combine(Root, "Global.asax"));
            Copy(AppDomain.CurrentDomain.BaseDirectory, Path.Combine(Root, "bin"));
            host = (Host)ApplicationHost.CreateApplicationHost(typeof(Host), "/", Root);
        }

        /// <summary>"status body" of a request (url with its query string).</summary>
        public string Send(string verb, string url, string contentType = null, byte[] body = null) { return host.Send(verb, url, contentType, body); }

        /// <summary>Runs SQL on the site's business database.</summary>
        public void Execute(string sql) { host.Execute(sql); }
        public string Scalar(string sql) { return host.Scalar(sql); }

        public void Dispose()
        {
            try { Directory.Delete(Root, true); } catch (IOException) { } catch (UnauthorizedAccessException) { }
        }

        private static string SourceDir([CallerFilePath] string file = "") { return Path.GetDirectoryName(file); }

        private static void Copy(string from, string to)
        {
            Directory.CreateDirectory(to);
            foreach (var f in Directory.GetFiles(from)) File.Copy(f, Path.Combine(to, Path.GetFileName(f)));
            foreach (var d in Directory.GetDirectories(from)) Copy(d, Path.Combine(to, Path.GetFileName(d)));
        }

        /// <summary>Runs inside the site's AppDomain: requests through HttpRuntime, SQL on the site's database.</summary>
        public sealed class Host : MarshalByRefObject
        {
            public string Send(string verb, string url, string contentType, byte[] body)
            {
                var output = new StringWriter();
                var parts = url.Split('?');
                var request = new Request(parts[0], parts.Length > 1 ? parts[1] : "", output, verb, contentType, body ?? new byte[0]);
                System.Web.HttpRuntime.ProcessRequest(request);
                return request.Status + " " + output;
            }

            public void Execute(string sql) { using (var db = Db.Context("Bus")) db.Sql(sql).Execute(); }
            public string Scalar(string sql) { using (var db = Db.Context("Bus")) return db.Sql(sql).QuerySingle<string>(); }

            private sealed class Request : SimpleWorkerRequest
            {
                private readonly string verb, contentType;
                private readonly byte[] body;
                public Request(string page, string query, TextWriter output, string verb, string contentType, byte[] body) : base(page, query, output)
                {
                    this.verb = verb; this.contentType = contentType; this.body = body;
                }
                public int Status { get; private set; }
                public override void SendStatus(int statusCode, string statusDescription) { Status = statusCode; base.SendStatus(statusCode, statusDescription); }
                public override string GetHttpVerbName() { return verb; }
                public override string GetKnownRequestHeader(int index)
                {
                    if (index == HeaderContentType) return contentType;
                    if (index == HeaderContentLength) return body.Length.ToString();
                    return base.GetKnownRequestHeader(index);
                }
                public override byte[] GetPreloadedEntityBody() { return body; }
                public override bool IsEntireEntityBodyIsPreloaded() { return true; }
            }
        }
    }
}
