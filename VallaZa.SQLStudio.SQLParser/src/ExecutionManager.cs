/*
 * Runs a SQL document. The text is split into statement token groups, each group becomes a
 * statement object, and the objects are nested into a tree that is executed as a whole. The
 * connection's remote executor sets up data statements, while WAITFOR, DECLARE, SET and PRINT
 * become local statement objects. A scope pointer moves into IF and WHILE groups and back out on
 * END, so the groups after a BEGIN land inside the block. Two result handlers each take a
 * DataTable: one appends it to a CSV file, the other adds it to the document as a grid.
 */
using System;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.SQLParser.Commands;
using VallaZa.SQLStudio.SQLParser.Scopes;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser.Tokens;

namespace VallaZa.SQLStudio.SQLParser
{
    public class ExecutionManager
    {
        public async Task Execute(IStatementContext context, IDocumentExecutionContext docContext, IRemoteExecutor RemoteExecutor)
        {
            // Empty groups are dropped so every remaining group has a first token; the [0]
            // look-ups on this and the next group below rely on that.
            var scopeStack = TokenManagement.Tokenize(docContext.SQL.Trim()).Where(g => g.Count > 0).ToList();

            if (scopeStack.Count == 0)
            {
                return;
            }
            else if (scopeStack[0][0].Is("TOKENIZE"))
            {
                foreach (var item in scopeStack)
                {
                    foreach (var s in item)
                    {
                        docContext.InfoMessage(s);
                    }
                    docContext.InfoMessage("");
                }
                return;
            }

            // Root of the statement tree. scope points at the group that receives new statements
            // and must be back at this root when the loop ends.
            ICompositeStatement scope = new SimpleStatementGroup();

            while (scopeStack.Count > 0)
            {
                var statement = scopeStack[0];
                switch (statement[0].ToUpper())
                {
                    case "SELECT":
                        {
                            var parsed = RemoteExecutor.Setup(RemoteExecutorCommandType.SELECT, statement);
                            // A null from Setup means the connection does not handle this kind of
                            // statement, which is reported instead of being skipped.
                            scope.Add(parsed ?? throw new InfoException(statement[0].ToUpper() + " is not supported by this connection"));
                            scopeStack.RemoveAt(0);
                        }
                        break;
                    case "UPDATE":
                        {
                            var parsed = RemoteExecutor.Setup(RemoteExecutorCommandType.UPDATE, statement);
                            scope.Add(parsed ?? throw new InfoException(statement[0].ToUpper() + " is not supported by this connection"));
                            scopeStack.RemoveAt(0);
                        }
                        break;
                    case "INSERT":
                        {
                            var parsed = RemoteExecutor.Setup(RemoteExecutorCommandType.INSERT, statement);
                            scope.Add(parsed ?? throw new InfoException(statement[0].ToUpper() + " is not supported by this connection"));
                            scopeStack.RemoveAt(0);
                        }
                        break;
                    case "DELETE":
                        {
                            var parsed = RemoteExecutor.Setup(RemoteExecutorCommandType.DELETE, statement);
                            scope.Add(parsed ?? throw new InfoException(statement[0].ToUpper() + " is not supported by this connection"));
                            scopeStack.RemoveAt(0);
                        }
                        break;
                    case "WAITFOR":
                        {
                            scope.Add(new Waitfor(statement));
                            scopeStack.RemoveAt(0);
                        }
                        break;
                    case "DECLARE":
                        {
                            scope.Add(new Declare(statement));
                            scopeStack.RemoveAt(0);
                        }
                        break;
                    case "SET":
                        {
                            scope.Add(new Set(statement));
                            scopeStack.RemoveAt(0);
                        }
                        break;
                    case "PRINT":
                        {
                            scope.Add(new Print(statement));
                            scopeStack.RemoveAt(0);
                        }
                        break;
                    case "WHILE":
                        // Requires a following group whose first token is BEGIN.
                        if (scopeStack.Count < 2 || !scopeStack[1][0].Is("BEGIN"))
                        {
                            throw new InfoException("WHILE Statement must start with a BEGIN");
                        }

                        // The group is added to the current scope and then becomes the scope, so
                        // statements up to its END are added inside the loop body.
                        var whileGroup = new WhileStatementGroup(statement)
                        {
                            Parent = scope
                        };
                        scope.Add(whileGroup);
                        scope = whileGroup;

                        scopeStack.RemoveAt(0);
                        break;
                    case "IF":
                        if (scopeStack.Count < 2 || !scopeStack[1][0].Is("BEGIN"))
                        {
                            throw new InfoException("IF must start with a BEGIN");
                        }

                        // Same pattern as WHILE: the IF group is added, then becomes the scope.
                        var ifGroup = new ConditionalStatementGroup(statement)
                        {
                            Parent = scope
                        };
                        scope.Add(ifGroup);
                        scope = ifGroup;

                        scopeStack.RemoveAt(0);
                        break;
                    case "BEGIN":
                        // BEGIN adds nothing, because the IF or WHILE group opened just before it
                        // is already the scope; a BEGIN anywhere else is rejected.
                        scopeStack.RemoveAt(0);

                        if (!(scope is ConditionalStatementGroup) &&
                            !(scope is WhileStatementGroup))
                        {
                            throw new InfoException("Invalid location for a BEGIN");
                        }
                        break;
                    case "ELSE":
                        // Because && binds tighter than ||, this reads: fewer than two groups, or
                        // a next group that starts with neither IF nor BEGIN, is an error.
                        if (scopeStack.Count < 2 || !(scopeStack[1][0].Is("IF")) &&
                            !(scopeStack[1][0].Is("BEGIN")))
                        {
                            throw new InfoException("ELSE must start with a  BEGIN");
                        }
                        var prev = scope as ConditionalStatementGroup;
                        if (prev == null)
                        {
                            throw new InfoException("Invalid location for a ELSE");
                        }
                        // An IF group takes one ELSE; a second ELSE on the same group finds
                        // AcceptingTrue already false and fails.
                        if (!prev.AcceptingTrue)
                        {
                            throw new Exception();
                        }
                        prev.AcceptingTrue = false;

                        //	Get rid of the ELSE
                        scopeStack.RemoveAt(0);

                        //	Replace BEGIN with IF
                        if (scopeStack[0][0].Is("IF"))
                        {
                            // ELSE IF becomes a new condition in the false branch whose Parent is
                            // the outer scope, not the first IF, so its END returns straight to
                            // the outer scope and closes the whole chain.
                            var elseIf = new ConditionalStatementGroup(scopeStack[0])
                            {
                                Parent = scope.Parent
                            };

                            //	Get rid of the IF
                            scopeStack.RemoveAt(0);
                            //	Get rid of the BEGIN
                            scopeStack.RemoveAt(0);

                            prev.FALSE.Add(elseIf);
                            scope = elseIf;
                        }

                        // For a plain ELSE the BEGIN group stays in place, so the BEGIN case runs
                        // next while scope is still the IF group.
                        break;
                    case "END":
                        scopeStack.RemoveAt(0);

                        // After an IF's END the scope stays on the IF group when an ELSE follows,
                        // so the ELSE case can find it; otherwise END moves back to the parent.
                        // Example: IF a BEGIN PRINT 1 END ELSE BEGIN PRINT 2 END keeps the IF
                        // group across the first END and leaves it at the second.
                        if (!(scope is ConditionalStatementGroup) ||
                            (scopeStack.Count <= 0 || scopeStack[0].Count <= 0 || !scopeStack[0][0].Is("ELSE")))
                        {
                            if (scope.Parent == null)
                            {
                                throw new InfoException("Unbalanced BEGIN/END pairs");
                            }
                            scope = scope.Parent;
                        }
                        break;
                    default:
                        throw new InfoException("Syntax Error: " + statement[0]);
                }
            }

            // A non-null Parent means some IF or WHILE block was never closed by END.
            if (scope.Parent != null)
            {
                throw new InfoException("Unbalanced BEGIN/END pairs");
            }

            // The tree's Execute is called only after every group has been parsed, so a syntax
            // error found in the loop throws before this call.
            await (scope as IStatement).Execute(context);
        }
    }

    /// <summary>
    /// Writes each result table to one CSV file: a header row of column captions, then one record
    /// per row.
    /// </summary>
    public class FileResultsHandler : IResultsHandler
    {
        public string FileName { get; set; }

        public FileResultsHandler(string FileName)
        {
            this.FileName = FileName;

            // Deleting any existing file here drops output from earlier runs; later calls only
            // append.
            if (System.IO.File.Exists(FileName))
            {
                System.IO.File.Delete(FileName);
            }
        }

        public void ProcessResults(IStatementContext context, System.Data.DataTable dt)
        {
            // The file exists once a table has been written, so these line breaks separate the
            // second and later tables from the one before.
            if (System.IO.File.Exists(FileName))
            {
                System.IO.File.AppendAllText(FileName, System.Environment.NewLine + System.Environment.NewLine);
            }

            using (System.IO.StreamWriter writer = System.IO.File.AppendText(FileName))
            {
                writer.AutoFlush = true;
                var csv = new CsvHelper.CsvWriter(writer);
                foreach (System.Data.DataColumn dc in dt.Columns)
                {
                    csv.WriteField(dc.Caption);
                }
                csv.NextRecord();
                foreach (System.Data.DataRow dr in dt.Rows)
                {
                    foreach (System.Data.DataColumn dc in dt.Columns)
                    {
                        csv.WriteField(dr[dc]);
                    }
                    csv.NextRecord();
                }
            }
        }
    }

    public class GridResultsHandler : IResultsHandler
    {
        public void ProcessResults(IStatementContext context, System.Data.DataTable dt)
        {
            // The title uses the document's result count: 0 gives 'Table', 2 gives 'Table 2'.
            var r = context.DocumentContext.NumberofResults;
            var result = new ResultsGrid();
            result.Title = r == 0 ? "Table" : "Table " + r;
            result.Results = dt;
            context.DocumentContext.AddBeforeLast(result);
        }
    }
}
