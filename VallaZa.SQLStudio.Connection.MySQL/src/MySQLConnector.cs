/*
 * Connects the studio to MySQL. Statements run through DbConnector on a MySqlConnection built from
 * the full connection string of the details. The metadata tree and completion lists are read from
 * information_schema through the private Query helper. Query opens its own connection per call and
 * returns the rows of the first result table, so each tree expansion or completion request is a
 * separate round trip.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Serialization;
using VallaZa.SQLStudio.Connection.MySQL.MetadataItems;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.MySQL
{
    [XmlInclude(typeof(MySQLConnectionDetails))]
    public class MySQLConnector : DbConnector, IMetadataExplorer
    {
        [XmlIgnore]
        public override string Name { get { return "MySQL"; } }

        [XmlIgnore]
        public override string ApplicationTitle
        {
            get
            {
                var details = IConnectionString as MySQLConnectionDetails;
                // Falls back from the title to the server name, then to the connector name.
                return details.Title ?? details.Server ?? Name;
            }
        }

        public MySQLConnector()
        {
            IConnectionString = new MySQLConnectionDetails(true);
        }

        public override Stream SyntaxHighlightingConfiguration
        {
            get { return Assembly.GetExecutingAssembly().GetManifestResourceStream("VallaZa.SQLStudio.Connection.MySQL.sql.xshd"); }
        }

        // MySQL needs a space after the two dashes.
        public override string LineCommentPrefix { get { return "-- "; } }

        protected override DbConnection CreateConnection(IDocumentExecutionContext docContext)
        {
            // A new connection per call, with the password included, since ConnectionString is the
            // unmasked form.
            return new MySqlConnection(IConnectionString.ConnectionString);
        }

        public override UserControl SetupConnection()
        {
            return new ConnectionForm(IConnectionString as MySQLConnectionDetails);
        }

        /// <summary>
        /// The root lists the server's databases, each opened as the default database of a copy
        /// of this connection; below that, items expand themselves.
        /// </summary>
        public async Task<List<IMetadataItem>> ExpandMetadata(IMetadataItem parent)
        {
            if (parent == null)
            {
                var rows = await Query("select SCHEMA_NAME from information_schema.schemata order by SCHEMA_NAME");
                // Each database node gets a copy of the current connection string with only the
                // database swapped, e.g. Server=h;Database=a becomes Server=h;Database=b for
                // schema b.
                return rows.Select(r => (IMetadataItem)new MetadataItems.Database(r.Field<string>(0),
                    new MySqlConnectionStringBuilder(IConnectionString.ConnectionString) { Database = r.Field<string>(0) }.ConnectionString)).ToList();
            }
            else if (parent is IExpand)
            {
                // Below the root, every expandable item lists its own children.
                return await (parent as IExpand).Expand();
            }

            return new List<IMetadataItem>();
        }

        public bool Schemed { get { return false; } }

        /// <summary>
        /// Table requests list the tables and views of the default database. Column requests take
        /// the table as typed (table, db.table, backticks allowed) and list its columns; an unknown
        /// table gives none. Complete is only a warm-up and gets an empty list.
        /// </summary>
        public async Task<List<Tuple<string, string>>> IntellisenseOptions(IntellisenseRequest type, string prefilter)
        {
            if (type == IntellisenseRequest.Column)
            {
                // Backticks are dropped, and the last two dotted parts become schema and table.
                // E.g. `shop`.`orders` gives shop and orders, while a bare orders leaves the
                // schema null so coalesce falls back to database(). An empty prefilter asks for an
                // empty table name and gets no rows.
                var parts = (prefilter ?? "").Replace("`", "").Split('.');
                var rows = await Query("select COLUMN_NAME, DATA_TYPE from information_schema.columns where TABLE_SCHEMA = coalesce(@schema, database()) and TABLE_NAME = @table order by ORDINAL_POSITION",
                    new MySqlParameter("@schema", parts.Length > 1 ? parts[parts.Length - 2] : null), new MySqlParameter("@table", parts.Last()));
                return rows.Select(r => Tuple.Create(r.Field<string>(0), r.Field<string>(1))).ToList();
            }
            if (type == IntellisenseRequest.Complete)
                return new List<Tuple<string, string>>();

            // Every other request type, views included, gets the tables and views of the default
            // database, with TABLE_TYPE as the second item.
            var tables = await Query("select TABLE_NAME, TABLE_TYPE from information_schema.tables where TABLE_SCHEMA = database() order by TABLE_NAME");
            return tables.Select(r => Tuple.Create(r.Field<string>(0), r.Field<string>(1))).ToList();
        }

        private async Task<IEnumerable<DataRow>> Query(string sql, params MySqlParameter[] parameters)
        {
            DataSet ds = new DataSet();
            using (MySqlConnection conn = new MySqlConnection(IConnectionString.ConnectionString))
            {
                // The adapter gets an already open connection; the DataSet keeps the rows after
                // the using block disposes it.
                conn.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                adapter.SelectCommand.Parameters.AddRange(parameters);
                await adapter.FillAsync(ds);
            }
            // Only the first result table is returned.
            return ds.Tables[0].Rows.Cast<DataRow>();
        }
    }
}
