// Stand-in for SQL Server Compact's command: an SQLite command. The few statements of LINQ to SQL
// that SQLite does not take as they come are rewritten; foreign keys, which SQLite cannot add to an
// existing table, are left out, so the stand-in does not enforce them.
using System.Data.Common;
using System.Text.RegularExpressions;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeCommand : DbCommand
    {
        private static readonly Regex Top = new Regex(@"^SELECT TOP \(([^)]+)\) (.*)$", RegexOptions.Singleline);
        private static readonly Regex Identity = new Regex(@"CONVERT\(Int,\s*@@IDENTITY\)");
        private static readonly Regex IdentityColumn = new Regex(@"(\[\w+\]) Int NOT NULL IDENTITY");
        private static readonly Regex PrimaryKey = new Regex(@",\s*CONSTRAINT \[\w+\] PRIMARY KEY \(\[\w+\]\)");
        private static readonly Regex AddForeignKey = new Regex(@"^ALTER TABLE .* ADD CONSTRAINT .* FOREIGN KEY", RegexOptions.Singleline);

        private readonly SqliteCommand _inner = new SqliteCommand();
        private SqlCeConnection _connection;
        private SqlCeTransaction _transaction;

        public override string CommandText
        {
            get { return _inner.CommandText; }
            set { _inner.CommandText = ToSqlite(value); }
        }

        public override int CommandTimeout
        {
            get { return _inner.CommandTimeout; }
            set { _inner.CommandTimeout = value; }
        }

        public override CommandType CommandType
        {
            get { return _inner.CommandType; }
            set { _inner.CommandType = value; }
        }

        public override bool DesignTimeVisible { get; set; }

        public override UpdateRowSource UpdatedRowSource { get; set; }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
            set
            {
                _connection = (SqlCeConnection)value;
                _inner.Connection = _connection == null ? null : _connection.Inner;
            }
        }

        protected override DbTransaction DbTransaction
        {
            get { return _transaction; }
            set
            {
                _transaction = (SqlCeTransaction)value;
                _inner.Transaction = _transaction == null ? null : (SqliteTransaction)_transaction.Inner;
            }
        }

        protected override DbParameterCollection DbParameterCollection
        {
            get { return _inner.Parameters; }
        }

        protected override DbParameter CreateDbParameter()
        {
            return _inner.CreateParameter();
        }

        public override void Cancel()
        {
            _inner.Cancel();
        }

        public override void Prepare()
        {
            _inner.Prepare();
        }

        public override int ExecuteNonQuery()
        {
            return _inner.CommandText.Length == 0 ? 0 : _inner.ExecuteNonQuery();
        }

        public override object ExecuteScalar()
        {
            return _inner.ExecuteScalar();
        }

        protected override DbDataReader ExecuteDbDataReader(CommandBehavior behavior)
        {
            return new SqlCeDataReader(_inner.ExecuteReader(behavior));
        }

        /// <summary>
        /// SELECT TOP (n) becomes LIMIT n, @@IDENTITY the last inserted row ID, an IDENTITY column
        /// SQLite's own numbered key; adding a foreign key becomes no statement at all.
        /// </summary>
        private static string ToSqlite(string sql)
        {
            if (sql == null || AddForeignKey.IsMatch(sql))
                return "";
            sql = Top.Replace(sql, "SELECT $2 LIMIT $1");
            sql = Identity.Replace(sql, "last_insert_rowid()");
            if (IdentityColumn.IsMatch(sql))
                sql = PrimaryKey.Replace(IdentityColumn.Replace(sql, "$1 INTEGER PRIMARY KEY AUTOINCREMENT"), "");
            return sql;
        }
    }
}
