/*
 * Parses an UPDATE statement into a ParseEngine of clause steps for subclasses to execute: TOP,
 * the target name, the SET assignments, an optional FROM, WHERE and ORDER BY.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.SQLParser.Commands.Clauses;

namespace VallaZa.SQLStudio.SQLParser.Commands
{
    public abstract class Update : IStatement
    {
        protected readonly ParseEngine engine;

        public Update(List<string> tokens)
        {
            tokens.RemoveAt(0);
            engine = new ParseEngine();
            // The keyword list starts with null, so the target may appear with no keyword right
            // after UPDATE; the same parser is added twice, before and after SET, so both
            // positions feed one shared instance.
            EntityNameClauseParser entityNameParser = new EntityNameClauseParser(new string[] { null, "FROM" },

                JoinTypes.INNER | JoinTypes.LEFT);
            engine.AddStep(new TopClauseParser());
            engine.AddStep(entityNameParser);
            engine.AddStep(new SetClauseParser(null));
            engine.AddStep(entityNameParser);
            engine.AddStep(new WhereClauseParser());
            engine.AddStep(new OrderByClauseParser());
            engine.Parse(tokens);
        }

        public abstract Task Execute(IStatementContext context);
    }
}
