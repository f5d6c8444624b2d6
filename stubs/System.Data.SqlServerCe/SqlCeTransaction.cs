// Stand-in for SQL Server Compact's transaction: an SQLite transaction whose Connection is the
// SqlCeConnection that began it.
using System.Data.Common;

namespace System.Data.SqlServerCe
{
    public sealed class SqlCeTransaction : DbTransaction
    {
        private readonly SqlCeConnection _connection;
        internal readonly DbTransaction Inner;

        internal SqlCeTransaction(SqlCeConnection connection, DbTransaction inner)
        {
            _connection = connection;
            Inner = inner;
        }

        protected override DbConnection DbConnection
        {
            get { return _connection; }
        }

        public override IsolationLevel IsolationLevel
        {
            // Reports the SQLite transaction's level, not the level asked for, which the
            // connection drops.
            get { return Inner.IsolationLevel; }
        }

        public override void Commit()
        {
            Inner.Commit();
        }

        public override void Rollback()
        {
            Inner.Rollback();
        }

        protected override void Dispose(bool disposing)
        {
            if (disposing)
                Inner.Dispose();
            base.Dispose(disposing);
        }
    }
}
