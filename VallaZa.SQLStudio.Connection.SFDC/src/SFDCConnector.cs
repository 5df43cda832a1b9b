/*
 * Connects the editor to SFDC. Both queries and IntelliSense first make sure LoadMetadata has
 * filled MetadataCache for the current connection details. To execute, it passes a
 * StatementContext built from the document to ExecutionManager together with a RemoteExecutor; for
 * file output the results handler is switched first. The object explorer has a single Database
 * root, and every node below it expands through its own IExpand. The details object is created in
 * the constructor and passed to the setup form, so edits made in the form act on this connector's
 * details.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Controls;
using System.Xml.Serialization;
using VallaZa.SFDC;
using VallaZa.SQLStudio.Connection.SFDC.APIConversion;
using VallaZa.SQLStudio.Connection.SFDC.MetadataItems;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.SFDC
{
    /// <summary>
    /// Lets the XML serializer write and read an SFDCConnectionDetails held in the
    /// IConnectionString member.
    /// </summary>
    [XmlInclude(typeof(SFDCConnectionDetails))]
    public class SFDCConnector : Connector, IExecute, IMetadataExplorer
    {
        [XmlIgnore]
        public override string Name { get { return "SFDC"; } }

        [XmlIgnore]
        public override string ApplicationTitle { get { return IConnectionString.Title ?? (IConnectionString as SFDCConnectionDetails).Username ?? Name; } }

        public SFDCConnector()
        {
            IConnectionString = new SFDCConnectionDetails();
        }

        public override Stream SyntaxHighlightingConfiguration
        {
            // The resource name must match the embedded file's manifest name exactly, otherwise
            // GetManifestResourceStream returns null.
            get { return typeof(SFDCConnector).Assembly.GetManifestResourceStream("VallaZa.SQLStudio.Connection.SFDC.sql.xshd"); }
        }

        public bool SupportsDebug { get { return true; } }

        public string LineCommentPrefix { get { return "--"; } }

        public async Task ExecuteDataSet(IDocumentExecutionContext docContext)
        {
            await LoadMetadata();
            await new ExecutionManager().Execute(new StatementContext(docContext), docContext, new RemoteExecutor());
        }

        public async Task ExecuteDataSetToFile(string FileName, IDocumentExecutionContext docContext)
        {
            await LoadMetadata();
            var statement = new StatementContext(docContext);
            // A FileResultsHandler sends the rows to FileName. The rest of the run is the same as
            // in ExecuteDataSet.
            statement.ResultsHandler = new FileResultsHandler(FileName);
            await new ExecutionManager().Execute(statement, docContext, new RemoteExecutor());
        }

        /// <summary>
        /// This field is static, so it records which details object MetadataCache was last filled
        /// for, across all connector instances. Objects are compared by reference.
        /// </summary>
        private static IConnectionString loadedFor;

        /// <summary>
        /// MetadataCache signs in with the credentials that only LoadAllEntities sets, so they are
        /// loaded before this connection's first query or IntelliSense request.
        /// </summary>
        private async Task LoadMetadata()
        {
            // Reloads when nothing is cached yet or when a different details object is active, for
            // example after switching connections. A second query on the same connection skips the
            // load.
            if (MetadataCache.Objects == null || loadedFor != IConnectionString)
            {
                await MetadataCache.LoadAllEntities(IConnectionString as SFDCConnectionDetails);
                loadedFor = IConnectionString;
            }
        }

        public override UserControl SetupConnection()
        {
            return new ConnectionForm(IConnectionString as SFDCConnectionDetails);
        }

        public async Task<List<IMetadataItem>> ExpandMetadata(IMetadataItem parent)
        {
            // A null parent asks for the root, which is a single Database node built from the
            // details.
            if (parent == null)
                return new List<IMetadataItem> { new Database(ApplicationTitle, IConnectionString as SFDCConnectionDetails) };
            if (parent is IExpand)
                return await (parent as IExpand).Expand();
            return new List<IMetadataItem>();
        }

        public bool Schemed { get { return false; } }

        /// <summary>
        /// Objects for tables; for columns the fields of the named object, plus "field.name" for
        /// lookups.
        /// </summary>
        public async Task<List<Tuple<string, string>>> IntellisenseOptions(IntellisenseRequest type, string prefilter)
        {
            await LoadMetadata();
            if (type == IntellisenseRequest.Table || type == IntellisenseRequest.TableOrView)
                return MetadataCache.Objects.Select(g => Tuple.Create(g.name, g.label)).ToList();
            // The table is looked up in the cache by prefilter, using the Is extension.
            var entity = MetadataCache.Objects.FirstOrDefault(g => g.name.Is(prefilter));
            if (type != IntellisenseRequest.Column || entity == null)
                return new List<Tuple<string, string>>();
            var fields = (await MetadataCache.Describe(entity.name)).fields;
            // Every field is offered by its name. Fields that have a relationshipName are offered
            // again with ".name" appended, so a lookup field AccountId gives both AccountId and
            // AccountId.name.
            return fields.Select(g => Tuple.Create(g.name, g.label)).Concat(fields.Where(g => g.relationshipName != null).Select(g => Tuple.Create(g.name + ".name", g.label))).ToList();
        }
    }
}
