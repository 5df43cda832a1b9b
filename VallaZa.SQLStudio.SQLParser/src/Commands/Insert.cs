/*
 * Parses an INSERT statement into a ParseEngine holding an INTO target with no joins and a
 * SET-style column assignment clause, leaving execution to subclasses.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.SQLParser.Commands.Clauses;

namespace VallaZa.SQLStudio.SQLParser.Commands
{
    public abstract class Insert : IStatement
    {
        protected readonly ParseEngine engine;
        public Insert(List<string> tokens)
        {
            // Drops the INSERT keyword before the clause steps run.
            tokens.RemoveAt(0);
            engine = new ParseEngine();
            engine.AddStep(new EntityNameClauseParser("INTO",JoinTypes.None));
            engine.AddStep(new SetClauseParser(null));
            engine.Parse(tokens);
        }

        public abstract Task Execute(IStatementContext context);
    }
}
