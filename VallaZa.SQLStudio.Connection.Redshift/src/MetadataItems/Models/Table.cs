/*
 * Represents one Redshift table in the metadata tree. Its children are Column items read from
 * information_schema.columns, and its actions build a SELECT script or open a dependency document.
 * Expand runs a fresh query through the static Columns helper each time. The connector's column
 * completion uses the same helper and passes a null schema to search the search path.
 */
using System.Collections.Generic;
using System.Data;
using System.Data.Odbc;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.Redshift.MetadataItems.Models
{
    /// <summary>
    /// A table of a schema; its children are its columns.
    /// </summary>
    public class Table : ISchemedMetadataItem, IExpand
    {
        public Database Database { get; }
        public string Schema { get; }
        public string Name { get; }

        public Table(Database Database, string schema, string name)
        {
            this.Database = Database;
            this.Schema = schema;
            this.Name = name;
        }

        public string DisplayName => Schema + "." + Name;
        /// <summary>
        /// Schema and name are formatted separately by the database's SystemFormatter and joined
        /// with a dot.
        /// </summary>
        public string DragText => Database.SystemFormatter(Schema) + "." + Database.SystemFormatter(Name);
        public string IconPath => "/Resources/insert-table-2.png";
        public bool ShowRefresh => true;
        public bool ShowFilter => false;
        public bool IsExpandable => true;

        /// <summary>
        /// The select action expands the table and lists every column by its drag text, one per
        /// line, followed by the table's drag text and LIMIT 1000. E.g. columns id and name of
        /// public.users give SELECT id, name from public.users LIMIT 1000, with names as formatted
        /// and line breaks between the parts. The list is rebuilt on each read.
        /// </summary>
        public List<MetadataAction> Actions => new List<MetadataAction>
        {
            new MetadataAction("Select top 1000", async () =>
                string.Format("SELECT {0}\r\nfrom {1}\r\nLIMIT 1000", string.Join(",\r\n", (await Expand()).Select(c => c.DragText)), DragText)),
            null,
            new MetadataAction("Dependencies", async () =>
            {
                var document = new Dependency(DisplayName + " Dependencies", Schema, Name) { Database = Database };
                // Added to the open documents and selected so it shows at once.
                ApplicationData.Instance.ViewModel.Documents.Add(document);
                ApplicationData.Instance.ViewModel.SelectedDocument = document;
            })
        };

        public async Task<List<IMetadataItem>> Expand()
        {
            return (await Columns(Database.Source.ConnectionString, Schema, Name)).Rows.Cast<DataRow>()
                .Select(r => (IMetadataItem)new Column(Database, r.Field<string>("column_name"), r.Field<string>("data_type"))).ToList();
        }

        /// <summary>
        /// The columns (column_name, data_type) of a table or view; a null schema means the
        /// schemas of the search path.
        /// </summary>
        internal static async Task<DataTable> Columns(string connectionString, string schema, string name)
        {
            var ds = new DataSet();
            using (var conn = new OdbcConnection(connectionString))
            {
                var adapter = new OdbcDataAdapter("select column_name, data_type from information_schema.columns where table_name = ? and "
                    + (schema == null ? "table_schema = any(current_schemas(false))" : "table_schema = ?") + " order by ordinal_position", conn);
                // ODBC binds ? markers by position, so the table value must be added before the
                // schema; the parameter names play no part in matching.
                adapter.SelectCommand.Parameters.AddWithValue("@table", name);
                if (schema != null)
                    adapter.SelectCommand.Parameters.AddWithValue("@schema", schema);
                await adapter.FillAsync(ds);
            }
            return ds.Tables[0];
        }
    }
}
