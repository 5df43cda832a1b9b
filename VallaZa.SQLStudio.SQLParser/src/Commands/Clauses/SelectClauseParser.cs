/*
 * Parses a SELECT list of comma-separated items. Each item can start with "@var =", then an
 * expression read by ExpressionParser through a ParserContext created over the same stack, then an
 * optional [AS] alias. Parsing stops at the first item not followed by a comma, leaving FROM and
 * later clauses on the stack.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;
using VallaZa.SQLStudio.SQLParser.Tokens;
using Connection = VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Commands.Clauses
{
    public class SelectClauseParser : IParser
    {
        public ParserContext ParserContext { get; set; }
        public List<SelectToken> SelectTokens { get; set; }

        

        /// <summary>
        /// Extra named functions handed to the expression parser. This may be null.
        /// </summary>
        private IExpressionInitialization[] additionalFunctions;

        public SelectClauseParser(IExpressionInitialization[] additionalFunctions = null)
        {
            this.SelectTokens = new List<SelectToken>();
            this.additionalFunctions = additionalFunctions; 
        }

        void IParser.Parse(List<string> stack)
        {
            if(stack.Count > 0)
            {
                // A fresh context and parser are created on each Parse call, and all items share
                // them.
                this.ParserContext = new ParserContext(stack);
                ExpressionParser parser = new ExpressionParser(this.additionalFunctions);
                do
                {
                    // Drops the comma that ended the previous item. On the first item this only
                    // fires if the list starts with a comma.
                    if (stack[0] == ",")
                    {
                        stack.RemoveAt(0);
                    }

                    SelectToken token = new SelectToken();
                    // "@name = expr" assigns the item to a variable. It needs at least two tokens
                    // to test.
                    if (stack.Count > 1 && stack[0].StartsWith("@") && stack[1] == "=")
                    {
                        token.Variable = stack[0];                     
                        stack.RemoveAt(0);
                        stack.RemoveAt(0);
                    }

                    if (stack.Count == 0)
                    {
                        throw new Connection.InfoException("Syntax Error in select clause");
                    }
                    // FROM here means an empty item, as in "SELECT FROM" or a trailing comma
                    // before FROM.
                    if (stack[0].Is("FROM"))
                    {
                        throw new Connection.InfoException("Invalid syntax near FROM");
                    }

                    token.Expression = parser.Parse(this.ParserContext);
                   

                   
                    if (stack.Count > 0 && stack[0].Is("AS"))
                    {
                        stack.RemoveAt(0);
                    }
                    // After an optional AS, any token other than a comma or FROM becomes the
                    // alias. So "SELECT x y" aliases x as y.
                    if (stack.Count > 0 && stack[0] != ",")
                    {
                        if (!stack[0].Is("from"))
                        {
                            token.Alias = stack[0];
                            stack.RemoveAt(0);
                        }
                    }
                    this.SelectTokens.Add(token);


                } while (stack.Count != 0 && stack[0] == ",");
            }


           
        }
    }

}
