/*
 * Runs the Oracle connector end to end against a PostgreSQL database that is prepared once for the
 * whole test run. The tests cover the metadata tree from schema down to columns, the scripts
 * behind the table actions, batched and file-bound query runs, and IntelliSense lookups. Every
 * test builds a fresh connector through Connector(), which blocks on the shared Setup task, so the
 * database, the ALL_* dictionary views and the hr objects exist before any connection opens. Child
 * and Tables walk the tree by display name, and each level must hold exactly one match. No test
 * here changes the seeded rows, so the tests can run in any order.
 */
using Npgsql;
using System;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.Oracle;
using Xunit;

namespace VallaZa.Tests
{
    /// <summary>
    /// The Oracle connector on its stand-in: PostgreSQL (VALLAZA_PG), database vallaza_oracle with the ALL_*
    /// views of stubs/Oracle.ManagedDataAccess/oracle_dictionary.sql and a schema hr.
    /// </summary>
    public class OracleTests
    {
        /// <summary>
        /// Settings come from VALLAZA_PG or a local default, and Connector() reads Host, Port,
        /// Username and Password back from them. With pooling off, each connection opened here is a
        /// new physical session that ends when it is disposed.
        /// </summary>
        static readonly NpgsqlConnectionStringBuilder Server = new NpgsqlConnectionStringBuilder(
            Environment.GetEnvironmentVariable("VALLAZA_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres") { Pooling = false };

        /// <summary>
        /// Lazy&lt;Task&gt; starts the setup at most once per process, and every later caller gets
        /// the same task. If setup fails, the task stays faulted for every test that waits on it.
        /// </summary>
        static readonly Lazy<Task> Setup = new Lazy<Task>(async () =>
        {
            using (var conn = new NpgsqlConnection(Server.ConnectionString))
            {
                await conn.OpenAsync();
                // PostgreSQL's CREATE DATABASE has no IF NOT EXISTS, so the catalog is checked
                // first. ExecuteScalar returns null when no row matches, and only then is the
                // database created.
                if (await new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = 'vallaza_oracle'", conn).ExecuteScalarAsync() == null)
                    await new NpgsqlCommand("CREATE DATABASE vallaza_oracle", conn).ExecuteNonQueryAsync();
            }
            // Walks up from the test binaries' folder until it finds a directory holding stubs. If
            // none exists, GetDirectoryName eventually yields null and Path.Combine throws.
            var dir = AppContext.BaseDirectory;
            while (!Directory.Exists(Path.Combine(dir, "stubs"))) dir = Path.GetDirectoryName(dir);
            using (var conn = new NpgsqlConnection(new NpgsqlConnectionStringBuilder(Server.ConnectionString) { Database = "vallaza_oracle" }.ConnectionString))
            {
                await conn.OpenAsync();
                // The dictionary script and the hr objects are sent as one multi-statement
                // command. Dropping hr with CASCADE first means every run starts from the same
                // state: emp with two rows, an empty dept, and the emp_v view.
                await new NpgsqlCommand(File.ReadAllText(Path.Combine(dir, "stubs/Oracle.ManagedDataAccess/oracle_dictionary.sql")) + @"
DROP SCHEMA IF EXISTS hr CASCADE; CREATE SCHEMA hr;
CREATE TABLE hr.emp (id int, name varchar(20), born date); INSERT INTO hr.emp VALUES (1, 'Ann', '2000-01-02'), (2, 'Bob', NULL);
CREATE TABLE hr.dept (id int); CREATE VIEW hr.emp_v AS SELECT id, name FROM hr.emp", conn).ExecuteNonQueryAsync();
            }
        });

        static OracleConnector Connector()
        {
            // Blocks on the shared setup, so a setup failure surfaces here as an
            // AggregateException.
            Setup.Value.Wait();
            var connector = new OracleConnector();
            var parts = ((OracleConnectionDetails)connector.IConnectionString).Parts;
            parts.Add(new ConnectionStringPart { Name = "Data Source", Value = $"{Server.Host}:{Server.Port}/vallaza_oracle" });
            parts.Add(new ConnectionStringPart { Name = "User Id", Value = Server.Username });
            parts.Add(new ConnectionStringPart { Name = "Password", Value = Server.Password });
            return connector;
        }

        /// <summary>
        /// Single throws unless exactly one child carries the name, so a missing or duplicated node
        /// fails the test at this point.
        /// </summary>
        static async Task<IMetadataItem> Child(OracleConnector c, IMetadataItem parent, string name) =>
            (await c.ExpandMetadata(parent)).Single(i => i.DisplayName == name);

        /// <summary>
        /// Expects exactly one root item, then walks from it to hr and on to Tables.
        /// </summary>
        static async Task<IMetadataItem> Tables(OracleConnector c) =>
            await Child(c, await Child(c, Assert.Single(await c.ExpandMetadata(null)), "hr"), "Tables");

        [Fact]
        public async Task TheTreeGoesFromSchemasToColumns()
        {
            var c = Connector();
            var hr = await Child(c, Assert.Single(await c.ExpandMetadata(null)), "hr");
            // The schema node has only two folders, Tables before Views.
            Assert.Equal(new[] { "Tables", "Views" }, (await c.ExpandMetadata(hr)).Select(i => i.DisplayName));
            // Tables are listed as owner-qualified names sorted by name, so hr.dept precedes
            // hr.emp, and the view is not among them.
            Assert.Equal(new[] { "hr.dept", "hr.emp" }, (await c.ExpandMetadata(await Tables(c))).Select(i => i.DisplayName));
            Assert.Equal("hr.emp_v", Assert.Single(await c.ExpandMetadata(await Child(c, hr, "Views"))).DisplayName);
            var columns = await c.ExpandMetadata(await Child(c, await Tables(c), "hr.emp"));
            // Each column caption pairs the column name with its PostgreSQL type name, in column
            // order.
            Assert.Equal(new[] { "id (integer)", "name (character varying)", "born (date)" }, columns.Select(i => i.DisplayName));
        }

        [Fact]
        public async Task TableActionsReturnTheirScripts()
        {
            var c = Connector();
            var tables = await Tables(c);
            var emp = await Child(c, tables, "hr.emp");
            // Invokes the named action's script and splits it on CR and LF with empty entries
            // dropped, so the assertions ignore the line-ending style; a?. tolerates null entries
            // in the action list.
            async Task<string[]> Run(IMetadataItem item, string action) =>
                (await item.Actions.Single(a => a?.DisplayName == action).Function()).Split(new[] { '\r', '\n' }, StringSplitOptions.RemoveEmptyEntries);
            Assert.Equal(new[] { "SELECT \"id\",", "\"name\",", "\"born\"", "from \"hr\".\"emp\"", "FETCH FIRST 1000 ROWS ONLY" }, await Run(emp, "Select top 1000"));
            // The generated select is run back through the connector, which shows it executes;
            // both hr.emp rows land in the first grid.
            var ctx = new DocumentContext(string.Join("\n", await Run(emp, "Select top 1000")));
            await c.ExecuteDataSet(ctx);
            Assert.Equal(2, ((ResultsGrid)ctx.Results[0]).Results.Rows.Count);
            // Each column line carries a size from the dictionary: 32 for the integer, 20 for the
            // varchar and 0 for the date.
            var script = new[] { "--drop table hr.emp;create table  hr.emp(  id integer(32)", "  ,name character varying(20)", "  ,born date(0)) DISTSTYLE AUTO;" };
            Assert.Equal(script, await Run(emp, "Script All"));
            // ALL_TAB_COLS holds the columns of views too, so the view is scripted as a table.
            var dept = new[] { "--drop table hr.dept;create table  hr.dept(  id integer(32)) DISTSTYLE AUTO;" };
            Assert.Equal(dept, await Run(await Child(c, tables, "hr.dept"), "Script All"));
            // Script Tables concatenates the per-object scripts in name order: hr.dept, then
            // hr.emp, then hr.emp_v.
            Assert.Equal(dept.Concat(script)
                .Concat(new[] { "--drop table hr.emp_v;create table  hr.emp_v(  id integer(32)", "  ,name character varying(20)) DISTSTYLE AUTO;" }), await Run(tables, "Script Tables"));
        }

        [Fact]
        public async Task BatchesRunToTheGrid()
        {
            // GO splits the text into two batches, and each batch produces its own grid.
            var ctx = new DocumentContext("SELECT name FROM hr.emp ORDER BY id\nGO\nSELECT count(*) AS n FROM hr.emp_v");
            await Connector().ExecuteDataSet(ctx);
            var grids = ctx.Results.Cast<ResultsGrid>().ToList();
            // A third grid titled Breakdown follows the two result grids.
            Assert.Equal(new[] { "Table", "Table 1", "Breakdown" }, grids.Select(g => g.Title));
            // Ordered by id, the second row is Bob.
            Assert.Equal("Bob", grids[0].Results.Rows[1]["name"]);
            // PostgreSQL returns count(*) as bigint, hence the expected value 2L.
            Assert.Equal(2L, grids[1].Results.Rows[0]["n"]);
        }

        [Fact]
        public async Task ResultsGoToAFile()
        {
            // GetTempFileName creates an empty file, so the assertion below sees only what the
            // connector writes.
            var file = Path.GetTempFileName();
            var ctx = new DocumentContext("SELECT id, name FROM hr.emp ORDER BY id");
            await Connector().ExecuteDataSetToFile(file, ctx);
            // Sending results to a file leaves no grid in the context.
            Assert.Empty(ctx.Results);
            // The output is CSV with a header line of column names, and rows follow in id order.
            Assert.Equal(new[] { "id,name", "1,Ann", "2,Bob" }, File.ReadAllLines(file));
        }

        // The editor sends the table name as typed: with or without owner and quotes, in any case.
        [Theory]
        [InlineData("hr.emp")]
        [InlineData("\"hr\".\"emp\"")]
        [InlineData("EMP")]
        public async Task IntelliSenseListsTablesAndTheColumnsOfATable(string typed)
        {
            var c = Connector();
            // A Complete request is made first and its result discarded, before the table and
            // column lists are requested.
            await c.IntellisenseOptions(IntellisenseRequest.Complete, "");
            // Table entries pair the owner-qualified name with the bare name.
            Assert.Contains(Tuple.Create("hr.emp_v", "emp_v"), await c.IntellisenseOptions(IntellisenseRequest.TableList, ""));
            // All three spellings of the table resolve to the same three columns, in table order.
            Assert.Equal(new[] { "id", "name", "born" }, (await c.IntellisenseOptions(IntellisenseRequest.ColumnsForTable, typed)).Select(t => t.Item1));
        }
    }
}
