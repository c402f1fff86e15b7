// Stand-in for SQL Server: makes each SQLite connection answer raw SQL written for SQL Server.
// Its own database file is attached AS dbo (so "dbo.qmTicket" resolves), and the DATESLASH
// collation lets datetime columns compare with 'yyyy/MM/dd' text as SQL Server's datetime does.
// Transactions begin deferred, as SQL Server's READ COMMITTED, so that the attached dbo is not locked.
using System;
using System.Data;
using System.Data.Common;
using System.Data.Entity.Infrastructure.Interception;
using System.Data.SQLite;

namespace SqlServerStandIn
{
    // Compares texts with '/' read as '-' and a bare date read as its midnight, as SQL Server's datetime
    // does: '2026-12-14 08:30:00' sorts after '2026/12/14', and '2026-12-14 00:00:00' equals it.
    [SQLiteFunction(Name = "DATESLASH", FuncType = FunctionType.Collation)]
    public class DateSlashCollation : SQLiteFunction
    {
        public override int Compare(string param1, string param2)
        {
            return string.CompareOrdinal(AsDateTime(param1), AsDateTime(param2));
        }

        private static string AsDateTime(string text)
        {
            text = text?.Replace('/', '-');
            return text != null && text.Length == 10 ? text + " 00:00:00" : text;
        }
    }

    public class SQLiteConnectionSetup : IDbConnectionInterceptor
    {
        public void Opened(DbConnection connection, DbConnectionInterceptionContext interceptionContext)
        {
            var sqlite = connection as SQLiteConnection;
            if (sqlite == null || interceptionContext.Exception != null || sqlite.State != ConnectionState.Open)
                return;
            string file = sqlite.FileName;
            if (string.IsNullOrEmpty(file))
                return;
            using (var command = sqlite.CreateCommand())
            {
                command.CommandText = "ATTACH DATABASE @f AS dbo";
                command.Parameters.AddWithValue("@f", file);
                command.ExecuteNonQuery();
            }
        }

        // System.Data.SQLite begins with BEGIN IMMEDIATE, which locks main and then dbo, the same file twice
        // ("database is locked"). A deferred BEGIN (its ReadCommitted, SQL Server's default level) locks only
        // what the transaction touches.
        public void BeginningTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext)
        {
            if (connection is SQLiteConnection)
                interceptionContext.Result = connection.BeginTransaction(IsolationLevel.ReadCommitted);
        }

        public void BeganTransaction(DbConnection connection, BeginTransactionInterceptionContext interceptionContext) { }
        public void Closed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Closing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void ConnectionStringGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringSet(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
        public void ConnectionStringSetting(DbConnection connection, DbConnectionPropertyInterceptionContext<string> interceptionContext) { }
        public void ConnectionTimeoutGetting(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
        public void ConnectionTimeoutGot(DbConnection connection, DbConnectionInterceptionContext<int> interceptionContext) { }
        public void DatabaseGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DatabaseGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DataSourceGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void DataSourceGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void Disposed(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void Disposing(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void EnlistedTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
        public void EnlistingTransaction(DbConnection connection, EnlistTransactionInterceptionContext interceptionContext) { }
        public void Opening(DbConnection connection, DbConnectionInterceptionContext interceptionContext) { }
        public void ServerVersionGetting(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void ServerVersionGot(DbConnection connection, DbConnectionInterceptionContext<string> interceptionContext) { }
        public void StateGetting(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext) { }
        public void StateGot(DbConnection connection, DbConnectionInterceptionContext<ConnectionState> interceptionContext) { }
    }
}
