/*
 * Holds a sequence of statements added through ICompositeStatement.Add and runs them in order. It
 * stops before the next statement once the document's cancellation token is signalled.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.SQLParser.Scopes
{
    public class SimpleStatementGroup : IStatement, ICompositeStatement
    {
        private ICompositeStatement _Parent;
        public List<IStatement> Statements { get; set; }

        public bool ContainsItems
        {
            get
            {
                return this.Statements.Count > 0;
            }
        }

        public SimpleStatementGroup()
        {
            Statements = new List<IStatement>();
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
            // One child context serves every statement in the group, so later statements see what
            // earlier ones set in it. Its variable cache is built over the parent's.
            IStatementContext childContext = context.CreateChildContext();
            foreach (IStatement statement in this.Statements)
            {
                if (context.DocumentContext.CancellationToken.IsCancellationRequested) break;
                await statement.Execute(childContext);
            }
        }
    }
}
