/*
 * Plugs any ODBC data source into the studio. Statements run through DbConnector on an
 * OdbcConnection, while the metadata tree and completion lists come from the driver's ADO.NET
 * schema collections via GetSchema. Every GetSchema call opens and disposes its own connection, so
 * a completion request for tables makes two round trips: one for Tables and one for Views.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Serialization;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.ODBC
{
    /// <summary>
    /// Runs SQL through an ODBC driver, given as a DSN or a driver connection string.
    /// </summary>
    [XmlInclude(typeof(ODBCConnectionDetails))]
    public class ODBCConnector : DbConnector, IMetadataExplorer
    {
        [XmlIgnore]
        public override string Name => "ODBC";

        [XmlIgnore]
        public override string ApplicationTitle
        {
            get
            {
                var details = IConnectionString as ODBCConnectionDetails;
                // Falls back from the title to the dsn part, then the driver part of the
                // connection details, then the connector name.
                return details.Title ?? details.Parts.Find("dsn") ?? details.Parts.Find("driver") ?? Name;
            }
        }

        public ODBCConnector()
        {
            IConnectionString = new ODBCConnectionDetails();
        }

        public override Stream SyntaxHighlightingConfiguration => Assembly.GetExecutingAssembly().GetManifestResourceStream("VallaZa.SQLStudio.Connection.ODBC.sql.xshd");

        protected override DbConnection CreateConnection(IDocumentExecutionContext docContext)
        {
            return new OdbcConnection(IConnectionString.ConnectionString);
        }

        public override UserControl SetupConnection()
        {
            return new ConnectionForm(IConnectionString as ODBCConnectionDetails);
        }

        /// <summary>
        /// Reads one ADO.NET schema collection ("Tables", "Views", "Columns") of the data source.
        /// </summary>
        internal async Task<DataTable> GetSchema(string collection, params string[] restrictions)
        {
            using (var conn = new OdbcConnection(IConnectionString.ConnectionString))
            {
                await conn.OpenAsync();
                // Restrictions are positional in the provider's order. For Columns that order is
                // catalog, schema, table, column, and a null entry leaves that level unfiltered.
                return await conn.GetSchemaAsync(collection, restrictions);
            }
        }

        public async Task<List<IMetadataItem>> ExpandMetadata(IMetadataItem parent)
        {
            // The root is the data source; below it the Tables and Views folders, their tables and
            // the tables' columns.
            if (parent == null)
                return new List<IMetadataItem> { new Database(ApplicationTitle, IConnectionString, false, s => s, false, null, new SchemaExpando(this)) };
            if (parent is IMetadataExpando expando)
                return await expando.Expand();
            return new List<IMetadataItem>();
        }

        public bool Schemed => true;

        public async Task<List<Tuple<string, string>>> IntellisenseOptions(IntellisenseRequest type, string prefilter)
        {
            switch (type)
            {
                case IntellisenseRequest.Table:
                case IntellisenseRequest.View:
                case IntellisenseRequest.TableOrView:
                    // Tables come first, then views, read by two separate schema queries.
                    var tables = (await GetSchema("Tables")).Rows.Cast<DataRow>().Concat((await GetSchema("Views")).Rows.Cast<DataRow>());
                    // The first item is the bare name and the second the schema-qualified one,
                    // e.g. TABLE_SCHEM dbo and TABLE_NAME orders give (orders, dbo.orders). A
                    // DBNull schema turns into an empty string, giving .orders.
                    return tables.Select(r => new Tuple<string, string>(r["TABLE_NAME"].ToString(), r["TABLE_SCHEM"] + "." + r["TABLE_NAME"])).ToList();
                case IntellisenseRequest.Column:
                    // The editor passes the table as typed: [t], "t", `t` or s.t.
                    var parts = (prefilter ?? "").Split('.').Select(p => p.Trim('[', ']', '"', '`')).ToArray();
                    // The catalog is never restricted. The last part is the table and the part
                    // before it, if any, the schema, e.g. [dbo].[orders] gives dbo and orders,
                    // while a single part leaves the schema restriction null.
                    var columns = await GetSchema("Columns", null, parts.Length > 1 ? parts[parts.Length - 2] : null, parts.Last());
                    return columns.Rows.Cast<DataRow>().Select(r => new Tuple<string, string>(r["COLUMN_NAME"].ToString(), r["TYPE_NAME"].ToString())).ToList();
                default:
                    return new List<Tuple<string, string>>();
            }
        }
    }
}
