using System.Data.SQLite;
using System.IO;

namespace Dorrabex.EvneNo.Web.Tests.Harness
{
    public static class Database
    {
        /// <summary>Creates a database file from the schema file the program ships with.</summary>
        public static void Create(string dbPath, string schemaPath)
        {
            SQLiteFunction.RegisterFunction(typeof(SqlServerStandIn.DateSlashCollation));
            using (var connection = new SQLiteConnection("Data Source=" + dbPath))
            {
                connection.Open();
                using (var command = connection.CreateCommand())
                {
                    command.CommandText = File.ReadAllText(schemaPath);
                    command.ExecuteNonQuery();
                }
            }
        }
    }
}
