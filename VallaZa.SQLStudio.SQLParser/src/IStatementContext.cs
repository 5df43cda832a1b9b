/*
 * State passed to executing statements: results handler, document context, variable cache and the
 * current record. CreateChildContext supplies a context for nested execution.
 */
using Connection = VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser
{
    public interface IStatementContext
    {
        IResultsHandler ResultsHandler { get; set; }
        Connection.IDocumentExecutionContext DocumentContext { get; set; }
        ExecutionVariableCache Variables { get; set; }
        IStatementContext CreateChildContext();

        IRecord ContextOf { get; set; }

    }
}
