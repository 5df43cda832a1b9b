/*
 * Parses a SQL-style UPDATE against an S3 bucket from a table name, a SET clause that knows a FILE
 * function, and a WHERE clause. Execute looks up the parsed table, SET and WHERE parsers and the
 * FILE assignment, then returns a completed task without calling S3.
 */
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion.Commands
{
    public class Update : SQLParser.IStatement
    {
        protected readonly VallaZa.SQLStudio.SQLParser.ParseEngine engine;

        public Update(List<string> tokens)
        {
            tokens.RemoveAt(0); //Remove UPDATE
            engine = new SQLParser.ParseEngine();
            // One entity-name parser that accepts either no keyword or FROM is added both before
            // and after SET, so a name parsed at either point ends up in the single object that
            // Execute retrieves.
            SQLParser.Commands.Clauses.EntityNameClauseParser entityNameClauseParser = new SQLParser.Commands.Clauses.EntityNameClauseParser(new string[] { null, "FROM" }, SQLParser.JoinTypes.None);
            engine.AddStep(entityNameClauseParser);
            engine.AddStep(new SQLParser.Commands.Clauses.SetClauseParser(new[] { new SQLParser.ExpressionFunction<Functions.File>("FILE",2) }));
            engine.AddStep(entityNameClauseParser);
            engine.AddStep(new SQLParser.Commands.Clauses.WhereClauseParser());
            engine.Parse(tokens);
        }

        public Task Execute(SQLParser.IStatementContext context)
        {
            SQLParser.SourceTable source = engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source;
            SQLParser.Commands.Clauses.SetClauseParser set = engine.Parser<SQLParser.Commands.Clauses.SetClauseParser>();
            SQLParser.Commands.Clauses.WhereClauseParser where = engine.Parser<SQLParser.Commands.Clauses.WhereClauseParser>();
            SQLParser.AttributeAssignmentToken file = set.Tokens.FirstOrDefault(s => s.Attribute.Is("file"));
            return Task.CompletedTask;
        }
    }
}
