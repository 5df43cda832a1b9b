/*
 * Implements FORMAT, which renders a value through a .NET format string, and GETUTCDATE, which
 * returns the current UTC time in the shape the caller requests.
 */
using System;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Functions
{
    public class FORMAT : IExpression
    {

        /// <summary>
        /// The value comes first and the format string second; a third argument throws.
        /// </summary>
        public void AddArgument(IExpression arg)
        {
            if (this.value == null)
            {
                this.value = arg;
                return;
            }
            if (this.formatExpression == null)
            {
                this.formatExpression = arg;
                return;
            }
            throw new InfoException("Wrong number of arguments for FORMAT");
        }

        private IExpression value;
        private IExpression formatExpression;

        public async Task< object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            if (this.value != null && this.formatExpression != null)
            {
                // The value is evaluated with no requested type. A null value returns null before
                // the format expression is even evaluated.
                var v = await this.value.Evaluate(context);

                if (v != null)
                {
                    var ft = await this.formatExpression.Evaluate(context, VariableType.String);

                    if (ft != null)
                    {
                        // The inner call builds a composite format item; for example, the format
                        // "yyyy-MM-dd" becomes "{0:yyyy-MM-dd}". The outer call then applies that
                        // item to the value using the current culture.
                        return string.Format(string.Format("{{0:{0}}}", ft.ToString()), v);
                    }
                }
            }



            return null;


        }
    }

    public class GETUTCDATE : IExpression
    {
        /// <summary>
        /// Throws on every call, since the function takes no arguments.
        /// </summary>
        public void AddArgument(IExpression arg)
        {
            throw new InfoException("GETUTCDATE does not take any arguments");
        }




        public async Task<object> Evaluate(IStatementContext context, VariableType? RequestedType)
        {
            // With no requested type, or with Date, the DateTime itself is returned. String gives
            // its text in the current culture's default format, and any other requested type
            // yields null.
            if (!RequestedType.HasValue || RequestedType.Value == VariableType.Date)
                return await Task.FromResult( DateTime.UtcNow);
            else
            if (RequestedType.Value == VariableType.String)
                return await Task.FromResult(DateTime.UtcNow.ToString());
            else
                return null;
        }
    }
}
