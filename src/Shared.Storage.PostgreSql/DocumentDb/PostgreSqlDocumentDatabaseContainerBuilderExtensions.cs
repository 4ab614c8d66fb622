#region Using Directives

using System;
using System.Collections.Generic;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.PostgreSql.Sequences;

#endregion

namespace Shared.Storage.PostgreSql.DocumentDb
{
    public static class PostgreSqlDocumentDatabaseContainerBuilderExtensions
    {
        /// <summary>
        /// A static set shared by all calls, so the provider is registered at most once per builder
        /// even when several service providers call this on the same builder.
        /// </summary>
        private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

        public static void RegisterPostgreSqlDocumentDatabase(this ContainerBuilder builder, Func<IComponentContext, string> getConnectionString)
        {
            builder.RegisterPostgreSqlStorage();
            builder.RegisterPostgreSqlSequence(getConnectionString);

            if (_registeredBuilders.Add(builder))
                builder.RegisterType<PostgreSqlDocumentDatabaseProvider>().SingleInstance();

            builder.RegisterPostgreSqlDatabaseUpdater(getConnectionString, "Document",
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), DocumentDbScripts.V1_0_0_0),
                new SqlDocumentDbVersionUpdater_1_0_1_0("Key"));
        }
    }
}
