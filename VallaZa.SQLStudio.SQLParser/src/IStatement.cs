/*
 * An executable statement that runs asynchronously against a statement context.
 */
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.SQLParser
{
    public interface IStatement
    {
        Task Execute(IStatementContext context);
    }
}
