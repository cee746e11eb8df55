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
            ExecuteSql.GenarateLogTable();
            ExecuteSql.GenColumnOfLastTimeStamp();
        }
    }
}
