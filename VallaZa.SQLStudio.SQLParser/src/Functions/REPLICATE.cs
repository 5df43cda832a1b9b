/*
 * Accepts any arguments and discards them; evaluation always throws InfoException saying the
 * function is not supported.
 */
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class REPLICATE : IExpression
    {
        /// <summary>
        /// Arguments are silently ignored rather than stored.
        /// </summary>
        public void AddArgument(IExpression arg)
        {
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            await Task.FromResult(true);
            throw new InfoException(this.GetType().Name + " is not yet supported");
        }
    }
}
