/*
 * Returns the current local time, as a DateTime when no type or Date is requested and as text when
 * String is requested.
 */
using System;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class GETDATE : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            throw new InfoException("GETDATE does not take any arguments");
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            await Task.FromResult(true);
            // Each evaluation reads the clock again, so two calls in one statement can differ.
            if (!RequestedType.HasValue || RequestedType.Value == VariableType.Date)
            {
                return DateTime.Now;
            }
            else if (RequestedType.Value == VariableType.String)
            {
                return DateTime.Now.ToString();
            }
            // Any other requested type gives null rather than an error.
            return null;
        }
    }
}
