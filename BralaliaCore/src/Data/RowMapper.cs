/*
 * Chooses one of three mappings from T alone. A type that a DynamicRow can be assigned to gets the
 * whole row, and a scalar type gets the first column. Any other class is created with its
 * parameterless constructor and filled member by member. Each value passes through ConvertValue,
 * which turns NULL and blank text into the target's default and parses text for numbers, bools,
 * enums, dates and Guids. Member lookups per type are cached in a thread-safe dictionary.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Data;
using System.Globalization;
using System.Reflection;

namespace Bralalia.Data
{
    /// <summary>Turns a result row into T: a scalar (first column), a <see cref="DynamicRow"/> (object), or a
    /// class whose properties/fields are filled by column name, case-insensitively.</summary>
    internal static class RowMapper
    {
        /// <summary>
        /// Built once per mapped type by Members and shared by all threads; keys compare
        /// case-insensitively, so column UserName fills property username.
        /// </summary>
        private static readonly ConcurrentDictionary<Type, Dictionary<string, MemberInfo>> members =
            new ConcurrentDictionary<Type, Dictionary<string, MemberInfo>>();

        internal static T Map<T>(IDataRecord record)
        {
            var type = typeof(T);
            // True for object, DynamicObject, IDictionary<string, object> and DynamicRow itself,
            // so Map<object> yields a DynamicRow.
            if (type.IsAssignableFrom(typeof(DynamicRow))) return (T)(object)ReadRow(record);
            if (IsScalar(type)) return (T)ConvertValue(record.GetValue(0), type);
            var result = Activator.CreateInstance(type);
            var map = members.GetOrAdd(type, Members);
            for (var i = 0; i < record.FieldCount; i++)
            {
                MemberInfo member;
                // Columns without a matching public member are skipped, and members with no column
                // keep their initial values.
                if (!map.TryGetValue(record.GetName(i), out member)) continue;
                var property = member as PropertyInfo;
                if (property != null) property.SetValue(result, ConvertValue(record.GetValue(i), property.PropertyType));
                else ((FieldInfo)member).SetValue(result, ConvertValue(record.GetValue(i), ((FieldInfo)member).FieldType));
            }
            return (T)result;
        }

        internal static DynamicRow ReadRow(IDataRecord record)
        {
            var row = new DynamicRow();
            for (var i = 0; i < record.FieldCount; i++)
            {
                // A repeated column name keeps its first value.
                var name = record.GetName(i);
                if (!row.ContainsKey(name)) row.Add(name, record.IsDBNull(i) ? null : record.GetValue(i));
            }
            return row;
        }

        private static bool IsScalar(Type type)
        {
            type = Nullable.GetUnderlyingType(type) ?? type;
            return type.IsPrimitive || type.IsEnum || type == typeof(string) || type == typeof(decimal) || type == typeof(DateTime)
                || type == typeof(Guid) || type == typeof(TimeSpan) || type == typeof(byte[]);
        }

        private static Dictionary<string, MemberInfo> Members(Type type)
        {
            var map = new Dictionary<string, MemberInfo>(StringComparer.OrdinalIgnoreCase);
            foreach (var field in type.GetFields(BindingFlags.Public | BindingFlags.Instance)) map[field.Name] = field;
            // Properties are added after fields, so a property wins over a field whose name
            // differs only in case.
            foreach (var property in type.GetProperties(BindingFlags.Public | BindingFlags.Instance))
                if (property.CanWrite && property.GetIndexParameters().Length == 0) map[property.Name] = property;
            return map;
        }

        /// <summary>A database value as <paramref name="target"/>: NULL gives default, numbers and strings are
        /// converted leniently (bit/int to bool, text to numbers and dates).</summary>
        internal static object ConvertValue(object value, Type target)
        {
            var type = Nullable.GetUnderlyingType(target) ?? target;
            var text = value as string;
            // Blank text for a non-string target counts as NULL: " " as int gives 0, as int? gives
            // null.
            if (text != null && type != typeof(string) && text.Trim().Length == 0) value = null;
            if (value == null || value is DBNull)
                return target.IsValueType && Nullable.GetUnderlyingType(target) == null ? Activator.CreateInstance(target) : null;
            if (type.IsInstanceOfType(value)) return value;
            var culture = CultureInfo.InvariantCulture;
            if (type == typeof(string))
                return value is DateTime ? ((DateTime)value).ToString("yyyy-MM-dd HH:mm:ss", culture) : Convert.ToString(value, culture);
            if (type == typeof(bool))
            {
                bool flag;
                if (text != null && bool.TryParse(text.Trim(), out flag)) return flag;
                // Text that is not true or false is read as a number: "1" gives true, "0" gives
                // false.
                return Convert.ToDecimal(value, culture) != 0;
            }
            if (type.IsEnum)
                return text != null ? Enum.Parse(type, text.Trim(), true) : Enum.ToObject(type, Convert.ToInt64(value, culture));
            if (type == typeof(DateTime)) return text != null ? DateTime.Parse(text, culture) : Convert.ToDateTime(value, culture);
            if (type == typeof(Guid)) return text != null ? Guid.Parse(text) : new Guid((byte[])value);
            // Numeric text is parsed as decimal first, then converted: " 12.7 " as int gives 13.
            if (text != null && type != typeof(char)) value = decimal.Parse(text.Trim(), NumberStyles.Float, culture);
            return Convert.ChangeType(value, type, culture);
        }
    }
}
