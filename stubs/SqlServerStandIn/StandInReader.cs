// SQL Server stand-in for this machine: the data reader handed to the program (a SQLite reader or a buffered result),
// closing its command and, for CommandBehavior.CloseConnection, the connection with it.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;

namespace SqlServerStandIn
{
    sealed class StandInReader : DbDataReader
    {
        readonly DbDataReader inner;
        readonly IDisposable command;
        readonly Action onClose;
        bool closed;

        public StandInReader(DbDataReader inner, IDisposable command, Action onClose)
        {
            this.inner = inner;
            this.command = command;
            this.onClose = onClose;
        }

        /// <summary>
        /// Close also disposes the command passed in and then runs onClose, and repeated calls do
        /// nothing; SqlDataReader.Close does not dispose its SqlCommand.
        /// </summary>
        public override void Close()
        {
            if (closed) return;
            closed = true;
            inner.Close();
            if (command != null) command.Dispose();
            if (onClose != null) onClose();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing) Close();
            base.Dispose(disposing);
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return 0; } }
        public override int FieldCount { get { return inner.FieldCount; } }
        public override bool HasRows { get { return inner.HasRows; } }
        public override bool IsClosed { get { return closed; } }
        public override int RecordsAffected { get { return inner.RecordsAffected; } }
        /// <summary>
        /// The typed getters convert whatever value is stored, so GetInt32 on a text column holding
        /// digits gives a number here, where SqlDataReader throws InvalidCastException for a column
        /// of another type.
        /// </summary>
        public override bool GetBoolean(int ordinal) { return Convert.ToBoolean(GetValue(ordinal)); }
        public override byte GetByte(int ordinal) { return Convert.ToByte(GetValue(ordinal)); }
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) { return inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override char GetChar(int ordinal) { return Convert.ToChar(GetValue(ordinal)); }
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) { return inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length); }
        public override string GetDataTypeName(int ordinal) { return inner.GetDataTypeName(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return Convert.ToDateTime(GetValue(ordinal)); }
        public override decimal GetDecimal(int ordinal) { return Convert.ToDecimal(GetValue(ordinal)); }
        public override double GetDouble(int ordinal) { return Convert.ToDouble(GetValue(ordinal)); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override Type GetFieldType(int ordinal) { return inner.GetFieldType(ordinal); }
        public override float GetFloat(int ordinal) { return Convert.ToSingle(GetValue(ordinal)); }
        public override Guid GetGuid(int ordinal) { return new Guid(Convert.ToString(GetValue(ordinal))); }
        public override short GetInt16(int ordinal) { return Convert.ToInt16(GetValue(ordinal)); }
        public override int GetInt32(int ordinal) { return Convert.ToInt32(GetValue(ordinal)); }
        public override long GetInt64(int ordinal) { return Convert.ToInt64(GetValue(ordinal)); }
        public override string GetName(int ordinal) { return inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return inner.GetOrdinal(name); }
        public override string GetString(int ordinal) { return Convert.ToString(GetValue(ordinal)); }
        public override object GetValue(int ordinal) { return SafeValue(inner, ordinal); }

        /// <summary>The value; text in a datetime column that is no date ('' from a posted form) reads as the text, '' as NULL.</summary>
        internal static object SafeValue(DbDataReader r, int ordinal)
        {
            try
            {
                return r.GetValue(ordinal);
            }
            catch (FormatException)
            {
                string text;
                try { text = r.GetString(ordinal); } catch (Exception) { return DBNull.Value; }
                return string.IsNullOrWhiteSpace(text) ? (object)DBNull.Value : text;
            }
        }
        public override int GetValues(object[] values)
        {
            int n = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < n; i++) values[i] = GetValue(i);
            return n;
        }
        public override bool IsDBNull(int ordinal) { return inner.IsDBNull(ordinal) || GetValue(ordinal) is DBNull; }
        /// <summary>
        /// Always false, so only the first result set can be read, unlike SqlDataReader, which
        /// moves on to the next one.
        /// </summary>
        public override bool NextResult() { return false; }
        public override bool Read() { return inner.Read(); }
        public override DataTable GetSchemaTable() { return inner.GetSchemaTable(); }
    }
}
