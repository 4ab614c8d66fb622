/*
 * Registers PostgreSQL document database services in Autofac. A single-instance connection string
 * provider feeds both the document database registration and a DocumentDatabase that combines the
 * PostgreSQL database provider with a SqlDocumentDatabase over the PostgreSQL document provider
 * and sequence.
 */
using Autofac;
using Shared.Storage.Databases;
using Shared.Storage.DocumentDb;
using Shared.Storage.PostgreSql.Sequences;

namespace Shared.Storage.PostgreSql.DocumentDb
{
    [DatabaseServiceProvider("PostgreSql", "Document")]
    public class PostgreSqlDocumentDatabaseServiceProvider : IDatabaseServiceProvider
    {
        public void RegisterServices(ContainerBuilder builder)
        {
            builder.RegisterPostgreSqlStorage();
            builder.RegisterPostgreSqlDocumentDatabase(c => c.Resolve<PostgreSqlDocumentDatabaseConnectionStringProvider>().ConnectionString);
            builder.RegisterType<PostgreSqlDocumentDatabaseConnectionStringProvider>().SingleInstance();

            // The connection string is read when this lambda runs on resolve, not at registration
            // time.
            builder.Register(c => new DocumentDatabase(c.Resolve<PostgreSqlDatabaseProvider>(), new SqlDocumentDatabase(c.Resolve<PostgreSqlDocumentDatabaseProvider>(), c.Resolve<PostgreSqlSequence>()), c.Resolve<PostgreSqlDocumentDatabaseConnectionStringProvider>().ConnectionString));
        }
    }
}
