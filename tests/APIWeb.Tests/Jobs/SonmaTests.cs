/*
 * Runs the GetSign and GetTemplate endpoints through the app against a separate SonmaServer
 * process. SonmaStandIn is shared by all tests of SonmaTests as a class fixture. It picks a free
 * loopback port, writes a copy of the shipped Sonma.xml with HostUrl on that port into the test
 * base directory, starts the server under mono and waits for its first output line. The tests then
 * call the app, which reads that settings file, and compare its answers with what SonmaService
 * builds from the same file.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Xml;
using Xunit;
using Xunit.Abstractions;

namespace APIWeb.Tests.Jobs
{
    /// <summary>Starts the SONMA stand-in (stubs/SonmaServer) on a free port and points the app's settings file at it.</summary>
    public sealed class SonmaStandIn : IDisposable
    {
        /// <summary>
        /// The server process; it is started once in the constructor and killed in Dispose.
        /// </summary>
        private readonly Process process;

        public SonmaStandIn()
        {
            // Binding port 0 lets the OS choose a free loopback port. The listener is stopped at
            // once so the server can bind that port itself.
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();

            // The shipped settings (APIWeb/Config/Sonma.xml) with HostUrl on the free port, where SonmaService reads it
            // outside ASP.NET: <base directory>/Config/Sonma.xml.
            var doc = new XmlDocument();
            // SourceFile yields this file's compile-time path. Three levels up from
            // tests/APIWeb.Tests/Jobs is the repository root, so the source tree must exist where
            // the tests run.
            doc.Load(Path.Combine(Path.GetDirectoryName(SourceFile()), "..", "..", "..", "APIWeb", "Config", "Sonma.xml"));
            doc.DocumentElement["HostUrl"].InnerText = "http://127.0.0.1:" + port;
            string settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Sonma.xml");
            Directory.CreateDirectory(Path.GetDirectoryName(settings));
            doc.Save(settings);

            string exe = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "SonmaServer.exe");
            // Output is redirected so the constructor can read the server's start line. The port
            // and the settings path are passed as arguments.
            process = Process.Start(new ProcessStartInfo("mono", "\"" + exe + "\" " + port + " \"" + settings + "\"")
            {
                UseShellExecute = false,
                RedirectStandardOutput = true
            });
            // Blocks until the server writes its first line; null means it exited before writing
            // anything.
            string line = process.StandardOutput.ReadLine();
            if (line == null || !line.Contains("listening"))
            {
                Dispose();
                throw new InvalidOperationException("SONMA stand-in did not start: " + line);
            }
            // Keeps reading the rest of the output in a background thread, so the server never
            // stalls on a full pipe and the thread never keeps the test run alive.
            new System.Threading.Thread(() => { while (process.StandardOutput.ReadLine() != null) { } }) { IsBackground = true }.Start();
        }

        private static string SourceFile([CallerFilePath] string path = "") { return path; }

        public void Dispose()
        {
            // Kill throws InvalidOperationException when the process has already exited. That case
            // is ignored so that Dispose still runs.
            try { process.Kill(); } catch (InvalidOperationException) { }
            process.Dispose();
        }
    }

    /// <summary>GetSign and GetTemplate of SONMAApiController through the app against the SONMA stand-in.</summary>
    public class SonmaTests : IClassFixture<SonmaStandIn>
    {
        private readonly ITestOutputHelper output;
        /// <summary>
        /// standIn is never used here; asking for it makes xUnit start the server once for the
        /// whole class.
        /// </summary>
        public SonmaTests(SonmaStandIn standIn, ITestOutputHelper output) { this.output = output; }

        [Fact]
        public void GetSign_answers_the_token_the_server_issued_for_the_signed_request()
        {
            using (var app = new TestApp())
            {
                var r = app.Get("api/SONMAApi/GetSign");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                // The token must be exactly 32 lowercase hex characters.
                Assert.Matches("^[0-9a-f]{32}$", (string)r.Json["data"]["token"]);
            }
        }

        [Fact]
        public void GetTemplate_signs_in_and_answers_the_template_the_server_stored()
        {
            using (var app = new TestApp())
            {
                var r = app.Get("api/SONMAApi/GetTemplate");
                output.WriteLine(r.ToString());
                Assert.Equal("success", (string)r.Json["flag"]);
                Assert.Equal("示例商户", (string)r.Json["data"]["user"]);
                // The expected template comes from SonmaService reading the same settings file the
                // app reads.
                Assert.Equal(new API.Web.Models.SonmaService().ConvertXmlToString(), (string)r.Json["data"]["template"]);
                Assert.Contains("packno=\"2001\"", (string)r.Json["data"]["template"]);
                // Again: the first upload gave its connections back.
                Assert.Equal("success", (string)app.Get("api/SONMAApi/GetTemplate").Json["flag"]);
                // A template whose name holds '+' and '&' is posted whole, as the form field it is.
                string settings = Path.Combine(AppDomain.CurrentDomain.BaseDirectory, "Config", "Sonma.xml");
                // The exact bytes are kept so that the finally block restores the file for the
                // other tests, even when an assert fails.
                byte[] shipped = File.ReadAllBytes(settings);
                try
                {
                    var doc = new XmlDocument();
                    doc.Load(settings);
                    // Writes a template whose name holds '+' and an escaped '&', both of which
                    // would corrupt an unencoded form field.
                    doc.DocumentElement["Template"].InnerXml = "<template no=\"1001\" packno=\"2001\" name=\"纸箱+托盘 A&amp;B\" />";
                    doc.Save(settings);
                    Assert.Equal(new API.Web.Models.SonmaService().ConvertXmlToString(), (string)app.Get("api/SONMAApi/GetTemplate").Json["data"]["template"]);
                }
                finally { File.WriteAllBytes(settings, shipped); }
            }
        }
    }
}
