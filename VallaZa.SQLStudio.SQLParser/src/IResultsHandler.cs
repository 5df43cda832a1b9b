/*
 * Receives a DataTable of results together with the statement context that produced it.
 */
using System.Data;

namespace VallaZa.SQLStudio.SQLParser
{
    public interface IResultsHandler
    {
        void ProcessResults(IStatementContext context, DataTable dt);

    }
}
