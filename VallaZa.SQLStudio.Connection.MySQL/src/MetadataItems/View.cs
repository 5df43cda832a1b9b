/*
 * Represents one MySQL view in a metadata tree, holding its owning Database and its name. Expand
 * loads the view's columns from information_schema.columns, which lists view columns as well as
 * table columns, and caches them as Column items. Select top 1000 reuses that cache to list the
 * columns. Script Create fetches the definition through SHOW CREATE VIEW on a separate connection.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MySQL.MetadataItems
{
    public class View : IMetadataItem, IExpand
    {
        public Database Database { get; set; }

        public string Name { get; set; }

        public bool IsSelected { get { return false; } }

        public View(Database Database, string name)
        {
            this.Database = Database;
            Name = name;
        }

        public string DisplayName { get { return string.Format("{0}", Name); } }

        public string DragText { get { return string.Format("{0}", Name); } }

        public List<MetadataAction> Actions
        {
            get
            {
                return new List<MetadataAction>
                {
                    new MetadataAction("Select top 1000", async () =>
                    {
                        // Reuses the cached column list; each item's DragText becomes one
                        // comma-separated line of the select list, and the view's DragText follows
                        // the from keyword.
                        var cols = await Expand();

                        return string.Format(@"SELECT {0}
from {1}
LIMIT 1000", string.Join(",\r\n", cols.Select(g => g.DragText)), DragText);
                    }),
                    null,
                    new MetadataAction("Script Create", async () =>
                    {
                        // The names go into backtick-quoted identifiers because identifiers cannot
                        // be parameters; QuoteIdentifier doubles any embedded backtick first.
                        string sql = string.Format(@"SHOW CREATE VIEW `{0}`.`{1}`;", QuoteIdentifier(Database.Name), QuoteIdentifier(Name));

                        DataSet ds = new DataSet();
                        using (MySqlConnection conn = new MySqlConnection(Database.ConnectionString))
                        {
                            conn.Open();
                            await new MySqlDataAdapter(sql, conn).FillAsync(ds);
                        }

                        // SHOW CREATE VIEW puts the view name in column 0 and the CREATE statement
                        // in column 1 of its row.
                        return ds.Tables[0].Rows[0][1].ToString();
                    })
                };
            }
        }

        /// <summary>
        /// Turns null into empty and doubles each backtick, so v`1 becomes v``1. The caller adds
        /// the outer backticks.
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return (identifier ?? string.Empty).Replace("`", "``");
        }

        /// <summary>
        /// Null until a column fetch succeeds; no code here clears it, so later Expand calls return
        /// the same list.
        /// </summary>
        private List<IMetadataItem> _columnCache = null;
        public async Task<List<IMetadataItem>> Expand()
        {
            if (_columnCache == null)
            {
                List<IMetadataItem> results = new List<IMetadataItem>();

                // The query filters on the parameters @schema and @table and keeps the columns in
                // the order they were defined.
                string sql = @"
select 
c.COLUMN_NAME, c.DATA_TYPE
from
information_schema.columns c
where c.TABLE_SCHEMA = @schema and c.TABLE_NAME = @table
order by c.ORDINAL_POSITION
";

                DataSet ds = new DataSet();
                using (MySqlConnection conn = new MySqlConnection(Database.ConnectionString))
                {
                    conn.Open();
                    MySqlDataAdapter adapter = new MySqlDataAdapter(sql, conn);
                    adapter.SelectCommand.Parameters.AddWithValue("@schema", Database.Name);
                    adapter.SelectCommand.Parameters.AddWithValue("@table", Name);
                    await adapter.FillAsync(ds);
                }

                foreach(DataRow r in ds.Tables[0].Rows)
                {
                    Column column = new Column(Database, r.Field<string>("COLUMN_NAME"), r.Field<string>("DATA_TYPE"));
                    results.Add(column);
                }

                // Assigned only once the rows are read, so a thrown query leaves the cache null
                // for a retry; zero rows cache an empty list.
                _columnCache = results;
            }

            return _columnCache;
        }

        public string IconPath { get { return "/Resources/insert-table-2.png"; } }
        public bool ShowRefresh { get { return true; } }
        public bool ShowFilter { get { return true; } }
        public bool IsExpandable { get { return true; } }
    }
}
