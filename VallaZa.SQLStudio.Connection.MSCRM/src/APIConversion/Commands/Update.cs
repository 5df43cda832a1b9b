/*
 * Runs an UPDATE against CRM in two phases: it builds one query from the WHERE, ORDER BY and SET
 * context, reads every matching page into memory, then evaluates the SET values for each collected
 * record and sends one update request per record. TOP, or the configured default limit, caps both
 * the reading and the updating. While SET is evaluated, context.ContextOf holds the current record
 * so expressions can read its columns, and it is cleared afterwards.
 */
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading.Tasks;
using System.Xml.Serialization;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;
using VallaZa.Wpf.Crm2011;
using VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Commands
{
    /// <summary>
    /// Executes a parsed UPDATE against CRM: the rows are found as DELETE finds them, then each gets the SET
    /// values (evaluated against that row, so SET may read its columns) and is updated by id.
    /// </summary>
    public class Update : VallaZa.SQLStudio.SQLParser.Commands.Update, IStatement
    {
        /// <summary>
        /// Shared with the criteria, link and attribute managers so all of them resolve fields
        /// against the same cached metadata.
        /// </summary>
        MetadataCacheAsync metadataCache;

        public Update(MetadataCacheAsync metadataCache, List<string> tokens)
            : base(tokens)
        {
            this.metadataCache = metadataCache;
        }

        public override async Task Execute(IStatementContext context)
        {
            var source = engine.Parser<EntityNameClauseParser>().Source;
            var set = engine.Parser<SetClauseParser>();
            var qe = new QueryExpression(source.Name);

            // A null TOP means no limit unless the default limit setting is enabled.
            var top = engine.Parser<TopClauseParser>().TOP;
            if (top == null)
            {
                if (ApplicationData.Instance.Settings.mscrm_default_limit_enabled)
                {
                    top = ApplicationData.Instance.Settings.mscrm_default_limit_value;
                    context.DocumentContext.InfoMessage("Defaulting to UPDATE TOP " + ApplicationData.Instance.Settings.mscrm_default_limit_value);
                }
            }

            // The page size is the smaller of TOP and 5000, so TOP 10 reads one page of 10 records
            // while TOP 12000 reads pages of 5000.
            qe.PageInfo = new PagingInfo
            {
                Count = top != null && top < 5000 ? (int)top : 5000,
                PageNumber = 1,
            };

            // The target's columns that the SET expressions read; the primary id always comes back.
            foreach (var column in (set.ParserContext?.RequiredAttributes ?? new List<SQLParser.Abstractions.QueryColumn>())
                .Where(g => string.IsNullOrEmpty(g.Alias) || g.Alias.Is(source.Alias ?? source.Name)).Select(g => g.Name).Distinct())
            {
                qe.ColumnSet.AddColumn(column);
            }

            new SortManager(engine.Parser<OrderByClauseParser>().orderTokens, source).UpdateQueryExpression(qe);
            await new CriteriaManager(metadataCache, engine.Parser<WhereClauseParser>().Tokens, source).UpdateQueryExpression(qe, context);
            // The links come from the SET parser context, so columns of other record types that
            // SET reads are joined into the same query.
            await new LinkEntityManager(metadataCache, set.ParserContext, source).UpdateQueryExpression(qe, context);

            // Debug mode only shows the query that finds the rows to update.
            if (context.DocumentContext.IsDebug)
            {
                XmlSerializer serializer = new XmlSerializer(typeof(QueryExpression));
                StringWriter textWriter = new StringWriter();
                serializer.Serialize(textWriter, qe);

                var textResult = new TextResult("QueryExpression");
                textResult.AddText(textWriter.ToString());
                context.DocumentContext.AddBeforeLast(textResult);
                return;
            }

            CrmConnection connection = CrmConnection.Parse(ApplicationData.Instance.ViewModel.IConnect.IConnectionString.ConnectionString);
            using OrganizationService service = new OrganizationService(connection);

            // Every page is read before any row changes, so updating a column the WHERE tests cannot
            // move rows between pages.
            var rows = new List<Entity>();
            EntityCollection serviceresults;
            // Paging stops once the server reports no more records or TOP rows are held; the last
            // page can overshoot, so TOP 12000 may collect 15000 rows.
            do
            {
                // Cancelling while reading returns before any record is changed.
                if (context.DocumentContext.CancellationToken.IsCancellationRequested)
                    return;
                serviceresults = await service.RetrieveMultipleAsync(qe);
                rows.AddRange(serviceresults.Entities);
                qe.PageInfo.PageNumber++;
                qe.PageInfo.PagingCookie = serviceresults.PagingCookie;
            }
            while (serviceresults.MoreRecords && (top == null || rows.Count < top));

            var attributeManager = new AttributeValueManager(metadataCache, source.Name, set.Tokens);
            int count = 0;
            // Take trims the overshoot, so the 15000 collected rows above give exactly 12000
            // updates; without TOP every collected row is taken.
            foreach (var e in rows.Take(top ?? rows.Count))
            {
                // Cancelling here keeps the updates already sent and skips the final count
                // message.
                if (context.DocumentContext.CancellationToken.IsCancellationRequested)
                    return;

                // A fresh entity carrying only the id ensures that only the SET fields are sent,
                // not the columns that were retrieved.
                var et = new Entity(e.LogicalName, e.Id);
                context.ContextOf = new IRecordWrapper(source, e);
                await attributeManager.UpdateEntity(et, attributeManager.Pairs, context);
                context.ContextOf = null;

                context.DocumentContext.InfoMessage(string.Format("Update {0}", e.Id));
                // Each record is its own request, so an exception here leaves the earlier records
                // already updated.
                await service.UpdateAsync(et);
                count++;
            }

            context.DocumentContext.InfoMessage(string.Format("({0} rows(s) affected)", count));
        }
    }
}
