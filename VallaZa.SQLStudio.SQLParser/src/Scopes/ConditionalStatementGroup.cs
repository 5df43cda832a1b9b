/*
 * Models a conditional block. The constructor parses the condition from the tokens after the
 * leading keyword. Statements go to TRUE while AcceptingTrue is set and to FALSE after it is
 * cleared. Execute evaluates the condition once and runs only the chosen branch.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Scopes
{
    public class ConditionalStatementGroup : IStatement, ICompositeStatement
    {
        private ICompositeStatement _Parent;
        private IExpression expression;

        public List<string> Test { get; set; }

        public List<IStatement> TRUE { get; set; }

        public List<IStatement> FALSE { get; set; }

        public bool ContainsItems
        {
            get
            {
                if (AcceptingTrue)
                    return this.TRUE.Count > 0;

                // While FALSE is being filled, the group counts as non-empty only when both
                // branches hold at least one statement.
                return this.TRUE.Count > 0 && this.FALSE.Count > 0;
            }
        }

        public bool AcceptingTrue { get; set; }

        public ICompositeStatement Parent
        {
            get
            {
                return _Parent;
            }
            set
            {
                _Parent = value;
            }
        }

        public ConditionalStatementGroup(List<string> tokens)
        {
            // The first token is dropped, and the whole rest must form one expression; any
            // leftover token gives a syntax error that names it.
            tokens.RemoveAt(0);
            TRUE = new List<IStatement>();
            FALSE = new List<IStatement>();
            AcceptingTrue = true;

            ExpressionParser expr = new ExpressionParser(null);

            this.expression = expr.Parse(tokens);
            if (tokens.Count > 0)
            {
                throw new InfoException("Syntax Error near:" + tokens[0]);
            }
        }

        public async Task Execute(IStatementContext context)
        {
            IStatementContext childContext = context.CreateChildContext();

            // The condition is evaluated in the outer context, while either branch runs in the
            // child context created just before.
            object result = await expression.Evaluate(context, VariableType.Bool);
            if (result != null && !(result is bool))
                throw new InfoException("An expression of non-boolean type specified");

            // A null result counts as false and runs the FALSE branch; any other non-bool result
            // has already thrown.
            bool isTrue = result != null && (bool)result;
            if (isTrue)
            {
                foreach (IStatement s in TRUE)
                {
                    // Cancellation is checked before each statement; a statement that is already
                    // running is awaited to its end.
                    if (context.DocumentContext.CancellationToken.IsCancellationRequested) break;
                    await s.Execute(childContext);
                }
            }
            else if (!isTrue)
            {
                foreach (IStatement s in FALSE)
                {
                    if (context.DocumentContext.CancellationToken.IsCancellationRequested) break;
                    await s.Execute(childContext);
                }
            }
        }

        void ICompositeStatement.Add(IStatement item)
        {
            if (AcceptingTrue) TRUE.Add(item);
            else FALSE.Add(item);
        }
    }
}
