// Stand-in for SQL Server: SQL Server's "time" column type, which the SQLite EF6 provider lacks.
// This provider manifest is SQLite's own (from its embedded ProviderManifest.xml) with one more
// store type "time", held as text (08:30:00); every other type is handed on to SQLite's manifest.
using System.Data.Entity.Core.Common;
using System.Data.Entity.Core.Metadata.Edm;
using System.Linq;
using System.Xml;
using System.Xml.Linq;
using System.Data.SQLite.EF6;

namespace SqlServerStandIn
{
    public class TimeProviderManifest : DbXmlEnabledProviderManifest
    {
        public TimeProviderManifest(DbProviderManifest sqliteManifest)
            : base(ReadManifest())
        {
            SQLiteManifest = sqliteManifest;
        }

        public DbProviderManifest SQLiteManifest { get; }

        private static XmlReader ReadManifest()
        {
            XDocument doc;
            using (var stream = typeof(SQLiteProviderFactory).Assembly
                .GetManifestResourceStream("System.Data.SQLite.SQLiteProviderServices.ProviderManifest.xml"))
            {
                doc = XDocument.Load(stream);
            }
            XNamespace ns = doc.Root.Name.Namespace;
            // SQL Server's manifest declares time with PrimitiveTypeKind Time and a Precision
            // facet from 0 to 7, default 7; here it is a Unicode String type with MaxLength
            // facets, and GetEdmType gives Time with no precision.
            doc.Root.Element(ns + "Types").Add(
                new XElement(ns + "Type", new XAttribute("Name", "time"), new XAttribute("PrimitiveTypeKind", "String"),
                    new XElement(ns + "FacetDescriptions",
                        new XElement(ns + "MaxLength", new XAttribute("Minimum", "1"), new XAttribute("Maximum", "2147483647"),
                            new XAttribute("DefaultValue", "2147483647"), new XAttribute("Constant", "false")),
                        new XElement(ns + "Unicode", new XAttribute("DefaultValue", "true"), new XAttribute("Constant", "true")),
                        new XElement(ns + "FixedLength", new XAttribute("DefaultValue", "false"), new XAttribute("Constant", "true")))));
            return doc.CreateReader();
        }

        protected override XmlReader GetDbInformation(string informationType)
        {
            return SQLiteManifest.GetInformation(informationType);
        }

        public override TypeUsage GetStoreType(TypeUsage edmType)
        {
            var primitive = edmType.EdmType as PrimitiveType;
            if (primitive != null && primitive.PrimitiveTypeKind == PrimitiveTypeKind.Time)
                return TypeUsage.CreateDefaultTypeUsage(GetStoreTypes().First(t => t.Name == "time"));
            return SQLiteManifest.GetStoreType(edmType);
        }

        public override TypeUsage GetEdmType(TypeUsage storeType)
        {
            if (storeType.EdmType.Name == "time")
                return TypeUsage.CreateTimeTypeUsage(PrimitiveType.GetEdmPrimitiveType(PrimitiveTypeKind.Time), null);
            return SQLiteManifest.GetEdmType(storeType);
        }
    }
}
