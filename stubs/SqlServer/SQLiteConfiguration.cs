// Stand-in for SQL Server: the Entity Framework configuration that hands EvneNoEntities on to SQLite
// (System.Data.SQLite and its EF6 provider) in place of System.Data.SqlClient.
using System.Data.Common;
using System.Data.Entity;
using System.Data.Entity.Infrastructure;
using System.Data.SQLite;
using System.Data.SQLite.EF6;

namespace SqlServerStandIn
{
    public class SQLiteConfiguration : DbConfiguration
    {
        static SQLiteConfiguration()
        {
            // Every SQLiteConnection opened from now on knows the DATESLASH collation.
            SQLiteFunction.RegisterFunction(typeof(DateSlashCollation));
        }

        /// <summary>
        /// Creates a database file from a schema file whose datetime columns name the DATESLASH
        /// collation (the start script and the tests both make theirs this way).
        /// </summary>
        public static void CreateDatabase(string databasePath, string schemaPath)
        {
            using (var connection = new SQLiteConnection("Data Source=" + databasePath))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = System.IO.File.ReadAllText(schemaPath);
                    command.ExecuteNonQuery();
                }
            }
        }

        public SQLiteConfiguration()
        {
            var services = new TimeProviderServices();
            SetProviderFactory("System.Data.SQLite", SQLiteFactory.Instance);
            SetProviderFactory("System.Data.SQLite.EF6", SQLiteProviderFactory.Instance);
            SetProviderServices("System.Data.SQLite", services);
            SetProviderServices("System.Data.SQLite.EF6", services);
            SetProviderFactoryResolver(new FactoryResolver());
            AddInterceptor(new SQLiteConnectionSetup());
            AddInterceptor(new TimeCommandTreeInterceptor());
            AddInterceptor(new TimeReaderInterceptor());
            AddInterceptor(new RowIdCommandInterceptor());
        }

        // The netstandard SQLiteConnection reports no factory under Mono; any other connection keeps its own.
        private class FactoryResolver : IDbProviderFactoryResolver
        {
            public DbProviderFactory ResolveProviderFactory(DbConnection connection)
            {
                if (connection is SQLiteConnection)
                    return SQLiteFactory.Instance;
                return DbProviderFactories.GetFactory(connection);
            }
        }
    }
}
