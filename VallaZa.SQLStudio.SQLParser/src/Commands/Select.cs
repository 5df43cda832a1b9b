/*
 * Parses a SELECT statement into a ParseEngine of clause steps for subclasses to execute. The
 * steps are added in the order the clauses appear: DISTINCT, TOP, the column list, FROM with inner
 * or left joins, WHERE and ORDER BY.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.SQLParser.Commands.Clauses;

namespace VallaZa.SQLStudio.SQLParser.Commands
{
    public abstract class Select : IStatement
    {
        protected readonly ParseEngine engine;
        public Select(List<string> tokens)
        {
            // Drops the SELECT keyword so the DISTINCT step looks at the following token.
            tokens.RemoveAt(0);
            engine = new ParseEngine();
            engine.AddStep(new DistinctClauseParser());
            engine.AddStep(new TopClauseParser());
            engine.AddStep(new SelectClauseParser(null));
            engine.AddStep(new EntityNameClauseParser("FROM", JoinTypes.INNER | JoinTypes.LEFT));
            engine.AddStep(new WhereClauseParser());
            engine.AddStep(new OrderByClauseParser());
            engine.Parse(tokens);
        }

        public abstract Task Execute(IStatementContext context);
    }
}
