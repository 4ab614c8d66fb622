/*
 * Reads the document database's connection string from the settings snapshot, under the name
 * "Document" with the Other database type.
 */
using Oblatix.ManicTime.Shared;
using Shared.Storage.Databases;
using Shared.Storage.Databases.Sql;
using Shared.Storage.DocumentDb.Sql;
using System;

namespace Shared.Storage.MsSql.DocumentDb
{
    public class MsSqlDocumentDatabaseConnectionStringProvider : ISqlDocumentDatabaseConnectionStringProvider
    {
        public string ConnectionString { get; }

        public MsSqlDocumentDatabaseConnectionStringProvider(IGlobalAppSettingsSnapshot appSettingsSnapshot)
        {
            ConnectionString = appSettingsSnapshot.GetConnectionString("Document", DatabaseTypes.Other);
            // Fails at construction, so any instance that exists has a non-null ConnectionString;
            // an empty string is not rejected here.
            if(ConnectionString == null)
            {
                throw new InvalidOperationException("Sql Server connection string missing at document.database.connectionString");
            }
        }
    }
}
