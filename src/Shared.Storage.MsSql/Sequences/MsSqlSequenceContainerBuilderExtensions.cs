/*
 * Adds the SQL Server sequence services to an Autofac container builder and a database updater
 * that applies the Sequence schema scripts at version 1.0.0.0.
 */
using System.Collections.Generic;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.Databases.Sql;
using Shared.Storage.MsSql.Sequences.Scripts;

namespace Shared.Storage.MsSql.Sequences
{
    public static class MsSqlSequenceContainerBuilderExtensions
    {
        private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>(); 

        public static void RegisterMsSqlSequence(this ContainerBuilder builder, System.Func<IComponentContext, string> getConnectionString)
        {
            // The static set remembers builders already handled, so storage and MsSqlSequence are
            // registered once per builder, while the updater below is added on every call.
            if (_registeredBuilders.Add(builder))
            {
                builder.RegisterMsSqlStorage();

                builder.RegisterType<MsSqlSequence>();
            }

            builder.RegisterMsSqlDatabaseUpdater(getConnectionString, "Sequence",
                new SqlScriptDatabaseVersionUpdater(new System.Version(1, 0, 0, 0), SequenceScripts.V1_0_0_0, null));
        }
    }
}
