// Stand-in for SQL Server Compact's SqlCeEngine: creates an empty database file (an SQLite one).
using System.Data.Common;
using System.IO;
using Mono.Data.Sqlite;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeEngine
    {
        private readonly string _connectionString;

        public SqlCeEngine(string connectionString)
        {
            _connectionString = connectionString;
        }

        public void CreateDatabase()
        {
            var file = (string)new DbConnectionStringBuilder { ConnectionString = _connectionString }["Data Source"];
            // The user's application-data folder, always there on Windows, may not be here yet.
            Directory.CreateDirectory(Path.GetDirectoryName(Path.GetFullPath(file)));
            SqliteConnection.CreateFile(file);
        }
    }
}
