/*
 * Runs a parsed SQL insert against Salesforce: the target object name comes from the entity
 * clause, and the SET clause tokens go to AttributeValueManager, which receives the dynamic record
 * and its pairs. The code then logs in and creates the record through ForceClient. In debug mode
 * the record is shown as JSON and nothing is sent. The outcome is reported through the document
 * context.
 */
using Salesforce.Common;
using Salesforce.Common.Models.Json;
using Salesforce.Force;
using System;
using System.Collections.Generic;
using System.Dynamic;
using System.Threading.Tasks;
using VallaZa.SQLStudio.Connection.SFDC.APIConversion.Execution;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion.Commands
{
    public class Insert : VallaZa.SQLStudio.SQLParser.Commands.Insert, IStatement
    {
        public Insert(List<string> tokens) : base(tokens)
        {
        }

        public override async Task Execute(IStatementContext context)
        {
            SFDCConnectionDetails sfdcCon = ApplicationData.Instance.ViewModel.IConnect.IConnectionString as SFDCConnectionDetails;
            var target = this.engine.Parser<EntityNameClauseParser>().Source.Name;

            dynamic expando = new ExpandoObject();

            var attributeValueManager = new AttributeValueManager(target, this.engine.Parser<SetClauseParser>().Tokens);

            await attributeValueManager.UpdateEntity(expando, attributeValueManager.Pairs, context);

            var authClient = new AuthenticationClient();
            // Salesforce's username-password flow expects the security token appended to the
            // password. This login runs even in debug mode, because it comes before the debug
            // check.
            await authClient.UsernamePasswordAsync(sfdcCon.consumerkey, sfdcCon.consumersecret, sfdcCon.Username, sfdcCon.Password + sfdcCon.SecurityToken, sfdcCon.Url);
            var client = new ForceClient(authClient.InstanceUrl, authClient.AccessToken, authClient.ApiVersion);

            // Returning here skips CreateAsync, so a debug run writes nothing.
            if (context.DocumentContext.IsDebug)
            {
                TextResult text = new TextResult("New Record");
                text.AddText(Newtonsoft.Json.JsonConvert.SerializeObject(expando));
                context.DocumentContext.AddBeforeLast(text);
                return;
            }

            SuccessResponse resp = await client.CreateAsync(target, expando);
            if (resp.Success)
            {
                context.DocumentContext.InfoMessage($"Record Created ({resp.Id})");
            }
            else
            {
                context.DocumentContext.InfoMessage($"SFDC Error: {resp.Errors}");
            }
        }
    }
}
