/*
 * Implements a looping block. The constructor parses the loop condition, and statements are
 * appended through ICompositeStatement.Add. Execute re-evaluates the condition before every pass
 * over the body.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;

namespace VallaZa.SQLStudio.SQLParser.Scopes
{
    public class WhileStatementGroup : IStatement, ICompositeStatement
    {
        private IExpression Condition;
        private ICompositeStatement _Parent;

        public List<IStatement> Statements { get; set; }

        public bool ContainsItems
        {
            get
            {
                return this.Statements.Count > 0;
            }
        }

        /// <summary>
        /// The leading token is dropped and the rest must parse fully as the loop condition, or a
        /// syntax error names the first leftover token.
        /// </summary>
        public WhileStatementGroup(List<string> tokens)
        {
            Statements = new List<IStatement>();
            tokens.RemoveAt(0);
            ExpressionParser parser = new ExpressionParser(null);
            this.Condition = parser.Parse(tokens);
            if (tokens.Count > 0)
            {
                throw new InfoException("Syntax Error near:" + tokens[0]);
            }
        }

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

        void ICompositeStatement.Add(IStatement item)
        {
            Statements.Add(item);
        }

        public async Task Execute(IStatementContext context)
        {
            // The condition and the body share one child context created once, so values set in
            // one pass remain for the next pass and for the condition.
            IStatementContext childContext = context.CreateChildContext();

            while (true)
            {
                // Cancellation is checked before each evaluation of the condition, so a signalled
                // token ends the loop without running the body again.
                if (context.DocumentContext.CancellationToken.IsCancellationRequested) break;
                object result = await this.Condition.Evaluate(childContext, VariableType.Bool);
                // A null result is rejected here, since null is not a bool, unlike the conditional
                // group which reads null as false.
                if (!(result is bool)) throw new InfoException("WHILE loop condition must evalulate to a bool");
                //If we exit the cycle
                if (!((bool)result)) break;

                foreach (IStatement statement in this.Statements)
                {
                    // Returns rather than breaks, so cancellation in mid-body leaves the whole
                    // loop.
                    if (context.DocumentContext.CancellationToken.IsCancellationRequested) return;
                    await statement.Execute(childContext);
                }
                // Each pass waits 10 ms, so 100 passes take at least one second in total.
                await Task.Delay(10);
            }
        }
    }
}
