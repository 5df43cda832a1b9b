/*
 * Exercises the Salesforce connector's SQL dialect: selects with lookups, CSV output, insert,
 * update through a join, delete, debug, the metadata tree and IntelliSense. Created runs once per
 * process. It makes the database, publishes its connection string in VALLAZA_SFDC_PG, recreates
 * User, Account and Contact with an enum type for the picklist, and deletes the cached metadata
 * for the sfdc-tests user. The constructor then truncates and reloads the same rows before every
 * test, sets credentials and makes the connector current on the shared ViewModel, so one test's
 * changes never reach another. Sql reads the tables directly to check what the connector wrote.
 */
using System;
using System.Collections.ObjectModel;
using System.Data;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Npgsql;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.SFDC;
using Xunit;

namespace VallaZa.Tests
{
    /// <summary>
    /// The Salesforce connector on the Force.com toolkit stand-in (stubs/Salesforce), whose org is
    /// the PostgreSQL database vallaza_sfdc on VALLAZA_PG (handed on through VALLAZA_SFDC_PG).
    /// </summary>
    [Collection("ApplicationData")]
    public class SFDCTests
    {

        static readonly string Pg = Environment.GetEnvironmentVariable("VALLAZA_PG") ?? "Host=127.0.0.1;Port=5432;Username=postgres;Password=postgres";
        /// <summary>
        /// Org is the base string with the test database name appended.
        /// </summary>
        static readonly string Org = Pg + ";Database=vallaza_sfdc";

        static readonly Lazy<bool> Created = new Lazy<bool>(() =>
        {
            using (var conn = new NpgsqlConnection(Pg))
            {
                conn.Open();
                if (new NpgsqlCommand("SELECT 1 FROM pg_database WHERE datname = 'vallaza_sfdc'", conn).ExecuteScalar() == null)
                    new NpgsqlCommand("CREATE DATABASE vallaza_sfdc", conn).ExecuteNonQuery();
            }
            // Set in this process's environment, where code that runs later in the same process
            // can read it.
            Environment.SetEnvironmentVariable("VALLAZA_SFDC_PG", Org);
            using (var conn = new NpgsqlConnection(Org))
            {
                conn.Open();
                // Quoted identifiers keep the mixed-case names. Account's Type column uses an enum
                // whose members show up as picklist values, and the foreign keys give Account a
                // lookup to User and Contact a lookup to Account.
                new NpgsqlCommand(@"DROP TABLE IF EXISTS ""Contact"", ""Account"", ""User""; DROP TYPE IF EXISTS ""AccountType"";
CREATE TYPE ""AccountType"" AS ENUM ('Prospect', 'Customer', 'Partner');
CREATE TABLE ""User"" (""Id"" varchar(18) PRIMARY KEY, ""Name"" text);
CREATE TABLE ""Account"" (""Id"" varchar(18) PRIMARY KEY, ""Name"" text, ""OwnerId"" varchar(18) REFERENCES ""User"", ""Type"" ""AccountType"",
  ""NumberOfEmployees"" int, ""AnnualRevenue"" numeric, ""IsActive"" boolean, ""CreatedDate"" timestamp);
CREATE TABLE ""Contact"" (""Id"" varchar(18) PRIMARY KEY, ""LastName"" text, ""AccountId"" varchar(18) REFERENCES ""Account"")", conn).ExecuteNonQuery();
                // ReloadTypes makes Npgsql load the newly created enum type.
                conn.ReloadTypes();
            }
            // The cache folder is named after the username set in the constructor. Deleting it
            // forces describes to be read fresh from the rebuilt tables.
            var cache = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), "VallaZa", "MetadataCache", "SFDC", "sfdc-tests");
            if (Directory.Exists(cache)) Directory.Delete(cache, true);
            return true;
        });

        readonly SFDCConnector connector = new SFDCConnector();

        public SFDCTests()
        {
            _ = Created.Value;
            // Per-test rows: a1 is Acme (50 staff, Customer, owner Ann), a2 is O'Brien (5 staff,
            // Prospect, owner Bob) and a3 is Zeta (7 staff, no type, no owner). Contact Smith
            // belongs to a1 and Jones to a3.
            Sql(@"TRUNCATE ""Contact"", ""Account"", ""User"";
INSERT INTO ""User"" VALUES ('u1', 'Ann'), ('u2', 'Bob');
INSERT INTO ""Account"" VALUES ('a1', 'Acme', 'u1', 'Customer', 50, 1000.5, true, '2020-01-02 10:30'), ('a2', 'O''Brien', 'u2', 'Prospect', 5, 10, false, NULL),
  ('a3', 'Zeta', NULL, NULL, 7, NULL, true, NULL);
INSERT INTO ""Contact"" VALUES ('c1', 'Smith', 'a1'), ('c2', 'Jones', 'a3')");
            var details = (SFDCConnectionDetails)connector.IConnectionString;
            // The username also names the metadata cache folder that Created clears.
            details.Username = "sfdc-tests";
            details.Password = "secret";
            details.consumerkey = "key";
            details.consumersecret = "consumer-secret";
            details.Url = "http://127.0.0.1/services/oauth2/token";
            ApplicationData.Instance.ViewModel = SQLStudio.ViewModel.Instance;
            SQLStudio.ViewModel.Instance.IConnect = connector;
        }

        /// <summary>
        /// Each call opens its own connection and returns the first column of the first row, or
        /// null when there is none.
        /// </summary>
        static object Sql(string sql)
        {
            using (var conn = new NpgsqlConnection(Org))
            {
                conn.Open();
                return new NpgsqlCommand(sql, conn).ExecuteScalar();
            }
        }

        async Task<DocumentContext> Run(string sql, bool debug = false)
        {
            // With debug set, the connector shows what it would send instead of saving.
            var ctx = new DocumentContext(sql, debug);
            await connector.ExecuteDataSet(ctx);
            return ctx;
        }

        [Fact]
        public async Task SelectRunsAsSoqlWithLookupNames()
        {
            // The filter keeps a1 (50 staff) and a3 (7); both names contain e. Sorted by name
            // descending, Zeta comes before Acme, and TOP 2 keeps both. a.OwnerId.name fetches the
            // owner's Name, which is null for Zeta, and ISNULL turns Zeta's missing Type into
            // none.
            var ctx = await Run("SELECT TOP 2 a.Id, a.Name, a.OwnerId.name, a.NumberOfEmployees, ISNULL(a.Type, 'none') FROM Account a WHERE a.NumberOfEmployees > 5 AND a.Name LIKE '%e%' ORDER BY Name desc");
            var dt = Assert.IsType<ResultsGrid>(Assert.Single(ctx.Results)).Results;
            // Captions are lower-cased, and the unaliased ISNULL expression is captioned (No
            // column name).
            Assert.Equal(new[] { "id", "name", "ownerid", "numberofemployees", "(No column name)" }, dt.Columns.Cast<DataColumn>().Select(c => c.Caption));
            // The employee counts come back as strings.
            Assert.Equal(new object[] { "a3", "Zeta", DBNull.Value, "7", "none", "a1", "Acme", "Ann", "50", "Customer" }, dt.Rows.Cast<DataRow>().SelectMany(r => r.ItemArray));
        }

        [Fact]
        public async Task SelectToFileWritesCsv()
        {
            var file = Path.GetTempFileName();
            // The doubled quote in O''Brien is an escaped single quote. Headers are lower-cased,
            // and rows are sorted by name.
            await connector.ExecuteDataSetToFile(file, new DocumentContext("SELECT Name, Type FROM Account WHERE Name = 'O''Brien' OR Type = 'Customer' ORDER BY Name"));
            Assert.Equal(new[] { "name,type", "Acme,Customer", "O'Brien,Prospect" }, File.ReadAllLines(file));
        }

        [Fact]
        public async Task InsertCreatesARecord()
        {
            // Values are given in SET form. IsActive = 1 is stored as true, and the date-only
            // value is stored as midnight.
            var ctx = await Run("INSERT INTO Account SET Name = 'New', OwnerId = 'u2', Type = 'Partner', NumberOfEmployees = 3, AnnualRevenue = 5.5, IsActive = 1, CreatedDate = '2020-03-04'");
            // The only message carries the new Id in parentheses, which is cut out to look the
            // record up.
            var id = Assert.Single(ctx.Messages).Replace("Record Created (", "").TrimEnd(')');
            // concat_ws renders the boolean as t.
            Assert.Equal("New u2 Partner 3 5.5 t 2020-03-04 00:00:00", Sql($@"SELECT concat_ws(' ', ""Name"", ""OwnerId"", ""Type"", ""NumberOfEmployees"", ""AnnualRevenue"", ""IsActive"", ""CreatedDate"") FROM ""Account"" WHERE ""Id"" = '{id}'").ToString());
        }

        [Fact]
        public async Task UpdateFollowsAJoinedChildCriterion()
        {
            // Only Smith's account a1 meets the join criterion. With no TOP given, the connector
            // reports defaulting to 10.
            var ctx = await Run("UPDATE a SET Name = 'Smith Co' FROM Account a INNER JOIN Contact c ON c.AccountId = a.Id AND c.LastName = 'Smith'");
            Assert.Equal(new[] { "Defaulting to UPDATE TOP 10", "Record updated (a1) ", "(1 rows(s) affected)" }, ctx.Messages);
            // Reading the names in Id order shows that only a1 changed.
            Assert.Equal("Smith Co,O'Brien,Zeta", Sql(@"SELECT string_agg(""Name"", ',' ORDER BY ""Id"") FROM ""Account"""));
        }

        [Fact]
        public async Task DeleteRemovesTheMatchingRecords()
        {
            // Type is not null for a1 and a2, and fewer than 10 staff leaves only a2 (5 staff). a3
            // has 7 staff but drops out because its Type is null.
            var ctx = await Run("DELETE FROM Account WHERE Type IS NOT NULL AND NumberOfEmployees < 10");
            Assert.Equal(new[] { "Defaulting to DELETE TOP 10", "Deleting a2", "(1 rows(s) affected)" }, ctx.Messages);
            Assert.Equal("a1,a3", Sql(@"SELECT string_agg(""Id"", ',' ORDER BY ""Id"") FROM ""Account"""));
        }

        [Fact]
        public async Task DebugShowsSoqlAndTheRecordWithoutSaving()
        {
            // Debug output is the generated SOQL, where TOP 1 becomes LIMIT 1, plus one text
            // result per matching record, titled with its Id and holding the would-be change as
            // JSON.
            var ctx = await Run("UPDATE TOP 1 Account SET Name = 'x' WHERE Name = 'Zeta'", true);
            Assert.Equal(new[] { "SOQL", "a3" }, ctx.Results.Cast<TextResult>().Select(r => r.Title));
            Assert.Equal(new[] { "SELECT Id from Account\nWHERE Name = 'Zeta'\nLIMIT 1", "{\"Name\":\"x\"}" }, ctx.Results.Cast<TextResult>().Select(r => r.Text.Replace("\r", "")));
            // The row still reads Zeta, so nothing was saved.
            Assert.Equal("Zeta", Sql(@"SELECT ""Name"" FROM ""Account"" WHERE ""Id"" = 'a3'"));
        }

        [Fact]
        public async Task TreeListsObjectsFieldsAndPicklistValues()
        {
            var database = Assert.Single(await connector.ExpandMetadata(null));
            // Objects are shown as the name with its label in parentheses, and fields as the name
            // with its type. A picklist field expands to its values in enum order.
            var account = Assert.Single(await connector.ExpandMetadata(database), i => i.DisplayName == "Account (Account)");
            var type = Assert.Single(await connector.ExpandMetadata(account), i => i.DisplayName == "Type (picklist)");
            Assert.Equal(new[] { "Prospect", "Customer", "Partner" }, (await connector.ExpandMetadata(type)).Select(i => i.DragText));
        }

        [Fact]
        public async Task IntellisenseOffersObjectsFieldsAndLookupNames()
        {
            // Lookup fields add a name-resolving entry such as OwnerId.name alongside the plain
            // fields.
            Assert.Contains(Tuple.Create("Contact", "Contact"), await connector.IntellisenseOptions(IntellisenseRequest.TableList, ""));
            var columns = await connector.IntellisenseOptions(IntellisenseRequest.ColumnsForTable, "account");
            Assert.Contains(Tuple.Create("OwnerId.name", "OwnerId"), columns);
            Assert.Contains(Tuple.Create("AnnualRevenue", "AnnualRevenue"), columns);
        }

        [Theory]
        [InlineData("SELECT Id FROM Account WHERE Foo = 1", "[Foo] does not exist on [Account]")]
        [InlineData("SELECT a.Name.name FROM Account a", "[name] is not part of a relationship")]
        public async Task MistakesAreReported(string sql, string message)
        {
            // Mistakes are thrown as exceptions rather than shown as messages, and only the end of
            // the exception text is checked.
            var ex = await Assert.ThrowsAnyAsync<Exception>(() => Run(sql));
            Assert.EndsWith(message, ex.Message);
        }
    }
}
