/*
 * Plugs S3 into the studio as a connector. It owns an S3ConnectionDetails, runs documents through
 * ExecutionManager with a RemoteExecutor, and serves the metadata tree and completion lists. Each
 * execution creates a fresh ExecutionManager and a StatementContext from the document; the file
 * variant differs only by the results handler it sets before running. Metadata and completion
 * lists are built on demand, so nothing is kept between calls.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Serialization;
using VallaZa.SQLStudio.Connection.AWS.S3.APIConversion;
using VallaZa.SQLStudio.Connection.AWS.S3.MetadataItems;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.AWS.S3
{
    /// <summary>
    /// XmlInclude lets XmlSerializer write and read an S3ConnectionDetails where a base-typed
    /// member holds it.
    /// </summary>
    [XmlInclude(typeof(S3ConnectionDetails))]
    public class S3Connector : Connector, IExecute, IMetadataExplorer
    {
        [XmlIgnore]
        public override string Name { get { return "AWS S3"; } }

        [XmlIgnore]
        public override string ApplicationTitle { get { return IConnectionString.Title ?? Name; } }

        public S3Connector()
        {
            IConnectionString = new S3ConnectionDetails() { Region = "us-east-1" };
        }

        public override Stream SyntaxHighlightingConfiguration
        {
            // Returns null if no embedded resource has this name.
            get { return typeof(S3Connector).Assembly.GetManifestResourceStream("VallaZa.SQLStudio.Connection.AWS.S3.sql.xshd"); }
        }

        public bool SupportsDebug { get { return false; } }

        public string LineCommentPrefix { get { return "--"; } }

        public async Task ExecuteDataSet(IDocumentExecutionContext docContext)
        {
            await new ExecutionManager().Execute(new StatementContext(docContext), docContext, new RemoteExecutor());
        }

        public async Task ExecuteDataSetToFile(string FileName, IDocumentExecutionContext docContext)
        {
            var statement = new StatementContext(docContext);
            // Set before Execute, so the results go to a FileResultsHandler for that file.
            statement.ResultsHandler = new FileResultsHandler(FileName);
            await new ExecutionManager().Execute(statement, docContext, new RemoteExecutor());
        }

        public override UserControl SetupConnection()
        {
            return new ConnectionForm(IConnectionString as S3ConnectionDetails);
        }

        /// <summary>
        /// The root is one Database whose children are the buckets.
        /// </summary>
        public async Task<List<IMetadataItem>> ExpandMetadata(IMetadataItem parent)
        {
            // The root is a single node titled like the window, whose children come from
            // BucketExpandoSource; deeper nodes expand themselves.
            if (parent == null)
                return new List<IMetadataItem> { new Database(ApplicationTitle, IConnectionString, false, s => "[" + s + "]", false, null, new BucketExpandoSource()) };
            if (parent is IMetadataExpando)
                return await (parent as IMetadataExpando).Expand();
            return new List<IMetadataItem>();
        }

        public bool Schemed { get { return false; } }

        /// <summary>
        /// Buckets are the tables; every bucket has the same object columns.
        /// </summary>
        public async Task<List<Tuple<string, string>>> IntellisenseOptions(IntellisenseRequest type, string prefilter)
        {
            // A new client lists all buckets on each call; View requests match no branch and get
            // an empty list.
            if (type == IntellisenseRequest.Table || type == IntellisenseRequest.TableOrView)
                return (await (IConnectionString as S3ConnectionDetails).GetS3Client().ListBucketsAsync()).Buckets.Select(b => Tuple.Create(b.BucketName, "Bucket")).ToList();
            // Columns come from StarExpander for the prefilter, whatever the bucket, and each is
            // labelled Object.
            if (type == IntellisenseRequest.Column)
                return (await new StarExpander().Expand(prefilter)).Select(c => Tuple.Create(c, "Object")).ToList();
            return new List<Tuple<string, string>>();
        }
    }
}
