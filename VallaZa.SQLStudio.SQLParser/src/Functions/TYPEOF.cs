/*
 * Returns the runtime .NET type name of its single argument's value, or null when the value is
 * null.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class TYPEOF : IExpression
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
                throw new InfoException("Wrong Number of arguments for TYPEOF");
            }

            // No type is requested, so the child answers in its natural type rather than being
            // converted.
            var eval = await args[0].Evaluate(context, null);
            if (eval != null)
            {
                // The full type name is returned, e.g. an int gives "System.Int32".
                return eval.GetType().ToString();
            }

            return null;
        }
    }
}
