using System;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using Newtonsoft.Json.Linq;
using Salesforce.Common;
using Salesforce.Force;
using VallaZa.SQLStudio.Connection.SFDC.APIConversion.Execution;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion.Commands
{
    /// <summary>
    /// Runs a parsed SELECT as one SOQL query and fills a table from the records, page by page.
    /// Without FROM the row is evaluated locally; with "@var = …" columns the first record fills
    /// the variables.
    /// </summary>
    public class Select : VallaZa.SQLStudio.SQLParser.Commands.Select, IStatement
    {
        public Select(List<string> tokens) : base(tokens)
        {
        }

        public override async Task Execute(IStatementContext context)
        {
            var dt = new DataTable();
            var source = engine.Parser<EntityNameClauseParser>().Source;
            var select = engine.Parser<SelectClauseParser>();
            bool variables = select.SelectTokens.Any(g => g.Variable != null);
            int? top = variables ? 1 : engine.Parser<TopClauseParser>().TOP;
            var columnManager = new ColumnManager(select.SelectTokens, source, select.ParserContext, new StarExpander());
            await columnManager.UpdateDataTable(dt);

            if (source == null)
                await Fill(dt, columnManager, context, variables);
            else
            {
                var fields = await columnManager.Fields();
                // A query of expressions only still needs one field in SOQL.
                if (fields.Count == 0) fields.Add("Id");
                string soql = "SELECT " + string.Join(", ", fields) + " FROM " + source.Name;
                string where = await new CriteriaManager(engine.Parser<WhereClauseParser>().Tokens, source).UpdateQueryExpression(context);
                List<string> children = await ChildCriteria(context, source);
                if (!string.IsNullOrEmpty(where))
                    soql += Environment.NewLine + where + (children.Count > 0 ? Environment.NewLine + "AND" : "");
                else if (children.Count > 0)
                    soql += Environment.NewLine + "WHERE";
                if (children.Count > 0)
                    soql += Environment.NewLine + string.Join(Environment.NewLine, children);
                string orderBy = await new SortManager(engine.Parser<OrderByClauseParser>().orderTokens, source).UpdateQueryExpression(context);
                if (!string.IsNullOrEmpty(orderBy))
                    soql += Environment.NewLine + orderBy;
                if (top != null)
                    soql += Environment.NewLine + "LIMIT " + top;

                // Debug mode only shows the query; nothing is sent.
                if (context.DocumentContext.IsDebug)
                {
                    var text = new TextResult("SOQL");
                    text.AddText(soql);
                    context.DocumentContext.AddBeforeLast(text);
                    return;
                }

                var sfdc = ApplicationData.Instance.ViewModel.IConnect.IConnectionString as SFDCConnectionDetails;
                var auth = new AuthenticationClient();
                await auth.UsernamePasswordAsync(sfdc.consumerkey, sfdc.consumersecret, sfdc.Username, sfdc.Password + sfdc.SecurityToken, sfdc.Url);
                var client = new ForceClient(auth.InstanceUrl, auth.AccessToken, auth.ApiVersion);
                var result = await client.QueryAsync<JObject>(soql);
                while (true)
                {
                    foreach (var record in result.Records)
                    {
                        context.ContextOf = new IRecordWrapper(source, record);
                        await Fill(dt, columnManager, context, variables);
                        context.ContextOf = null;
                    }
                    if (result.Done || result.NextRecordsUrl == null || context.DocumentContext.CancellationToken.IsCancellationRequested)
                        break;
                    result = await client.QueryContinuationAsync<JObject>(result.NextRecordsUrl);
                }
            }

            context.DocumentContext.InfoMessage(string.Format("({0} rows(s) affected)", dt.Rows.Count));
            context.ResultsHandler.ProcessResults(context, dt);
        }

        private static async Task Fill(DataTable dt, ColumnManager columnManager, IStatementContext context, bool variables)
        {
            if (variables)
            {
                await columnManager.FillVariables(context);
                return;
            }
            var dr = dt.NewRow();
            await columnManager.FillRow(dr, context);
            dt.Rows.Add(dr);
        }

        /// <summary>
        /// SOQL has no joins, so each INNER JOIN of the source becomes a semi-join on its join
        /// field with the join's own criteria, e.g. "Id IN (SELECT AccountId FROM Contact WHERE
        /// LastName = 'x')". Entries after the first start with AND, so callers put them on lines
        /// of their own.
        /// </summary>
        public static async Task<List<string>> ChildCriteria(IStatementContext context, SourceTable source)
        {
            var ret = new List<string>();
            foreach (var child in source.ChildJoins.Where(g => g.Join == JoinTypes.INNER))
            {
                string where = await new CriteriaManager(child.CriteriaExpression ?? new List<string>(), child).UpdateQueryExpression(context);
                ret.Add((ret.Count > 0 ? "AND " : "") + child.ParentField + " IN (SELECT " + child.JoinField + " FROM " + child.Name + (string.IsNullOrEmpty(where) ? "" : " " + where) + ")");
            }
            return ret;
        }
    }
}
