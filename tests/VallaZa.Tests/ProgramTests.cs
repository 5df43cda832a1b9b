/*
 * Drives the SQL Studio view model without a window, on a MariaDB database seeded once by Setup.
 * The tests cover connection changes, the recent lists, the file commands, query runs to grids,
 * messages or a CSV file, cancellation, debug output from the CRM connector and the comment
 * commands. Every test works on the single ViewModel instance, so the constructor resets its
 * documents, anchorables and results-to-file flag and installs a fixed Settings before each one.
 * The Collection attribute places the class with the other ApplicationData users, so xUnit never
 * runs them in parallel while they swap ApplicationData.Instance. MySql() builds a connector for
 * the seeded database, and Run executes a throwaway Document through it.
 */
using MySql.Data.MySqlClient;
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.MSCRM;
using VallaZa.SQLStudio.Connection.MySQL;
using VallaZa.SQLStudio.ObjectExploration;
using Xunit;

namespace VallaZa.Tests
{
    /// <summary>
    /// The program's view model, documents and object explorer, with no window, on the MySQL connector
    /// (MariaDB at VALLAZA_MYSQL, database vallaza_program) and the CRM stand-in.
    /// </summary>
    [Collection("ApplicationData")]
    public class ProgramTests
    {
        /// <summary>
        /// Fixed settings: session backup mode 0, no CRM default row limit, and the Redshift tree
        /// not grouped by schema.
        /// </summary>
        class Settings : IApplicationSettings
        {
            public int general_sessionbackup_mode => 0;
            public bool mscrm_default_limit_enabled => false;
            public int mscrm_default_limit_value => 0;
            public bool redshift_groupby_schema => false;
        }

        /// <summary>
        /// Settings come from VALLAZA_MYSQL or a local default, and Server, Port, UserID and
        /// Password are copied into each connector.
        /// </summary>
        static readonly MySqlConnectionStringBuilder Server = new MySqlConnectionStringBuilder(
            Environment.GetEnvironmentVariable("VALLAZA_MYSQL") ?? "Server=127.0.0.1;Port=3306;User Id=vallaza;Password=vallaza");

        /// <summary>
        /// Seeds the database once per process; the returned bool only marks that seeding has run.
        /// </summary>
        static readonly Lazy<bool> Setup = new Lazy<bool>(() =>
        {
            using (var conn = new MySqlConnection(Server.ConnectionString))
            {
                conn.Open();
                // Recreating items on each run leaves exactly rows (1,'one') and (2,'two'), which
                // the grid, message and CSV assertions below expect.
                new MySqlCommand(@"CREATE DATABASE IF NOT EXISTS vallaza_program; USE vallaza_program; DROP TABLE IF EXISTS items;
CREATE TABLE items (id int PRIMARY KEY, name varchar(20)); INSERT INTO items VALUES (1, 'one'), (2, 'two')", conn).ExecuteNonQuery();
            }
            return true;
        });

        static ViewModel VM => ViewModel.Instance;

        public ProgramTests()
        {
            // ApplicationData.Instance and ViewModel.Instance are process-wide, so each test
            // reinstalls them and clears any state an earlier test left behind.
            ApplicationData.Instance.ViewModel = VM;
            ApplicationData.Instance.Settings = new Settings();
            VM.Documents.Clear();
            VM.Anchorables.Clear();
            VM.ResultsToFile = false;
        }

        static MySQLConnector MySql()
        {
            // Forces the one-time seeding before any connector is used.
            _ = Setup.Value;
            var connector = new MySQLConnector();
            var details = (MySQLConnectionDetails)connector.IConnectionString;
            details.Server = Server.Server;
            details.Port = Server.Port;
            details.User = Server.UserID;
            details.Password = Server.Password;
            details.Database = "vallaza_program";
            return connector;
        }

        /// <summary>
        /// Makes a fresh MySQL connector current, runs the document's text (or its selection when
        /// set) without debug, optionally to a file, and checks that execution is over once the
        /// task completes.
        /// </summary>
        static async Task<Document> Run(string text, string selected = null, string file = null)
        {
            VM.IConnect = MySql();
            var doc = new Document(Guid.NewGuid()) { Text = text, SelectedText = selected };
            await doc.Execute(false, file);
            Assert.False(doc.ExecutionContext.IsExecuting);
            return doc;
        }

        /// <summary>
        /// Joins result titles with commas, for example Table,Table 1,Messages.
        /// </summary>
        static string Titles(Document doc) => string.Join(",", doc.ExecutionContext.Results.Select(r => r.Title));

        // The Connect command and the explorer pane need WPF windows, which cannot load here; this
        // follows their steps on the view model, the recent list and the tree nodes.
        [Fact]
        public async Task AConnectionReachesThePlugInsTheRecentListAndTheTree()
        {
            var connector = MySql();
            var heard = new List<string>();
            // The handlers record the order of notifications: the IConnect property change comes
            // before ConnectionChanged. Both handlers are removed right after the call, so later
            // tests on the shared instance do not add to the list.
            EventHandler changed = (s, e) => heard.Add("ConnectionChanged");
            PropertyChangedEventHandler property = (s, e) => { if (e.PropertyName == "IConnect") heard.Add(e.PropertyName); };
            VM.ConnectionChanged += changed;
            VM.PropertyChanged += property;
            ApplicationData.Instance.ViewModel.ChangeConnection(connector);
            VM.ConnectionChanged -= changed;
            VM.PropertyChanged -= property;
            Assert.Equal(new[] { "IConnect", "ConnectionChanged" }, heard);
            // VM.IMetadata now answers for the new connector, so the items columns come back as
            // id,name.
            Assert.Equal("id,name", string.Join(",", (await VM.IMetadata.IntellisenseOptions(IntellisenseRequest.ColumnsForTable, "items")).Select(o => o.Item1)));

            // Opening with true records the connection and sets the title from the server name.
            VM.RecentItems.Opened(connector, true);
            Assert.Equal(Server.Server + " - VallaZa SQL Studio", VM.Title);
            // A new RecentConnections reads the stored list back, and its first entry is a MySQL
            // connector with the same Id and database.
            var recent = Assert.IsType<MySQLConnector>(new RecentConnections().Items[0]);
            Assert.Equal((connector.Id, "vallaza_program"), (recent.Id, ((MySQLConnectionDetails)recent.IConnectionString).Database));

            // Wrapping the node with true gives it a placeholder child. Expanding it starts a load
            // that replaces the placeholder with the real children, and Loading lets the test
            // await that load.
            var db = new MetadataItemViewModel((await VM.IMetadata.ExpandMetadata(null)).Single(d => d.DisplayName == "vallaza_program"), true);
            Assert.True(db.HasDummyChild);
            db.IsExpanded = true;
            await db.Loading;
            // vallaza_program holds only the items table.
            Assert.Equal("items", Assert.Single(db.Children.Cast<MetadataItemViewModel>()).MetadataItem.DisplayName);
        }

        [Fact]
        public void FilesOpenSaveAndNew()
        {
            var path = Path.Combine(Path.GetTempPath(), "vallaza_program.sql");
            // The file is rewritten first, so every run starts from SELECT 1 on disk.
            File.WriteAllText(path, "SELECT 1");
            // Open takes the path as its parameter, adds one clean document, selects it and puts
            // the path at the head of the recent files.
            VM.Commands.Commands["Open"].Execute(path);
            var doc = Assert.IsType<Document>(Assert.Single(VM.Documents));
            Assert.Equal(("vallaza_program.sql", "SELECT 1", false), (doc.Title, doc.Text, doc.Dirty));
            Assert.Same(doc, VM.SelectedDocument);
            Assert.Equal(path, new RecentFiles().Items[0]);

            // Editing the text marks the document dirty. Save writes the selected document back to
            // its path and clears the flag.
            doc.Text = "SELECT 2";
            Assert.True(doc.Dirty);
            VM.Commands.Commands["Save"].Execute(null);
            Assert.Equal(("SELECT 2", false), (File.ReadAllText(path), doc.Dirty));

            // Reopening the same path adds no second document. After New and closing the first
            // document, only the new one is left; a duplicate would have left two.
            VM.Commands.Commands["Open"].Execute(path);
            VM.Commands.Commands["New"].Execute(null);
            var added = Assert.IsType<Document>(VM.SelectedDocument);
            // New documents are titled SQL Query followed by a suffix.
            Assert.StartsWith("SQL Query ", added.Title);
            doc.CloseCommand.Execute(null);
            Assert.Same(added, Assert.Single(VM.Documents));
        }

        // The selection runs when there is one; grids come before the messages, and an error is a message.
        [Theory]
        [InlineData("SELECT name FROM items ORDER BY id; SELECT 1 AS one", null, "Table,Table 1,Messages", "(2 rows(s) affected)")]
        [InlineData("SELECT name FROM items", "SELECT 3 AS three", "Table,Messages", "(1 rows(s) affected)")]
        [InlineData("SELECT * FROM missing_table", null, "Messages", "missing_table")]
        public async Task ExecuteShowsGridsAndMessages(string text, string selected, string titles, string message)
        {
            // In the first case both statements run, giving two grids and then Messages, with two
            // rows counted. In the second only the selection runs, giving one grid. In the third
            // the server error becomes message text naming the table, with no grid.
            var doc = await Run(text, selected);
            // The results pane is expanded after every run, including a failed one.
            Assert.True(doc.ResultsExpanded);
            Assert.Equal(titles, Titles(doc));
            Assert.Contains(message, doc.ExecutionContext.Messages.Text);
        }

        [Fact]
        public async Task ResultsGoToAFile()
        {
            var file = Path.Combine(Path.GetTempPath(), "vallaza_program.csv");
            // Results-to-file is switched on in the view model, and the target path is passed
            // through Run to Execute.
            VM.ResultsToFile = true;
            var doc = await Run("SELECT id, name FROM items ORDER BY id", file: file);
            // With file output only Messages is listed, and the CSV holds a header and both rows
            // in id order.
            Assert.Equal("Messages", Titles(doc));
            Assert.Equal(new[] { "id,name", "1,one", "2,two" }, File.ReadAllLines(file));
        }

        [Fact]
        public async Task CancelStopsTheRunningQuery()
        {
            VM.IConnect = MySql();
            // SLEEP(30) keeps the query busy long enough for the cancel to matter.
            var doc = new Document(Guid.NewGuid()) { Text = "SELECT SLEEP(30)" };
            VM.SelectedDocument = doc;
            var cancel = VM.Commands.Commands["Cancel"];
            // Cancel is disabled while nothing is running.
            Assert.False(cancel.CanExecute(null));
            var watch = Stopwatch.StartNew();
            // Execute is started but not awaited. The loop waits until the document has created
            // its ExecutionContext, then the test waits another 500 ms before cancelling.
            var run = doc.Execute();
            while (doc.ExecutionContext == null) await Task.Delay(20);
            await Task.Delay(500);
            Assert.True(cancel.CanExecute(null));
            cancel.Execute(null);
            await run;
            // Finishing well inside the 30-second sleep shows the query was interrupted rather
            // than waited out.
            Assert.True(watch.Elapsed < TimeSpan.FromSeconds(15));
            Assert.False(doc.ExecutionContext.IsExecuting);
        }

        /// <summary>
        /// Awaiting a faulted task through ConfigureScheduler must rethrow the original exception
        /// type.
        /// </summary>
        [Fact]
        public async Task AFaultAwaitedOnAnotherSchedulerIsRethrown() =>
            await Assert.ThrowsAsync<InvalidOperationException>(async () =>
                await Task.FromException(new InvalidOperationException()).ConfigureScheduler(TaskScheduler.Default));

        [Fact]
        public async Task DebugShowsTheRequestWithoutSendingIt()
        {
            // The CRM connector is given only a Url, made unique per run with a GUID.
            var crm = new MSCRMConnector();
            ((MSCRMConnectionDetails)crm.IConnectionString).Parts.Add(new ConnectionStringPart { Name = "Url", Value = "http://localhost/crm-" + Guid.NewGuid().ToString("N") });
            VM.IConnect = crm;
            var doc = new Document(Guid.NewGuid()) { Text = "SELECT name FROM account WHERE name = 'Alpha'" };
            VM.SelectedDocument = doc;
            // Debug is enabled for this connector. Execute(true) returns the built QueryExpression
            // as text, followed by Messages, and the name filter appears as an AttributeName
            // element.
            Assert.True(VM.Commands.Commands["Debug"].CanExecute(null));
            await doc.Execute(true);
            Assert.Equal("QueryExpression,Messages", Titles(doc));
            Assert.Contains("<AttributeName>name</AttributeName>", ((TextResult)doc.ExecutionContext.Results[0]).Text);

            // With a MySQL connector current, Debug is disabled.
            VM.IConnect = MySql();
            Assert.False(VM.Commands.Commands["Debug"].CanExecute(null));
        }

        [Fact]
        public void CommentCommandsAskTheSelectedDocument()
        {
            var doc = new Document(Guid.NewGuid());
            var asked = new List<string>();
            // The handlers record the sender, showing that both commands raise their events on the
            // selected document itself.
            doc.AddComments += (s, e) => asked.Add(s == doc ? "add" : "?");
            doc.RemoveComments += (s, e) => asked.Add(s == doc ? "remove" : "?");
            VM.SelectedDocument = doc;
            VM.Commands.Commands["CommentOut"].Execute(null);
            VM.Commands.Commands["CommentOutRemove"].Execute(null);
            Assert.Equal(new[] { "add", "remove" }, asked);
        }
    }
}
