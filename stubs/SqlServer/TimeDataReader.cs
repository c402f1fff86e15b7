// Stand-in for SQL Server: SQL Server's reader gives TimeSpan for "time" columns. SQLite holds them
// as text "08:30:00" (and System.Data.SQLite may read that as a DateTime), so result readers are
// wrapped to hand on, for each column declared "time", a TimeSpan.
using System;
using System.Collections;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;
using System.Globalization;

namespace SqlServerStandIn
{
    public class TimeReaderInterceptor : DbCommandInterceptor
    {
        public override void ReaderExecuted(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            if (command is SQLiteCommand && interceptionContext.Exception == null && interceptionContext.Result != null)
                interceptionContext.Result = new TimeDataReader(interceptionContext.Result);
        }
    }

    public class TimeDataReader : DbDataReader
    {
        private readonly DbDataReader inner;
        private bool[] isTime;

        public TimeDataReader(DbDataReader inner)
        {
            this.inner = inner;
            FindTimeColumns();
        }

        private void FindTimeColumns()
        {
            int count = inner.IsClosed ? 0 : inner.FieldCount;
            isTime = new bool[count];
            for (int i = 0; i < count; i++)
                isTime[i] = string.Equals(inner.GetDataTypeName(i), "time", StringComparison.OrdinalIgnoreCase);
        }

        private bool IsTime(int ordinal)
        {
            return ordinal < isTime.Length && isTime[ordinal];
        }

        public override object GetValue(int ordinal)
        {
            object value = inner.GetValue(ordinal);
            if (!IsTime(ordinal))
                return value;
            if (value is DateTime)
                return ((DateTime)value).TimeOfDay;
            if (value is string)
                return TimeSpan.Parse((string)value, CultureInfo.InvariantCulture);
            return value;
        }

        public override Type GetFieldType(int ordinal)
        {
            return IsTime(ordinal) ? typeof(TimeSpan) : inner.GetFieldType(ordinal);
        }

        public override int GetValues(object[] values)
        {
            int count = Math.Min(values.Length, FieldCount);
            for (int i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override object this[int ordinal] => GetValue(ordinal);
        public override object this[string name] => GetValue(GetOrdinal(name));

        public override bool NextResult()
        {
            bool more = inner.NextResult();
            FindTimeColumns();
            return more;
        }

        public override bool Read() => inner.Read();
        public override int Depth => inner.Depth;
        public override int FieldCount => inner.FieldCount;
        public override bool HasRows => inner.HasRows;
        public override bool IsClosed => inner.IsClosed;
        public override int RecordsAffected => inner.RecordsAffected;
        public override int VisibleFieldCount => inner.VisibleFieldCount;
        public override bool GetBoolean(int ordinal) => inner.GetBoolean(ordinal);
        public override byte GetByte(int ordinal) => inner.GetByte(ordinal);
        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length) => inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        public override char GetChar(int ordinal) => inner.GetChar(ordinal);
        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length) => inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        public override string GetDataTypeName(int ordinal) => inner.GetDataTypeName(ordinal);
        /// <summary>
        /// On a time column this hands on whatever SQLite's reader gives, where SqlDataReader
        /// throws InvalidCastException.
        /// </summary>
        public override DateTime GetDateTime(int ordinal) => inner.GetDateTime(ordinal);
        public override decimal GetDecimal(int ordinal) => inner.GetDecimal(ordinal);
        public override double GetDouble(int ordinal) => inner.GetDouble(ordinal);
        public override float GetFloat(int ordinal) => inner.GetFloat(ordinal);
        public override Guid GetGuid(int ordinal) => inner.GetGuid(ordinal);
        public override short GetInt16(int ordinal) => inner.GetInt16(ordinal);
        public override int GetInt32(int ordinal) => inner.GetInt32(ordinal);
        public override long GetInt64(int ordinal) => inner.GetInt64(ordinal);
        public override string GetName(int ordinal) => inner.GetName(ordinal);
        public override int GetOrdinal(string name) => inner.GetOrdinal(name);
        public override string GetString(int ordinal) => inner.GetString(ordinal);
        public override bool IsDBNull(int ordinal) => inner.IsDBNull(ordinal);
        /// <summary>
        /// The schema table is SQLite's unchanged, so it need not show TimeSpan for a time column
        /// as GetFieldType here and SqlDataReader's schema table do.
        /// </summary>
        public override DataTable GetSchemaTable() => inner.GetSchemaTable();
        public override IEnumerator GetEnumerator() => new DbEnumerator(this);
        public override void Close() => inner.Close();

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
