using System.Web.Http;
using System.Web.Mvc;
using System.Web.Routing;
using Bralalia.Core;

namespace API.Web
{
    public class WebApiApplication : System.Web.HttpApplication
    {
        protected void Application_Start()
        {
            GlobalConfiguration.Configure(WebApiConfig.Register);
            RouteConfig.RegisterRoutes(RouteTable.Routes);

            // Create the log table and bring the business tables up to this version.
            // TODO(build): enable once the data layer and the SQL Server stand-in are in.
            // ExecuteSql.GenarateLogTable();
            // ExecuteSql.GenColumnOfLastTimeStamp();
        }
    }
}
