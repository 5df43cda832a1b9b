/*
 * Runs the ODBC connector against PostgreSQL through the driver string in VALLAZA_ODBC, or a local
 * default. Setup connects to the postgres database and creates vallaza_odbc only when pg_database
 * lacks it. PostgreSQL has no CREATE DATABASE IF NOT EXISTS, which is why the check comes first.
 * It then recreates items and big_items. Connector turns the driver string into named parts plus
 * Database=vallaza_odbc.
 */
using System;
using System.Collections.Generic;
using System.Data.Odbc;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.ODBC;
using Xunit;

namespace VallaZa.Tests
{
    /// <summary>
    /// The ODBC connector against PostgreSQL through psqlODBC (VALLAZA_ODBC names the driver string).
    /// </summary>
    public class ODBCTests
    {
        static readonly string Server = Environment.GetEnvironmentVariable("VALLAZA_ODBC") ?? "Driver={PostgreSQL Unicode};Server=127.0.0.1;Port=5432;Uid=postgres;Pwd=postgres";

        static ODBCConnector Connector()
        {
            Setup.Value.Wait();
            var connector = new ODBCConnector();
            var details = (ODBCConnectionDetails)connector.IConnectionString;
            // Each ';'-separated piece is split at '=' into one named part, so the details repeat
            // the driver string's own keys and add the database.
            foreach (var part in (Server + ";Database=vallaza_odbc").Split(';'))
                details.Parts.Add(new ConnectionStringPart { Name = part.Split('=')[0], Value = part.Split('=')[1] });
            return connector;
        }

        static readonly Lazy<Task> Setup = new Lazy<Task>(async () =>
        {
            using (var conn = new OdbcConnection(Server + ";Database=postgres"))
            {
                await conn.OpenAsync();
                // ExecuteScalar returns null when no row matches, so CREATE DATABASE runs only on
                // the first use against a server.
                if (new OdbcCommand("SELECT 1 FROM pg_database WHERE datname = 'vallaza_odbc'", conn).ExecuteScalar() == null)
                    new OdbcCommand("CREATE DATABASE vallaza_odbc", conn).ExecuteNonQuery();
            }
            // A second connection is needed to create the tables inside the new database.
            using (var conn = new OdbcConnection(Server + ";Database=vallaza_odbc"))
            {
                await conn.OpenAsync();
                new OdbcCommand("DROP VIEW IF EXISTS big_items; DROP TABLE IF EXISTS items; CREATE TABLE items (id int PRIMARY KEY, name varchar(20)); INSERT INTO items VALUES (1, 'one'), (2, 'two'); CREATE VIEW big_items AS SELECT * FROM items WHERE id > 1", conn).ExecuteNonQuery();
            }
        });

        [Fact]
        public async Task BatchesRunToTheGridWithABreakdown()
        {
            var ctx = new DocumentContext("SELECT name FROM items ORDER BY id\ngo\nSELECT count(*) AS n FROM big_items");
            await Connector().ExecuteDataSet(ctx);
            var grids = ctx.Results.Cast<ResultsGrid>().ToList();
            // Two batches give Table and Table 1, followed by Breakdown with one Success row per
            // batch. Rows[1] is two because of ORDER BY id.
            Assert.Equal(new[] { "Table", "Table 1", "Breakdown" }, grids.Select(g => g.Title));
            Assert.Equal("two", grids[0].Results.Rows[1]["name"]);
            Assert.Equal(1L, Convert.ToInt64(grids[1].Results.Rows[0]["n"]));
            Assert.Equal(new[] { "Success", "Success" }, grids[2].Results.Rows.Cast<System.Data.DataRow>().Select(r => r["Type"]));
        }

        [Fact]
        public async Task ResultsGoToAFile()
        {
            var file = Path.GetTempFileName();
            var ctx = new DocumentContext("SELECT id, name FROM items ORDER BY id");
            await Connector().ExecuteDataSetToFile(file, ctx);
            Assert.Empty(ctx.Results);
            Assert.Equal(new[] { "id,name", "1,one", "2,two" }, File.ReadAllLines(file));
        }

        [Fact]
        public async Task AFailingBatchStopsTheBatchesAfterIt()
        {
            var ctx = new DocumentContext("SELECT 1\nGO\nSELECT * FROM missing_table\nGO\nSELECT 3");
            // OdbcException escapes, and the one result left is the first batch's grid, since
            // Results leaves out messages.
            await Assert.ThrowsAsync<OdbcException>(() => Connector().ExecuteDataSet(ctx));
            Assert.Single(ctx.Results);
        }

        [Fact]
        public async Task TheTreeGoesDownToColumns()
        {
            var connector = Connector();
            // The tree has one root node, whose children are the Tables and Views folders. Views
            // are listed with their schema, as in public.big_items.
            var root = Assert.Single(await connector.ExpandMetadata(null));
            var folders = await connector.ExpandMetadata(root);
            Assert.Equal(new[] { "Tables", "Views" }, folders.Select(f => f.DisplayName));
            var views = await connector.ExpandMetadata(folders[1]);
            var view = Assert.Single(views, v => v.DisplayName == "public.big_items");
            var columns = await connector.ExpandMetadata(view);
            Assert.Equal(new[] { "id", "name" }, columns.Cast<SQLStudio.Connection.MetadataModels.Column>().Select(c => c.Name));
        }

        [Theory]
        [InlineData(IntellisenseRequest.TableList, "", "items")]
        [InlineData(IntellisenseRequest.ColumnsForTable, "public.\"items\"", "name")]
        [InlineData(IntellisenseRequest.ColumnsForTable, "[big_items]", "id")]
        public async Task IntelliSenseOffersTablesAndColumns(IntellisenseRequest request, string prefilter, string expected)
        {
            // Contains only checks that the expected name is among the options. A schema-qualified
            // name in double quotes and a bracketed name both resolve to the table's columns.
            var options = await Connector().IntellisenseOptions(request, prefilter);
            Assert.Contains(options, o => o.Item1 == expected);
        }

        [Fact]
        public void DetailsAreReadyOnlyWhenEveryPartHasAName()
        {
            var details = new ODBCConnectionDetails();
            // Ready is false with no parts and true once every part has a name. Adding a part
            // without a name makes it false again.
            Assert.False(details.Ready);
            details.Parts.Add(new ConnectionStringPart { Name = "DSN", Value = "x" });
            Assert.True(details.Ready);
            details.Parts.Add(new ConnectionStringPart());
            Assert.False(details.Ready);
        }
    }
}
