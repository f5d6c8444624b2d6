// Stand-in for SQL Server Compact's data reader: an SQLite reader whose integers, which SQLite keeps
// as Int64, read as the Int32 of the mapping's Int columns, also through GetFieldType and
// GetSchemaTable, from which LINQ to SQL types the table it copies an open reader into.
using System.Collections;
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeDataReader : DbDataReader
    {
        private readonly DbDataReader _inner;

        internal SqlCeDataReader(DbDataReader inner)
        {
            _inner = inner;
        }

        private static object Narrow(object value)
        {
            // Every Int64 comes back as Int32, even from a column SQL Server Compact would type as
            // bigint and return as Int64; a value outside the Int32 range throws OverflowException
            // here instead.
            return value is long ? (object)checked((int)(long)value) : value;
        }

        private static Type Narrow(Type type)
        {
            // Any column SQLite reports as Int64 is reported as Int32, which SQL Server Compact
            // would not do for a bigint column.
            return type == typeof(long) ? typeof(int) : type;
        }

        public override object GetValue(int ordinal)
        {
            return Narrow(_inner.GetValue(ordinal));
        }

        public override int GetValues(object[] values)
        {
            var count = Math.Min(values.Length, FieldCount);
            for (var i = 0; i < count; i++)
                values[i] = GetValue(i);
            return count;
        }

        public override Type GetFieldType(int ordinal)
        {
            return Narrow(_inner.GetFieldType(ordinal));
        }

        public override DataTable GetSchemaTable()
        {
            var table = _inner.GetSchemaTable();
            foreach (DataRow row in table.Rows)
                row[SchemaTableColumn.DataType] = Narrow((Type)row[SchemaTableColumn.DataType]);
            return table;
        }

        public override int GetInt32(int ordinal)
        {
            return Convert.ToInt32(_inner.GetValue(ordinal));
        }

        public override bool GetBoolean(int ordinal)
        {
            return Convert.ToBoolean(_inner.GetValue(ordinal));
        }

        public override object this[int ordinal] { get { return GetValue(ordinal); } }
        public override object this[string name] { get { return GetValue(GetOrdinal(name)); } }
        public override int Depth { get { return _inner.Depth; } }
        public override int FieldCount { get { return _inner.FieldCount; } }
        public override bool HasRows { get { return _inner.HasRows; } }
        public override bool IsClosed { get { return _inner.IsClosed; } }
        public override int RecordsAffected { get { return _inner.RecordsAffected; } }
        public override bool Read() { return _inner.Read(); }
        public override bool NextResult() { return _inner.NextResult(); }
        public override void Close() { _inner.Close(); }
        public override IEnumerator GetEnumerator() { return new DbEnumerator(this); }
        public override string GetName(int ordinal) { return _inner.GetName(ordinal); }
        public override int GetOrdinal(string name) { return _inner.GetOrdinal(name); }
        public override string GetDataTypeName(int ordinal) { return _inner.GetDataTypeName(ordinal); }
        public override bool IsDBNull(int ordinal) { return _inner.IsDBNull(ordinal); }
        public override string GetString(int ordinal) { return _inner.GetString(ordinal); }
        public override DateTime GetDateTime(int ordinal) { return _inner.GetDateTime(ordinal); }
        public override byte GetByte(int ordinal) { return _inner.GetByte(ordinal); }
        public override char GetChar(int ordinal) { return _inner.GetChar(ordinal); }
        public override short GetInt16(int ordinal) { return _inner.GetInt16(ordinal); }
        public override long GetInt64(int ordinal) { return _inner.GetInt64(ordinal); }
        public override float GetFloat(int ordinal) { return _inner.GetFloat(ordinal); }
        public override double GetDouble(int ordinal) { return _inner.GetDouble(ordinal); }
        public override decimal GetDecimal(int ordinal) { return _inner.GetDecimal(ordinal); }
        public override Guid GetGuid(int ordinal) { return _inner.GetGuid(ordinal); }

        public override long GetBytes(int ordinal, long dataOffset, byte[] buffer, int bufferOffset, int length)
        {
            return _inner.GetBytes(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        public override long GetChars(int ordinal, long dataOffset, char[] buffer, int bufferOffset, int length)
        {
            return _inner.GetChars(ordinal, dataOffset, buffer, bufferOffset, length);
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                _inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
