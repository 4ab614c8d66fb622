/*
 * Extension methods that add the shared PostgreSQL storage services to an Autofac builder, once
 * per builder, and register a database updater that uses the PostgreSQL update factory and
 * registry table provider.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.PostgreSql.DatabaseInitialization;
using Shared.Storage.PostgreSql.DatabaseRegistry;

namespace Shared.Storage.PostgreSql
{
    public static class PostgreSqlContainerBuilderExtensions
    {
        /// <summary>
        /// Remembers each builder that already has the shared registrations. The set is static, so
        /// it keeps a reference to every such builder for the life of the process.
        /// </summary>
        private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

        public static void RegisterPostgreSqlStorage(this ContainerBuilder builder)
        {
            // HashSet.Add returns false for a builder already in the set, so a second call returns
            // early instead of registering the same types again.
            if (!_registeredBuilders.Add(builder))
                return;

            builder.RegisterType<PostgreSqlDatabaseProvider>().SingleInstance();
            builder.RegisterType<PostgreSqlDatabaseUpdateProviderFactory>().SingleInstance();
            builder.RegisterType<PostgreSqlDatabaseRegistryTableProvider>().SingleInstance();
        }

        public static void RegisterPostgreSqlDatabaseUpdater(this ContainerBuilder builder, Func<IComponentContext, string> getConnectionString, string databaseName, params ISqlDatabaseVersionUpdater[] updaters)
        {
            // Passes the connection string delegate, database name and version updaters on to the
            // generic SQL updater registration.
            builder.RegisterSqlDatabaseUpdater<PostgreSqlDatabaseUpdateProviderFactory, PostgreSqlDatabaseRegistryTableProvider>(getConnectionString, databaseName, updaters);
        }
    }
}
