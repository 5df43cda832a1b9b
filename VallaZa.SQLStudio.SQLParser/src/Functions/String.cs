/*
 * Implements SQL string functions as expression nodes. Each node collects its argument expressions
 * through AddArgument in the order the parser supplies them, and Evaluate checks the argument
 * count only when it runs. LEFT and LOWER then evaluate their arguments, asking for String and Int
 * results; REPLACE throws whenever it is evaluated.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class LEFT : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            this.args.Add(arg);
        }
        /// <summary>
        /// Arguments keep the order they were added, so LEFT reads the first as the string and the
        /// second as the length: LEFT('abc', 5) caps 5 to Min(5, 3) = 3 and returns 'abc'.
        /// </summary>
        List<IExpression> args = new List<IExpression>();
        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.args.Count != 2)
                throw new InfoException("Wrong Number of arguments for LEFT");

            // The string is evaluated before its length; a null string gives null.
            var arg1 = await this.args[0].Evaluate(context,VariableType.String);
            if (arg1 == null) { return null; }

            string left = arg1.ToString();

            // The converted value is cast to int?, so a null length stays null and is rejected
            // below instead of being read as zero.
            int? len = (int?)ImplicitConverter.Convert(VariableType.Int, await this.args[1].Evaluate(context, VariableType.Int));
            if (!len.HasValue)
                throw new InfoException("Needs a length");


            // A length longer than the string is capped at the string's length, but a negative
            // length makes Substring throw.
            return left.Substring(0, System.Math.Min(len.Value, left.Length));

        }
    }

    public class LOWER : IExpression
    {
        public void AddArgument(IExpression arg)
        {
            this.args.Add(arg);
        }
        List<IExpression> args = new List<IExpression>();
        public async Task< object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.args.Count != 1)
                throw new InfoException("Wrong Number of arguments for LOWER");

            // ToLower uses the current culture; a null argument gives null.
            return ( await this.args[0].Evaluate(context, VariableType.String))?.ToString().ToLower();
        }
    }

    public class REPLACE : IExpression
    {
        /// <summary>
        /// Arguments are dropped, so any count is accepted while parsing.
        /// </summary>
        public void AddArgument(IExpression arg)
        {
        }

       

        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            await Task.FromResult (true);
            throw new InfoException(GetType().Name + " is not yet supported");
        }
    }
}
