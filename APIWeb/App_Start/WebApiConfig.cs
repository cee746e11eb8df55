using System.Web.Http;
using System.Web.Http.Controllers;

namespace API.Web
{
    public static class WebApiConfig
    {
        public static void Register(HttpConfiguration config)
        {
            // RequestWrapper / [JsonParam] parameters bind from the query string and the body.
            Bralalia.Core.WebApiBinding.Register(config);

            // api/{controller}/{action}; a bare api/{controller}?… reaches the list action "Get"
            // (or, where the controller names it [ActionName("")], that one).
            config.Routes.MapHttpRoute(
                name: "DefaultApi",
                routeTemplate: "api/{controller}/{action}",
                defaults: new { action = "Get" }
            );
            config.Services.Replace(typeof(IHttpActionSelector), new ListActionSelector());

            // Replies are JSON (the actions return dynamic objects, which only the JSON formatter writes).
            config.Formatters.Remove(config.Formatters.XmlFormatter);
        }

        /// <summary>Picks the action named "" for the route's default "Get" when the controller has no "Get".</summary>
        private class ListActionSelector : ApiControllerActionSelector
        {
            public override HttpActionDescriptor SelectAction(HttpControllerContext controllerContext)
            {
                var values = controllerContext.RouteData.Values;
                object action;
                if (values.TryGetValue("action", out action) && "Get".Equals(action)
                    && !GetActionMapping(controllerContext.ControllerDescriptor).Contains("Get"))
                {
                    values["action"] = "";
                }
                return base.SelectAction(controllerContext);
            }
        }
    }
}
