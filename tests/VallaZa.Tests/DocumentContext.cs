using System.Collections.Generic;
using System.Threading;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.Tests
{
    /// <summary>
    /// A minimal execution context of the tests' own: the SQL, and the results and messages it gets.
    /// </summary>
    public class DocumentContext : IDocumentExecutionContext
    {
        public DocumentContext(string sql, bool isDebug = false) { SQL = sql; IsDebug = isDebug; }
        public string SQL { get; }
        public bool IsDebug { get; }
        public CancellationTokenSource Cancellation { get; } = new CancellationTokenSource();
        public CancellationToken CancellationToken => Cancellation.Token;
        public List<IExecuteResult> Results { get; } = new List<IExecuteResult>();
        public List<string> Messages { get; } = new List<string>();
        public int NumberofResults => Results.Count;
        public void InfoMessage(string message) => Messages.Add(message);
        public void AddResult(IExecuteResult result) => Results.Add(result);
        public void AddBeforeLast(IExecuteResult result) => Results.Add(result);
    }
}
