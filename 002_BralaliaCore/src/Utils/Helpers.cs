using System;

namespace Bralalia.Utils
{
    public static class ValidateHelper
    {
        /// <summary>True for null, DBNull, an empty or blank string.</summary>
        public static bool IsNull(object value) { throw new NotImplementedException(); }
    }

    public static class GConvert
    {
        public static decimal ToDecimal(object value, int decimals = -1) { throw new NotImplementedException(); }
        public static T To<T>(object value, T defaultValue = default(T)) { throw new NotImplementedException(); }
    }

    public static class GDateTime
    {
        public static string GetDate() { throw new NotImplementedException(); }
        public static string GetDateTime(string format = "yyyy-MM-dd HH:mm:ss") { throw new NotImplementedException(); }
        public static string GetStandardDateTime(string value) { throw new NotImplementedException(); }
    }

    public static class GConfig
    {
        public static string GetConfigString(string key, string defaultValue) { throw new NotImplementedException(); }
    }

    public static class GEncypt
    {
        public static string Encrypt(string plain) { throw new NotImplementedException(); }
    }

    public static class EachHelper
    {
        public static void EachObjectProperty(object obj, Action<int, string, object> handler) { throw new NotImplementedException(); }
    }

    public static class ZHttp
    {
        public static string GetQueryString(string name) { throw new NotImplementedException(); }
        public static string Host { get { throw new NotImplementedException(); } }
        public static int Port { get { throw new NotImplementedException(); } }
    }

    public static class StringExtensions
    {
        public static bool IsNull(this string s) { throw new NotImplementedException(); }
        public static bool IsNumber(this string s) { throw new NotImplementedException(); }
        public static T To<T>(this string s, T defaultValue = default(T)) { throw new NotImplementedException(); }
    }

    public static class ImageUtil
    {
        public static void ResizeImage(string spdm, string fileName) { throw new NotImplementedException(); }
        public static void CopyImageTo3000J(string fullPath, string fileName) { throw new NotImplementedException(); }
        public static void DeleteFromImageFolder(string spdm, string pic = null) { throw new NotImplementedException(); }
        public static void CreateWatermark(string spdm, string fileName, string text) { throw new NotImplementedException(); }
        public static void FindImage(string spdm, string picName) { throw new NotImplementedException(); }
    }

    public static class LogUtil
    {
        public static void Error(Exception e) { throw new NotImplementedException(); }
    }
}
