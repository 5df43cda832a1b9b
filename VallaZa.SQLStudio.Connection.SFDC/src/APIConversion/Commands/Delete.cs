/*
 * Turns a parsed SQL DELETE into Salesforce calls. It builds a SOQL query that selects Id from the
 * target entity, with WHERE, ORDER BY and LIMIT taken from the parsed clauses, and then deletes
 * each returned record one at a time. In debug mode it only shows the SOQL text. Otherwise it
 * authenticates, follows continuation URLs page by page, and reports how many rows it removed.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SFDC;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.SFDC.APIConversion.Execution;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion.Commands
{
    public class Delete : VallaZa.SQLStudio.SQLParser.Commands.Delete, IStatement
    {
        public Delete(List<string> tokens)
            : base(tokens)
        {
        }

        public async override Task Execute(VallaZa.SQLStudio.SQLParser.IStatementContext context)
        {
            string entity = this.engine.Parser<EntityNameClauseParser>().Source.Name;
            int? top = this.engine.Parser<TopClauseParser>().TOP;
            if (!top.HasValue)
            {
                // Without TOP the limit is 10, so "DELETE FROM Account" ends in "LIMIT 10" and
                // removes at most ten rows.
                top = 10;
                context.DocumentContext.InfoMessage("Defaulting to DELETE TOP 10");
            }
            var cm = new CriteriaManager(this.engine.Parser<WhereClauseParser>().Tokens, this.engine.Parser<EntityNameClauseParser>().Source);
            string SOQL = "SELECT Id from " + entity;
            var where = await cm.UpdateQueryExpression(context);
            if (!string.IsNullOrEmpty(where))
            {
                SOQL += Environment.NewLine + where;
            }

            var sm = new SortManager(this.engine.Parser<OrderByClauseParser>().orderTokens, this.engine.Parser<EntityNameClauseParser>().Source);
            var orderBy = await sm.UpdateQueryExpression(context);
            if (!string.IsNullOrEmpty(orderBy))
            {
                SOQL += Environment.NewLine + orderBy;
            }

            // LIMIT always comes last, after the optional WHERE and ORDER BY lines, which keeps
            // SOQL clause order.
            SOQL = SOQL + Environment.NewLine + "LIMIT " + top.ToString();

            if (context.DocumentContext.IsDebug == true)
            {
                var txt = new TextResult("SOQL");
                txt.AddText(SOQL);
                context.DocumentContext.AddBeforeLast(txt);
                // Returning here, before authentication, means a debug run never deletes anything.
                return;
            }

            SFDCConnectionDetails sfDetails = (ApplicationData.Instance.ViewModel.IConnect.IConnectionString) as SFDCConnectionDetails;
            bool escape = false;

            var auth = new Salesforce.Common.AuthenticationClient();
            // The security token is appended to the password for this login.
            await auth.UsernamePasswordAsync(sfDetails.consumerkey, sfDetails.consumersecret, sfDetails.Username, sfDetails.Password + sfDetails.SecurityToken, sfDetails.Url);
            var client = new Salesforce.Force.ForceClient(auth.InstanceUrl, auth.AccessToken, auth.ApiVersion);

         
            // Query
            var QueryResult = await client.QueryAsync<SFObject>(SOQL);

            int count = 0;
            while (!escape)
            {
                // Cancellation is checked only between pages, so a page that has started is fully
                // deleted.
                if (context.DocumentContext.CancellationToken.IsCancellationRequested) { return; }
                foreach (var v in QueryResult.Records)
                {
                    context.DocumentContext.InfoMessage(string.Format("Deleting {0}", v.Id));
                    await client.DeleteAsync(entity, v.Id);
                    count += 1;
                }
                // Either condition ends paging, so a missing continuation URL stops the loop even
                // when Done is false.
                if (QueryResult.Done == true || QueryResult.NextRecordsUrl == null)
                {
                    escape = true;
                    break;
                }
                QueryResult = await client.QueryContinuationAsync<SFObject>(QueryResult.NextRecordsUrl);
            }
            // A cancelled run returns earlier and never reaches this count message.
            context.DocumentContext.InfoMessage(string.Format("({0} rows(s) affected)", count));
        }

    }
}
