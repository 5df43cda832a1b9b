/*
 * Reads "TOP n" into TOP, which stays null when no TOP keyword leads the stack. A missing or
 * non-integer value throws.
 */
using System.Collections.Generic;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Commands.Clauses
{
    public class TopClauseParser : IParser
    {
        public int? TOP { get; set; } = null;

        void IParser.Parse(List<string> stack)
        {
            if (stack.Count > 0 && stack[0].Is("TOP"))
            {
                stack.RemoveAt(0);
                if (stack.Count == 0)
                {
                    throw new InfoException("TOP requires a number");
                }
                int result;
                // int.TryParse accepts a leading sign, so "-5" is stored as -5. No range is
                // enforced here.
                if (int.TryParse(stack[0], out result))
                {
                    this.TOP = result;
                   
                }
                else
                {
                    throw new InfoException("TOP only accepts integers");
                }

                stack.RemoveAt(0);
            }
        }
    }
}
