// Stand-in for SQL Server: after an insert, the SQLite EF6 provider reads the new key back with
// "WHERE [rowid] = last_insert_rowid()". In SQLite a column named RowID (qmMainDisplay.RowID)
// hides the rowid alias, so that read found no row. "_rowid_" names the same rowid and no column hides it.
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;

namespace SqlServerStandIn
{
    public class RowIdCommandInterceptor : DbCommandInterceptor
    {
        public override void ReaderExecuting(DbCommand command, DbCommandInterceptionContext<DbDataReader> interceptionContext)
        {
            if (command is SQLiteCommand && command.CommandText.Contains("[rowid] = last_insert_rowid()"))
                command.CommandText = command.CommandText.Replace("[rowid] = last_insert_rowid()", "[_rowid_] = last_insert_rowid()");
        }
    }
}
