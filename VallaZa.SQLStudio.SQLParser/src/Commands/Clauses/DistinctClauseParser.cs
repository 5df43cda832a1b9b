/*
 * Removes a leading DISTINCT token from the shared token list and sets Distinct; any other first
 * token leaves both the list and the flag unchanged.
 */
using System.Collections.Generic;

namespace VallaZa.SQLStudio.SQLParser.Commands.Clauses
{
    public class DistinctClauseParser : IParser
    {
        public bool Distinct { get; set; }
        public void Parse(List<string> stack)
        {
            if (stack.Count > 0 && stack[0].Is("DISTINCT"))
            {
                stack.RemoveAt(0);
                Distinct = true;
            }
        }
    }
}
