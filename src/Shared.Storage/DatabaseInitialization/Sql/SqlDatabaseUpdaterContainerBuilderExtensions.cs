/*
 * Registers, on an Autofac container builder, one IDatabaseUpdater per call, built at resolve time
 * from the given factory, registry table provider, connection string and updaters. All updaters
 * registered on one builder share a single SqlDatabaseUpdates instance.
 */
using System;
using System.Collections.Generic;
using Autofac;
using Shared.Storage.DatabaseRegistry;

namespace Shared.Storage.DatabaseInitialization.Sql
{
	public static class SqlDatabaseUpdaterContainerBuilderExtensions
	{
		private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

		/// <summary>
		/// Adds an <see cref="IDatabaseUpdater"/> for the database name on the database of the connection string.
		/// </summary>
		public static void RegisterSqlDatabaseUpdater<TFactory, TRegistryTableProvider>(this ContainerBuilder builder, Func<IComponentContext, string> getConnectionString, string databaseName, params ISqlDatabaseVersionUpdater[] updaters)
			where TFactory : ISqlDatabaseUpdaterProviderFactory
			where TRegistryTableProvider : IDatabaseRegistryTableProvider
		{
			// The static set lets only the first call for a given builder register
			// SqlDatabaseUpdates, and later calls reuse that registration.
			if (_registeredBuilders.Add(builder))
				builder.RegisterType<SqlDatabaseUpdates>().SingleInstance();

			builder.Register(c => new SqlDatabaseUpdater(c.Resolve<TFactory>(), c.Resolve<TRegistryTableProvider>(), c.Resolve<SqlDatabaseUpdates>(), getConnectionString(c), databaseName, updaters))
				.As<IDatabaseUpdater>();
		}
	}
}
