/*
 * Runs a SQL-style DELETE against an S3 bucket. The constructor parses the TOP, FROM and WHERE
 * clauses, and Execute lists the bucket's objects page by page, deleting up to TOP keys (10 when
 * TOP is absent) through DeleteObjects calls. Keys that fail to delete are reported as messages.
 * The running attempts total is shared by the listing and delete loops and stops the work at the
 * limit, while counts tallies only the keys S3 confirms as deleted.
 */
using Amazon.S3;
using Amazon.S3.Model;
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.Wpf.Common;

namespace VallaZa.SQLStudio.Connection.AWS.S3.APIConversion.Commands
{
    public class Delete : SQLParser.IStatement
    {
        /// <summary>
        /// Holds the clause parsers that the constructor fills; Execute fetches each one by type
        /// through Parser&lt;T&gt;().
        /// </summary>
        protected readonly VallaZa.SQLStudio.SQLParser.ParseEngine engine;

        public Delete(List<string> tokens)
        {
            // Drops the leading keyword in place, so the caller's list is changed and must not be
            // empty.
            tokens.RemoveAt(0); //Remove DELETE
            engine = new SQLParser.ParseEngine();
            engine.AddStep(new SQLParser.Commands.Clauses.TopClauseParser());
            engine.AddStep(new SQLParser.Commands.Clauses.EntityNameClauseParser("FROM", SQLParser.JoinTypes.None));
            engine.AddStep(new SQLParser.Commands.Clauses.WhereClauseParser());
            engine.Parse(tokens);
        }

        public async Task Execute(SQLParser.IStatementContext context)
        {
            SQLParser.SourceTable source = engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source;
            int? top = engine.Parser<SQLParser.Commands.Clauses.TopClauseParser>().TOP;
            // With no TOP clause the limit falls back to 10, and the message appears only when a
            // table was named.
            if (top == null)
            {
                top = 10;
                if (source != null)
                    context.DocumentContext.InfoMessage("Defaulting to SELECT TOP 10");
            }

            // counts is what S3 confirms deleted; attempts is how many keys have been sent and is
            // what the TOP limit checks.
            int counts = 0;
            int attempts = 0;

            // Without a FROM target nothing is listed or deleted, and the final message reports 0.
            if (source != null)    //Was there a DELETE Table?
            {
                S3ConnectionDetails connectionDetails = ApplicationData.Instance.ViewModel.IConnect.IConnectionString as S3ConnectionDetails;
                AmazonS3Client client = connectionDetails.GetS3Client();

                ListObjectsV2Request request = new ListObjectsV2Request();
                // A page never returns more keys than the limit allows in total.
                request.MaxKeys = top.Value;
                request.BucketName = source.Name;
                // The WHERE tokens can adjust the request before the first call, and that same
                // request object is reused for every page.
                Execution.CriteriaManager criteriaManager = new Execution.CriteriaManager(engine.Parser<SQLParser.Commands.Clauses.WhereClauseParser>().Tokens, engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source);
                await criteriaManager.UpdateRequest(request, context);
                ListObjectsV2Response response = null;

                bool escape = false;
                // response is null only before the first call; the loop ends when S3 reports no
                // further page or when the limit was reached inside a page.
                while (!escape && (response == null || response.IsTruncated))
                {
                    try
                    {
                        response = await client.ListObjectsV2Async(request, context.DocumentContext.CancellationToken);

                        // Storing the token now makes the next iteration fetch the following page.
                        request.ContinuationToken = response.NextContinuationToken;
                        if (string.IsNullOrEmpty(response.NextContinuationToken))
                            context.DocumentContext.InfoMessage("ListObjectsV2Async Complete");
                        else
                            context.DocumentContext.InfoMessage($"ListObjectsV2Async [{response.NextContinuationToken}] Complete");

                        List<string> keys = new List<string>();

                        int count = 0;
                        foreach (S3Object item in response.S3Objects)
                        {
                            // Keys are kept while the keys already sent plus those taken from this
                            // page stay below TOP. Example: with TOP 10, the first page yields 10
                            // keys and attempts becomes 10; the listing is truncated, so another
                            // page is fetched, and its first key fails 10 + 0 < 10, which sets
                            // escape with nothing more deleted.
                            if (attempts + count < top)
                            {
                                keys.Add(item.Key);
                                count++;
                            }
                            else
                            {
                                escape = true;
                                break;
                            }
                        }

                        //DeleteObjects
                        foreach (var page in keys.page(500))
                        {
                            // Empty batches are skipped, so no DeleteObjects call is made without
                            // keys.
                            if (page.Count() != 0)
                            {
                                DeleteObjectsRequest deleteObjectsRequest = new DeleteObjectsRequest();
                                deleteObjectsRequest.BucketName = engine.Parser<SQLParser.Commands.Clauses.EntityNameClauseParser>().Source.Name;
                                foreach (string key in page)
                                {
                                    // attempts grows for each key sent, not each key deleted, so
                                    // failed deletions still use up the TOP allowance.
                                    attempts++;
                                    deleteObjectsRequest.AddKey(key);
                                }

                                context.DocumentContext.InfoMessage($"executing DeleteObjectsRequest of {page.Count()} keys(s)");
                                DeleteObjectsResponse deleteObjectsResponse = await client.DeleteObjectsAsync(deleteObjectsRequest, context.DocumentContext.CancellationToken);
                                // Only keys S3 reports as deleted count toward the affected total.
                                counts += deleteObjectsResponse.DeletedObjects.Count;
                                foreach (var deleteError in deleteObjectsResponse.DeleteErrors)
                                {
                                    context.DocumentContext.InfoMessage($"[{deleteError.Key}] was not deleted: {deleteError.Message}");
                                }
                            }
                        }

                    }
                    catch (Amazon.S3.AmazonS3Exception amazonS3Exception)
                    {
                        // S3 service errors are rethrown as InfoException carrying only the
                        // message; other exceptions pass through unchanged.
                        throw new VallaZa.SQLStudio.Connection.InfoException(amazonS3Exception.Message);
                    }
                    catch
                    {
                        throw;
                    }
                }
            }
            context.DocumentContext.InfoMessage($"({counts} keys(s) affected)");
        }
    }
}
