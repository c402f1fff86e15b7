// Plain stand-in for the Microsoft ReportViewer WebForms renderer
// (Microsoft.ReportViewer.WebForms, namespace Microsoft.Reporting.WebForms), which cannot be had
// here: no ReportViewer package is served. It keeps only the members the application calls
// (ReporterController.GenerateReport). It reads no .rdlc file: whatever format is asked for,
// Render writes the rows of the report's data sources as plain UTF-8 CSV and says so through
// its out parameters (mimeType "text/csv", fileNameExtension "csv").

using System;
using System.Collections.ObjectModel;
using System.Data;
using System.Globalization;
using System.Text;

namespace Microsoft.Reporting.WebForms
{
    /// <summary>A report rendered locally from its data sources.</summary>
    public sealed class LocalReport
    {
        /// <summary>Path of the report definition. Kept, never read.</summary>
        public string ReportPath { get; set; }

        /// <summary>The data the report shows; each Value must be a DataTable.</summary>
        public ReportDataSourceCollection DataSources { get; } = new ReportDataSourceCollection();

        /// <summary>
        /// Writes every data source, in order, as CSV: a header line of column names, then one line
        /// per row. Several sources follow one another, separated by an empty line; no source at all
        /// gives one empty line. format and deviceInfo are ignored.
        /// </summary>
        public byte[] Render(string format, string deviceInfo, out string mimeType, out string encoding,
            out string fileNameExtension, out string[] streams, out Warning[] warnings)
        {
            var csv = new StringBuilder();
            bool first = true;
            foreach (ReportDataSource source in DataSources)
            {
                if (source == null || source.Value == null)
                    continue;
                var table = source.Value as DataTable;
                if (table == null)
                    throw new NotSupportedException("ReportDataSource '" + source.Name + "': the stand-in renderer only reads a DataTable, not " + source.Value.GetType().FullName + ".");

                if (!first)
                    csv.Append("\r\n");
                first = false;

                for (int c = 0; c < table.Columns.Count; c++)
                {
                    if (c > 0) csv.Append(',');
                    csv.Append(Field(table.Columns[c].ColumnName));
                }
                csv.Append("\r\n");

                foreach (DataRow row in table.Rows)
                {
                    if (row.RowState == DataRowState.Deleted)
                        continue;
                    for (int c = 0; c < table.Columns.Count; c++)
                    {
                        if (c > 0) csv.Append(',');
                        csv.Append(Field(Text(row[c])));
                    }
                    csv.Append("\r\n");
                }
            }

            // A report with no data source gives one empty line rather than no bytes at all: Mono's
            // HttpResponseStream.Write rejects an empty buffer, and a real renderer never gives one.
            if (csv.Length == 0)
                csv.Append("\r\n");

            mimeType = "text/csv";
            encoding = "utf-8";
            fileNameExtension = "csv";
            streams = new string[0];
            warnings = new Warning[0];
            return new UTF8Encoding(false).GetBytes(csv.ToString());
        }

        // Dates are written as yyyy-MM-dd HH:mm:ss, everything else in the invariant culture;
        // DBNull gives an empty field.
        private static string Text(object value)
        {
            if (value is DateTime date)
                return date.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.InvariantCulture);
            return Convert.ToString(value, CultureInfo.InvariantCulture);
        }

        // A value is quoted when it holds a comma, a quote or a line break; quotes inside are doubled.
        private static string Field(string value)
        {
            if (string.IsNullOrEmpty(value))
                return "";
            if (value.IndexOfAny(new[] { ',', '"', '\r', '\n' }) < 0)
                return value;
            return "\"" + value.Replace("\"", "\"\"") + "\"";
        }
    }

    /// <summary>The data sources of a <see cref="LocalReport"/>.</summary>
    public sealed class ReportDataSourceCollection : Collection<ReportDataSource>
    {
        internal ReportDataSourceCollection()
        {
        }
    }

    /// <summary>A named set of data for a report: Value is a DataTable.</summary>
    public sealed class ReportDataSource
    {
        public ReportDataSource(string name, object value)
        {
            Name = name;
            Value = value;
        }

        public string Name { get; set; }

        public object Value { get; set; }
    }

    /// <summary>A rendering warning. The stand-in renderer never gives any.</summary>
    public sealed class Warning
    {
    }
}
