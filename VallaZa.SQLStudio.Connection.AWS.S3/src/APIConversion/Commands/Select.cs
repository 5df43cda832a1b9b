/*
 * Runs a SQL-style SELECT that either evaluates expressions on their own or turns objects listed
 * from an S3 bucket into DataTable rows. The constructor parses TOP, a select list that knows a
 * DOWNLOAD function, FROM and WHERE. Execute builds columns through a ColumnManager; with no FROM
 * it fills one row, and with a bucket it pages through ListObjectsV2 until TOP rows exist (10 by
 * default). If any select item assigns a variable, only the first object is read into variables
 * and no table is shown.
 */
using Amazon.S3;
using Amazon.S3.Model;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion.Commands
{
    public class Select : SQLParser.IStatement
    {
        protected readonly VallaZa.SQLStudio.SQLParser.ParseEngine engine;

        public Select(List<string> tokens)
        {
            // Removes SELECT from the caller's list in place.
            tokens.RemoveAt(0); //Remove SELECT
            engine = new SQLParser.ParseEngine();
            engine.AddStep(new SQLParser.Commands.Clauses.TopClauseParser());
            engine.AddStep(new SQLParser.Commands.Clauses.SelectClauseParser(new[] {
                new SQLParser.ExpressionFunction<Functions.Download>("DOWNLOAD", 2)
                }));
            engine.AddStep(new SQLParser.Commands.Clauses.EntityNameClauseParser("FROM", SQLParser.JoinTypes.None));
            engine.AddStep(new SQLParser.Commands.Clauses.WhereClauseParser());
            engine.Parse(tokens);
        }

        public async Task Execute(SQLParser.IStatementContext context)
        {
            SQLParser.SourceTable source = engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source;
            int? top = engine.Parser<SQLParser.Commands.Clauses.TopClauseParser>().TOP;
            if (top == null)
            {
                top = 10;
                if (source != null)
                    context.DocumentContext.InfoMessage("Defaulting to SELECT TOP 10");
            }

            // Columns come from the select list and the FROM source, and UpdateDataTable adds them
            // to dt before any row is built.
            Execution.ColumnManager columnManager = new Execution.ColumnManager(
                engine.Parser<SQLParser.Commands.Clauses.SelectClauseParser>().SelectTokens,
                engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source,
                engine.Parser<SQLParser.Commands.Clauses.SelectClauseParser>().ParserContext,
                new StarExpander()
            );
            DataTable dt = new DataTable();
            await columnManager.UpdateDataTable(dt);

            // Any select item with a variable switches the statement to assignment mode and
            // overrides TOP with 1.
            bool loadVariable = engine.Parser<SQLParser.Commands.Clauses.SelectClauseParser>().SelectTokens.Any(g => string.IsNullOrEmpty(g.Variable) == false);
            if (loadVariable)
                top = 1;

            bool showTable = true;

            // With no FROM, the select list is evaluated once with no current object; this path
            // calls FillRow rather than FillVariables, and the row is shown as a table.
            if (source == null)
            {
                DataRow dr = dt.NewRow();
                await columnManager.FillRow(dr, context);
                dt.Rows.Add(dr);
            }
            else    //Grabbing from AWS
            {
                S3ConnectionDetails connectionDetails = ApplicationData.Instance.ViewModel.IConnect.IConnectionString as S3ConnectionDetails;
                AmazonS3Client client = connectionDetails.GetS3Client();

                ListObjectsV2Request request = new ListObjectsV2Request();
                // Each page returns at most TOP objects.
                request.MaxKeys = top.Value;
                request.BucketName = source.Name;
                // Owner data is requested only when some column needs it.
                request.FetchOwner = columnManager.NeedsOwner;
                Execution.CriteriaManager criteriaManager = new Execution.CriteriaManager(engine.Parser<SQLParser.Commands.Clauses.WhereClauseParser>().Tokens, engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source);
                await criteriaManager.UpdateRequest(request, context);
                ListObjectsV2Response response = null;
                
                bool escape = false;
                // response is null only before the first call; the loop stops when no page is left
                // or the row limit was reached.
                while ( !escape && (response == null || response.IsTruncated))
                {
                    try
                    {
                        response = await client.ListObjectsV2Async(request, context.DocumentContext.CancellationToken);
                        
                        // Storing the token makes the next iteration fetch the following page.
                        request.ContinuationToken = response.NextContinuationToken;
                        if (string.IsNullOrEmpty(response.NextContinuationToken))
                            context.DocumentContext.InfoMessage("ListObjectsV2Async Complete");
                        else
                            context.DocumentContext.InfoMessage($"ListObjectsV2Async [{response.NextContinuationToken}] Complete");

                        foreach (S3Object item in response.S3Objects)
                        {
                            // In assignment mode the first object fills the variables, then both
                            // loops stop and the table is hidden; if the listing returns no
                            // objects, the empty table is still shown.
                            if(loadVariable)
                            {
                                context.ContextOf = new IRecordWrapper(engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source, item);
                                await columnManager.FillVariables(context);
                                context.ContextOf = null;
                                escape = true;
                                showTable = false;
                                break;
                            }
                            // Rows stop at TOP. With TOP 3 and a page of 3 objects, all three are
                            // added; a truncated listing then fetches another page, whose first
                            // object finds 3 < 3 false and ends the loop.
                            if (dt.Rows.Count < top)
                            {
                                DataRow dr = dt.NewRow();
                                // ContextOf exposes the current object to the column expressions
                                // and is reset to null once the row is filled.
                                context.ContextOf = new IRecordWrapper(engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source, item);
                                await columnManager.FillRow(dr, context);
                                context.ContextOf = null;
                                dt.Rows.Add(dr);
                            }
                            else
                            {
                                escape = true;
                                break;
                            }
                        }
                    }
                    catch (Amazon.S3.AmazonS3Exception amazonS3Exception)
                    {
                        // S3 service errors are rethrown as InfoException with only the message;
                        // other exceptions pass through unchanged.
                        throw new VallaZa.SQLStudio.Connection.InfoException(amazonS3Exception.Message);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }

            // The row count and results are skipped only when variables were filled from an
            // object.
            if (showTable)
            {
                context.DocumentContext.InfoMessage($"({dt.Rows.Count} rows(s) affected)");
                context.ResultsHandler.ProcessResults(context, dt);
            }
        }
    }
}
