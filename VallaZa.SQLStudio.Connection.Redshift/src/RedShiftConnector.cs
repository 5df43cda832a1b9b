/*
 * Connects the studio to Amazon Redshift over ODBC. Statements run through DbConnector, and
 * ExpandMetadata builds the metadata tree by mapping each node type, and each folder name, to the
 * expando that lists its children. Database nodes get their folders directly, and items
 * implementing IExpand list their own children. Completion lists come from information_schema,
 * using the same column query as the Table node.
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
using VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Actions;
using VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Expandos;
using VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Models;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.Redshift
{
    [XmlInclude(typeof(RedShiftConnectionDetails))]
    public class RedShiftConnector : DbConnector, IMetadataExplorer
    {
        [XmlIgnore]
        public override string Name => "Redshift";

        [XmlIgnore]
        public override string ApplicationTitle
        {
            get
            {
                var details = IConnectionString as RedShiftConnectionDetails;
                // Falls back from the title to the database name, then to the connector name.
                return details.Title ?? details.Database ?? Name;
            }
        }

        public RedShiftConnector()
        {
            IConnectionString = new RedShiftConnectionDetails();
        }

        /// <summary>
        /// Uses the given details object instead of a new empty one.
        /// </summary>
        public RedShiftConnector(RedShiftConnectionDetails details)
        {
            IConnectionString = details;
        }

        public override Stream SyntaxHighlightingConfiguration => Assembly.GetExecutingAssembly().GetManifestResourceStream("VallaZa.SQLStudio.Connection.Redshift.sql.xshd");

        protected override DbConnection CreateConnection(IDocumentExecutionContext docContext)
        {
            return new OdbcConnection(IConnectionString.ConnectionString);
        }

        public override UserControl SetupConnection()
        {
            return new ConnectionForm(IConnectionString as RedShiftConnectionDetails);
        }

        /// <summary>
        /// No Redshift node carries an expando source, so each node is dispatched here by its type,
        /// and a folder by its Name.
        /// </summary>
        public async Task<List<IMetadataItem>> ExpandMetadata(IMetadataItem parent)
        {
            IMetadataExpando expando = null;
            // The root lists databases through DatabaseFolderExpando. A database gets either
            // Schemas and Security folders or flat Tables, Views and Security folders, depending
            // on GroupBySchema. The IExpand test comes before the Folder test, so an item that is
            // both expands itself.
            if (parent == null)
                expando = new DatabaseFolderExpando();
            else if (parent is Database db)
                return db.GroupBySchema
                    ? new List<IMetadataItem> { new Folder(db, "Schemas", "Schemas"), new Folder(db, "Security", "Security") }
                    : new List<IMetadataItem> { new Folder(db, "Tables", "Tables", null, new TableFolderActions(db)), new Folder(db, "Views", "Views", null, new ViewFolderActions(db)), new Folder(db, "Security", "Security") };
            else if (parent is Schema schema)
                expando = new SchemaGroupFolderExpando(schema.database, schema);
            else if (parent is IExpand item)
                return await item.Expand();
            else if (parent is Folder f)
                switch (f.Name)
                {
                    // Folders are matched by Name, so a folder whose name is not listed here
                    // leaves the expando null.
                    case "Tables": expando = new TableFolderExpando(f.database, f); break;
                    case "Views": expando = new ViewFolderExpando(f.database, f); break;
                    case "SystemTables": expando = new SystemTableFolderExpando(f.database, f); break;
                    case "SystemViews": expando = new SystemViewFolderExpando(f.database, f); break;
                    case "Schemas": expando = new SchemaFolderExpando(f.database); break;
                    case "Security": expando = new SecurityExpando(); break;
                    // Users and Groups share one expando, which receives the folder itself.
                    case "Users":
                    case "Groups": expando = new UserFolderExpando(f.database, f); break;
                }
            // Unmatched nodes get an empty list.
            return expando != null ? await expando.Expand() : new List<IMetadataItem>();
        }

        public bool Schemed => true;

        public async Task<List<Tuple<string, string>>> IntellisenseOptions(IntellisenseRequest type, string prefilter)
        {
            var ds = new DataSet();
            switch (type)
            {
                case IntellisenseRequest.Table:
                case IntellisenseRequest.View:
                case IntellisenseRequest.TableOrView:
                    // The using covers only the fill, so the connection is disposed before the
                    // rows are read from the DataSet.
                    using (var conn = new OdbcConnection(IConnectionString.ConnectionString))
                        await new OdbcDataAdapter("select table_schema, table_name, table_type from information_schema.tables where table_schema not in ('pg_catalog', 'information_schema') order by 1, 2", conn).FillAsync(ds);
                    // Pairs schema.table with its table type, e.g. (public.users, BASE TABLE);
                    // pg_catalog and information_schema are left out by the query.
                    return ds.Tables[0].Rows.Cast<DataRow>().Select(r => new Tuple<string, string>(r[0] + "." + r[1], r[2].ToString())).ToList();
                case IntellisenseRequest.Column:
                    // The editor passes the table as typed (t, s.t, "t"); Redshift folds names to
                    // lower case, and an unqualified name is looked up on the search path.
                    var parts = (prefilter ?? "").ToLower().Split('.').Select(p => p.Trim('"')).ToArray();
                    // E.g. Public."Users" gives schema public and table users; a single part
                    // passes a null schema.
                    var columns = await Table.Columns(IConnectionString.ConnectionString, parts.Length > 1 ? parts[parts.Length - 2] : null, parts.Last());
                    return columns.Rows.Cast<DataRow>().Select(r => new Tuple<string, string>(r[0].ToString(), r[1].ToString())).ToList();
                default:
                    return new List<Tuple<string, string>>();
            }
        }
    }
}
