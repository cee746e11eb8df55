using System.Web;

namespace Bralalia.Utils
{
    /// <summary>Values of the current web request (HttpContext.Current); empty outside a request.</summary>
    public static class ZHttp
    {
        /// <summary>The query-string value <paramref name="name"/> of the current request, or null.</summary>
        public static string GetQueryString(string name)
        {
            var ctx = HttpContext.Current;
            return ctx == null ? null : ctx.Request.QueryString[name];
        }

        /// <summary>The host name the current request was sent to.</summary>
        public static string Host
        {
            get { var ctx = HttpContext.Current; return ctx == null ? string.Empty : ctx.Request.Url.Host; }
        }

        /// <summary>The port the current request was sent to.</summary>
        public static int Port
        {
            get { var ctx = HttpContext.Current; return ctx == null ? 0 : ctx.Request.Url.Port; }
        }
    }
}
