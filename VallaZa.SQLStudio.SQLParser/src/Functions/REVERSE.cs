/*
 * Reverses its single argument's characters, returning null for a null argument and throwing when
 * the value isn't a string or when a type other than String is requested.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class REVERSE : IExpression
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
                throw new InfoException("Wrong Number of arguments for REVERSE");
            }
            // A caller that requests no type is allowed; only a non-string request is rejected.
            if (RequestedType.HasValue && RequestedType.Value != VariableType.String)
            {
                throw new InfoException("REVERSE returns a string");
            }
            var doEval = await args[0].Evaluate(context, VariableType.String);
            if (doEval == null) { return null; }
            // Even though String was requested, the value is checked, so a child that returns
            // another type throws.
            if (doEval is string)
            {
                // Reverses character by character, so "abc" gives "cba".
                return new string(doEval.ToString().Reverse().ToArray());
            }
            throw new InfoException("REVERSE can only be run on a string");
        }
    }
}
