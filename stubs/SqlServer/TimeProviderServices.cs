// Stand-in for SQL Server: the EF provider services in place of SqlProviderServices. It hands all
// work on to the SQLite EF6 provider and only adds the "time" type (see TimeProviderManifest).
using System;
using System.Data.Common;
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Common.CommandTrees;
using System.Data.SQLite.EF6;

namespace SqlServerStandIn
{
    public class TimeProviderServices : DbProviderServices
    {
        private static readonly DbProviderServices SQLite =
            (DbProviderServices)((IServiceProvider)SQLiteProviderFactory.Instance).GetService(typeof(DbProviderServices));

        protected override string GetDbProviderManifestToken(DbConnection connection)
        {
            return SQLite.GetProviderManifestToken(connection);
        }

        protected override DbProviderManifest GetDbProviderManifest(string manifestToken)
        {
            return new TimeProviderManifest(SQLite.GetProviderManifest(manifestToken));
        }

        protected override DbCommandDefinition CreateDbCommandDefinition(DbProviderManifest providerManifest, DbCommandTree commandTree)
        {
            var manifest = providerManifest as TimeProviderManifest;
            return SQLite.CreateCommandDefinition(manifest != null ? manifest.SQLiteManifest : providerManifest, commandTree);
        }
    }
}
