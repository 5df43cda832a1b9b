using System.Data.Common;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser
{
    /// <summary>
    /// Base of the connectors whose SQL goes straight to an ADO.NET connection: the document's
    /// batches between GO lines run through ExecutionHelper with no time or row limit, to the grid
    /// or, through FileResultsHandler, to a file.
    /// </summary>
    public abstract class DbConnector : Connector, IExecute
    {
        /// <summary>
        /// A new connection for one execution, whose messages may go to docContext.
        /// </summary>
        protected abstract DbConnection CreateConnection(IDocumentExecutionContext docContext);

        public bool SupportsDebug => false;

        public virtual string LineCommentPrefix => "--";

        public async Task ExecuteDataSet(IDocumentExecutionContext docContext)
        {
            using (var conn = CreateConnection(docContext))
            {
                await new ExecutionHelper(docContext).Execute(Batches.Split(docContext.SQL), conn, 0, null, 0);
            }
        }

        public Task ExecuteDataSetToFile(string FileName, IDocumentExecutionContext docContext)
        {
            return ExecuteDataSet(new FileExecutionContext(FileName, docContext));
        }
    }
}
