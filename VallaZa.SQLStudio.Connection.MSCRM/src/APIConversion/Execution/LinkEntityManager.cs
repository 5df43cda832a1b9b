/*
 * Builds the join tree rooted at Source as LinkEntity objects on a QueryExpression.
 * UpdateQueryExpression links each first-level join from the root entity, applies its ON criteria
 * through CriteriaManager and selects its columns. AddChild then recurses so deeper joins nest
 * under their parent link. Columns come from ParserContext.RequiredAttributes whose alias matches
 * the link's alias, and a "*" among them switches the link to all columns.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Abstractions;
using VallaZa.SQLStudio.SQLParser.Models;
using VallaZa.Wpf.Crm2011;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution
{
    public class LinkEntityManager
    {
        private SourceTable Source;
        private ParserContext ParserContext;
        private MetadataCacheAsync metadataCache;

        public LinkEntityManager(MetadataCacheAsync metadataCache, ParserContext ParserContext, SourceTable Source)
        {
            this.metadataCache = metadataCache;
            this.Source = Source;
            this.ParserContext = ParserContext;
        }

        public async Task UpdateQueryExpression(QueryExpression qe, IStatementContext context)
        {
            // A null Source or one with no joins leaves qe unchanged.
            if (Source != null)
            {
                if (Source.ChildJoins.Count > 0)
                {
                    for (int i = 0; i < Source.ChildJoins.Count; i++)
                    {
                        SourceTable x = Source.ChildJoins[i];

                        // The join runs from ParentField on the parent entity to JoinField on the
                        // joined table; INNER becomes Inner and any other join type becomes
                        // LeftOuter.
                        LinkEntity le = new LinkEntity(Source.Name, x.Name, x.ParentField, x.JoinField, (x.Join == JoinTypes.INNER ? JoinOperator.Inner : JoinOperator.LeftOuter));
                        // Columns are matched by this alias, so an unaliased join is matched by
                        // its table name.
                        le.EntityAlias = x.Alias ?? x.Name;

                        // Without a ParserContext no columns are added; Distinct drops repeated
                        // QueryColumns before the alias filter runs.
                        var leFields = ParserContext == null ? new List<QueryColumn>() : ParserContext.RequiredAttributes.Distinct().Where(g => g.Alias == le.EntityAlias);

                        if (x.CriteriaExpression != null && x.CriteriaExpression.Count > 0)
                        {
                            var m = new CriteriaManager(metadataCache, x.CriteriaExpression, x);

                            await m.UpdateQueryExpression(le, context);
                        }

                        foreach (var s in leFields)
                            le.Columns.AddColumn(s.Name);

                        // For example, columns name and * become an empty list with AllColumns
                        // set.
                        if (le.Columns.Columns.Contains("*"))
                        {
                            le.Columns.Columns.Clear();
                            le.Columns.AllColumns = true;
                        }

                        qe.LinkEntities.Add(le);

                        if (x.ChildJoins.Count > 0)
                            AddChild(le, x);
                    }
                }
            }
        }

        /// <summary>
        /// Recurses depth-first, linking each child from its parent's entity; these deeper joins
        /// get columns, but this method applies no criteria to them.
        /// </summary>
        public void AddChild(LinkEntity parentLE, SourceTable parent)
        {
            for (int i = 0; i < parent.ChildJoins.Count; i++)
            {
                SourceTable x = parent.ChildJoins[i];

                LinkEntity le = new LinkEntity(parentLE.LinkToEntityName, x.Name, x.ParentField, x.JoinField, (x.Join == JoinTypes.INNER ? JoinOperator.Inner : JoinOperator.LeftOuter));
                le.EntityAlias = x.Alias ?? x.Name;

                var leFields = ParserContext == null ? new List<QueryColumn>() : ParserContext.RequiredAttributes.Distinct().Where(g => g.Alias == le.EntityAlias);

                foreach (var s in leFields)
                    le.Columns.AddColumn(s.Name);

                if (le.Columns.Columns.Contains("*"))
                {
                    le.Columns.Columns.Clear();
                    le.Columns.AllColumns = true;
                }

                parentLE.LinkEntities.Add(le);

                if (x.ChildJoins.Count > 0)
                    AddChild(le, x);
            }
        }
    }
}
