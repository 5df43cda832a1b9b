/*
 * Runs the MySQL connector against a live server named by VALLAZA_MYSQL, or a local default. A
 * lazily run setup recreates the database vallaza_mysql with table items, view big_items over rows
 * with id > 1, and a table whose name holds a backquote. Connector waits on that setup, then
 * points a new connector at the database. The tests cover batches split by go lines, a failing
 * batch, file output, the metadata tree, scripted actions and IntelliSense lists.
 */
using MySql.Data.MySqlClient;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.MySQL;
using VallaZa.SQLStudio.Connection.MySQL.MetadataItems;
using Xunit;

namespace VallaZa.Tests
{
    /// <summary>
    /// The MySQL connector against MariaDB (VALLAZA_MYSQL), in a database vallaza_mysql of its own.
    /// </summary>
    public class MySQLTests
    {
        static readonly MySqlConnectionStringBuilder Server = new MySqlConnectionStringBuilder(
            Environment.GetEnvironmentVariable("VALLAZA_MYSQL") ?? "Server=127.0.0.1;Port=3306;User Id=vallaza;Password=vallaza");

        /// <summary>
        /// The Lazy runs the setup once for all tests. If it fails, the faulted task stays cached
        /// and every later Wait throws.
        /// </summary>
        static readonly Lazy<Task> Setup = new Lazy<Task>(async () =>
        {
            using (var conn = new MySqlConnection(Server.ConnectionString))
            {
                await conn.OpenAsync();
                // All statements go in one command. The drops come first so the script can run
                // again on an existing database, and the doubled backquote names the table
                // odd`name.
                await new MySqlCommand(@"CREATE DATABASE IF NOT EXISTS vallaza_mysql; USE vallaza_mysql;
DROP VIEW IF EXISTS big_items; DROP TABLE IF EXISTS items, `odd``name`;
CREATE TABLE items (id int PRIMARY KEY, name varchar(20)); INSERT INTO items VALUES (1, 'one'), (2, 'two');
CREATE TABLE `odd``name` (x int); CREATE VIEW big_items AS SELECT * FROM items WHERE id > 1", conn).ExecuteNonQueryAsync();
            }
        });

        static MySQLConnector Connector()
        {
            Setup.Value.Wait();
            var connector = new MySQLConnector();
            var details = (MySQLConnectionDetails)connector.IConnectionString;
            // The server, port and credentials are copied from the parsed connection string, and
            // the database is always vallaza_mysql.
            details.Server = Server.Server;
            details.Port = Server.Port;
            details.User = Server.UserID;
            details.Password = Server.Password;
            details.Database = "vallaza_mysql";
            return connector;
        }

        [Fact]
        public async Task BatchesRunToGridsWithABreakdown()
        {
            var ctx = new DocumentContext("SELECT name FROM items ORDER BY id; SELECT count(*) AS n FROM big_items\ngo\nSELECT 3 AS three");
            await Connector().ExecuteDataSet(ctx);
            var grids = ctx.Results.Cast<ResultsGrid>().ToList();
            // Two batches give three result sets, so the grids are Table, Table 1 and Table 2,
            // followed by Breakdown with one Success row per batch. big_items has one row, since
            // only id 2 is above 1.
            Assert.Equal(new[] { "Table", "Table 1", "Table 2", "Breakdown" }, grids.Select(g => g.Title));
            Assert.Equal(new object[] { "one", "two" }, grids[0].Results.Rows.Cast<System.Data.DataRow>().Select(r => r[0]));
            // Convert.ToInt64 accepts whichever integer type the driver returns for count(*).
            Assert.Equal(1L, Convert.ToInt64(grids[1].Results.Rows[0]["n"]));
            Assert.Equal(new object[] { "Success", "Success" }, grids[3].Results.Rows.Cast<System.Data.DataRow>().Select(r => r["Type"]));
        }

        [Fact]
        public async Task AFailingBatchStopsTheRest()
        {
            var ctx = new DocumentContext("SELECT 1\nGO\nSELECT * FROM missing_table\nGO\nSELECT 2");
            // The MySqlException escapes ExecuteDataSet. Only the first batch's grid remains, so
            // the third batch never ran.
            var ex = await Assert.ThrowsAsync<MySqlException>(() => Connector().ExecuteDataSet(ctx));
            Assert.Contains("missing_table", ex.Message);
            Assert.Equal("Table", Assert.Single(ctx.Results.Cast<ResultsGrid>()).Title);
        }

        [Fact]
        public async Task ResultsGoToAFile()
        {
            var file = Path.Combine(Path.GetTempPath(), "vallaza_mysql.csv");
            var ctx = new DocumentContext("SELECT id, name FROM items ORDER BY id");
            await Connector().ExecuteDataSetToFile(file, ctx);
            Assert.Empty(ctx.Results);
            // The file holds a header line and then one line per row. No grid is made.
            Assert.Equal(new[] { "id,name", "1,one", "2,two" }, File.ReadAllLines(file));
        }

        [Fact]
        public async Task TreeListsDatabasesTablesViewsAndColumns()
        {
            var connector = Connector();
            // ExpandMetadata(null) lists databases. A database expands to its tables and views in
            // name order, which is the order the expected list gives.
            var db = (await connector.ExpandMetadata(null)).Single(d => d.DisplayName == "vallaza_mysql");
            var items = await connector.ExpandMetadata(db);
            Assert.Equal(new[] { "big_items", "items", "odd`name" }, items.Select(i => i.DisplayName));
            Assert.IsType<View>(items[0]);
            var columns = await connector.ExpandMetadata(items[1]);
            // A column shows as name (type) without the length, so varchar(20) appears as varchar.
            // Columns expand to nothing.
            Assert.Equal(new[] { "id (int)", "name (varchar)" }, columns.Select(c => c.DisplayName));
            Assert.Empty(await connector.ExpandMetadata(columns[0]));
        }

        [Theory]
        [InlineData(1, "Select top 1000", "SELECT id,\nname\nfrom items\nLIMIT 1000")]
        [InlineData(0, "Select top 1000", "SELECT id,\nname\nfrom big_items\nLIMIT 1000")]
        [InlineData(1, "Script Create", "CREATE TABLE `items` (")]
        [InlineData(0, "Script Create", "VIEW `big_items` AS select")]
        [InlineData(2, "Script Create", "CREATE TABLE `odd``name` (")]
        public async Task ActionsWriteSql(int item, string action, string expected)
        {
            var connector = Connector();
            var db = (await connector.ExpandMetadata(null)).Single(d => d.DisplayName == "vallaza_mysql");
            // The index follows the tree's order: 0 is big_items, 1 is items and 2 is odd`name.
            // Actions may hold null entries, which ?. skips.
            var node = (await connector.ExpandMetadata(db))[item];
            var sql = await node.Actions.Single(a => a?.DisplayName == action).Function();
            // Line endings become \n before the check, so the expected fragments match on any
            // platform. The odd`name case expects the backquote doubled again.
            Assert.Contains(expected, sql.Replace("\r\n", "\n"));
        }

        [Theory]
        [InlineData(IntellisenseRequest.TableList, "", "big_items,items,odd`name")]
        [InlineData(IntellisenseRequest.ColumnsForTable, "items", "id,name")]
        [InlineData(IntellisenseRequest.ColumnsForTable, "`vallaza_mysql`.`big_items`", "id,name")]
        [InlineData(IntellisenseRequest.ColumnsForTable, "no_such_table", "")]
        public async Task IntelliSenseListsTablesAndColumns(IntellisenseRequest type, string prefilter, string expected)
        {
            // A table name works bare or as a backquoted database.table. An unknown table gives an
            // empty list rather than an error.
            var options = await Connector().IntellisenseOptions(type, prefilter);
            Assert.Equal(expected, string.Join(",", options.Select(o => o.Item1)));
        }
    }
}
