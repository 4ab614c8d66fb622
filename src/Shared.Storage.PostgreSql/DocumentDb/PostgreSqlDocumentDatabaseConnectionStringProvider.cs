/*
 * Reads the "Document" connection string from the app settings snapshot once, when constructed,
 * and exposes it unchanged. A null setting makes construction throw InvalidOperationException, so
 * a built instance never holds null, though an empty string is still accepted.
 */
#region Using Directives

using System;
using Oblatix.ManicTime.Shared;
using JetBrains.Annotations;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb.Sql;

#endregion

namespace Shared.Storage.PostgreSql.DocumentDb
{
    public class PostgreSqlDocumentDatabaseConnectionStringProvider : ISqlDocumentDatabaseConnectionStringProvider
    {
        public PostgreSqlDocumentDatabaseConnectionStringProvider([NotNull] IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            ConnectionString = appSettingsSnapshot.GetConnectionString("Document", DatabaseTypes.Other);
            if (ConnectionString == null)
                throw new InvalidOperationException("Sql Server connection string missing at document.database.connectionString");
        }

        public string ConnectionString { get; }
    }
}
