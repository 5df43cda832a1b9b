/*
 * After WHERE, copies every raw token up to ORDER or the end into Tokens, without parsing them.
 */
using System.Collections.Generic;

namespace VallaZa.SQLStudio.SQLParser.Commands.Clauses
{
    public class WhereClauseParser : IParser
    {
        public List<string> Tokens { get; set; } = null;

        public WhereClauseParser()
        {
            this.Tokens = new List<string>();
        }
        public void Parse(List<string> stack)
        {
            if (stack.Count > 0 && stack[0].Is("WHERE"))
            {
                stack.RemoveAt(0);
                // Only ORDER ends the condition, so all other tokens are kept.
                while (stack.Count > 0 && !stack[0].Is("ORDER"))
                {
                    this.Tokens.Add(stack[0]);
                    stack.RemoveAt(0);
                }
            }
        }
    }
}
