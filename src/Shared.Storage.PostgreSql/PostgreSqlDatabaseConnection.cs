/*
 * Connection wrapper whose disposal hands the IDbConnection to the release delegate. Depending on
 * how the provider built the database, that returns it to a pool or disposes it.
 */
using System;
using System.Data;
using Shared.Storage.Databases.Sql;

namespace Shared.Storage.PostgreSql
{
    public class PostgreSqlDatabaseConnection : DatabaseConnection
    {
        private readonly Action<IDbConnection> _releaseConnection;

        public PostgreSqlDatabaseConnection(PostgreSqlDatabase database, IDbConnection connection, Action<IDbConnection> releaseConnection)
            : base(database, connection)
        {
            _releaseConnection = releaseConnection;
        }

        protected override void DisposeConnection(IDbConnection connection)
        {
            _releaseConnection(connection);
        }
    }
}
