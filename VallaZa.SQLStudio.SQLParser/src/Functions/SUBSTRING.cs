/*
 * Implements a one-based SUBSTRING(text, start, length): all three arguments are evaluated first,
 * any null gives null, and a start past the end gives an empty string while a length running past
 * the end is cut short.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class SUBSTRING : IExpression
    {
        private List<IExpression> args = new List<IExpression>();
        public void AddArgument(IExpression arg)
        {
            args.Add(arg);
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (args.Count != 3)
            {
                throw new InfoException("Wrong Number of arguments for SUBSTRING");
            }

            object eval1 = await args[0].Evaluate(context, VariableType.String);

            object eval2 = await args[1].Evaluate(context, VariableType.Int);
            // Int results are normalised through ImplicitConverter before the int checks below.
            eval2 = ImplicitConverter.Convert(VariableType.Int, eval2);

            object eval3 = await args[2].Evaluate(context, VariableType.Int);
            eval3 = ImplicitConverter.Convert(VariableType.Int, eval3);
            // All three arguments are evaluated before this check, so a null text still evaluates
            // start and length.
            if (eval1 == null || eval2 == null || eval3 == null)
            {
                return null;
            }

            if (!(eval1 is string))
            {
                throw new InfoException("SUBSTRING runs on a string");
            }
            if (!(eval2 is int))
            {
                throw new InfoException("SUBSTRING Start must be an int");
            }
            if (!(eval3 is int))
            {
                throw new InfoException("SUBSTRING Length must be an int");
            }
            var rtn = eval1.ToString();
            // Converts the one-based start to an index: start 1 is index 0.
            int start = (int)eval2 - 1;
            int length = (int)eval3;
            // A start beyond the text gives "", e.g. "abc" with start 5 gives index 4 > 3.
            if (start > rtn.Length)
            {
                return "";
            }
            // Clamps the length to the end: "hello", start 2, length 10 gives index 1 and 11 > 5,
            // so "ello".
            if (rtn.Length < start + length)
            {
                return rtn.Substring(start);
            }
            // Within range: "hello", start 2, length 3 gives "ell".
            return rtn.Substring(start, length);
        }
    }
}
