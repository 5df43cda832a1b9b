/*
 * Runs scripts through the interpreter from start to finish and checks what comes out: printed
 * messages, result grids, a CSV file or the message of a thrown exception. Each case builds a
 * DocumentContext, wraps it in a StatementContext and hands both to ExecutionManager with an
 * optional remote executor. The Exec executor sends SELECT to Sel, which queries nothing. Instead
 * it writes one row showing how the select, where and order-by parsers read the clauses, so the
 * SELECT tests check parsing rather than data. Exec gives null for any other command type.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;
using VallaZa.SQLStudio.SQLParser.Expressions;
using VallaZa.SQLStudio.SQLParser.Models;
using Xunit;

namespace VallaZa.Tests
{
    public class InterpreterTests
    {
        /// <summary>
        /// The executor may be null. TokenizeEchoesTokens runs this way and expects its SELECT text
        /// among the echoed tokens.
        /// </summary>
        static async Task<DocumentContext> Run(string sql, IRemoteExecutor executor = null)
        {
            var ctx = new DocumentContext(sql);
            await new ExecutionManager().Execute(new StatementContext(ctx), ctx, executor);
            return ctx;
        }

        /// <summary>
        /// DocumentContext.Messages drops the last piece of the split Messages text, so the
        /// comma-joined string holds only printed lines; for example, "1,2,3" means three PRINT
        /// outputs.
        /// </summary>
        static async Task<string> Printed(string sql) => string.Join(",", (await Run(sql, new Exec())).Messages);

        // DECLARE and SET store one typed form; reads convert it as asked.
        [Theory]
        [InlineData("DECLARE @v varchar = 'a''b'; PRINT @v", "a'b")]
        [InlineData("DECLARE @v varchar; SET @v = 'abc'; PRINT @v", "abc")]
        [InlineData("DECLARE @v varchar = 'abc'; SET @v = @v + 'd'; PRINT @v", "abcd")]
        [InlineData("DECLARE @v varchar = 'abc'; IF @v = 'abc' BEGIN PRINT 'T' END ELSE BEGIN PRINT 'F' END", "T")]
        [InlineData("DECLARE @v int = 5; SET @v = @v + 1; PRINT @v", "6")]
        [InlineData("DECLARE @v bigint = 5000000000; PRINT @v + 1", "5000000001")]
        [InlineData("DECLARE @i int = 5; DECLARE @d decimal = 1.5; PRINT @d + @i", "6.5")]
        [InlineData("DECLARE @v decimal; SET @v = SQRT(16); PRINT @v", "4")]
        [InlineData("DECLARE @v datetime = '2020-01-02'; PRINT DAY(DATEADD(day, 1, @v))", "3")]
        [InlineData("DECLARE @v guid = '6f9619ff-8b86-d011-b42d-00c04fc964ff'; DECLARE @w guid; SET @w = @v; PRINT LEN(@w)", "36")]
        [InlineData("DECLARE @v bit = 1; IF @v BEGIN PRINT 'T' END", "T")]
        public async Task VariablesKeepTheirType(string sql, string printed) => Assert.Equal(printed, await Printed(sql));

        [Theory]
        [InlineData("IF 1 = 2 BEGIN PRINT 'a' END ELSE IF 2 = 2 BEGIN PRINT 'b' END ELSE BEGIN PRINT 'c' END", "b")]
        [InlineData("IF NULL = 1 BEGIN PRINT 'a' END ELSE BEGIN PRINT 'b' END", "b")]
        [InlineData("DECLARE @i int = 0; WHILE @i < 3 BEGIN SET @i = @i + 1; PRINT @i END", "1,2,3")]
        [InlineData("IF 1 = 1 BEGIN; PRINT 'a' END; PRINT 'b'", "a,b")]
        [InlineData("PRINT 'a'; -- note\nPRINT 'b' /* c */; PRINT 'd'", "a,b,d")]
        public async Task ControlFlow(string sql, string printed) => Assert.Equal(printed, await Printed(sql));

        [Fact]
        public async Task WaitforPauses()
        {
            // The 55 ms bound is below the 60 asked for, but it still fails if WAITFOR returns at
            // once. A longer wait also passes, so the test proves only a pause of at least that
            // length.
            var sw = Stopwatch.StartNew();
            Assert.Equal("x", await Printed("WAITFOR 60; PRINT 'x'"));
            Assert.True(sw.ElapsedMilliseconds >= 55);
        }

        /// <summary>
        /// Operators group left to right with no precedence: 1 + 2 * 3 is (1 + 2) * 3 = 9, and 10 -
        /// 4 - 3 is 3. A string operand makes + concatenate. LEN ignores trailing spaces: 2 + 2 =
        /// 4. ROUND rounds half away from zero: 3 + 130 + 1200 = 1333. DATEADD from Jan 31 lands in
        /// month 2, so 2 + 2020 + 1 = 2023. Functions given NULL return NULL, which lets ISNULL
        /// supply 'a' to 'd'.
        /// </summary>
        [Theory]
        [InlineData("10 - 4 - 3", "3")]
        [InlineData("100 / 10 / 5", "2")]
        [InlineData("1 + 2 * 3", "9")]
        [InlineData("TYPEOF(1 = 1 + 1)", "System.Boolean")]
        [InlineData("TYPEOF(true)", "System.Boolean")]
        [InlineData("UPPER('ab') + LOWER('CD') + REVERSE('ef') + TRIM(' g ')", "ABcdfeg")]
        [InlineData("SUBSTRING('abcde', 2, 3) + LEFT('abc', 2) + RIGHT('abc', 1.0 + 1)", "bcdabbc")]
        [InlineData("RIGHT('abc', 5) + ISNULL(LEN(NULL), 'a') + ISNULL(UPPER(NULL), 'b') + ISNULL(TRIM(NULL), 'c') + ISNULL(RIGHT(NULL, 1), 'd')", "abcabcd")]
        [InlineData("LEN('ab ') + LEN(' a')", "4")]
        [InlineData("LEN('abc') + ABS(-3) + CEILING(1.2) + FLOOR(1.8)", "9")]
        [InlineData("ROUND(2.346, 2) + POWER(2, 3) + SQRT(16)", "14.35")]
        [InlineData("ROUND(2.5, 0) + ROUND(125, -1) + ROUND(1249.9, -2)", "1333")]
        [InlineData("ISNULL(NULL, 'x') + FORMAT(5, '000')", "x005")]
        [InlineData("DATEPART(month, DATEADD(month, 1, '2020-01-31')) + YEAR('2020-01-02') + MONTH('2020-01-02')", "2023")]
        public async Task Expressions(string expr, string printed) => Assert.Equal(printed, await Printed("PRINT " + expr));

        // A '-' after an operand subtracts and is a sign only after an operator or keyword;
        // inside quotes a bracket is text.
        [Theory]
        [InlineData("DECLARE @k int = 5; SET @k = @k - 1; PRINT @k - 2", "2")]
        [InlineData("DECLARE @x int = -5; PRINT 3 - 5 + @x", "-7")]
        [InlineData("PRINT 'a[b]c'", "a[b]c")]
        public async Task MinusAndBracketsTokenize(string sql, string printed) => Assert.Equal(printed, await Printed(sql));

        [Fact]
        public async Task TokenizeEchoesTokens()
        {
            // The expected text shows [a b] as one token without brackets and 'x''y' with the
            // doubled quote collapsed. It keeps a.* and <> whole, keeps case as written, and puts
            // an empty message after each statement's tokens.
            var ctx = await Run("TOKENIZE [a b] 'x''y';SELECT a.*, LastUpdateDate FROM t WHERE a<>1");
            Assert.Equal("TOKENIZE|a b|'x'y'||SELECT|a.*|,|LastUpdateDate|FROM|t|WHERE|a|<>|1|", string.Join("|", ctx.Messages));
        }

        // SELECT goes to the connection's executor; it reads the clauses through 012's parsers.
        [Theory]
        [InlineData("SELECT LastUpdateDate, Selected__c FROM t", "lastupdatedate,selected__c||")]
        [InlineData("SELECT x FROM t WHERE a = 1 AND b = 2 OR c = 3", "x|((a AND b) OR c)|")]
        [InlineData("SELECT x FROM t WHERE a = 1 OR b = 2 AND c = 3 OR d = 4", "x|(a OR (b AND c) OR d)|")]
        [InlineData("SELECT x FROM t WHERE (a = 1 OR b = 2) AND c = 3", "x|(c AND (a OR b))|")]
        [InlineData("SELECT x FROM t a WHERE A.b <> 1 OR o.c NOT LIKE 'x%' ORDER BY Name DESC, Id ASC", "x|(b NotEqual OR o.c NotLike)|Name desc,Id")]
        public async Task SelectIsHandedToTheExecutor(string sql, string row)
        {
            // Results leaves out the Messages entry, so Single demands exactly one grid. Example:
            // "a = 1 AND b = 2 OR c = 3" shows as ((a AND b) OR c), so AND groups first. An Equal
            // operator prints nothing, so a condition shows only its attribute. The alias A
            // declared in FROM "t a" is dropped from A.b, while the unknown o stays. ASC adds
            // nothing to the order, and the column names come back in lower case.
            var grid = (ResultsGrid)(await Run(sql, new Exec())).Results.Single();
            Assert.Equal(row, string.Join("|", grid.Results.Rows[0].ItemArray));
        }

        [Fact]
        public async Task ResultsGoToNumberedGrids()
        {
            var ctx = await Run("SELECT x FROM t; SELECT y FROM t", new Exec());
            // The first result grid is titled Table and later ones are numbered from 1.
            Assert.Equal(new[] { "Table", "Table 1" }, ctx.Results.Cast<ResultsGrid>().Select(g => g.Title));
        }

        [Fact]
        public async Task ResultsGoToCsvFile()
        {
            // GetTempFileName creates an empty file, so the handler writes into a file that
            // already exists.
            var file = Path.GetTempFileName();
            var ctx = new DocumentContext("SELECT x FROM t; PRINT 'p'; SELECT y FROM t");
            var statement = new StatementContext(ctx) { ResultsHandler = new FileResultsHandler(file) };
            await new ExecutionManager().Execute(statement, ctx, new Exec());
            var nl = Environment.NewLine;
            // Each SELECT is written as CSV with a header and \r\n row ends, and two newlines
            // separate the tables. The grids stay empty, while PRINT output still reaches
            // Messages.
            Assert.Equal("Columns,Where,Order\r\nx,,\r\n" + nl + nl + "Columns,Where,Order\r\ny,,\r\n", File.ReadAllText(file));
            Assert.Empty(ctx.Results);
            Assert.Equal(new[] { "p" }, ctx.Messages);
            File.Delete(file);
        }

        [Theory]
        [InlineData("FOO 1", "Syntax Error: FOO")]
        [InlineData("2*3", "Syntax Error: 2")]
        [InlineData("IF 1 = 1 BEGIN PRINT 'a'", "Unbalanced BEGIN/END pairs")]
        [InlineData("UPDATE t SET a = 1", "UPDATE is not supported by this connection")]
        [InlineData("PRINT 1 2", "Invalid [Print] Syntax near: 2")]
        [InlineData("DECLARE @i int; SET @i = 1 PRINT 'x'", "Syntax Error near:PRINT")]
        [InlineData("IF 1 = 1 AND 1 = 2 BEGIN PRINT 'a' END", "Syntax Error near:AND")]
        [InlineData("WHILE 1 = 2 OR 1 = 1 BEGIN PRINT 'a' END", "Syntax Error near:OR")]
        [InlineData("WHILE 1 = 1", "WHILE Statement must start with a BEGIN")]
        [InlineData("IF 1 = 1 BEGIN PRINT 'a' END ELSE", "ELSE must start with a  BEGIN")]
        [InlineData("PRINT SUBSTRING('a', 1)", "Wrong Number of arguments for SUBSTRING")]
        [InlineData("PRINT LEN('a', 1)", "Wrong Number of arguments for LEN")]
        [InlineData("PRINT POWER(1, 2, 3)", "Wrong number of arguments for POWER")]
        [InlineData("PRINT SQRT(1, 2)", "Wrong number of arguments for SQRT")]
        [InlineData("PRINT DATEPART(week, '2020-01-02')", "DATEPART does not support week")]
        public async Task ErrorsAreReported(string sql, string message)
        {
            // ThrowsAnyAsync accepts any exception type, so only the message is pinned, and it is
            // compared exactly, spacing included. The cases show that IF and WHILE conditions
            // reject AND and OR, and that SET needs a semicolon before the next statement.
            var e = await Assert.ThrowsAnyAsync<Exception>(() => Run(sql, new Exec()));
            Assert.Equal(message, e.Message);
        }

        class Exec : IRemoteExecutor
        {
            /// <summary>
            /// Only SELECT gets a statement. Every other command type gets null.
            /// </summary>
            public IStatement Setup(RemoteExecutorCommandType type, List<string> tokens) =>
                type == RemoteExecutorCommandType.SELECT ? new Sel(tokens) : null;
        }

        class Sel : Select
        {
            public Sel(List<string> tokens) : base(tokens) { }

            public override Task Execute(IStatementContext context)
            {
                // The single row carries three columns: the parsed select columns, the where tree
                // and the order list. It is handed to context.ResultsHandler, so the same row
                // reaches a grid or a file.
                var dt = new DataTable();
                dt.Columns.Add("Columns"); dt.Columns.Add("Where"); dt.Columns.Add("Order");
                var where = engine.Parser<WhereClauseParser>().Tokens;
                // The cast to EntityFieldExpression assumes every select item is a plain field.
                // The Where column stays empty when there are no where tokens.
                dt.Rows.Add(
                    string.Join(",", engine.Parser<SelectClauseParser>().SelectTokens.Select(s => ((EntityFieldExpression)s.Expression).Column)),
                    where.Count == 0 ? "" : Show(new Criteria(where, engine.Parser<EntityNameClauseParser>().Source).Parse(context)),
                    string.Join(",", engine.Parser<OrderByClauseParser>().orderTokens.Select(o => o.Columns + (o.Desc ? " desc" : ""))));
                context.ResultsHandler.ProcessResults(context, dt);
                return Task.CompletedTask;
            }

            static string Show(CriteriaExpression e)
            {
                // Each condition prints as its optional alias plus its attribute, and any operator
                // other than Equal is added by name. The node's own conditions come before its
                // nested expressions.
                var parts = e.Tokens.Select(t => (t.TableAlias == null ? "" : t.TableAlias + ".") + t.Attribute + (t.Operator == Operator.Equal ? "" : " " + t.Operator))
                    .Concat(e.Expressions.Select(Show)).ToList();
                // A node with one part prints bare, so a nested node holding only c shows as c.
                // Several parts are joined by the node's logical operator and wrapped in
                // parentheses.
                return parts.Count == 1 ? parts[0] : "(" + string.Join(" " + e.LogicalOperator + " ", parts) + ")";
            }
        }

        /// <summary>
        /// Sel reaches ParseExpressions through this subclass, with the parser's where tokens and
        /// source table.
        /// </summary>
        class Criteria : CriteriaParser
        {
            public Criteria(List<string> where, SourceTable source) : base(where, source) { }
            /// <summary>
            /// ToList passes ParseExpressions a new list rather than whereTokens itself.
            /// </summary>
            public CriteriaExpression Parse(IStatementContext context) => ParseExpressions(whereTokens.ToList(), context);
        }
    }
}
