/*
 * Consumes "ORDER BY" followed by comma-separated column tokens, each with an optional ASC or
 * DESC, and appends one OrderByToken per column. If ORDER is not at the front, the stack is left
 * alone.
 */
using System.Collections.Generic;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.SQLParser.Tokens;

namespace VallaZa.SQLStudio.SQLParser.Commands.Clauses
{
    public class OrderByClauseParser : IParser
    {
        /// <summary>
        /// Tokens accumulate across Parse calls and are never cleared here.
        /// </summary>
        public List<OrderByToken> orderTokens = new List<OrderByToken>();
        public void Parse(List<string> stack)
        {
            if (stack.Count > 0 && stack[0].Is("ORDER"))
            {
                stack.RemoveAt(0);
                if (stack.Count == 0 || !stack[0].Is("BY"))
                    throw new InfoException("ORDER BY Syntax error");
                // On the first pass, the RemoveAt drops BY. On later passes it drops the
                // separating comma.
                do
                {
                    stack.RemoveAt(0);
                    if (stack.Count == 0)
                        throw new InfoException("ORDER BY Syntax error");

                    OrderByToken token = new OrderByToken();
                    // Each column is exactly one token.
                    token.Columns = stack[0];

                    stack.RemoveAt(0);
                    if (stack.Count > 0)
                    {
                        // Direction words are matched in any case; anything else is left for the
                        // caller.
                        if (stack[0].Is("asc")) { stack.RemoveAt(0); }
                        else if (stack[0].Is("desc"))
                        {
                            stack.RemoveAt(0);
                            token.Desc = true;
                        }


                    }
                    this.orderTokens.Add(token);

                } while (stack.Count != 0 && stack[0] == ",");
            }
        }
    }

}
