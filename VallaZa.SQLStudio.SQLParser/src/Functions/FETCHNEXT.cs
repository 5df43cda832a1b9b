/*
 * Advances a cursor variable and returns the outcome of its ExecuteCursorRow. The single argument
 * must be a static expression whose value names a declared variable holding an ICursor; in any
 * other case the call returns false.
 */
using System;

using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class FETCHNEXT : IExpression
    {
        private IExpression cursor;
        public void AddArgument(IExpression arg)
        {
            // A second argument throws, so the cursor reference is set once.
            if (cursor != null)
            {
                throw new InfoException("FETCHNEXT only accepts one argument");
            }
            cursor = arg;
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            // The argument's Value is used as a variable name, not evaluated, so only a literal
            // name can refer to a cursor.
            if (cursor is Expressions.StaticExpression)
            {
                Expressions.StaticExpression nameExpression = cursor as Expressions.StaticExpression;
                if (context.Variables.Contains(nameExpression.Value))
                {
                    ExecutionVariable variable = context.Variables[nameExpression.Value];
                    if (variable.Type == VariableType.CURSOR && variable.Value is ICursor)
                    {
                        return await (variable.Value as ICursor).ExecuteCursorRow(context);
                    }
                }
            }
            // An undeclared name, a non-cursor variable or a non-static argument all end here with
            // false.
            return false;
        }
    }
}
