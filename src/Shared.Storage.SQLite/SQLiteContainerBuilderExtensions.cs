/*
 * Sets up shared SQLite infrastructure in an Autofac builder and lets callers register versioned
 * schema updaters. First it loads sibling assemblies whose file names extend this assembly's own
 * name, so a platform-specific provider deployed next to it becomes visible. It then scans all
 * loaded assemblies, requires exactly one concrete ISQLiteDatabaseProvider and registers it with
 * the common SQLite singletons. A static set remembers configured builders, so repeated calls with
 * the same builder do nothing.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using Autofac;
using Oblatix.ManicTime.Shared;
using Oblatix.ManicTime.Shared.Helpers;
using Shared.Storage.DatabaseInitialization.Sql;
using Shared.Storage.Databases.Sql;
using Shared.Storage.SQLite.DatabaseInitialization;
using Shared.Storage.SQLite.DatabaseRegistry;

namespace Shared.Storage.SQLite
{
	public static class SQLiteContainerBuilderExtensions
	{
		/// <summary>
		/// Builders are compared by reference and kept for the life of the process.
		/// </summary>
		private static readonly HashSet<ContainerBuilder> _registeredBuilders = new HashSet<ContainerBuilder>();

		public static void RegisterSQLiteStorage(this ContainerBuilder builder)
		{
			// Register this things only onces
			if (!_registeredBuilders.Add(builder))
				return;

			LoadPlatformSpecificSQLiteAssemblies();

			// Dynamic assemblies are skipped.
			var platformSpecificProviders = AppDomain.CurrentDomain.GetAssemblies()
				.Where(a => !a.IsDynamic)
				.SelectMany(a => a.GetTypes())
				.Where(t => t.IsClass && !t.IsAbstract && t.ImplementsInterface<ISQLiteDatabaseProvider>())
				.ToArray();
			// Zero or several matching types both stop registration; the second message lists each
			// type's full name so the clash can be traced.
			if (platformSpecificProviders.Length == 0)
				throw new InvalidOperationException("Platform specific SQLite provider not found");
			if (platformSpecificProviders.Length > 1)
				throw new InvalidOperationException($"Multiple platform specific SQLite providers found: {string.Join(", ", platformSpecificProviders.Select(t => t.FullName))}");
			builder.RegisterType(platformSpecificProviders.Single()).As<ISQLiteDatabaseProvider>().SingleInstance();

			builder.RegisterType<SQLiteDatabaseProvider>().SingleInstance();

			builder.RegisterType<SQLiteDatabaseUpdateProviderFactory>().SingleInstance();
			builder.RegisterType<SQLiteDatabaseRegistryTableProvider>().SingleInstance();
		}

		/// <summary>
		/// Passes the SQLite update factory and registry table provider as the type arguments, so
		/// the generic SQL updater records versions in SQLite; updaters are passed in the order
		/// given.
		/// </summary>
		public static void RegisterDatabaseUpdater(this ContainerBuilder builder, Func<IComponentContext, string> getConnectionString, string databaseName, params ISqlDatabaseVersionUpdater[] updaters)
		{
			builder.RegisterSqlDatabaseUpdater<SQLiteDatabaseUpdateProviderFactory, SQLiteDatabaseRegistryTableProvider>(getConnectionString, databaseName, updaters);
		}

		private static void LoadPlatformSpecificSQLiteAssemblies()
		{
			var assemblyLocation = Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
			var assemblyName = Path.GetFileNameWithoutExtension(Assembly.GetExecutingAssembly().Location);
			var assemblyExtension = Path.GetExtension(Assembly.GetExecutingAssembly().Location);
			// For example, if this assembly is Shared.Storage.SQLite.dll, the pattern
			// Shared.Storage.SQLite.*.dll matches Shared.Storage.SQLite.Windows.dll in the same
			// folder.
			var files = Directory.GetFiles(assemblyLocation, assemblyName + ".*" + assemblyExtension);
			if (files.Any())
			{
				// Locations are compared case-insensitively so that files already loaded are not
				// loaded a second time.
				var appDomainAssemblyNames = AppDomain.CurrentDomain.GetAssemblies()
					.Where(a => !a.IsDynamic)
					.Select(a => a.Location)
					.ToHashSet(StringComparer.OrdinalIgnoreCase);
				foreach (var file in files.Where(f => !appDomainAssemblyNames.Contains(f)))
					Assembly.LoadFile(file);
			}
		}
	}
}
