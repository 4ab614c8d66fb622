using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.MsSql.Sequences;

namespace Shared.Storage.MsSql.DocumentDb
{
    [DatabaseServiceProvider("MsSql", "Document")]
    public class MsSqlDocumentDatabaseServiceProvider : IDatabaseServiceProvider
    {
        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterMsSqlStorage();
            builder.RegisterMsSqlDocumentDatabase(c => c.Resolve<MsSqlDocumentDatabaseConnectionStringProvider>().ConnectionString);
            builder.RegisterType<MsSqlDocumentDatabaseConnectionStringProvider>().SingleInstance();

            builder.Register(c => new DocumentDatabase(c.Resolve<MsSqlDatabaseProvider>(), new SqlDocumentDatabase(c.Resolve<MsSqlDocumentDatabaseProvider>(), c.Resolve<MsSqlSequence>()), c.Resolve<MsSqlDocumentDatabaseConnectionStringProvider>().ConnectionString));
        }
    }
}
