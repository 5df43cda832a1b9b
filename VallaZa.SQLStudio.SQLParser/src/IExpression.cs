/*
 * Contract for an expression node that gathers argument expressions and evaluates asynchronously,
 * optionally toward a requested VariableType.
 */
using System.Threading.Tasks;
using Connection = VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser
{
    public interface IExpression
    {

        Task<object> Evaluate(IStatementContext context, VariableType? RequestedType = null);

        void AddArgument(IExpression arg);
    }
}
