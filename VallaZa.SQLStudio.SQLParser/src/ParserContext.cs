/*
 * Carries the token stack an expression is built from. It also collects the columns that
 * expressions register while parsing, so the caller learns which fields the query needs.
 */
using System.Collections.Generic;
using VallaZa.SQLStudio.SQLParser.Abstractions;

namespace VallaZa.SQLStudio.SQLParser
{
    public class ParserContext
    {
        public List<string> Stack { get; set; }
        public List<QueryColumn> RequiredAttributes { get; set; }

        public ParserContext(List<string> Stack)
        {
            RequiredAttributes = new List<QueryColumn>();
            this.Stack = Stack;
        }

        public static ParserContext New(List<string> Stack)
        {
            return new ParserContext(Stack);
        }
    }
}
