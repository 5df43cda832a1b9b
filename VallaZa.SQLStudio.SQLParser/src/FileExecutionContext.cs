using System.Threading;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser
{
    /// <summary>
    /// Runs an execution with its result grids written to a file by FileResultsHandler instead of
    /// being shown; messages and other results go on to the document.
    /// </summary>
    public class FileExecutionContext : IDocumentExecutionContext
    {
        private readonly IDocumentExecutionContext docContext;
        private readonly FileResultsHandler handler;

        public FileExecutionContext(string FileName, IDocumentExecutionContext docContext)
        {
            this.docContext = docContext;
            this.handler = new FileResultsHandler(FileName);
        }

        public string SQL => docContext.SQL;
        public bool IsDebug => docContext.IsDebug;
        public CancellationToken CancellationToken => docContext.CancellationToken;
        public int NumberofResults => docContext.NumberofResults;
        public void InfoMessage(string message) => docContext.InfoMessage(message);
        public void AddResult(IExecuteResult result) => docContext.AddResult(result);

        public void AddBeforeLast(IExecuteResult result)
        {
            if (result is ResultsGrid grid)
                handler.ProcessResults(null, grid.Results);
            else
                docContext.AddBeforeLast(result);
        }
    }
}
