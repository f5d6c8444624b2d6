// Stand-in for SQL Server Compact 3.5's ADO.NET provider, which runs on Windows only. It hands the
// work on to SQLite (Mono.Data.Sqlite). Programs register it in their App.config under the
// invariant name System.Data.SqlServerCe.3.5, as SQL Server Compact's setup does for a machine.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeProviderFactory : DbProviderFactory
    {
        public static readonly SqlCeProviderFactory Instance = new SqlCeProviderFactory();

        public override DbConnection CreateConnection()
        {
            return new SqlCeConnection();
        }
    }
}
