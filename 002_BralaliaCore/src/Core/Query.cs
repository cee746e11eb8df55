using System;
using System.Collections.Generic;

namespace Bralalia.Core
{
    /// <summary>The argument of a comparer (<see cref="Cp"/> or a caller's lambda).</summary>
    public class WhereData
    {
        public string Column { get; set; }
        public object Value { get; set; }
        public object[] Extend { get; set; }
    }

    /// <summary>The comparers: each turns a <see cref="WhereData"/> into a condition; their names (case-insensitive)
    /// are the cp values of the settings XML.</summary>
    public static class Cp
    {
        public static string Equal(WhereData data) { throw new NotImplementedException(); }
        public static string Like(WhereData data) { throw new NotImplementedException(); }
        public static string DateRange(WhereData data) { throw new NotImplementedException(); }
        public static string NumberEqual(WhereData data) { throw new NotImplementedException(); }
        public static string GreaterEqual(WhereData data) { throw new NotImplementedException(); }
        public static string GreaterOfNumber(WhereData data) { throw new NotImplementedException(); }
        public static string LessEqual(WhereData data) { throw new NotImplementedException(); }
        public static string In(WhereData data) { throw new NotImplementedException(); }
        public static string MulLike(WhereData data) { throw new NotImplementedException(); }
        public static string ExtendMulLike(WhereData data) { throw new NotImplementedException(); }
    }

    /// <summary>The live parts of a query (GetData()).</summary>
    public class ParamQueryData
    {
        public string Select { get; set; }
        public string From { get; set; }
        /// <summary>The conditions joined by " and ", without WHERE; "1=1" when there are none.</summary>
        public string WhereSql { get { throw new NotImplementedException(); } }
        public string GroupBy { get; set; }
        public string Having { get; set; }
        public string OrderBy { get; set; }
        public string Summary { get; set; }
        /// <summary>0-based page; used only when PageSize &gt; 0.</summary>
        public int PageIndex { get; set; }
        public int PageSize { get; set; }
    }

    /// <summary>A SELECT description built by RequestWrapper.ToParamQuery() or by hand.</summary>
    public class ParamQuery
    {
        public static ParamQuery Instance() { throw new NotImplementedException(); }
        public ParamQuery Select(string columns) { throw new NotImplementedException(); }
        public ParamQuery From(string from) { throw new NotImplementedException(); }
        public ParamQuery AndWhere(string column, object value, Func<WhereData, string> cp = null, params object[] extend) { throw new NotImplementedException(); }
        public ParamQuery AndWhere(Func<WhereData, string> cp) { throw new NotImplementedException(); }
        public ParamQuery OrderBy(string orderBy) { throw new NotImplementedException(); }
        public ParamQuery GroupBy(string groupBy) { throw new NotImplementedException(); }
        public ParamQuery Having(string having) { throw new NotImplementedException(); }
        public ParamQuery Summary(string aggregateSelect) { throw new NotImplementedException(); }
        public ParamQueryData GetData() { throw new NotImplementedException(); }

        // SQL rendering for ServiceBase (values are already escaped into the text).
        /// <summary>SELECT … FROM (From, else defaultTable) WHERE … GROUP BY … HAVING … ORDER BY …, one page of it
        /// when <paramref name="paging"/> and PageSize &gt; 0.</summary>
        public string ToSelectSql(string defaultTable, bool paging) { throw new NotImplementedException(); }
        /// <summary>The count of all rows the query matches (before paging).</summary>
        public string ToCountSql(string defaultTable) { throw new NotImplementedException(); }
        /// <summary>SELECT Summary FROM (the filtered/grouped query) t; null when no Summary was set.</summary>
        public string ToSummarySql(string defaultTable) { throw new NotImplementedException(); }
    }

    /// <summary>An INSERT description.</summary>
    public class ParamInsert
    {
        public static ParamInsert Instance() { throw new NotImplementedException(); }
        public ParamInsert Insert(string table) { throw new NotImplementedException(); }
        public ParamInsert Column(string column, object value) { throw new NotImplementedException(); }
        public string Table { get; set; }
        public List<KeyValuePair<string, object>> Columns { get; } = new List<KeyValuePair<string, object>>();
    }

    /// <summary>An UPDATE description.</summary>
    public class ParamUpdate
    {
        public static ParamUpdate Instance() { throw new NotImplementedException(); }
        public ParamUpdate Update(string table) { throw new NotImplementedException(); }
        public ParamUpdate Column(string column, object value) { throw new NotImplementedException(); }
        public ParamUpdate AndWhere(string column, object value, Func<WhereData, string> cp = null, params object[] extend) { throw new NotImplementedException(); }
        public string Table { get; set; }
        public List<KeyValuePair<string, object>> Columns { get; } = new List<KeyValuePair<string, object>>();
        /// <summary>The rendered conditions joined by " and " (escaped text).</summary>
        public string WhereSql { get { throw new NotImplementedException(); } }
    }

    /// <summary>A DELETE description.</summary>
    public class ParamDelete
    {
        public static ParamDelete Instance() { throw new NotImplementedException(); }
        public ParamDelete From(string table) { throw new NotImplementedException(); }
        public ParamDelete AndWhere(string column, object value, Func<WhereData, string> cp = null, params object[] extend) { throw new NotImplementedException(); }
        public string Table { get; set; }
        /// <summary>The rendered conditions joined by " and " (escaped text).</summary>
        public string WhereSql { get { throw new NotImplementedException(); } }
    }
}
