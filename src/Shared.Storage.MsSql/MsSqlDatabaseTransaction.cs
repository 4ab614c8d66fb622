using System;
using System.Data;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.MsSql
{
    public class MsSqlDatabaseTransaction : DatabaseTransaction
    {
        private readonly Action<IDbConnection> _releaseConnection;

        public MsSqlDatabaseTransaction(MsSqlDatabase database, IDbTransaction transaction, Action<IDbConnection> releaseConnection)
            : base(database, transaction)
        {
            _releaseConnection = releaseConnection;
        }

        /// <summary>
        /// The connection is passed to the callback given to the constructor instead of being
        /// closed here, so its owner decides its lifetime.
        /// </summary>
        protected override void DisposeConnection(IDbConnection connection)
        {
            _releaseConnection(connection);
        }
    }
}
