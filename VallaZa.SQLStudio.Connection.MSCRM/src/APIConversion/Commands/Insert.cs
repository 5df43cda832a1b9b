/*
 * Runs a parsed INSERT statement against the CRM organization service, building the request from
 * the SET clause's attribute pairs. A listmember target is sent as AddListMembersListRequest, and
 * an intersect entity is sent as AssociateRequest with the relationship named after that entity.
 * Any other entity is filled as a Microsoft.Xrm.Sdk.Entity and created with CreateAsync. In debug
 * mode each branch shows its serialized request or entity instead of sending it.
 */
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Client;
using Microsoft.Xrm.Client.Services;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Commands.Clauses;
using VallaZa.Wpf.Crm2011;
using VallaZa.Wpf.Crm2011.Models;
using VallaZa.Wpf.Crm2011.Models.IMetadata;

using VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Commands
{
    /// <summary>
    /// Takes its parsed clauses from the base INSERT command and uses metadataCache for entity
    /// metadata and for resolving the SET values.
    /// </summary>
    public class Insert : VallaZa.SQLStudio.SQLParser.Commands.Insert, IStatement
    {
        MetadataCacheAsync metadataCache;

        public Insert(MetadataCacheAsync metadataCache, List<string> tokens)
            : base(tokens)
        {
            this.metadataCache = metadataCache;
        }

        public override async Task Execute(IStatementContext context)
        {
            await ExecuteInsert(context, false);
        }

        private async Task ExecuteInsert(IStatementContext context, bool DebugMode)
        {
            // The connection is set up before the branch is chosen, so the connection string is
            // parsed even in debug mode, where nothing is sent.
            CrmConnection connection = CrmConnection.Parse(ApplicationData.Instance.ViewModel.IConnect.IConnectionString.ConnectionString);
            using OrganizationService service = new OrganizationService(connection);

            var et = new Microsoft.Xrm.Sdk.Entity(engine.Parser<EntityNameClauseParser>().Source.Name);

            // Built from the SET tokens; its Pairs are passed into whichever branch below applies,
            // either to fill a request or to set entity attributes.
            var attributeManager = new AttributeValueManager(metadataCache, et.LogicalName, engine.Parser<SetClauseParser>().Tokens);

            // m is only used to detect an intersect entity; when m is null the ?. check yields
            // null, so the record goes down the plain create path.
            var m = await metadataCache.GetEntityDetails(et.LogicalName);
            // Members are added through the list request filled from the pairs, not by creating a
            // listmember record.
            if (et.LogicalName == "listmember")
            {
                Microsoft.Crm.Sdk.Messages.AddListMembersListRequest req = new AddListMembersListRequest();
                await attributeManager.UpdateRequest(req, attributeManager.Pairs, context);

                // Debug mode shows the serialized request and sends nothing.
                if(context.DocumentContext.IsDebug)
                {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AddListMembersListRequest));

                    using (StringWriter textWriter = new StringWriter())
                    {
                        serializer.Serialize(textWriter, req);

                        var textResult = new TextResult("Command");
                        textResult.AddText(textWriter.ToString());
                        context.DocumentContext.AddBeforeLast(textResult);
                    }
                }
                else
                {
                    await service.ExecuteAsync(req);

                    context.DocumentContext.InfoMessage(string.Format("AddListMembersListRequest Executed"));
                }
            }
            else if (m?.IsIntersect == true)
            {
                // UpdateRequest fills in the records to link from the pairs; the relationship name
                // is the intersect entity's logical name.
                AssociateRequest req = new AssociateRequest() { Relationship = new Relationship(et.LogicalName) };
                await attributeManager.UpdateRequest(req, attributeManager.Pairs, context);

                if (context.DocumentContext.IsDebug)
                {
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(AssociateRequest));

                    using (StringWriter textWriter = new StringWriter())
                    {
                        serializer.Serialize(textWriter, req);

                        var textResult = new TextResult("Command");
                        textResult.AddText(textWriter.ToString());
                        context.DocumentContext.AddBeforeLast(textResult);
                    }
                }
                else
                {
                    await service.ExecuteAsync(req);

                    context.DocumentContext.InfoMessage(string.Format("AssociateRequest Executed"));
                }
            }
            else
            {
                // For ordinary entities the SET values become attributes on et.
                await attributeManager.UpdateEntity(et, attributeManager.Pairs, context);

                if (context.DocumentContext.IsDebug)
                {
                    // The entity is serialized through the SerializationHelpers.Entity wrapper
                    // built from et.
                    System.Xml.Serialization.XmlSerializer serializer = new System.Xml.Serialization.XmlSerializer(typeof(VallaZa.Wpf.Crm2011.SerializationHelpers.Entity));

                    using (StringWriter textWriter = new StringWriter())
                    {
                        serializer.Serialize(textWriter, new VallaZa.Wpf.Crm2011.SerializationHelpers.Entity(et));

                        var textResult = new TextResult("Command");
                        textResult.AddText(textWriter.ToString());
                        context.DocumentContext.AddBeforeLast(textResult);
                    }
                }
                else
                {
                    // CreateAsync returns the new record's id, which is reported to the user.
                    var ret = await service.CreateAsync(et);

                    context.DocumentContext.InfoMessage(string.Format("Record Created ({0})", ret));
                }
            }
        }
    }
}
