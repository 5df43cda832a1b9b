using System.Threading;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// One execution of a document: the SQL to run and where its results and messages go.
    /// </summary>
    public interface IDocumentExecutionContext
    {
        string SQL { get; }
        bool IsDebug { get; }
        CancellationToken CancellationToken { get; }

        /// <summary>
        /// Number of results added so far.
        /// </summary>
        int NumberofResults { get; }

        void InfoMessage(string message);

        /// <summary>
        /// Adds a result after all others.
        /// </summary>
        void AddResult(IExecuteResult result);

        /// <summary>
        /// Adds a result before the last one, so the messages stay last.
        /// </summary>
        void AddBeforeLast(IExecuteResult result);
    }
}
