/*
 * Handles SET @variable = expression: the constructor keeps the variable name and parses the
 * expression, and Execute evaluates it against the context and stores the result in an existing,
 * non-cursor variable.
 */
using System;
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Commands
{
    public class Set : IStatement
    {
        private string variable;
        private IExpression expression;
        public Set(List<string> tokens)
        {
            tokens.RemoveAt(0);
            // Token layout after removing SET: the name, then one separator token that is
            // discarded whatever it is, then the expression.
            variable = tokens[0];
            tokens.RemoveAt(0);
            tokens.RemoveAt(0);
            ExpressionParser parser = new ExpressionParser(null);
            expression = parser.Parse(tokens);
            // Anything the expression parser did not consume is a syntax error.
            if (tokens.Count > 0)
            {
                throw new InfoException("Syntax Error near:" + tokens[0]);
            }
        }
        public async Task Execute(IStatementContext context)
        {
            // Whether the variable exists is checked only at run time, so a DECLARE must execute
            // before this statement.
            if (!context.Variables.Contains(variable))
            {
                throw new System.NotSupportedException(variable + " must be declared first");
            }
            var declaration = context.Variables[variable];
            if(declaration.Type== VariableType.CURSOR)
            {
                throw new InfoException("CURSOR's can't be SET");
            }
            // The expression is asked for the variable's declared type, so the value arrives
            // already in that type's form.
            var eval = await expression.Evaluate(context, declaration.Type);
            if (eval != null)
            {
                declaration.Value = eval;
            }else
            {
                declaration.Value = null;
            }
            
            await Task.FromResult(true);
        }

    }
}
