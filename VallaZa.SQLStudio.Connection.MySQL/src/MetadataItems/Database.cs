/*
 * Lists a MySQL schema's tables and views for the metadata tree. Expand opens a new connection
 * from ConnectionString on every call and reads the information_schema.tables rows whose
 * TABLE_SCHEMA equals Name, sorted by name. It wraps each row as a View or a Table child that
 * points back to this database. Nothing is cached, so each expand or refresh runs the query again.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MySQL.MetadataItems
{
    /// <summary>
    /// A database (schema) of the server; ConnectionString opens it as the default database. Its
    /// children are its tables and views.
    /// </summary>
    public class Database : IMetadataItem, IExpand
    {
        public string Name { get; set; }
        public string ConnectionString { get; set; }

        public Database(string Name, string ConnectionString)
        {
            this.Name = Name;
            this.ConnectionString = ConnectionString;
        }

        public string DisplayName { get { return Name; } }
        public string DragText { get { return Name; } }
        public string IconPath { get { return "/Resources/database.png"; } }
        public bool ShowRefresh { get { return true; } }
        public bool ShowFilter { get { return false; } }
        public bool IsExpandable { get { return true; } }
        public List<MetadataAction> Actions { get { return new List<MetadataAction>(); } }

        public async Task<List<IMetadataItem>> Expand()
        {
            DataSet ds = new DataSet();
            using (MySqlConnection conn = new MySqlConnection(ConnectionString))
            {
                conn.Open();
                MySqlDataAdapter adapter = new MySqlDataAdapter("select TABLE_NAME, TABLE_TYPE from information_schema.tables where TABLE_SCHEMA = @schema order by TABLE_NAME", conn);
                // The schema name goes in as a parameter, so quotes in a name cannot change the
                // query text.
                adapter.SelectCommand.Parameters.AddWithValue("@schema", Name);
                // The using block closes the connection only after FillAsync has finished, and the
                // rows stay in ds after that.
                await adapter.FillAsync(ds);
            }

            // Only plain views get SHOW CREATE VIEW; base and system tables are Tables.
            return ds.Tables[0].Rows.Cast<DataRow>().Select(r => r.Field<string>("TABLE_TYPE") == "VIEW"
                ? (IMetadataItem)new View(this, r.Field<string>("TABLE_NAME"))
                : new Table(this, r.Field<string>("TABLE_NAME"))).ToList();
        }
    }
}
