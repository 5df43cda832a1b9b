/*
 * Returns its first argument's value unless that value is null, in which case it returns the
 * second; both are asked for the caller's requested type.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class ISNULL : IExpression
    {
        private List<IExpression> args = new List<IExpression>();
        public void AddArgument(IExpression arg)
        {
            args.Add(arg);
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (args.Count != 2)
            {
                // The count is checked at evaluation, not while arguments are added.
                throw new InfoException("ISNULL requires 2 arguments");
            }
            var arg1 = await args[0].Evaluate(context, RequestedType);
            // The second argument is evaluated only when the first yields null.
            if (arg1 != null) { return arg1; }
            return await args[1].Evaluate(context, RequestedType);
        }
    }
}
