/*
 * Runs a parsed SELECT statement and hands the results to the context's results handler as a
 * DataTable. Column, link, sort and criteria managers each add their part to one QueryExpression,
 * and the column manager also defines the table's columns and fills each row. With no source
 * entity, one row is evaluated without calling the service. Otherwise pages are fetched until TOP
 * is reached, no more records remain, or the user cancels. A select list that assigns variables
 * fetches one record and fills the variables instead of adding rows.
 */
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.Collections.Generic;
using System.Data;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;
using VallaZa.Wpf.Crm2011;

using VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution;
using VallaZa.SQLStudio.SQLParser.Tokens;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Commands
{
    /// <summary>
    /// Takes its parsed clauses from the base SELECT command; metadataCache feeds star expansion,
    /// link building and criteria.
    /// </summary>
    public class Select : VallaZa.SQLStudio.SQLParser.Commands.Select, IStatement
    {
        MetadataCacheAsync metadataCache;

        public Select(MetadataCacheAsync metadataCache, List<string> tokens)
            : base(tokens)
        {
            this.metadataCache = metadataCache;
        }

        public override async Task Execute(IStatementContext context)
        {
            await ExecuteSelect(context, false);
        }

        private async Task ExecuteSelect(IStatementContext context, bool DebugMode)
        {
            // Gets its columns from the column manager and one row for each record returned.
            var dt = new DataTable();
            // Create the query expression.
            var qe = new QueryExpression(engine.Parser<EntityNameClauseParser>().Source != null ?
                engine.Parser<EntityNameClauseParser>().Source.Name : null);

            var distinct = engine.Parser<DistinctClauseParser>();
            // DISTINCT is only copied onto the query when a distinct clause parser is present.
            if (distinct != null)
            {
                qe.Distinct = distinct.Distinct;
            }

            // Set up paging.
            var top = engine.Parser<TopClauseParser>().TOP;
            // With no TOP and the default limit on, that limit caps the rows and the user is told;
            // the message is skipped when there is no source entity.
            if (top == null)
            {
                if (ApplicationData.Instance.Settings.mscrm_default_limit_enabled)
                {
                    top = ApplicationData.Instance.Settings.mscrm_default_limit_value;
                    if (qe.EntityName != null)
                        context.DocumentContext.InfoMessage("Defaulting to SELECT TOP " + ApplicationData.Instance.Settings.mscrm_default_limit_value);
                }
            }

            // Same page-size rule as DELETE: TOP below 5000 sets the page size, anything else
            // gives pages of 5000.
            qe.PageInfo = new PagingInfo
            {
                Count = top != null && top < 5000 ? (int)top : 5000,
                PageNumber = 1,
            };

            // Assigning variables drops paging and asks for a single record; the loop below fills
            // the variables from that record and adds no rows, so the reported count is 0.
            if (engine.Parser<SelectClauseParser>().SelectTokens.Any(g => g.Variable != null))
            {
                qe.PageInfo = null;
                qe.TopCount = 1;
            }

            // The column manager sets the query's columns and the matching DataTable columns;
            // StarExpander uses the metadata cache to expand star columns.
            var columnManager = new ColumnManager(engine.Parser<SelectClauseParser>().SelectTokens, engine.Parser<EntityNameClauseParser>().Source,
                engine.Parser<SelectClauseParser>().ParserContext, new StarExpander(metadataCache));
            await columnManager.UpdateQueryExpression(qe);
            await columnManager.UpdateDataTable(dt);

            var linkEntityManager = new LinkEntityManager(metadataCache, engine.Parser<SelectClauseParser>().ParserContext, engine.Parser<EntityNameClauseParser>().Source);
            await linkEntityManager.UpdateQueryExpression(qe, context);

            var sortManager = new SortManager(engine.Parser<OrderByClauseParser>().orderTokens, engine.Parser<EntityNameClauseParser>().Source);
            sortManager.UpdateQueryExpression(qe);

            var criteriaManager = new CriteriaManager(metadataCache, engine.Parser<WhereClauseParser>().Tokens, engine.Parser<EntityNameClauseParser>().Source);
            
            await criteriaManager.UpdateQueryExpression(qe, context);

            // A query with no entity never reaches the service; a single row is filled from the
            // select list alone.
            if (qe.EntityName == null)
            {
                var drfn = dt.NewRow();
                await columnManager.FillRow(drfn, context);
                dt.Rows.Add(drfn);
            }
            else
            {
                // Debug mode shows the serialized query and returns before the row count and the
                // results handler.
                if (context.DocumentContext.IsDebug)
                {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(QueryExpression));

                    System.IO.StringWriter textWriter = new System.IO.StringWriter();
                    serializer.Serialize(textWriter, qe);

                    var textResult = new TextResult("QueryExpression");
                    textResult.AddText(textWriter.ToString());
                    context.DocumentContext.AddBeforeLast(textResult);
                    return;
                }

                CrmConnection connection = CrmConnection.Parse(ApplicationData.Instance.ViewModel.IConnect.IConnectionString.ConnectionString);
                using OrganizationService service = new OrganizationService(connection);

                EntityCollection serviceresults = null;
                bool escape = false;

                do
                {
                    // Checked before each request so a table already holding top rows does not
                    // fetch another page.
                    if (top != null)
                        if ((dt.Rows.Count) >= top)
                            break;

                    if (context.DocumentContext.CancellationToken.IsCancellationRequested)
                        break;

                    serviceresults = await service.RetrieveMultipleAsync(qe);
                    // After each page the page number and paging cookie are advanced for the next
                    // request: once page 1 completes, the next request asks for page 2 with page
                    // 1's cookie.
                    if (qe.PageInfo != null)
                    {
                        context.DocumentContext.InfoMessage(string.Format("RetrieveMultiple Page {0} Complete", qe.PageInfo.PageNumber));

                        qe.PageInfo.PageNumber++;
                        qe.PageInfo.PagingCookie = serviceresults.PagingCookie;
                    }
                    
                    if (serviceresults.Entities != null)
                    {
                        foreach (Entity e in serviceresults.Entities)
                        {
                            // TopCount of 1 is the variable-assignment case set above: only the
                            // first record fills the variables, and the foreach ends.
                            if (qe.TopCount == 1)
                            {
                                context.ContextOf = new IRecordWrapper(engine.Parser<EntityNameClauseParser>().Source, e);
                                await columnManager.FillVariables(context);
                                context.ContextOf = null;
                                break;
                            }

                            // escape also stops the do-while even when more records remain: with
                            // TOP 7000 and pages of 5000, the 2001st record of page 2 sets it.
                            if (top != null)
                                if ((dt.Rows.Count) >= top)
                                {
                                    escape = true;
                                    break;
                                }

                            var dr = dt.NewRow();
                            // ContextOf exposes the current record while the row is filled, and is
                            // cleared afterwards.
                            context.ContextOf = new IRecordWrapper(engine.Parser<EntityNameClauseParser>().Source, e);
                            await columnManager.FillRow(dr, context);
                            context.ContextOf = null;
                            dt.Rows.Add(dr);
                        }
                    }
                }
                while (serviceresults != null && (serviceresults.MoreRecords && !escape));
            }

            // The count is the number of rows in the table, so a variable-assignment select
            // reports 0.
            context.DocumentContext.InfoMessage(string.Format("({0} rows(s) affected)", dt.Rows.Count));

            context.ResultsHandler.ProcessResults(context, dt);
        }
    }
}
