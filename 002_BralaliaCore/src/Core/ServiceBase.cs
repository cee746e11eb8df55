using System;
using System.Collections.Generic;
using Bralalia.Data;
using Newtonsoft.Json.Linq;

namespace Bralalia.Core
{
    /// <summary>What an edit hook receives.</summary>
    public class EditEventArgs
    {
        public JToken form { get; set; }
        public bool formIsNew { get; set; }
        /// <summary>The stored master row, or an empty JObject when none was found.</summary>
        public object formOld { get; set; }
        public JToken row { get; set; }
        public JToken list { get; set; }
        public OptType type { get; set; }
        public int executeValue { get; set; }
        public IDbContext db { get; set; }
        public RequestWrapper wrapper { get; set; }
    }

    /// <summary>Base of the services: the database of the service's module ([Module], else Bus), queries, the edit pipeline.</summary>
    public class ServiceBase<T> where T : ModelBase, new()
    {
        protected IDbContext db { get { throw new NotImplementedException(); } }
        protected MsgHolder Msg { get { throw new NotImplementedException(); } }

        protected void Logger(string operation, Action action, Action<Exception> onError = null, Action onFinally = null) { throw new NotImplementedException(); }

        public dynamic GetDynamicListWithPaging(ParamQuery param) { throw new NotImplementedException(); }
        public List<dynamic> GetDynamicList(ParamQuery param) { throw new NotImplementedException(); }
        public dynamic GetDynamic(ParamQuery param) { throw new NotImplementedException(); }
        public T GetModel(ParamQuery param) { throw new NotImplementedException(); }
        public List<T> GetModelList(ParamQuery param) { throw new NotImplementedException(); }
        protected TField GetField<TField>(ParamQuery param) { throw new NotImplementedException(); }

        protected int Edit(RequestWrapper formWrapper, RequestWrapper listWrapper, JObject data) { throw new NotImplementedException(); }
        public int Update(ParamUpdate param) { throw new NotImplementedException(); }
        protected int Insert(ParamInsert param) { throw new NotImplementedException(); }
        protected string GetNewKey(string field, string rule, int qty = 1) { throw new NotImplementedException(); }
        protected string ConvertPinYin(string text) { throw new NotImplementedException(); }

        protected IInsertBuilder BuilderParse(ParamInsert param) { throw new NotImplementedException(); }
        protected IUpdateBuilder BuilderParse(ParamUpdate param) { throw new NotImplementedException(); }
        protected IDeleteBuilder BuilderParse(ParamDelete param) { throw new NotImplementedException(); }

        protected virtual bool OnBeforEdit(EditEventArgs arg) { return true; }
        protected virtual bool OnBeforEditMaster(EditEventArgs arg) { return true; }
        protected virtual void OnAfterEditMaster(EditEventArgs arg) { }
        protected virtual bool OnBeforEditDetail(EditEventArgs arg) { return true; }
        protected virtual void OnAfterEditDetail(EditEventArgs arg) { }
        protected virtual void OnAfterEdit(EditEventArgs arg) { }
    }
}
