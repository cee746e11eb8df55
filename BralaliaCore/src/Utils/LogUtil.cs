using System;
using System.Diagnostics;
using System.IO;
using System.Web.Hosting;

namespace Bralalia.Utils
{
    /// <summary>Error log: each entry goes to System.Diagnostics.Trace and is appended to
    /// App_Data/Logs/error-yyyyMMdd.log under the site (under the program's folder outside a site).</summary>
    public static class LogUtil
    {
        private static readonly object Gate = new object();

        public static void Error(Exception e)
        {
            if (e == null) return;
            string text = string.Format("{0:yyyy-MM-dd HH:mm:ss} ERROR {1}", DateTime.Now, e);
            Trace.TraceError(text);
            try
            {
                string root = HostingEnvironment.IsHosted ? HostingEnvironment.MapPath("~/App_Data") : AppDomain.CurrentDomain.BaseDirectory;
                string folder = Path.Combine(root, "Logs");
                Directory.CreateDirectory(folder);
                lock (Gate)
                    File.AppendAllText(Path.Combine(folder, "error-" + DateTime.Now.ToString("yyyyMMdd") + ".log"), text + Environment.NewLine);
            }
            catch (IOException) { }
            catch (UnauthorizedAccessException) { }
        }
    }
}
