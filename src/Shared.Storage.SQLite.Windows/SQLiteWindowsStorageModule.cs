/*
 * Registers the Windows SQLite provider with Autofac as the ISQLiteDatabaseProvider service, with
 * one instance shared by every resolve.
 */
using Autofac;

namespace Shared.Storage.SQLite.Windows
{
    public class SQLiteWindowsStorageModule : Module
    {
        protected override void Load(ContainerBuilder builder)
        {
            builder.RegisterType<WindowsSQLiteDatabaseProvider>().As<ISQLiteDatabaseProvider>().SingleInstance();
        }
    }
}
