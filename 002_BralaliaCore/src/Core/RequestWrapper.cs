using System;
using Newtonsoft.Json.Linq;

namespace Bralalia.Core
{
    /// <summary>The request's name/value pairs plus one settings XML that describes a query or a table edit.</summary>
    public class RequestWrapper
    {
        public static RequestWrapper Instance() { throw new NotImplementedException(); }
        /// <summary>Case-insensitive; null when absent; "table.col" reads key "col".</summary>
        public string this[string name] { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public RequestWrapper SetRequestData(JToken values) { throw new NotImplementedException(); }
        public RequestWrapper SetRequestData(string name, string value) { throw new NotImplementedException(); }
        public RequestWrapper LoadSettingXmlString(string xml) { throw new NotImplementedException(); }
        public ParamQuery ToParamQuery() { throw new NotImplementedException(); }
        public ParamInsert ToParamInsert() { throw new NotImplementedException(); }
        public ParamUpdate ToParamUpdate() { throw new NotImplementedException(); }
        public ParamDelete ToParamDelete() { throw new NotImplementedException(); }
    }
}
