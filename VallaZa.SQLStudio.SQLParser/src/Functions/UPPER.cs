using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    /// <summary>
    /// Upper-cases its single argument.
    /// </summary>
    public class UPPER : IExpression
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
                throw new InfoException("Wrong Number of arguments for UPPER");
            }

            var doEval = await args[0].Evaluate(context, VariableType.String);
            // ToUpper without a culture argument uses the current culture's casing rules; a null
            // argument gives null.
            return doEval?.ToString().ToUpper();
        }
    }
}
