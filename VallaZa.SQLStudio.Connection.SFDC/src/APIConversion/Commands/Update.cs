/*
 * Runs a SQL-style UPDATE against Salesforce. It first builds a SOQL query that selects only
 * record Ids, using the WHERE, child criteria, ORDER BY and TOP clauses. It then signs in with the
 * stored connection details and reads every result page into memory. Only after that does it send
 * one update per record, with a payload built from the SET pairs. In debug mode it shows the SOQL
 * and each record's JSON payload instead of updating.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;
using VallaZa.SQLStudio.Connection.SFDC.APIConversion.Execution;
using System.Dynamic;
using Newtonsoft.Json;
using Salesforce.Common;
using Salesforce.Force;
using Salesforce.Common.Models.Json;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion.Commands
{
    public class Update : SQLParser.Commands.Update, IStatement
    {
        public Update(List<string> tokens) : base(tokens)
        {

        }
        public override async Task Execute(IStatementContext context)
        {
            var EntityName = engine.Parser<EntityNameClauseParser>().Source.Name;
            int? limit = engine.Parser<TopClauseParser>().TOP;
            // Without TOP the update is capped at 10 records, so an UPDATE that would match 50
            // records changes only the first 10 returned.
            if (limit == null)
            {
                limit = 10;
                context.DocumentContext.InfoMessage("Defaulting to UPDATE TOP 10");
            }
            // Only Id is needed, because each later update call addresses its record by Id alone.
            string selectQuery = "SELECT Id from " + EntityName;
            var criteriaManager = new CriteriaManager(engine.Parser<WhereClauseParser>().Tokens, engine.Parser<EntityNameClauseParser>().Source);
            string queryExpression = await criteriaManager.UpdateQueryExpression(context);
            List<string> childQueryExpressions = await Select.ChildCriteria(context, engine.Parser<EntityNameClauseParser>().Source);
            if (!String.IsNullOrEmpty(queryExpression))
            {
                selectQuery += Environment.NewLine + queryExpression;
                if (childQueryExpressions.Count > 0)
                {
                    // A non-empty criteria expression must already begin with WHERE, because child
                    // criteria are only joined on with AND here. The else branch adds WHERE itself only
                    // when there is no main criteria.
                    selectQuery += Environment.NewLine + "AND" + Environment.NewLine + string.Join(Environment.NewLine, childQueryExpressions);
                }
            }
            else if (childQueryExpressions.Count > 0)
            {
                selectQuery += Environment.NewLine + "WHERE" + Environment.NewLine + string.Join(Environment.NewLine, childQueryExpressions);
            }
            // The sort expression is appended after the criteria and before LIMIT, which follows
            // SOQL clause order, so the ordering decides which records fall inside the limit.
            string sortString = await new SortManager(engine.Parser<OrderByClauseParser>().orderTokens, engine.Parser<EntityNameClauseParser>().Source).UpdateQueryExpression(context);
            if (!string.IsNullOrEmpty(sortString))
            {
                selectQuery += Environment.NewLine + sortString;
            }
            selectQuery += Environment.NewLine + "LIMIT " + limit;

            // In debug mode the generated SOQL is shown as its own result next to the others.
            if (context.DocumentContext.IsDebug)
            {
                TextResult textResult = new TextResult("SOQL");
                textResult.AddText(selectQuery);
                context.DocumentContext.AddBeforeLast(textResult);
            }
            SFDCConnectionDetails sfdc = ApplicationData.Instance.ViewModel.IConnect.IConnectionString as SFDCConnectionDetails;
            bool done = false;

            var auth = new AuthenticationClient();
            // The security token is appended to the password, which the username-password sign-in
            // expects.
            await auth.UsernamePasswordAsync(sfdc.consumerkey, sfdc.consumersecret, sfdc.Username, sfdc.Password + sfdc.SecurityToken, sfdc.Url);

            var client = new ForceClient(auth.InstanceUrl, auth.AccessToken, auth.ApiVersion);

            // The first page comes from QueryAsync, and any later pages are fetched in the loop
            // below by following NextRecordsUrl.
            var results = await client.QueryAsync<SFObject>(selectQuery);
            var updatedSObjects = new List<SFObject>();
            while (!done)
            {
                // If cancellation is requested while paging, the method returns before any record
                // is updated.
                if (context.DocumentContext.CancellationToken.IsCancellationRequested)
                {
                    return;
                }
                updatedSObjects.AddRange(results.Records);

                // Paging ends when the response reports Done or gives no next-page URL, so a
                // single-page result stops after one pass.
                if (results.Done || results.NextRecordsUrl == null)
                {
                    done = true;
                    break;
                }
                results = await client.QueryContinuationAsync<SFObject>(results.NextRecordsUrl);
            }
            var attributeValueManager = new AttributeValueManager(EntityName, engine.Parser<SetClauseParser>().Tokens);
            int rowsChanged = 0;
            foreach (var row in updatedSObjects)
            {
                try
                {
                    // Each row gets a fresh payload object, so fields from one record's update
                    // never carry over to the next.
                    dynamic saveRecord = new ExpandoObject();
                    await attributeValueManager.UpdateEntity(saveRecord, attributeValueManager.Pairs, context);

                    // In debug mode only the payload is shown, no update is sent and rowsChanged
                    // stays 0.
                    if (context.DocumentContext.IsDebug)
                    {
                        TextResult textResult = new TextResult(row.Id);
                        textResult.AddText(JsonConvert.SerializeObject(saveRecord));
                        context.DocumentContext.AddBeforeLast(textResult);
                    }
                    else
                    {
                        SuccessResponse response = await client.UpdateAsync(EntityName, row.Id, saveRecord);
                        // A failed response is reported with the record Id, and the loop moves on
                        // to the remaining records.
                        if (!response.Success)
                        {
                            context.DocumentContext.InfoMessage($"SFDC Error ({row.Id}): {response.Errors}");
                        }
                        else
                        {
                            rowsChanged++;
                            context.DocumentContext.InfoMessage($"Record updated ({row.Id}) ");
                        }
                    }
                }
                catch (Exception ex)
                {
                    // An exception is caught per record, so one bad row does not stop updates to
                    // the others.
                    context.DocumentContext.InfoMessage($"Record failed to update ({row.Id}): {ex.Message}");
                }
            }
            // The count covers only successful updates; for example, 10 records with 2 failures
            // report 8.
            context.DocumentContext.InfoMessage($"({rowsChanged} rows(s) affected)");
        }
    }
}
