/*
 * Runs the Redshift connector over ODBC against a PostgreSQL database seeded once by Setup. The
 * tests cover grid and CSV runs, the metadata tree with and without grouping by schema, object and
 * security scripts, switching databases, IntelliSense and a refused filter. xUnit creates a new
 * instance for each test, and its constructor waits for setup, makes the instance's connector
 * current on the shared ViewModel and installs a Settings whose grouping flag a test may flip.
 * Node walks the tree from the root by display names, one Child lookup per level, and each level
 * must match exactly once. Run executes SQL through the connector and expects a single result grid
 * back.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Data.Common;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.SQLStudio.Connection.Redshift;
using Xunit;

namespace VallaZa.Tests
{
    /// <summary>
    /// The Redshift connector against PostgreSQL (VALLAZA_PG) through psqlODBC, registered under the
    /// Redshift driver names by stubs/Redshift/odbcinst.ini (run-tests.sh registers it).
    /// </summary>
    [Collection("ApplicationData")]
    public class RedshiftTests
    {

        /// <summary>
        /// Unlike the other fixed settings, redshift_groupby_schema is settable, so one test can
        /// switch the tree shape. Each new instance starts it at false.
        /// </summary>
        class Settings : IApplicationSettings
        {
            public int general_sessionbackup_mode => 0;
            public bool mscrm_default_limit_enabled => false;
            public int mscrm_default_limit_value => 0;
            public bool redshift_groupby_schema { get; set; }
        }

        /// <summary>
        /// Parses the Npgsql-style VALLAZA_PG string with a generic DbConnectionStringBuilder and
        /// copies Host, Port, Username and Password into Redshift details for the named database. A
        /// missing key or a non-numeric port throws.
        /// </summary>
        static RedShiftConnectionDetails Details(string database)
        {
            var pg = new DbConnectionStringBuilder { ConnectionString = Environment.GetEnvironmentVariable("VALLAZA_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres" };
            return new RedShiftConnectionDetails { Server = (string)pg["Host"], Port = int.Parse((string)pg["Port"]), User = (string)pg["Username"], Password = (string)pg["Password"], Database = database };
        }

        /// <summary>
        /// Runs once per process. The first connection targets the postgres database because
        /// vallaza_redshift may not exist yet.
        /// </summary>
        static readonly Lazy<Task> Setup = new Lazy<Task>(async () =>
        {
            using (var conn = new OdbcConnection(Details("postgres").ConnectionString))
            {
                await conn.OpenAsync();
                // PostgreSQL has no CREATE DATABASE IF NOT EXISTS, so the catalog is checked
                // first.
                if (new OdbcCommand("SELECT 1 FROM pg_database WHERE datname = 'vallaza_redshift'", conn).ExecuteScalar() == null)
                    new OdbcCommand("CREATE DATABASE vallaza_redshift", conn).ExecuteNonQuery();
            }
            var dir = AppContext.BaseDirectory;
            // Walks up from the output folder until a stubs/Redshift directory appears.
            while (!Directory.Exists(Path.Combine(dir, "stubs", "Redshift")))
                dir = Path.GetDirectoryName(dir);
            using (var conn = new OdbcConnection(Details("vallaza_redshift").ConnectionString))
            {
                await conn.OpenAsync();
                // The semicolon ends the last statement of redshift.sql before the test objects
                // begin. Setup rebuilds schema sales, with orders holding amounts 50 and 500 and a
                // view keeping amounts above 100, plus public.customers. It also creates a role
                // and grants it to the connecting user, inside a DO block because CREATE ROLE has
                // no IF NOT EXISTS.
                new OdbcCommand(File.ReadAllText(Path.Combine(dir, "stubs", "Redshift", "redshift.sql")) + @";
DROP SCHEMA IF EXISTS sales CASCADE; DROP TABLE IF EXISTS customers; CREATE SCHEMA sales;
CREATE TABLE sales.orders (id int, amount numeric); INSERT INTO sales.orders VALUES (1, 50), (2, 500);
CREATE VIEW sales.big_orders AS SELECT id FROM sales.orders WHERE amount > 100; CREATE TABLE customers (name varchar(20));
DO $$ BEGIN IF NOT EXISTS (SELECT 1 FROM pg_roles WHERE rolname = 'vallaza_rs_group') THEN CREATE ROLE vallaza_rs_group; END IF; END $$;
GRANT vallaza_rs_group TO CURRENT_USER", conn).ExecuteNonQuery();
            }
        });

        /// <summary>
        /// These fields are rebuilt for every test, because each test gets its own instance.
        /// </summary>
        readonly RedShiftConnector connector = new RedShiftConnector(Details("vallaza_redshift"));
        readonly SQLStudio.ViewModel vm = SQLStudio.ViewModel.Instance;
        readonly Settings settings = new Settings();

        public RedshiftTests()
        {
            // Blocks until the shared setup has finished.
            Setup.Value.Wait();
            vm.IConnect = connector;
            vm.Documents.Clear();
            ApplicationData.Instance.ViewModel = vm;
            ApplicationData.Instance.Settings = settings;
        }

        /// <summary>
        /// Assert.Single with a predicate fails unless exactly one child carries the name.
        /// </summary>
        async Task<IMetadataItem> Child(IMetadataItem parent, string name) => Assert.Single(await connector.ExpandMetadata(parent), i => i.DisplayName == name);

        /// <summary>
        /// Starting from null asks for the root, so Node("vallaza_redshift", "Tables") returns that
        /// database's Tables folder. With no names it returns null.
        /// </summary>
        async Task<IMetadataItem> Node(params string[] names)
        {
            IMetadataItem item = null;
            foreach (var name in names)
                item = await Child(item, name);
            return item;
        }

        async Task<System.Data.DataTable> Run(string sql)
        {
            var ctx = new DocumentContext(sql);
            await connector.ExecuteDataSet(ctx);
            // Requires exactly one result, and that result must be a grid.
            return Assert.IsType<ResultsGrid>(Assert.Single(ctx.Results)).Results;
        }

        /// <summary>
        /// Runs the named action's script function; a?. skips null entries in the action list.
        /// </summary>
        static Task<string> Script(IMetadataItem item, string action) => item.Actions.Single(a => a?.DisplayName == action).Function();

        [Fact]
        public async Task QueryRunsToTheGrid()
        {
            var grid = await Run("SELECT id, amount FROM sales.orders ORDER BY id");
            // The ids come back as boxed ints, matching 1 and 2 in id order.
            Assert.Equal(new object[] { 1, 2 }, grid.Rows.Cast<System.Data.DataRow>().Select(r => r["id"]));
        }

        [Fact]
        public async Task QueryRunsToAFile()
        {
            var file = Path.GetTempFileName();
            var ctx = new DocumentContext("SELECT id, amount FROM sales.orders ORDER BY id");
            await connector.ExecuteDataSetToFile(file, ctx);
            Assert.Empty(ctx.Results);
            // The CSV has a header and then the rows in id order.
            Assert.Equal(new[] { "id,amount", "1,50", "2,500" }, File.ReadAllLines(file));
        }

        [Fact]
        public async Task UngroupedTreeListsTablesViewsSystemObjectsAndColumns()
        {
            var dbs = (await connector.ExpandMetadata(null)).Cast<Database>().ToList();
            // The database the connector was built for is marked selected, while postgres is
            // listed but not selected.
            Assert.True(dbs.Single(d => d.Name == "vallaza_redshift").IsSelected);
            Assert.False(dbs.Single(d => d.Name == "postgres").IsSelected);
            Assert.Equal(new[] { "Tables", "Views", "Security" }, (await connector.ExpandMetadata(dbs.Single(d => d.IsSelected))).Select(f => f.DisplayName));
            var tables = await connector.ExpandMetadata(await Node("vallaza_redshift", "Tables"));
            // System Tables comes first, then the user tables as schema.name. Because
            // public.customers sorts before sales.orders, tables[2] is orders and tables[0] is the
            // system folder.
            Assert.Equal(new[] { "System Tables", "public.customers", "sales.orders" }, tables.Select(t => t.DisplayName));
            Assert.Equal(new[] { "id (integer)", "amount (numeric)" }, (await connector.ExpandMetadata(tables[2])).Select(c => c.DisplayName));
            Assert.Contains(await connector.ExpandMetadata(tables[0]), t => t.DisplayName == "pg_catalog.pg_class");
            Assert.Contains(await connector.ExpandMetadata(await Node("vallaza_redshift", "Views", "System Views")), t => t.DisplayName == "information_schema.columns");
            // The view exposes only its id column.
            Assert.Equal(new[] { "id (integer)" }, (await connector.ExpandMetadata(await Node("vallaza_redshift", "Views", "sales.big_orders"))).Select(c => c.DisplayName));
        }

        [Fact]
        public async Task GroupedTreeGoesThroughSchemas()
        {
            // With grouping on, the database's children become Schemas and Security, and each
            // schema node holds its own four folders.
            settings.redshift_groupby_schema = true;
            Assert.Equal(new[] { "Schemas", "Security" }, (await connector.ExpandMetadata(await Node("vallaza_redshift"))).Select(f => f.DisplayName));
            var folders = await connector.ExpandMetadata(await Node("vallaza_redshift", "Schemas", "sales"));
            Assert.Equal(new[] { "Tables", "External Tables", "Views", "Functions" }, folders.Select(f => f.DisplayName));
            // The sales Tables folder holds only sales.orders; the view is not there.
            Assert.Equal(new[] { "sales.orders" }, (await connector.ExpandMetadata(folders[0])).Select(t => t.DisplayName));
        }

        [Fact]
        public async Task ScriptsOfTablesAndViewsRun()
        {
            var select = await Script(await Node("vallaza_redshift", "Tables", "sales.orders"), "Select top 1000");
            // Names are unquoted, lines end in CRLF and the row cap is LIMIT 1000.
            Assert.Equal("SELECT id,\r\namount\r\nfrom sales.orders\r\nLIMIT 1000", select);
            // The select script runs back through the connector and returns both rows.
            Assert.Equal(2, (await Run(select)).Rows.Count);
            var views = await Script(await Node("vallaza_redshift", "Views"), "Script All");
            // The doubled backslashes make the expected text contain a literal backslash-n rather
            // than a line break, so the view script holds those two characters.
            Assert.Contains("--DROP VIEW sales.big_orders;\\nCREATE OR REPLACE VIEW sales.big_orders AS\\n", views);
        }

        [Fact]
        public async Task UserAndGroupScriptsRun()
        {
            // The path assumes the connecting user is postgres, the user that setup granted
            // vallaza_rs_group to.
            var user = await Node("vallaza_redshift", "Security", "Users", "postgres");
            Assert.Equal("drop user postgres", await Script(user, "Script drop user"));
            // The get-groups script is run, and the result must include the role granted in setup.
            Assert.Contains((await Run(await Script(user, "Script get groups"))).Rows.Cast<System.Data.DataRow>(), r => (string)r[0] == "vallaza_rs_group");
            var group = await Node("vallaza_redshift", "Security", "Groups", "vallaza_rs_group");
            // From the group's side, the get-users script must list postgres.
            Assert.Contains((await Run(await Script(group, "Script get users in group"))).Rows.Cast<System.Data.DataRow>(), r => (string)r[0] == "postgres");
            Assert.StartsWith("CREATE GROUP", await Script(await Node("vallaza_redshift", "Security", "Groups"), "Script create Group"));
        }

        [Fact]
        public async Task ChangeConnectionSwitchesToTheOtherDatabase()
        {
            // The postgres node's first action switches connections: a new connector for that
            // database replaces vm.IConnect, while this class's connector keeps its own details.
            await (await Node("postgres")).Actions[0].Action();
            var now = Assert.IsType<RedShiftConnector>(vm.IConnect);
            Assert.Equal("postgres", ((RedShiftConnectionDetails)now.IConnectionString).Database);
            Assert.Equal("vallaza_redshift", ((RedShiftConnectionDetails)connector.IConnectionString).Database);
        }

        [Theory]
        [InlineData(IntellisenseRequest.TableList, "", "sales.orders")]
        [InlineData(IntellisenseRequest.ColumnsForTable, "\"Sales\".Orders", "amount")]
        [InlineData(IntellisenseRequest.ColumnsForTable, "customers", "name")]
        public async Task IntelliSenseOffersTablesAndColumns(IntellisenseRequest request, string prefilter, string expected)
        {
            // Matching ignores case and quotes, so "Sales".Orders finds sales.orders, and the
            // unqualified customers finds public.customers.
            Assert.Contains(await connector.IntellisenseOptions(request, prefilter), o => o.Item1 == expected);
        }

        [Fact]
        public async Task SystemTablesRefuseASchemaFilter()
        {
            // A System Tables folder built with a schema argument is rejected with
            // NotSupportedException instead of being listed.
            var folder = new Folder((Database)await Node("vallaza_redshift"), "System Tables", "SystemTables", "sales");
            await Assert.ThrowsAsync<NotSupportedException>(() => connector.ExpandMetadata(folder));
        }
    }
}
