using System;
using System.Web.Http;
using System.Web.Http.Controllers;

namespace Bralalia.Core
{
    /// <summary>On a parameter: the JSON (or form) body as a JObject.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class JsonParamAttribute : ParameterBindingAttribute
    {
        public override HttpParameterBinding GetBinding(HttpParameterDescriptor parameter) { throw new NotImplementedException(); }
    }

    /// <summary>The Web API registration of the framework's binding.</summary>
    public static class WebApiBinding
    {
        /// <summary>Makes an action parameter of type RequestWrapper get the query-string values and the fields
        /// of a form or JSON object body.</summary>
        public static void Register(HttpConfiguration config) { throw new NotImplementedException(); }
    }
}
