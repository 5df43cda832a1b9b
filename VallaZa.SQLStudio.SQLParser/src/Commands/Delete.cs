/*
 * Parses a DELETE statement into a ParseEngine of ordered clause steps (TOP, FROM allowing inner
 * and left joins, WHERE, ORDER BY) that subclasses read when they implement Execute.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

using VallaZa.SQLStudio.SQLParser.Commands.Clauses;

namespace VallaZa.SQLStudio.SQLParser.Commands
{
    public abstract class Delete : IStatement
    {
        protected readonly ParseEngine engine;
        public Delete(List<string> tokens)
        {
            // Drops the DELETE keyword so the first step sees the clause that follows it.
            tokens.RemoveAt(0);
            engine = new ParseEngine();
            engine.AddStep(new TopClauseParser());
            engine.AddStep(new EntityNameClauseParser("FROM", JoinTypes.INNER | JoinTypes.LEFT));
            engine.AddStep(new WhereClauseParser());
            engine.AddStep(new OrderByClauseParser());
            engine.Parse(tokens);
        }

        public abstract Task Execute(IStatementContext context);
    }
}
