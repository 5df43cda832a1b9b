using System.Collections.Generic;
using System.Data;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser
{
    /// <summary>
    /// Execution state passed to each statement: results, variables, the current record and the
    /// results handler.
    /// </summary>
    public class StatementContext : IStatementContext
    {
        public IDocumentExecutionContext DocumentContext { get; set; }

        public IResultsHandler ResultsHandler { get; set; }

        public List<DataTable> Results { get; set; }

        public ExecutionVariableCache Variables { get; set; }

        public IRecord ContextOf { get; set; }

        public string RootEntityname { get; set; }

        /// <summary>
        /// Sets only the results handler. The other constructors fill in the remaining state.
        /// </summary>
        public StatementContext()
        {
            this.ResultsHandler = new GridResultsHandler();
        }

        public StatementContext(IDocumentExecutionContext DocumentContext) : this()
        {
            this.DocumentContext = DocumentContext;
            this.Results = new List<DataTable>();
            this.Variables = new ExecutionVariableCache();
        }

        /// <summary>
        /// Child scope: results, the current record, the root entity name, the document context and
        /// the handler are shared with the parent, so tables added inside a block are visible
        /// outside it. Variables get a new cache built over the parent's cache.
        /// </summary>
        public StatementContext(StatementContext HigherContext)
        {
            Results = HigherContext.Results;
            ContextOf = HigherContext.ContextOf;
            RootEntityname = HigherContext.RootEntityname;
            DocumentContext = HigherContext.DocumentContext;
            ResultsHandler = HigherContext.ResultsHandler;
            Variables = new ExecutionVariableCache(HigherContext.Variables);
        }

        public IStatementContext CreateChildContext()
        {
            return new StatementContext(this);
        }
    }
}
