/*
 * Registers PostgreSQL storage and the PostgreSqlSequence type once per ContainerBuilder, using a
 * static set to remember builders it has already seen. On every call it also adds a database
 * updater for the "Sequence" database that applies SequenceScripts version 1.0.0.0.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;

namespace Shared.Storage.PostgreSql.Sequences
{
    public static class PostgreSqlSequenceContainerBuilderExtensions
    {
        private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

        public static void RegisterPostgreSqlSequence(this ContainerBuilder builder,
            Func<IComponentContext, string> getConnectionString)
        {
            // HashSet.Add returns false for a builder seen before, which skips the type
            // registrations.
            if (_registeredBuilders.Add(builder))
            {
                builder.RegisterPostgreSqlStorage();
                builder.RegisterType<PostgreSqlSequence>();
            }

            builder.RegisterPostgreSqlDatabaseUpdater(getConnectionString, "Sequence",
                new SqlScriptDatabaseVersionUpdater(new Version(1, 0, 0, 0), SequenceScripts.V1_0_0_0));
        }
    }
}
