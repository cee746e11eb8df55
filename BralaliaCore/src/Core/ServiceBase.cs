using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Dynamic;
using System.Globalization;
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
        private IDbContext _db;
        private readonly MsgHolder _msg = new MsgHolder();
        // The form wrapper of the base Edit while it runs: its table is the one GetNewKey numbers.
        private RequestWrapper editWrapper;

        /// <summary>The context of the service's database: the connection named by [Module], else "Bus".</summary>
        protected IDbContext db
        {
            get
            {
                if (_db == null)
                {
                    var module = (ModuleAttribute)Attribute.GetCustomAttribute(GetType(), typeof(ModuleAttribute));
                    _db = Db.Context(module != null && !string.IsNullOrEmpty(module.Module) ? module.Module : "Bus");
                }
                return _db;
            }
        }
        protected MsgHolder Msg { get { return _msg; } }

        private string TableName { get { return typeof(T).Name; } }

        /// <summary>Runs <paramref name="action"/> now; an exception is logged, handed to <paramref name="onError"/>
        /// and not rethrown; <paramref name="onFinally"/> runs last.</summary>
        protected void Logger(string operation, Action action, Action<Exception> onError = null, Action onFinally = null)
        {
            try
            {
                action();
            }
            catch (Exception e)
            {
                Trace.TraceError("{0} ({1}): {2}", operation, GetType().Name, e);
                try
                {
                    if (onError != null) onError(e);
                }
                catch (Exception inner)
                {
                    Trace.TraceError("{0}: error handler failed: {1}", operation, inner);
                }
                WriteLog(operation, e);
            }
            finally
            {
                if (onFinally != null) onFinally();
            }
        }

        /// <summary>Records the error in the Sys database's Sys_Api_Log (made at start-up); a failure here is only traced.</summary>
        private void WriteLog(string operation, Exception e)
        {
            try
            {
                using (var sys = Db.Context("Sys"))
                {
                    sys.CommandTimeout(5);
                    var name = (operation ?? "").Length > 50 ? operation.Substring(0, 50) : operation;
                    sys.Sql("insert into Sys_Api_Log(ApiName,ResponseJson,OperateDate) values(@0,@1,@2)",
                        name, GetType().Name + ": " + e, DateTime.Now).Execute();
                }
            }
            catch (Exception logError)
            {
                Trace.TraceWarning("Sys_Api_Log not written: " + logError.Message);
            }
        }

        public dynamic GetDynamicListWithPaging(ParamQuery param)
        {
            var rows = GetDynamicList(param);
            dynamic result = new ExpandoObject();
            result.rows = rows;
            result.total = param.GetData().PageSize > 0 ? db.Sql(param.ToCountSql(TableName)).QuerySingle<int>() : rows.Count;
            var summarySql = param.ToSummarySql(TableName);
            if (summarySql != null) result.summary = db.Sql(summarySql).QuerySingle<object>();
            return result;
        }
        public List<dynamic> GetDynamicList(ParamQuery param)
        {
            var rows = db.Sql(param.ToSelectSql(TableName, true)).QueryMany<dynamic>();
            // A paged "select *" keeps the paging's row number column; it is not one of the query's columns.
            foreach (DynamicRow row in rows) row.Remove("__rn");
            return rows;
        }
        public dynamic GetDynamic(ParamQuery param) { return db.Sql(param.ToSelectSql(TableName, false)).QuerySingle<object>(); }
        public T GetModel(ParamQuery param) { return db.Sql(param.ToSelectSql(TableName, false)).QuerySingle<T>(); }
        public List<T> GetModelList(ParamQuery param) { return db.Sql(param.ToSelectSql(TableName, true)).QueryMany<T>(); }
        protected TField GetField<TField>(ParamQuery param) { return db.Sql(param.ToSelectSql(TableName, false)).QuerySingle<TField>(); }

        /// <summary>Saves a master row (formWrapper, data["form"]) and its detail rows (listWrapper,
        /// data["list"].inserted/updated/deleted) in one transaction, committed only when rows were written.</summary>
        protected int Edit(RequestWrapper formWrapper, RequestWrapper listWrapper, JObject data)
        {
            var types = new Dictionary<string, OptType> { { "deleted", OptType.Delete }, { "updated", OptType.Update }, { "inserted", OptType.Insert } };
            var rowsAffected = 0;
            var ownTransaction = !(db is DbContext) || !((DbContext)db).InTransaction;
            editWrapper = formWrapper;
            Logger("编辑记录", () =>
            {
                db.UseTransaction(true);
                var arg = new EditEventArgs { db = db, form = data["form"], list = data["list"] };
                if (data["form"] != null && formWrapper != null)
                {
                    arg.wrapper = formWrapper;
                    // No stored row: formOld is an empty JObject, which marks the form as new.
                    arg.formOld = (object)GetDynamic(formWrapper.SetRequestData(arg.form).ToParamQuery()) ?? new JObject();
                    if (!OnBeforEdit(arg)) return;
                    arg.formIsNew = arg.formOld is JObject;
                    if (!OnBeforEditMaster(arg)) return;
                    formWrapper.SetRequestData(arg.form);
                    rowsAffected = arg.formIsNew
                        ? BuilderParse(formWrapper.ToParamInsert()).Execute()
                        : BuilderParse(formWrapper.ToParamUpdate()).Execute();
                    arg.executeValue = rowsAffected;
                    OnAfterEditMaster(arg);
                    // Fields the client left out are filled in from the stored row.
                    var old = arg.formOld as IDictionary<string, object>;
                    if (old != null)
                        foreach (var field in old)
                            if (arg.form[field.Key] == null) arg.form[field.Key] = JToken.FromObject(field.Value ?? string.Empty);
                }
                if (data["list"] != null && listWrapper != null)
                {
                    arg.wrapper = listWrapper;
                    foreach (var property in data["list"].Children<JProperty>())
                    {
                        if (!types.ContainsKey(property.Name)) continue;
                        foreach (var row in property.Value.Children())
                        {
                            arg.row = row;
                            arg.type = types[property.Name];
                            // A row refused by its hook is skipped.
                            if (!OnBeforEditDetail(arg)) continue;
                            listWrapper.SetRequestData(row);
                            if (arg.type == OptType.Insert) arg.executeValue = BuilderParse(listWrapper.ToParamInsert()).Execute();
                            else if (arg.type == OptType.Update) arg.executeValue = BuilderParse(listWrapper.ToParamUpdate()).Execute();
                            else arg.executeValue = BuilderParse(listWrapper.ToParamDelete()).Execute();
                            rowsAffected += arg.executeValue;
                            OnAfterEditDetail(arg);
                        }
                    }
                }
                arg.executeValue = rowsAffected;
                arg.wrapper = formWrapper;
                OnAfterEdit(arg);
                if (rowsAffected > 0)
                {
                    db.Commit();
                    Msg.Set(MsgType.Success, APP.MSG_SAVE_SUCCESS);
                }
            }, e =>
            {
                db.Rollback();
                Msg.Set(MsgType.Error, APP.MSG_SAVE_ERROR);
            });
            editWrapper = null;
            // Nothing was committed (no rows, or a hook refused): end the transaction this edit began.
            if (ownTransaction) db.Rollback();
            return rowsAffected;
        }
        public int Update(ParamUpdate param) { return BuilderParse(param).Execute(); }
        protected int Insert(ParamInsert param) { return BuilderParse(param).Execute(); }

        /// <summary>The next value of <paramref name="field"/>: "dateplus" = the next number (yyyyMMdd + 4 digits) of the
        /// series that the bills without a numbering rule share (<see cref="BillCodingRuleService"/>), so it is no other
        /// bill's number; "maxplus" = the highest value in the service's table (the table of the running base Edit, else
        /// typeof(T).Name) + <paramref name="qty"/>.</summary>
        protected string GetNewKey(string field, string rule, int qty = 1)
        {
            if (string.Equals(rule, "dateplus", StringComparison.OrdinalIgnoreCase))
                return new BillCodingRuleService().GetNewKey("", "", "");
            var table = TableName;
            if (editWrapper != null)
            {
                var insert = editWrapper.ToParamInsert();
                if (!string.IsNullOrEmpty(insert.Table)) table = insert.Table;
            }
            if (string.Equals(rule, "maxplus", StringComparison.OrdinalIgnoreCase))
            {
                var max = db.Sql("select max(" + field + ") from " + table).QuerySingle<string>();
                decimal last;
                if (!decimal.TryParse(max, NumberStyles.Float, CultureInfo.InvariantCulture, out last)) last = 0;
                return (last + qty).ToString(CultureInfo.InvariantCulture);
            }
            return null;
        }

        /// <summary>The pinyin initials (upper case) of the Chinese characters of <paramref name="text"/>; letters
        /// and digits are kept, other characters dropped.</summary>
        protected string ConvertPinYin(string text) { return PinYin.Initials(text); }

        protected IInsertBuilder BuilderParse(ParamInsert param)
        {
            var builder = db.Insert(string.IsNullOrEmpty(param.Table) ? TableName : param.Table);
            foreach (var column in param.Columns) builder.Column(column.Key, column.Value);
            return builder;
        }
        protected IUpdateBuilder BuilderParse(ParamUpdate param)
        {
            var builder = db.Update(string.IsNullOrEmpty(param.Table) ? TableName : param.Table);
            foreach (var column in param.Columns) builder.Column(column.Key, column.Value);
            return builder.WhereSql(param.WhereSql);
        }
        protected IDeleteBuilder BuilderParse(ParamDelete param)
        {
            return db.Delete(string.IsNullOrEmpty(param.Table) ? TableName : param.Table).WhereSql(param.WhereSql);
        }

        protected virtual bool OnBeforEdit(EditEventArgs arg) { return true; }
        protected virtual bool OnBeforEditMaster(EditEventArgs arg) { return true; }
        protected virtual void OnAfterEditMaster(EditEventArgs arg) { }
        protected virtual bool OnBeforEditDetail(EditEventArgs arg) { return true; }
        protected virtual void OnAfterEditDetail(EditEventArgs arg) { }
        protected virtual void OnAfterEdit(EditEventArgs arg) { }
    }

    /// <summary>Pinyin initials through the GB2312 code: its first-level characters are ordered by pinyin, so
    /// the initial is the last boundary not above the character's code.</summary>
    internal static class PinYin
    {
        private static readonly int[] Boundaries = { 45217, 45253, 45761, 46318, 46826, 47010, 47297, 47614, 48119, 49062,
            49324, 49896, 50371, 50614, 50622, 50906, 51387, 51446, 52218, 52698, 52980, 53689, 54481, 55290 };
        private const string Letters = "ABCDEFGHJKLMNOPQRSTWXYZ";

        internal static string Initials(string text)
        {
            if (string.IsNullOrEmpty(text)) return "";
            var gb2312 = System.Text.Encoding.GetEncoding(936);
            var result = new System.Text.StringBuilder();
            foreach (var c in text)
            {
                if (c < 128)
                {
                    if (char.IsLetterOrDigit(c)) result.Append(char.ToUpperInvariant(c));
                    continue;
                }
                var bytes = gb2312.GetBytes(c.ToString());
                if (bytes.Length != 2) continue;
                var code = bytes[0] * 256 + bytes[1];
                for (var i = Letters.Length - 1; i >= 0; i--)
                {
                    if (code >= Boundaries[i] && code < Boundaries[Letters.Length])
                    {
                        result.Append(Letters[i]);
                        break;
                    }
                }
            }
            return result.ToString();
        }
    }
}
