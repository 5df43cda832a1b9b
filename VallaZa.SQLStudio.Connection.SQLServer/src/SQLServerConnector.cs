/*
 * Plugs SQL Server into the studio. CreateConnection supplies the connections for the inherited
 * execution and forwards server messages to the document. The object explorer starts from one
 * Database root whose SchemaExpando lists everything below it. IntelliSense reads ADO.NET schema
 * collections through GetSchema, which opens a new connection on every call and disposes it after
 * the read. Names are quoted in brackets for drag text.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.Data.SqlClient;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Serialization;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.SQLServer
{
    /// <summary>
    /// Runs SQL on a SQL Server; its PRINT messages reach the document's messages.
    /// </summary>
    [XmlInclude(typeof(SQLServerConnectionDetails))]
    public class SQLServerConnector : DbConnector, IMetadataExplorer
    {
        [XmlIgnore]
        public override string Name => "SQL Server";

        [XmlIgnore]
        public override string ApplicationTitle
        {
            get
            {
                var details = IConnectionString as SQLServerConnectionDetails;
                // Falls back from the title to the server name, and then to "SQL Server".
                return details.Title ?? details.Server ?? Name;
            }
        }

        public SQLServerConnector()
        {
            IConnectionString = new SQLServerConnectionDetails();
        }

        public override Stream SyntaxHighlightingConfiguration => Assembly.GetExecutingAssembly().GetManifestResourceStream("VallaZa.SQLStudio.Connection.SQLServer.sql.xshd");

        protected override DbConnection CreateConnection(IDocumentExecutionContext docContext)
        {
            // The handler is attached before the connection is returned, so it covers every
            // command run on this connection.
            var conn = new SqlConnection(IConnectionString.ConnectionString);
            // PRINT and other messages of the server reach the document.
            conn.InfoMessage += (s, e) => docContext.InfoMessage(e.Message);
            return conn;
        }

        public override UserControl SetupConnection()
        {
            return new ConnectionForm(IConnectionString as SQLServerConnectionDetails);
        }

        /// <summary>
        /// Reads one ADO.NET schema collection ("Tables", "Views", "Columns") of the data source.
        /// </summary>
        internal async Task<DataTable> GetSchema(string collection, params string[] restrictions)
        {
            using (var conn = new SqlConnection(IConnectionString.ConnectionString))
            {
                await conn.OpenAsync();
                // Restrictions are positional; for Columns they are catalog, schema, table. A null
                // entry means no restriction on that position.
                return await conn.GetSchemaAsync(collection, restrictions);
            }
        }

        public async Task<List<IMetadataItem>> ExpandMetadata(IMetadataItem parent)
        {
            // The root is the data source; below it the Tables and Views folders, their tables and
            // the tables' columns.
            if (parent == null)
                return new List<IMetadataItem> { new Database(ApplicationTitle, IConnectionString, false, s => "[" + s.Replace("]", "]]") + "]", false, null, new SchemaExpando(this)) };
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
                    var tables = await GetSchema("Tables");
                    // Each row gives the bare table name and schema.table: schema dbo and table
                    // Orders give Orders and dbo.Orders.
                    return tables.Rows.Cast<DataRow>().Select(r => new Tuple<string, string>(r["TABLE_NAME"].ToString(), r["TABLE_SCHEMA"] + "." + r["TABLE_NAME"])).ToList();
                case IntellisenseRequest.Column:
                    // The editor passes the table as typed: [t], "t", `t` or s.t.
                    var parts = (prefilter ?? "").Split('.').Select(p => p.Trim('[', ']', '"', '`')).ToArray();
                    // The last part is the table and the part before it is the schema, so a.b.c
                    // uses b and c. The catalog is never restricted.
                    var columns = await GetSchema("Columns", null, parts.Length > 1 ? parts[parts.Length - 2] : null, parts.Last());
                    return columns.Rows.Cast<DataRow>().Select(r => new Tuple<string, string>(r["COLUMN_NAME"].ToString(), r["DATA_TYPE"].ToString())).ToList();
                default:
                    // Any other request type gets no options.
                    return new List<Tuple<string, string>>();
            }
        }
    }
}
