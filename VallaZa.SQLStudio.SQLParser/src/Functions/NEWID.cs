/*
 * Returns a newly generated Guid, as a Guid when no type or Guid is requested and as its text form
 * when String is requested.
 */
using System;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class NEWID : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            throw new InfoException("NEWID does not take any arguments");
        }
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (!RequestedType.HasValue || RequestedType.Value == VariableType.Guid)
            {
                // Each evaluation makes a different value.
                return await Task.FromResult(Guid.NewGuid());
            }
            else if (RequestedType.Value == VariableType.String)
            {
                return await Task.FromResult(Guid.NewGuid().ToString());
            }
            // Requesting any type other than Guid or String throws instead of converting.
            throw new InfoException("NEWID returns the wrong type");
        }
    }
}
