/*
 * Removes leading and trailing whitespace from its single argument, evaluated as a string, and
 * returns null when the argument is null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class TRIM : IExpression
    {
        private List<IExpression> args = new List<IExpression>();
        public void AddArgument(IExpression arg)
        {
            args.Add(arg);
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (args.Count != 1)
            {
                // The argument count is only checked on evaluation.
                throw new InfoException("Wrong Number of arguments for TRIM");
            }

            // Requesting String lets non-string children supply their text form.
            var doEval = await args[0].Evaluate(context, VariableType.String);
            // Trims both ends, so "  ab " becomes "ab"; a null argument gives null.
            return doEval?.ToString().Trim();
        }
    }
}
