/*
 * Runs SQL text through the MSCRM connector against an in-memory organization and checks the
 * result grids, the messages and the records left behind. Each test builds a fresh connector and
 * organization in the constructor and seeds two contacts and five accounts. It then points the
 * shared ApplicationData singleton and view model at this instance's connector and settings, which
 * the connector reads while it runs. Run wraps ExecuteDataSet, and Rows, All and Names flatten
 * grids or stored records into strings so one assertion can compare them. CacheMetadata fills the
 * editor metadata cache and is called before the editor model classes that read attribute
 * metadata.
 */
using System;
using System.Data;
using System.Data.Common;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Discovery;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.MSCRM;
using VallaZa.Wpf.Crm2011.Models.ConditionValueManagers;
using Xunit;
using M = VallaZa.Wpf.Crm2011.Models;

namespace VallaZa.Tests
{
    // The MSCRM connector on the Xrm.Client stand-in's in-memory organization (one per test, named by its Url).
    [Collection("ApplicationData")]
    public class CRMTests
    {

        /// <summary>
        /// Supplies the settings the connector reads. Only the MSCRM default limit varies, and it
        /// is off while Limit is zero or negative.
        /// </summary>
        class Settings : IApplicationSettings
        {
            /// <summary>
            /// Zero by default, so a test gets no implicit TOP unless it sets Limit. For example, 2
            /// turns the limit on and makes a SELECT fall back to TOP 2.
            /// </summary>
            public int Limit;
            public int general_sessionbackup_mode => 0;
            public bool mscrm_default_limit_enabled => Limit > 0;
            public int mscrm_default_limit_value => Limit;
            public bool redshift_groupby_schema => false;
        }

        /// <summary>
        /// xUnit builds a new class instance for each test, so the connector, the settings and the
        /// seeded organization are never shared between tests.
        /// </summary>
        readonly MSCRMConnector connector = new MSCRMConnector();
        readonly Settings settings = new Settings();
        readonly IOrganizationService org;
        /// <summary>
        /// carol is the first contact created. alpha is the first account created and serves as a
        /// membership endpoint.
        /// </summary>
        readonly Guid carol, alpha;

        public CRMTests()
        {
            // The same Url goes into the connector's connection string and into the CrmConnection
            // below, so the connector and the org field reach the same records.
            var url = "http://localhost/crm-" + Guid.NewGuid().ToString("N");
            ((MSCRMConnectionDetails)connector.IConnectionString).Parts.Add(new ConnectionStringPart { Name = "Url", Value = url });
            // These singletons now refer to this test's connector and settings. The
            // ApplicationData collection keeps tests that touch them from running in parallel.
            ApplicationData.Instance.ViewModel = SQLStudio.ViewModel.Instance;
            SQLStudio.ViewModel.Instance.IConnect = connector;
            ApplicationData.Instance.Settings = settings;
            org = new OrganizationService(CrmConnection.Parse("Url=" + url));
            carol = org.Create(new Entity("contact") { ["fullname"] = "Carol" });
            var dave = org.Create(new Entity("contact") { ["fullname"] = "Dave" });
            // Each tuple is (name, employees, industry option, primary contact). Gamma has no
            // contact, so inner joins drop it, and Delta's single employee fails the > 1 filter
            // below.
            foreach (var (name, staff, industry, contact) in new[] { ("Alpha", 10, 1, carol), ("Beta", 50, 2, dave), ("Gamma", 5, 1, Guid.Empty), ("Delta", 1, 3, carol), ("Echo", 7, 3, dave) })
            {
                // Guid.Empty becomes a null lookup rather than a reference to an empty id.
                var id = org.Create(new Entity("account") { ["name"] = name, ["numberofemployees"] = staff, ["industrycode"] = new OptionSetValue(industry),
                    ["primarycontactid"] = contact == Guid.Empty ? null : new EntityReference("contact", contact) });
                // Only the first id is kept, because once alpha is no longer empty it stays as it
                // is.
                alpha = alpha == Guid.Empty ? id : alpha;
            }
        }

        /// <summary>
        /// The debug flag asks the connector to return the request it would send instead of sending
        /// it, as DebugShowsTheRequest checks.
        /// </summary>
        async Task<DocumentContext> Run(string sql, bool debug = false)
        {
            var ctx = new DocumentContext(sql, debug);
            await connector.ExecuteDataSet(ctx);
            return ctx;
        }

        /// <summary>
        /// Fails unless there is exactly one grid result. Rows are joined with ';' and cells with
        /// '|', so an empty cell leaves an empty field, as in 'Alpha|'.
        /// </summary>
        static string Rows(DocumentContext ctx) =>
            string.Join(";", Assert.IsType<ResultsGrid>(Assert.Single(ctx.Results)).Results.Rows.Cast<DataRow>().Select(r => string.Join("|", r.ItemArray)));

        /// <summary>
        /// Reads every column of every record straight from the organization, without going through
        /// the connector. Tests that compare values in order rely on the order the organization
        /// returns them.
        /// </summary>
        Entity[] All(string entity) => org.RetrieveMultiple(new QueryExpression(entity) { ColumnSet = new ColumnSet(true) }).Entities.ToArray();

        /// <summary>
        /// Sorted, so the comparison does not depend on retrieval order.
        /// </summary>
        string Names() => string.Join(",", All("account").Select(e => e["name"]).OrderBy(n => n));

        [Fact]
        public async Task SelectJoinsFiltersSortsAndTakesTop()
        {
            // The filter numberofemployees > 1 drops Delta and the inner join drops Gamma.
            // Descending order leaves Echo, Beta, Alpha, and TOP 2 keeps Echo and Beta.
            // industrycode.name turns options 3 and 2 into their labels.
            var ctx = await Run("SELECT TOP 2 a.name, a.industrycode.name, c.fullname FROM account a INNER JOIN contact c ON a.primarycontactid = c.contactid WHERE a.numberofemployees > 1 ORDER BY a.name DESC");
            Assert.Equal("Echo|Broadcasting|Dave;Beta|Agriculture|Dave", Rows(ctx));
            // One result page is fetched, and the row count message follows it.
            Assert.Equal(new[] { "RetrieveMultiple Page 1 Complete", "(2 rows(s) affected)" }, ctx.Messages);
            // A .name suffix on a plain string attribute yields an empty cell rather than an
            // error.
            Assert.Equal("Alpha|", Rows(await Run("SELECT a.name, a.name.name FROM account a WHERE name = 'Alpha'")));
            // The wrapper must find a joined value stored under the aliased key 'c.fullname' when
            // it is asked for alias c.
            var row = new SQLStudio.Connection.MSCRM.APIConversion.IRecordWrapper(new SQLStudio.SQLParser.SourceTable { Name = "account", Alias = "a" }, new Entity("account") { ["c.fullname"] = new AliasedValue("contact", "fullname", "Dave") });
            Assert.True(row.ContainsValue("c", "fullname", false));
        }

        [Fact]
        public async Task SelectToFileWritesCsvUpToTheDefaultLimit()
        {
            // With the limit at 2, the three matches Alpha, Beta and Gamma are cut to the first
            // two by name.
            settings.Limit = 2;
            var file = Path.GetTempFileName();
            var ctx = new DocumentContext("SELECT name FROM account WHERE industrycode IN (1, 2) ORDER BY name");
            await connector.ExecuteDataSetToFile(file, ctx);
            // A header line comes first, then one value per line, all with CRLF line ends.
            Assert.Equal("name\r\nAlpha\r\nBeta\r\n", File.ReadAllText(file));
            Assert.Equal("Defaulting to SELECT TOP 2", ctx.Messages[0]);
            File.Delete(file);
        }

        [Fact]
        public async Task InsertConvertsEachAttributeType()
        {
            // Sets one value of each kind the converter handles: money, several numeric kinds, a
            // date, a boolean, option values and a lookup given as a quoted GUID.
            var ctx = await Run($"INSERT INTO account SET name = 'Zeta', revenue = 1000.5, exchangerate = 1.5, address1_latitude = 2.5, numberofemployees = 3, versionnumber = 5000000000, createdon = '2020-01-02', donotemail = 1, industrycode = 2, statecode = 1, primarycontactid = '{carol}'");
            // The id is read from the 36 characters after 'Record Created (', which is the length
            // of a hyphenated GUID.
            var id = Guid.Parse(Assert.Single(ctx.Messages).Substring("Record Created (".Length, 36));
            var e = org.Retrieve("account", id, new ColumnSet(true));
            // Unwraps each stored value into something printable and skips Guid-valued attributes
            // such as the record id. The expected string follows the order the attributes come
            // back in, and the lookup prints Carol through the reference's Name.
            Assert.Equal("Zeta 3 1000.5 1.5 2.5 5000000000 2020 True 2 Carol 1", string.Join(" ", e.Attributes.Values.Select(v => v is Money m ? m.Value : v is OptionSetValue o ? o.Value
                : v is EntityReference r ? r.Name : v is DateTime d ? d.Year : v).Where(v => !(v is Guid))));
        }

        [Fact]
        public async Task UpdateSetsValuesFromEachRow()
        {
            // 'a%' matches Alpha only if LIKE ignores case. Together with Beta that makes two
            // rows, and each is reduced from its own current count: 10 to 5 and 50 to 45.
            var ctx = await Run("UPDATE account SET numberofemployees = numberofemployees - 5 WHERE name LIKE 'a%' OR name = 'Beta'");
            Assert.Equal("(2 rows(s) affected)", ctx.Messages.Last());
            // The values are in creation order (Alpha, Beta, Gamma, Delta, Echo), and only the
            // first two change.
            Assert.Equal("5,45,5,1,7", string.Join(",", All("account").Select(e => e["numberofemployees"])));
        }

        [Fact]
        public async Task DeleteRemovesTheRowsFound()
        {
            // Alpha and Gamma carry industry 1.
            var ctx = await Run("DELETE FROM account WHERE industrycode = 1");
            Assert.Equal("(2 rows(s) affected)", ctx.Messages.Last());
            Assert.Equal("Beta,Delta,Echo", Names());
        }

        // List members and N:N rows go through requests, not Create/Delete.
        [Theory]
        [InlineData("listmember", "listid", "entityid")]
        [InlineData("new_account_contact", "accountid", "contactid")]
        public async Task MembershipRowsGoThroughRequests(string entity, string left, string right)
        {
            // Creates a list to hold a member. The N:N case uses alpha and carol instead.
            var list = org.Create(new Entity("list") { ["listname"] = "L" });
            var (l, r) = entity == "listmember" ? (list, alpha) : (alpha, carol);
            // An insert into either entity is expected to end in a request message rather than a
            // created record id.
            Assert.EndsWith("Request Executed", (await Run($"INSERT INTO {entity} SET {left} = '{l}', {right} = '{r}'")).Messages.Single());
            Assert.Single(All(entity));
            // Deleting by the left key alone finds the one row just added.
            Assert.Equal("(1 rows(s) affected)", (await Run($"DELETE FROM {entity} WHERE {left} = '{l}'")).Messages.Last());
            Assert.Empty(All(entity));
        }

        [Fact]
        public async Task CursorLoopsOverRows()
        {
            // FETCHNEXT assigns the next row's name to @n and ends the WHILE when rows run out. So
            // PRINT runs once for Alpha and once for Beta.
            var ctx = await Run("DECLARE @n varchar; DECLARE @c CURSOR FOR SELECT TOP 2 @n = name FROM account ORDER BY name; WHILE FETCHNEXT(@c) BEGIN PRINT @n END");
            Assert.Equal(new[] { "RetrieveMultiple Page 1 Complete", "Alpha", "Beta" }, ctx.Messages);
            // With no matches, the fetch is still reported but the loop body never runs.
            Assert.Equal(new[] { "RetrieveMultiple Page 1 Complete" }, (await Run("DECLARE @n varchar; DECLARE @c CURSOR FOR SELECT TOP 2 @n = name FROM account WHERE name = 'none'; WHILE FETCHNEXT(@c) BEGIN PRINT @n END")).Messages);
        }

        // Debug shows the request, and sends nothing.
        [Theory]
        [InlineData("SELECT name FROM account WHERE name = 'Alpha'", "QueryExpression", "<AttributeName>name")]
        [InlineData("INSERT INTO account SET name = 'Zeta'", "Command", "Zeta")]
        [InlineData("UPDATE account SET name = 'Zeta' WHERE name = 'Alpha'", "QueryExpression", "<EntityName>account")]
        public async Task DebugShowsTheRequest(string sql, string title, string text)
        {
            // Passing true turns on debug, and the result is a single text block whose title names
            // the kind of request.
            var result = Assert.IsType<TextResult>(Assert.Single((await Run(sql, true)).Results));
            Assert.Equal(title, result.Title);
            Assert.Contains(text, result.Text);
            // The account list is unchanged, which shows that neither the insert nor the update
            // reached the organization.
            Assert.Equal("Alpha,Beta,Delta,Echo,Gamma", Names());
        }

        [Fact]
        public async Task TreeShowsEntitiesColumnsAndOptions()
        {
            // Two single-child levels lead from the root to the folder that lists entities.
            var folder = Assert.Single(await connector.ExpandMetadata(Assert.Single(await connector.ExpandMetadata(null))));
            var entities = await connector.ExpandMetadata(folder);
            // Entity nodes read 'logical name (display name)'. The N:N entity's display name
            // repeats its logical name.
            Assert.Contains("new_account_contact (new_account_contact)", entities.Select(e => e.DisplayName));
            var account = entities.Single(e => e.DisplayName == "account (Account)");
            var columns = await connector.ExpandMetadata(account);
            // Columns come in alphabetical order of their logical names, which DragText carries.
            Assert.Equal("accountid,accountnumber,address1_latitude,createdon,description", string.Join(",", columns.Take(5).Select(c => c.DragText)));
            var industry = columns.Single(c => c.DisplayName == "industrycode (Picklist)");
            // Option nodes read 'label (value)' and are ordered by value.
            Assert.Equal("Accounting (1),Agriculture (2),Broadcasting (3)", string.Join(",", (await connector.ExpandMetadata(industry)).Select(o => o.DisplayName)));
            var script = await account.Actions.Single(a => a.DisplayName == "Select top 1000").Function();
            // The generated script separates clauses with \n but column lines with ,\r\n. The (?s)
            // flag lets .* span the columns in between.
            Assert.Matches("(?s)^SELECT\nTOP 1000\naccountid,\r\naccountnumber,\r\n.*versionnumber\nFROM\naccount$", script);
        }

        [Fact]
        public async Task IntellisenseListsEntitiesAndColumns()
        {
            // Table entries pair the logical name with the display name.
            Assert.Contains(Tuple.Create("account", "Account"), await connector.IntellisenseOptions(IntellisenseRequest.TableList, ""));
            var columns = (await connector.IntellisenseOptions(IntellisenseRequest.ColumnsForTable, "account")).Select(t => t.Item1).ToList();
            // Option set columns are offered with a .name suffix, not with the name run together
            // onto the attribute.
            Assert.Contains("industrycode.name", columns);
            Assert.DoesNotContain("industrycodename", columns);
        }

        [Theory]
        [InlineData("SELECT name FROM nothing", "MSCRM API: The entity with a name = 'nothing' was not found in the MetadataCache.")]
        [InlineData("SELECT name FROM account WHERE bogus = 1", "[bogus] does not exist on [account]")]
        [InlineData("INSERT INTO nothing SET name = 'x'", "nothing is not a valid entity")]
        [InlineData("INSERT INTO account SET bogus = 1", "bogus could not be found in the local metadata cache")]
        public async Task MistakesAreReported(string sql, string message)
        {
            // Each mistake must surface as an InfoException carrying exactly this message, not as
            // another exception type.
            var e = await Assert.ThrowsAsync<InfoException>(() => Run(sql));
            Assert.Equal(message, e.Message);
        }

        [Fact]
        public void QueryModelConvertsToTheSdk()
        {
            // The cache is filled before the conditions are built. The casts below expect the
            // Between condition to hold integer value managers for numberofemployees.
            CacheMetadata();
            var parent = new Entity("account", Guid.NewGuid());
            // A JoinOperator of false maps to LeftOuter in the SDK query.
            var q = new M.QueryExpression { Distinct = true, LinkEntities = { new M.LinkEntity { JoinOperator = false } } };
            q.Criteria.FilterOperator = M.LogicalOperator.Or;
            q.Criteria.Conditions.Add(new M.ConditionExpression { Operator = M.ConditionOperator.In, ValueManager = new EntityReferenceConditionValueManager { Values = { new M.EntityReference { Id = carol } } } });
            // A ParentView condition is expected to become an Equal against the id of the parent
            // record passed to ToMicrosoft.
            q.Criteria.Conditions.Add(new M.ConditionExpression { Operator = M.ConditionOperator.ParentView, ValueManager = new ParentalConditionValueManager { Value = new M.EntityReference() } });
            var between = new M.ConditionExpression { AttibuteEntity = "account", AttributeName = "numberofemployees", Operator = M.ConditionOperator.Between };
            var range = (BetweenConditionValueManager)between.ValueManager;
            ((IntegerConditionValueManager)range.From).Value = 5;
            ((IntegerConditionValueManager)range.To).Value = 10;
            q.Criteria.Conditions.Add(between);
            // The expected string traces Distinct True, filter Or and join LeftOuter, then each
            // condition's operator and values: In carol, Equal the parent id, and Between 5 and
            // 10.
            var sdk = q.ToMicrosoft("account", parent);
            Assert.Equal($"True Or LeftOuter In {carol};Equal {parent.Id};Between 5,10",
                $"{sdk.Distinct} {sdk.Criteria.FilterOperator} {sdk.LinkEntities[0].JoinOperator} " + string.Join(";", sdk.Criteria.Conditions.Select(c => c.Operator + " " + string.Join(",", c.Values))));
        }

        // The editors' models on plain input: a password with ; and =, the organization list
        // cleared, a field set to null, the lookups for an owner field, a value changed six times.
        [Fact]
        public void EditorModelsTakePlainInput()
        {
            // The password contains ; and =, which the built connection string must quote so that
            // a parser reads it back whole.
            var cs = new Wpf.Crm2011.ConnectionString { Url = "http://crm/org", Username = "ann", Password = "a;b=c", OrganizationOptions = new OrganizationDetail[0] };
            // Clearing the organization list to null must not throw.
            cs.OrganizationOptions = null;
            Assert.StartsWith("Url=http://crm/org;Username=ann;", cs.GetOrganizationCrmConnectionString());
            // Parsing the built string recovers the password intact.
            Assert.Equal("a;b=c", new DbConnectionStringBuilder { ConnectionString = cs.GetOrganizationCrmConnectionString() }["Password"]);
            // A null attribute displays as an empty string.
            Assert.Equal("", new Wpf.Crm2011.EntityDisplayWrapper(new Entity("account") { ["name"] = null })["name"]);
            CacheMetadata();
            // For an owner lookup, the only related lookup offered is Record ID.
            Assert.Equal("Record ID", string.Join(",", new ParentalConditionValueManager("account", "ownerid").RelatedLookups.Select(r => r.Name)));
            var name = new Wpf.Crm2011.EntityAccessor(new Entity("account"))["name"];
            var raised = 0;
            name.PropertyChanged += (s, e) => raised++;
            // Assigning six different values raises PropertyChanged once per assignment.
            for (var i = 0; i < 6; i++) name.Value = i;
            Assert.Equal(6, raised);
        }

        /// <summary>
        /// Retrieves all entity metadata, with attributes, from the organization, wraps each entry
        /// in the model type and fills the editor's metadata cache.
        /// </summary>
        void CacheMetadata() => Wpf.Crm2011.MetadataCache.Fill(((RetrieveAllEntitiesResponse)org.Execute(new RetrieveAllEntitiesRequest { EntityFilters = Microsoft.Xrm.Sdk.Metadata.EntityFilters.Attributes }))
            .EntityMetadata.Select(e => new M.EntityMetadata(e)).ToArray());
    }
}
