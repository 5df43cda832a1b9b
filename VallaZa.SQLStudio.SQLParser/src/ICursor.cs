/*
 * Contract for running one cursor row asynchronously against a statement context, returning a
 * boolean.
 */
using System.Data.SqlClient;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.SQLParser
{
    public interface ICursor
    {
        Task<bool> ExecuteCursorRow(IStatementContext context);
    }
}
