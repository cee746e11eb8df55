using System;

namespace Bralalia.Core
{
    /// <summary>Base of the model classes.</summary>
    public class ModelBase { }

    /// <summary>Kind of a detail row; names with the same meaning share one value.</summary>
    public enum OptType
    {
        Add = 1, Insert = 1, Inserted = 1, INSERT = 1, New = 1, NEW = 1,
        Update = 2, Updated = 2, UPDATE = 2, Set = 2,
        Del = 3, Delete = 3, Deleted = 3, DELETE = 3
    }

    /// <summary>Outcome kinds; 0 is success. The first group means success, the second failure.</summary>
    public enum MsgType
    {
        Success = 0, SUCCESS = 0, Successful = 0, OK = 0, Ok = 0, Normal = 0, Message = 0, Info = 0, INFO = 0,
        Error = 1, ERROR = 1, error = 1, Fail = 1, FAIL = 1, Failure = 1, Exception = 1, Wrong = 1, Warning = 1, WARN = 1
    }

    /// <summary>The outcome of a service's last operation.</summary>
    public class MsgHolder
    {
        private string _code = "success";
        private string _message = "";
        /// <summary>"success" (also before any Set) or "error".</summary>
        public string code { get { return _code; } }
        public string message { get { return _message; } }
        public void Set(MsgType type, string message)
        {
            _code = type == MsgType.Success ? "success" : "error";
            _message = message;
        }
    }

    public static class APP
    {
        public const string MSG_SAVE_SUCCESS = "保存成功";
        public const string MSG_SAVE_ERROR = "保存失败";
    }

    /// <summary>The JSON envelope of every reply: {flag, msg, data}.</summary>
    public static class GenRet
    {
        public static object Success(string msg, object data = null) { return new { flag = "success", msg, data }; }
        public static object Error(string msg, object data = null) { return new { flag = "error", msg, data }; }
        public static object Msg(MsgHolder msg, object data = null) { return new { flag = msg.code, msg = msg.message, data }; }
    }

    [AttributeUsage(AttributeTargets.Property)]
    public class PrimaryKeyAttribute : Attribute { }

    [AttributeUsage(AttributeTargets.Class)]
    public class ModuleAttribute : Attribute
    {
        public ModuleAttribute(string module) { Module = module; }
        public string Module { get; private set; }
    }
}
