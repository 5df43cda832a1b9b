/*
 * Parses "SET attr = expr, attr = expr ..." into AttributeAssignmentToken entries. Each value is
 * read by ExpressionParser through a ParserContext created over the stack. A context is created
 * even when the stack does not start with SET, in which case nothing is consumed.
 */
using System.Collections.Generic;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.SQLParser.Tokens;

namespace VallaZa.SQLStudio.SQLParser.Commands.Clauses
{
    public class SetClauseParser : IParser
    {
        /// <summary>
        /// Assignments accumulate across Parse calls.
        /// </summary>
        public List<AttributeAssignmentToken> Tokens = new List<AttributeAssignmentToken>();

        private IExpressionInitialization[] additionalFunctions;

        public ParserContext ParserContext { get; set; }

        public SetClauseParser(IExpressionInitialization[] additionalFunctions = null)
        {
            this.additionalFunctions = additionalFunctions;            
        }

        public void Parse(List<string> stack)
        {
            if (stack.Count > 0)
            {
                this.ParserContext = new ParserContext(stack);
                ExpressionParser parser = new ExpressionParser(this.additionalFunctions);
                if (stack[0].Is("SET"))
                {
                    // The first RemoveAt drops SET, and later ones drop the separating comma.
                    do
                    {
                        stack.RemoveAt(0);
                        string attributeName = stack[0];
                        stack.RemoveAt(0);//remove attribute name
                        if (stack.Count == 0 || stack[0] != "=")
                        {
                            throw new InfoException("Invalid Syntax in SET clause");
                        }
                        stack.RemoveAt(0);//remove = sign
                        if (stack.Count == 0)
                        {
                            throw new InfoException("Invalid Syntax in SET clause");
                        }
                        // The expression parser decides how many tokens the value uses, and the
                        // loop then continues only on a comma.
                        var expression = parser.Parse(this.ParserContext);

                        this.Tokens.Add(new AttributeAssignmentToken() { Attribute = attributeName, Value = expression });
                    } while (stack.Count != 0 && stack[0] == ",");
                }
            }
            
        }
    }
}
