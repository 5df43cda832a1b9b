/*
 * Implements FILE(path), which checks that its single argument names an existing local file and
 * evaluates to true, throwing an InfoException otherwise. Path re-evaluates the same argument with
 * the context saved by the last Evaluate, so it must be called after Evaluate.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion.Functions
{
    public class File : IExpression
    {
        private IStatementContext context;
        private List<IExpression> args = new List<IExpression>();

        public void AddArgument(IExpression arg)
        {
            args.Add(arg);
        }


        public async Task<string> Path()
        {
            return (await args[0].Evaluate(context, VariableType.String)).ToString();
        }

        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            this.context = context;
            if (args.Count != 1)
            {
                throw new InfoException("FILE must take 1 argument");
            }

            foreach (var arg in args)
            {
                object result = await arg.Evaluate(context, VariableType.String);
                if (!System.IO.File.Exists(result.ToString()))
                {
                    throw new InfoException(string.Format("File [{0}] does not exist", result.ToString()));
                }
            }
            return await Task.FromResult(true);
        }

    }
}
