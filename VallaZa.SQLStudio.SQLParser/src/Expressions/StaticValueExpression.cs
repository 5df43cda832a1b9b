/*
 * An expression that returns its fixed Value, ignoring the context and the requested type; it
 * takes no arguments, so AddArgument throws.
 */
using System;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.SQLParser.Expressions
{
    public class StaticValueExpression : IExpression
    {
        public object Value { get; set; }

        public void AddArgument(IExpression arg)
        {
            throw new NotSupportedException();
        }

        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            return await Task.FromResult(this.Value);
        }
    }
}
