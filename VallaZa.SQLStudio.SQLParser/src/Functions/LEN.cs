/*
 * Returns the character length of its single argument, evaluated as a string, with trailing spaces
 * ignored.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class LEN : IExpression
    {
        private List<IExpression> args = new List<IExpression>();
        public void AddArgument(IExpression arg)
        {
            args.Add(arg);
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            // The argument count is checked only when evaluated, so a wrong count surfaces at run
            // time.
            if (args.Count != 1)
            {
                throw new InfoException("Wrong Number of arguments for LEN");
            }

            // Requesting String lets numbers be measured by their text, e.g. 123 gives 3.
            var doEval = await args[0].Evaluate(context, VariableType.String);
            // Trailing spaces are not counted, so "ab " gives 2; a null argument gives null.
            return doEval?.ToString().TrimEnd(' ').Length;
        }
    }
}
