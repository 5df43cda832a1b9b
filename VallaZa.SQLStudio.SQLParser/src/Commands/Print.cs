/*
 * Handles PRINT by keeping the tokens after the keyword, then at execution parsing and evaluating
 * them as one string expression and sending the result to the document's info messages.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;


namespace VallaZa.SQLStudio.SQLParser.Commands
{
    public class Print : IStatement
    {
        private string[] tokens;
        public Print(List<string> tokens)
        {
            tokens.RemoveAt(0);
            // Stored as an array so each Execute call parses a fresh copy and the saved tokens are
            // never consumed.
            this.tokens = tokens.ToArray();
        }
        public async Task Execute(IStatementContext context)
        {
            await Task.FromResult(true);
            List<string> stack = tokens.ToList();
            ExpressionParser parser = new ExpressionParser(null);
            var expression = parser.Parse(stack);

            var result = await expression.Evaluate(context, VariableType.String);
            if (result != null)
            {
                context.DocumentContext.InfoMessage(result.ToString());
            }
            else { context.DocumentContext.InfoMessage(""); }
            // Leftover tokens throw only after the message has already been written.
            if (stack.Count > 0)
            {
                throw new InfoException("Invalid [Print] Syntax near: " + stack[0]);
            }
        }
    }
}
