using System;
using System.Collections;
using System.Collections.Generic;
using System.Dynamic;

namespace Bralalia.Data
{
    /// <summary>A result row read through dynamic: members by column name, case-insensitive; members can be
    /// added. Serialises as a JSON object with the columns in query order.</summary>
    public class DynamicRow : DynamicObject, IDictionary<string, object>
    {
        // TODO(Data): ordered, case-insensitive store.
        public object this[string key] { get { throw new NotImplementedException(); } set { throw new NotImplementedException(); } }
        public ICollection<string> Keys { get { throw new NotImplementedException(); } }
        public ICollection<object> Values { get { throw new NotImplementedException(); } }
        public int Count { get { throw new NotImplementedException(); } }
        public bool IsReadOnly { get { return false; } }
        public void Add(string key, object value) { throw new NotImplementedException(); }
        public void Add(KeyValuePair<string, object> item) { throw new NotImplementedException(); }
        public void Clear() { throw new NotImplementedException(); }
        public bool Contains(KeyValuePair<string, object> item) { throw new NotImplementedException(); }
        public bool ContainsKey(string key) { throw new NotImplementedException(); }
        public void CopyTo(KeyValuePair<string, object>[] array, int arrayIndex) { throw new NotImplementedException(); }
        public IEnumerator<KeyValuePair<string, object>> GetEnumerator() { throw new NotImplementedException(); }
        public bool Remove(string key) { throw new NotImplementedException(); }
        public bool Remove(KeyValuePair<string, object> item) { throw new NotImplementedException(); }
        public bool TryGetValue(string key, out object value) { throw new NotImplementedException(); }
        IEnumerator IEnumerable.GetEnumerator() { return GetEnumerator(); }
    }
}
