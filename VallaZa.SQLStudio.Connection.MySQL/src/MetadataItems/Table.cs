/*
 * Represents one MySQL table in a metadata tree, holding its owning Database and its name. Expand
 * reads the table's columns from information_schema once and caches them as Column items. The
 * Select top 1000 action builds its text from that cached list. Script Create opens its own
 * connection and reads the DDL from SHOW CREATE TABLE, so it never touches the cache.
 */
using MySql.Data.MySqlClient;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MySQL.MetadataItems
{
    public class Table : IMetadataItem, IExpand
    {
        public Database Database { get; set; }

        public string Name { get; set; }

        public bool IsSelected { get { return false; } }

        public Table(Database Database, string name)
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
                        // Awaiting Expand means the columns are fetched only until a fetch
                        // succeeds. Each item's DragText is joined with a comma and line break, so
                        // two columns give two select lines, followed by this table's DragText and
                        // LIMIT 1000.
                        var cols = await Expand();

                        return string.Format(@"SELECT {0}
from {1}
LIMIT 1000", string.Join(",\r\n", cols.Select(g => g.DragText)), DragText);
                    }),
                    null,
                    new MetadataAction("Script Create", async () =>
                    {
                        // Identifiers cannot be bound as query parameters, so the names are
                        // spliced between backticks after QuoteIdentifier doubles any backtick
                        // inside them.
                        string sql = string.Format(@"SHOW CREATE TABLE `{0}`.`{1}`;", QuoteIdentifier(Database.Name), QuoteIdentifier(Name));

                        DataSet ds = new DataSet();
                        using (MySqlConnection conn = new MySqlConnection(Database.ConnectionString))
                        {
                            conn.Open();
                            await new MySqlDataAdapter(sql, conn).FillAsync(ds);
                        }

                        // SHOW CREATE TABLE returns a row whose second column, index 1, holds the
                        // CREATE statement; index 0 is the table name.
                        return ds.Tables[0].Rows[0][1].ToString();
                    })
                };
            }
        }

        /// <summary>
        /// Escapes a name for use inside backticks: null becomes empty and each backtick is
        /// doubled, so a`b becomes a``b. The caller adds the outer backticks.
        /// </summary>
        private static string QuoteIdentifier(string identifier)
        {
            return (identifier ?? string.Empty).Replace("`", "``");
        }

        public string IconPath { get { return "/Resources/insert-table-2.png"; } }
        public bool ShowRefresh { get { return true; } }
        public bool ShowFilter { get { return true; } }
        public bool IsExpandable { get { return true; } }

        /// <summary>
        /// Null means the columns are not loaded yet. Nothing in this class resets it, so later
        /// Expand calls return the same list instance.
        /// </summary>
        private List<IMetadataItem> _columnCache = null;
        public async Task<List<IMetadataItem>> Expand()
        {
            if (_columnCache == null)
            {
                List<IMetadataItem> results = new List<IMetadataItem>();

                // Schema and table names are bound as parameters here, and ORDINAL_POSITION keeps
                // the columns in their defined order.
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

                foreach (DataRow r in ds.Tables[0].Rows)
                {
                    Column column = new Column(Database, r.Field<string>("COLUMN_NAME"), r.Field<string>("DATA_TYPE"));
                    results.Add(column);
                }

                // Set only after the fill succeeds, so a failed query leaves the cache null and
                // the next call queries again; an empty result is cached as an empty list.
                _columnCache = results;
            }

            return _columnCache;
        }
    }
}
