/*
 * Stores a row's columns twice: the keys list keeps each name's first spelling in insertion order,
 * and the case-insensitive values dictionary holds the data. The members keep the two in step.
 * Dynamic member access, enumeration and JSON output all go through that pair.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;
using System.Linq;

namespace Bralalia.Data
{
    /// <summary>A result row read through dynamic: members by column name, case-insensitive; members can be
    /// added. Serialises as a JSON object with the columns in query order.</summary>
    public class DynamicRow : DynamicObject, IDictionary<string, object>
    {
        private readonly List<string> keys = new List<string>();
        private readonly Dictionary<string, object> values = new Dictionary<string, object>(StringComparer.OrdinalIgnoreCase);

        public object this[string key]
        {
            get { object value; values.TryGetValue(key, out value); return value; }
            // A new name is appended to keys; setting an existing name in another case replaces
            // the value but keeps the first spelling. DBNull is stored as null.
            set { if (!values.ContainsKey(key)) keys.Add(key); values[key] = value is DBNull ? null : value; }
        }
        public ICollection<string> Keys { get { return keys.ToList(); } }
        public ICollection<object> Values { get { return keys.Select(k => values[k]).ToList(); } }
        public int Count { get { return keys.Count; } }
        public bool IsReadOnly { get { return false; } }
        /// <summary>
        /// Dictionary.Add throws on a name already present in any case before keys is touched, so
        /// the two stay in step.
        /// </summary>
        public void Add(string key, object value) { values.Add(key, value is DBNull ? null : value); keys.Add(key); }
        public void Add(KeyValuePair<string, object> item) { Add(item.Key, item.Value); }
        public void Clear() { keys.Clear(); values.Clear(); }
        public bool Contains(KeyValuePair<string, object> item) { object value; return values.TryGetValue(item.Key, out value) && Equals(value, item.Value); }
        public bool ContainsKey(string key) { return values.ContainsKey(key); }
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) { foreach (var p in this) array[arrayIndex++] = p; }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator()
        {
            // The pairs are copied to a list first, so the row can be changed while it is
            // enumerated.
            return keys.Select(k => new KeyValuePair<string, object>(k, values[k])).ToList().GetEnumerator();
        }
        public bool Remove(string key)
        {
            if (!values.Remove(key)) return false;
            // Keys are matched case-insensitively, as the dictionary matched them.
            keys.RemoveAll(k => string.Equals(k, key, StringComparison.OrdinalIgnoreCase));
            return true;
        }
        public bool Remove(KeyValuePair<string, object> item) { return Contains(item) && Remove(item.Key); }
        public bool TryGetValue(string key, out object value) { return values.TryGetValue(key, out value); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }

        // A member that is not a column reads as null.
        public override bool TryGetMember(GetMemberBinder binder, out object result) { result = this[binder.Name]; return true; }
        public override bool TrySetMember(SetMemberBinder binder, object value) { this[binder.Name] = value; return true; }
        public override IEnumerable<string> GetDynamicMemberNames() { return keys; }
    }
}
