/*
 * Runs a parsed DELETE statement against the CRM organization service. It builds a QueryExpression
 * from the entity name, TOP, ORDER BY, WHERE and link clauses, then fetches matching records page
 * by page and removes each one. Records are removed in one of three ways: a listmember record
 * through RemoveMemberListRequest, an intersect entity record through DisassociateRequest, and any
 * other record through a plain delete. In debug mode the serialized query is shown and nothing is
 * removed. The number of records processed is reported at the end.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;

using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System.Xml.Serialization;
using System.IO;
using VallaZa.Wpf.Crm2011;
using VallaZa.Wpf.Crm2011.Models;
using EntityReference = Microsoft.Xrm.Sdk.EntityReference;
using QueryExpression = Microsoft.Xrm.Sdk.Query.QueryExpression;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;

using VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Commands
{
    /// <summary>
    /// Takes its parsed clauses from the base DELETE command; metadataCache supplies the target
    /// entity's metadata and, for intersect entities, the metadata of every entity.
    /// </summary>
    public class Delete : VallaZa.SQLStudio.SQLParser.Commands.Delete, IStatement
    {
        MetadataCacheAsync metadataCache;

        public Delete(MetadataCacheAsync metadataCache, List<string> tokens)
            : base(tokens)
        {
            this.metadataCache = metadataCache;
        }

        public override async Task Execute(IStatementContext context)
        {
            // The false argument does not choose debug output; that choice comes from the
            // document's IsDebug flag inside ExecuteDelete.
            await ExecuteDelete(context, false);
        }

        private async Task ExecuteDelete(IStatementContext context, bool DebugMode)
        {
            // The metadata gives the primary id attribute and tells whether the target is an
            // intersect entity, and both shape the query and the delete branch.
            var metadata = await metadataCache.GetEntityDetails(engine.Parser<EntityNameClauseParser>().Source.Name);
            var qe = new QueryExpression(engine.Parser<EntityNameClauseParser>().Source.Name);

            var top = engine.Parser<TopClauseParser>().TOP;
            // With no TOP clause and the default limit setting on, that limit becomes the cap and
            // the user is told; with the setting off there is no cap.
            if (top == null)
            {
                if (ApplicationData.Instance.Settings.mscrm_default_limit_enabled)
                {
                    top = ApplicationData.Instance.Settings.mscrm_default_limit_value;
                    if (qe.EntityName != null)
                        context.DocumentContext.InfoMessage("Defaulting to DELETE TOP " + ApplicationData.Instance.Settings.mscrm_default_limit_value);
                }
            }

            // Page size is TOP when it is below 5000, otherwise 5000: TOP 120 fetches pages of
            // 120, while TOP 7000 or no TOP fetches pages of 5000, and the count checks below
            // still stop at 7000.
            qe.PageInfo = new PagingInfo
            {
                Count = top != null && top < 5000 ? (int)top : 5000,
                PageNumber = 1,
            };

            // A plain delete only needs the record id; the columns added below feed the
            // list-member and disassociate requests.
            var primaryId = metadata.PrimaryIdAttribute;
            qe.ColumnSet.AddColumn(primaryId);

            if (qe.EntityName == "listmember")
            {
                // RemoveMemberListRequest takes the list id and the member's entity id, not the
                // listmember id, so both columns must be fetched.
                if (!qe.ColumnSet.Columns.Contains("entityid"))
                {
                    qe.ColumnSet.AddColumn("entityid");
                }
                if (!qe.ColumnSet.Columns.Contains("listid"))
                {
                    qe.ColumnSet.AddColumn("listid");
                }
            }
            else if (metadata.IsIntersect == true)
            {
                // Every Uniqueidentifier column is fetched so that the ids of the two linked
                // records are on hand for the DisassociateRequest.
                foreach (var item in metadata.Atributes)
                {
                    if (item.AttributeTypeCode == AttributeTypeCode.Uniqueidentifier)
                    {
                        if (!qe.ColumnSet.Columns.Contains(item.LogicalName))
                        {
                            qe.ColumnSet.AddColumn(item.LogicalName);
                        }
                    }
                }
            }

            var sortManager = new SortManager(engine.Parser<OrderByClauseParser>().orderTokens, engine.Parser<EntityNameClauseParser>().Source);
            sortManager.UpdateQueryExpression(qe);

            var criteriaManager = new CriteriaManager(metadataCache, engine.Parser<WhereClauseParser>().Tokens, engine.Parser<EntityNameClauseParser>().Source);

            await criteriaManager.UpdateQueryExpression(qe, context);

            var linkEntityManager = new LinkEntityManager(metadataCache, null, engine.Parser<EntityNameClauseParser>().Source);
            await linkEntityManager.UpdateQueryExpression(qe, context);

            // Debug mode returns here, before any connection is opened, so no record is touched
            // and no row count is reported.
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

            int count = 0;

            CrmConnection connection = CrmConnection.Parse(ApplicationData.Instance.ViewModel.IConnect.IConnectionString.ConnectionString);
            using OrganizationService service = new OrganizationService(connection);

            // The loop ends on an empty page, when no more records remain, or when TOP is reached;
            // cancellation returns at once and skips the summary message.
            while (true)
            {
                if (context.DocumentContext.CancellationToken.IsCancellationRequested)
                    return;

                // The page number is never advanced, so each pass asks for page 1 again, which
                // after the previous batch was removed holds the records not yet processed.
                var serviceresults = await service.RetrieveMultipleAsync(qe);

                if (serviceresults.Entities != null && serviceresults.Entities.Count > 0)
                {
                    foreach (Entity e in serviceresults.Entities)
                    {
                        if (context.DocumentContext.CancellationToken.IsCancellationRequested)
                            return;

                        // Checked before each removal so the count never passes top: with top 3
                        // and a page of 5, three records are removed and the loop breaks.
                        if (top != null)
                            if ((count) >= top)
                                break;

                        if (qe.EntityName == "listmember")
                        {
                            var listid = (EntityReference)e.Attributes["listid"];
                            var entityid = (EntityReference)e.Attributes["entityid"];

                            context.DocumentContext.InfoMessage(string.Format("RemoveMemberListRequest listid={1},entityid={2} (listmemberid={0})", e.Id, listid.Id, entityid.Id));

                            Microsoft.Crm.Sdk.Messages.RemoveMemberListRequest req = new Microsoft.Crm.Sdk.Messages.RemoveMemberListRequest();
                            req.EntityId = entityid.Id;
                            req.ListId = listid.Id;
                            await service.ExecuteAsync(req);
                        }
                        else if (metadata.IsIntersect == true)
                        {
                            // The relationship is named after the intersect entity; Target and
                            // RelatedEntities are filled from the record's id columns below.
                            var req = new Microsoft.Xrm.Sdk.Messages.DisassociateRequest()
                            {
                                Relationship = new Relationship(metadata.LogicalName),
                                RelatedEntities = new EntityReferenceCollection(),
                            };

                            foreach (var attribute in e.Attributes)
                            {
                                // First throws if a returned column has no attribute in the entity
                                // metadata.
                                var attributeMetadata = metadata.Atributes.First(g => g.LogicalName.Is(attribute.Key));

                                // The intersect row's own primary id is skipped, so only the ids
                                // of the linked records are used.
                                if (attributeMetadata.AttributeTypeCode == AttributeTypeCode.Uniqueidentifier && attributeMetadata.LogicalName != metadata.PrimaryIdAttribute)
                                {
                                    context.DocumentContext.InfoMessage(string.Format("Attributes Type {0} {1}", attribute.Key, attribute.Value.GetType()));

                                    // The linked entity is found by matching the column name to
                                    // some entity's primary id attribute; a column that matches no
                                    // entity is ignored.
                                    var other = (await metadataCache.GetAllEntityMetadata()).FirstOrDefault(g => g.PrimaryIdAttribute.Is(attribute.Key));
                                    if (other != null)
                                    {
                                        // The first linked id becomes Target and the second the
                                        // single related entity; a third throws InfoException and
                                        // ends the whole delete.
                                        if (req.Target == null)
                                        {
                                            req.Target = new EntityReference(other.LogicalName, (Guid)attribute.Value);
                                        }
                                        else if (req.RelatedEntities.Count == 0)
                                        {
                                            req.RelatedEntities.Add(new EntityReference(other.LogicalName, (Guid)attribute.Value));
                                        }
                                        else
                                        {
                                            throw new InfoException(attribute.Key + " can't be part of this DisassociateRequest");
                                        }
                                    }
                                }
                            }
                            context.DocumentContext.InfoMessage(string.Format("DisassociateRequest {0}", e.Id));

                            await service.ExecuteAsync(req);
                        }
                        else
                        {
                            context.DocumentContext.InfoMessage(string.Format("Delete {0}", e.Id));
                            await service.DeleteAsync(e.LogicalName, e.Id);
                        }

                        // Counts every record handled by any of the three branches.
                        count++;
                    }

                    // The inner break only leaves the foreach; this check also leaves the outer
                    // loop once top is reached.
                    if (top != null)
                        if ((count) >= top)
                            break;

                    // More records means another pass; otherwise control falls through to the
                    // break below.
                    if (serviceresults.MoreRecords)
                    {
                        continue;
                    }
                }

                break;
            }

            // Only reached when the loop ends normally, not after cancellation or in debug mode.
            context.DocumentContext.InfoMessage(string.Format("({0} rows(s) affected)", count));
        }
    }
}
