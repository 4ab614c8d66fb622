using System;
using System.Collections.Generic;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.DocumentDb;
using Shared.Storage.DocumentDb.Sql;
using Shared.Storage.MsSql.Sequences;

namespace Shared.Storage.MsSql.DocumentDb
{
    public static class MsSqlDocumentDatabaseContainerBuilderExtensions
    {
        /// <summary>
        /// Static and only ever added to, so it remembers every builder passed in for the life of
        /// the process; the provider is registered once per builder even when several services call
        /// this.
        /// </summary>
        private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

        public static void RegisterMsSqlDocumentDatabase(this ContainerBuilder builder, Func<IComponentContext, string> getConnectionString)
        {
            builder.RegisterMsSqlStorage();
            builder.RegisterMsSqlSequence(getConnectionString);

            if (_registeredBuilders.Add(builder))
            {
                builder.RegisterType<MsSqlDocumentDatabaseProvider>().SingleInstance();
            }

            // Unlike the provider, the updater is registered on every call; the key column name is
            // passed already bracketed because KEY is a reserved word in T-SQL.
            builder.RegisterMsSqlDatabaseUpdater(getConnectionString, "Document"
                , new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), DocumentDbScripts.V1_0_0_0, null)
                , new SqlDocumentDbVersionUpdater_1_0_1_0("[Key]")
                );

        }
    }
}
