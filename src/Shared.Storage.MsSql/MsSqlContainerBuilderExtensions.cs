using System;
using System.Collections.Generic;
using Autofac;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.MsSql.DatabaseInitialization;
using Shared.Storage.MsSql.DatabaseRegistry;

namespace Shared.Storage.MsSql
{
    public static class MsSqlContainerBuilderExtensions
    {
        private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

        public static void RegisterMsSqlStorage(this ContainerBuilder builder)
        {
            if (!_registeredBuilders.Add(builder))
                return;

            builder.RegisterType<MsSqlDatabaseProvider>().SingleInstance();
            builder.RegisterType<MsSqlDatabaseUpdateProviderFactory>().SingleInstance();
            builder.RegisterType<MsSqlDatabaseRegistryTableProvider>().SingleInstance();
        }

        public static void RegisterMsSqlDatabaseUpdater(this ContainerBuilder builder, Func<IComponentContext, string> getConnectionString, string databaseName, params ISqlDatabaseVersionUpdater[] updaters)
        {
            builder.RegisterSqlDatabaseUpdater<MsSqlDatabaseUpdateProviderFactory, MsSqlDatabaseRegistryTableProvider>(getConnectionString, databaseName, updaters);
        }
    }
}
