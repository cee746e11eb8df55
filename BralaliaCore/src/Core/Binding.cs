using System;
using System.Linq;
using System.Net.Http;
using System.Threading;
using System.Threading.Tasks;
using System.Web.Http;
using System.Web.Http.Controllers;
using System.Web.Http.Metadata;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace Bralalia.Core
{
    /// <summary>On a parameter: the JSON (or form) body as a JObject.</summary>
    [AttributeUsage(AttributeTargets.Parameter)]
    public class JsonParamAttribute : ParameterBindingAttribute
    {
        public override HttpParameterBinding GetBinding(HttpParameterDescriptor parameter) { return new RequestBodyBinding(parameter, false); }
    }

    /// <summary>The Web API registration of the framework's binding.</summary>
    public static class WebApiBinding
    {
        /// <summary>Makes an action parameter of type RequestWrapper get the query-string values and the fields
        /// of a form or JSON object body.</summary>
        public static void Register(HttpConfiguration config)
        {
            config.ParameterBindingRules.Insert(0, typeof(RequestWrapper), parameter => new RequestBodyBinding(parameter, true));
        }
    }

    /// <summary>Binds a RequestWrapper (query string + body fields) or, for [JsonParam], the body as a JObject
    /// (the query string's values when no JSON object or form is sent).</summary>
    internal class RequestBodyBinding : HttpParameterBinding
    {
        private readonly bool wrapper;

        public RequestBodyBinding(HttpParameterDescriptor descriptor, bool wrapper) : base(descriptor) { this.wrapper = wrapper; }

        public override bool WillReadBody { get { return true; } }

        public override async Task ExecuteBindingAsync(ModelMetadataProvider metadataProvider, HttpActionContext actionContext, CancellationToken cancellationToken)
        {
            var request = actionContext.Request;
            var query = new JObject();
            foreach (var pair in request.GetQueryNameValuePairs().Where(p => !string.IsNullOrEmpty(p.Key)))
                query[pair.Key] = pair.Value;
            var body = await ReadBody(request.Content);
            if (wrapper)
                SetValue(actionContext, RequestWrapper.Instance().SetRequestData(query).SetRequestData(body));
            else
                SetValue(actionContext, body ?? query);
        }

        private static async Task<JObject> ReadBody(HttpContent content)
        {
            if (content == null) return null;
            var mediaType = content.Headers.ContentType == null ? "" : content.Headers.ContentType.MediaType ?? "";
            if (mediaType.Equals("application/x-www-form-urlencoded", StringComparison.OrdinalIgnoreCase))
            {
                var form = await content.ReadAsFormDataAsync();
                var fields = new JObject();
                foreach (string key in form.AllKeys.Where(k => !string.IsNullOrEmpty(k))) fields[key] = form[key];
                return fields;
            }
            if (mediaType.StartsWith("multipart/form-data", StringComparison.OrdinalIgnoreCase))
            {
                // The files stay for HttpContext.Current.Request.Files; the fields come from the host's parsed form.
                var context = System.Web.HttpContext.Current;
                if (context == null) return null;
                var fields = new JObject();
                foreach (string key in context.Request.Form.AllKeys.Where(k => !string.IsNullOrEmpty(k))) fields[key] = context.Request.Form[key];
                return fields;
            }
            if (mediaType.Length > 0 && mediaType.IndexOf("json", StringComparison.OrdinalIgnoreCase) < 0) return null;
            var text = (await content.ReadAsStringAsync() ?? "").Trim();
            if (!text.StartsWith("{")) return null;
            try
            {
                return JsonConvert.DeserializeObject<JToken>(text, new JsonSerializerSettings { DateParseHandling = DateParseHandling.None, FloatParseHandling = FloatParseHandling.Decimal }) as JObject;
            }
            catch (JsonException)
            {
                return null;
            }
        }
    }
}
