using System;
using System.Collections.Generic;
using System.Configuration;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Security.Cryptography;
using System.Text;
using Newtonsoft.Json.Linq;

namespace Bralalia.Utils
{
    public static class ValidateHelper
    {
        /// <summary>True for null, DBNull, an empty or blank string (also a JSON null or blank JSON string).</summary>
        public static bool IsNull(object value)
        {
            var jv = value as JValue;
            if (jv != null) value = jv.Value;
            if (value == null || value is DBNull) return true;
            var s = value as string;
            return s != null && s.Trim().Length == 0;
        }
    }

    public static class GConvert
    {
        /// <summary>Lenient decimal: null, DBNull or what cannot be read as a number gives 0. A
        /// <paramref name="decimals"/> of 0 or more rounds to that many digits (half away from zero).</summary>
        public static decimal ToDecimal(object value, int decimals = -1)
        {
            var d = To<decimal>(value, 0m);
            return decimals >= 0 ? Math.Round(d, decimals, MidpointRounding.AwayFromZero) : d;
        }

        /// <summary>Lenient conversion: null, DBNull, a blank string or a value that cannot be converted
        /// gives <paramref name="defaultValue"/>. Numbers may come as long/double/decimal/bool, as text
        /// ("12", " 3.50 ") or wrapped in a JValue.</summary>
        public static T To<T>(object value, T defaultValue = default(T))
        {
            object result;
            return TryConvert(value, typeof(T), out result) ? (T)result : defaultValue;
        }

        internal static bool TryConvert(object value, Type type, out object result)
        {
            result = null;
            var jv = value as JValue;
            if (jv != null) value = jv.Value;
            if (value == null || value is DBNull || value is JToken) return false;
            var target = Nullable.GetUnderlyingType(type) ?? type;
            if (target.IsInstanceOfType(value)) { result = value; return true; }
            try
            {
                var s = value as string;
                if (s != null)
                {
                    s = s.Trim();
                    if (s.Length == 0) return false;
                    if (IsNumeric(target))
                    {
                        decimal d;
                        if (!decimal.TryParse(s, NumberStyles.Float | NumberStyles.AllowThousands, CultureInfo.InvariantCulture, out d))
                            return false;
                        value = d;
                    }
                }
                if (!(value is IConvertible)) return false;
                result = Convert.ChangeType(value, target, CultureInfo.InvariantCulture);
                return true;
            }
            catch (Exception e) when (e is FormatException || e is InvalidCastException || e is OverflowException || e is ArgumentException)
            {
                return false;
            }
        }

        private static bool IsNumeric(Type t)
        {
            switch (Type.GetTypeCode(t))
            {
                case TypeCode.Byte: case TypeCode.SByte: case TypeCode.Int16: case TypeCode.UInt16:
                case TypeCode.Int32: case TypeCode.UInt32: case TypeCode.Int64: case TypeCode.UInt64:
                case TypeCode.Single: case TypeCode.Double: case TypeCode.Decimal:
                    return true;
                default:
                    return false;
            }
        }
    }

    public static class GDateTime
    {
        /// <summary>Today as yyyy-MM-dd.</summary>
        public static string GetDate() { return DateTime.Now.ToString("yyyy-MM-dd", CultureInfo.InvariantCulture); }

        /// <summary>Now in the given format (default yyyy-MM-dd HH:mm:ss).</summary>
        public static string GetDateTime(string format = "yyyy-MM-dd HH:mm:ss")
        {
            return DateTime.Now.ToString(format, CultureInfo.InvariantCulture);
        }

        private static readonly string[] ClientFormats =
        {
            "yyyyMMdd", "yyyyMMddHHmmss", "yyyy-M-d H:m:s", "yyyy/M/d H:m:s", "yyyy.M.d H:m:s", "yyyy-M-d", "yyyy/M/d", "yyyy.M.d"
        };

        /// <summary>A client's date text (2018/1/2, 2018-01-02 3:04, 20180102, an ISO stamp …) as
        /// yyyy-MM-dd HH:mm:ss; text that is no date comes back unchanged.</summary>
        public static string GetStandardDateTime(string value)
        {
            if (string.IsNullOrWhiteSpace(value)) return value;
            var s = value.Trim();
            DateTime d;
            if (!DateTime.TryParseExact(s, ClientFormats, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d)
                && !DateTime.TryParse(s, CultureInfo.InvariantCulture, DateTimeStyles.AllowWhiteSpaces, out d))
                return value;
            return d.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
        }
    }

    public static class GConfig
    {
        /// <summary>appSettings[key], or <paramref name="defaultValue"/> when the key is absent.</summary>
        public static string GetConfigString(string key, string defaultValue)
        {
            return ConfigurationManager.AppSettings[key] ?? defaultValue;
        }
    }

    public static class GEncypt
    {
        /// <summary>The sign-in's password encoding: Base64 of the MD5 hash of the UTF-8 bytes. The caller
        /// (UserService sign-in) compares the result with SM_USER.vPassword after stripping "/U" and "+" from
        /// the stored value, so the same stripping is applied here: a vPassword holding the plain Base64
        /// MD5 text of the password then matches. (The original ERP's algorithm is not known; a database
        /// written by it needs its own encoder here.)</summary>
        public static string Encrypt(string plain)
        {
            using (var md5 = MD5.Create())
            {
                var hash = md5.ComputeHash(Encoding.UTF8.GetBytes(plain ?? string.Empty));
                return Convert.ToBase64String(hash).Replace("/U", "").Replace("+", "");
            }
        }
    }

    public static class EachHelper
    {
        /// <summary>Calls handler(index, name, value) for each member of <paramref name="obj"/>: the entries of a
        /// dictionary (a data row), the properties of a JObject (values unwrapped), else the public
        /// readable properties of a plain object. The members are listed before the first call, so the
        /// handler may change the object.</summary>
        public static void EachObjectProperty(object obj, Action<int, string, object> handler)
        {
            if (obj == null || handler == null) return;
            List<KeyValuePair<string, object>> members;
            var jo = obj as JObject;
            var dict = obj as IDictionary<string, object>;
            if (jo != null)
                members = jo.Properties().Select(p => new KeyValuePair<string, object>(p.Name,
                    p.Value is JValue ? ((JValue)p.Value).Value : p.Value)).ToList();
            else if (dict != null)
                members = dict.ToList();
            else
                members = obj.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                    .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                    .Select(p => new KeyValuePair<string, object>(p.Name, p.GetValue(obj, null))).ToList();
            for (int i = 0; i < members.Count; i++)
                handler(i, members[i].Key, members[i].Value);
        }
    }

    public static class StringExtensions
    {
        /// <summary>Same test as <see cref="ValidateHelper.IsNull"/>: null, empty or blank.</summary>
        public static bool IsNull(this string s) { return ValidateHelper.IsNull(s); }

        /// <summary>True when the text is one or more digits 0-9 only.</summary>
        public static bool IsNumber(this string s)
        {
            return !string.IsNullOrEmpty(s) && s.All(c => c >= '0' && c <= '9');
        }

        /// <summary>Lenient conversion, as <see cref="GConvert.To{T}"/>.</summary>
        public static T To<T>(this string s, T defaultValue = default(T)) { return GConvert.To(s, defaultValue); }
    }
}
