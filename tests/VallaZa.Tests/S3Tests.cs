/*
 * Runs SQL text through the S3 connector against an S3-compatible endpoint and checks the grids,
 * messages, files and objects that result. Each test gets its own connector and a bucket name that
 * is unique to that instance, and the constructor points the shared view model at that connector.
 * Bucket creates the bucket and puts the given keys, each with a three-byte body, before a test
 * queries it, and Run wraps ExecuteDataSet. Tests that expect a failure check the message text and
 * also check that nothing was written outside the target folder.
 */
using System;
using System.Collections.ObjectModel;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using Amazon.S3.Model;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.AWS.S3;
using VallaZa.SQLStudio.Connection.AWS.S3.MetadataItems;
using Xunit;

namespace VallaZa.Tests
{
    /// <summary>
    /// The S3 connector against the moto S3 server (VALLAZA_S3 is its URL).
    /// </summary>
    [Collection("ApplicationData")]
    public class S3Tests
    {
        /// <summary>
        /// VALLAZA_S3 overrides the endpoint. Without it, a local server address is used.
        /// </summary>
        static readonly string Endpoint = Environment.GetEnvironmentVariable("VALLAZA_S3") ?? "http://127.0.0.1:5000";


        readonly S3Connector connector = new S3Connector();
        /// <summary>
        /// A 12-hex-digit slice of a fresh GUID keeps bucket names apart between tests and between
        /// runs.
        /// </summary>
        readonly string bucket = "vallaza-" + Guid.NewGuid().ToString("N").Substring(0, 12);

        public S3Tests()
        {
            var details = (S3ConnectionDetails)connector.IConnectionString;
            details.AccessKey = details.SecretKey = "test";
            details.EndpointUrl = Endpoint;
            // The view model singleton is pointed at this connector. The ApplicationData
            // collection keeps these tests from running in parallel.
            ApplicationData.Instance.ViewModel = SQLStudio.ViewModel.Instance;
            SQLStudio.ViewModel.Instance.IConnect = connector;
        }

        /// <summary>
        /// Creates the bucket, then uploads each key with the body 'abc', so every object is 3
        /// bytes. With no keys, the bucket is left empty.
        /// </summary>
        async Task Bucket(params string[] keys)
        {
            var client = ((S3ConnectionDetails)connector.IConnectionString).GetS3Client();
            await client.PutBucketAsync(bucket);
            foreach (var key in keys)
                await client.PutObjectAsync(new PutObjectRequest { BucketName = bucket, Key = key, ContentBody = "abc" });
        }

        async Task<DocumentContext> Run(string sql)
        {
            var ctx = new DocumentContext(sql);
            await connector.ExecuteDataSet(ctx);
            return ctx;
        }

        /// <summary>
        /// Fails unless the run produced exactly one grid.
        /// </summary>
        static System.Data.DataTable Grid(DocumentContext ctx) => Assert.IsType<ResultsGrid>(Assert.Single(ctx.Results)).Results;

        [Fact]
        public async Task SelectTakesTopAndPrefix()
        {
            await Bucket("a/1.txt", "a/2.txt", "a/3.txt", "b/1.txt");
            // The prefix 'a/' leaves three keys, and TOP 2 keeps the first two as listed, a/1.txt
            // and a/2.txt. b/1.txt never appears.
            var dt = Grid(await Run($"SELECT TOP 2 BucketName, Key FROM [{bucket}] WHERE Prefix = 'a/'"));
            // Captions are compared without regard to case.
            Assert.Equal(new[] { "BucketName", "Key" }, dt.Columns.Cast<System.Data.DataColumn>().Select(c => c.Caption), StringComparer.OrdinalIgnoreCase);
            Assert.Equal(new[] { bucket + " a/1.txt", bucket + " a/2.txt" }, dt.Rows.Cast<System.Data.DataRow>().Select(r => r[0] + " " + r[1]));
            // an aliased star still expands
            dt = Grid(await Run($"SELECT TOP 1 * x FROM [{bucket}]"));
            Assert.Contains("Key", dt.Columns.Cast<System.Data.DataColumn>().Select(c => c.Caption), StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public async Task InsertUploadsAFile()
        {
            await Bucket();
            var file = Path.GetTempFileName();
            File.WriteAllText(file, "hello");
            // FILE(@f) reads the local temp file as the object body, and KEY names the object it
            // is stored under.
            var ctx = await Run($"DECLARE @f varchar = '{file}'; INSERT INTO [{bucket}] SET FILE = FILE(@f), KEY = 'up/x.txt'");
            Assert.StartsWith("Object Uploaded", ctx.Messages.Last());
            var obj = await ((S3ConnectionDetails)connector.IConnectionString).GetS3Client().GetObjectAsync(bucket, "up/x.txt");
            Assert.Equal("hello", new StreamReader(obj.ResponseStream).ReadToEnd());
        }

        [Fact]
        public async Task DownloadWritesTheKeyUnderTheFolder()
        {
            await Bucket("up/x.txt");
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // DOWNLOAD writes each object beneath the given folder, creating that folder and any
            // key sub-folders, and puts the local path in its column.
            var dt = Grid(await Run($"SELECT Key, DOWNLOAD('{dir}') FROM [{bucket}]"));
            // The key up/x.txt maps to dir/up/x.txt.
            var path = Path.Combine(dir, "up", "x.txt");
            Assert.Equal(path, dt.Rows[0][1]);
            Assert.Equal("abc", File.ReadAllText(path));
        }

        [Fact]
        public async Task DeleteRemovesTopKeys()
        {
            await Bucket("1", "2", "3");
            // Of the three keys, TOP 2 deletes two and leaves one.
            var ctx = await Run($"DELETE TOP 2 FROM [{bucket}]");
            Assert.Equal("(2 keys(s) affected)", ctx.Messages.Last());
            Assert.Equal(1, Grid(await Run($"SELECT Key FROM [{bucket}]")).Rows.Count);
        }

        [Fact]
        public async Task ResultsGoToAFile()
        {
            await Bucket("k");
            var file = Path.GetTempFileName();
            var ctx = new DocumentContext($"SELECT Key, Size FROM [{bucket}]");
            await connector.ExecuteDataSetToFile(file, ctx);
            // Writing to a file leaves no grid in the context.
            Assert.Empty(ctx.Results);
            // The Size column reads 3 because Bucket uploads the three-character body 'abc'.
            Assert.Equal(new[] { "Key,Size", "k,3" }, File.ReadAllLines(file), StringComparer.OrdinalIgnoreCase);
        }

        [Fact]
        public async Task TheTreeListsBucketsWhoseSelectActionRuns()
        {
            await Bucket("k");
            // The tree's single root lists buckets as Table nodes, and this test's bucket is found
            // among them by name.
            var root = Assert.Single(await connector.ExpandMetadata(null));
            var table = (await connector.ExpandMetadata(root)).OfType<Table>().Single(t => t.Name == bucket);
            // The bucket's only action builds a SELECT script. Running it gives seven columns,
            // with Key at index 2.
            var sql = await table.Actions.Single().Function();
            var dt = Grid(await Run(sql));
            Assert.Equal(7, dt.Columns.Count);
            Assert.Equal("k", dt.Rows.Cast<System.Data.DataRow>().Single()[2]);
        }

        [Fact]
        public async Task IntellisenseOffersBucketsAndObjectColumns()
        {
            await Bucket();
            // Table entries include the new bucket, and the column entries for a bucket include
            // object properties such as LastModified.
            Assert.Contains(await connector.IntellisenseOptions(IntellisenseRequest.TableList, ""), o => o.Item1 == bucket);
            Assert.Contains(await connector.IntellisenseOptions(IntellisenseRequest.ColumnsForTable, bucket), o => o.Item1 == "LastModified");
        }

        [Theory]
        [InlineData("SELECT Key, DOWNLOAD('{1}') FROM [{0}]", "does not resolve to a location inside the target folder")]
        [InlineData("SELECT Key FROM [{0}] WHERE Key = 'x'", "Only Prefix can be filtered")]
        [InlineData("SELECT Key FROM [{0}] WHERE Prefix = 'x' OR Prefix = 'y'", "Only Prefix can be filtered")]
        [InlineData("INSERT INTO [{0}] SET FILE = FILE('x')", "INSERT requires a KEY")]
        [InlineData("INSERT INTO [{0}] SET FILE = FILE('{1}'), KEY = 'k'", "does not exist")]
        [InlineData("UPDATE [{0}] SET KEY = 'x'", "UPDATE is not supported by this connection")]
        public async Task MistakesEndInAClearMessage(string sql, string message)
        {
            // Every case seeds a key that climbs out of its folder. The final assertion checks
            // that this key never lands in the temp folder, whichever error the case expects.
            await Bucket("../escape.txt");
            var dir = Path.Combine(Path.GetTempPath(), Guid.NewGuid().ToString("N"));
            // {0} is the bucket and {1} is a folder that does not exist. So the DOWNLOAD case
            // targets a fresh folder and the FILE case names a missing file.
            var ex = await Assert.ThrowsAsync<InfoException>(() => Run(string.Format(sql, bucket, dir)));
            Assert.Contains(message, ex.Message);
            Assert.False(File.Exists(Path.Combine(Path.GetTempPath(), "escape.txt")));
        }
    }
}
