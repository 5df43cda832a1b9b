/*
 * Turns the WHERE tokens held by the CriteriaParser base into Xrm SDK filters and attaches them to
 * a QueryExpression or to a LinkEntity's join criteria. A public UpdateQueryExpression parses the
 * tokens into a CriteriaExpression tree. An ApplyExpression overload then builds the root filter,
 * ConvertExpression recurses into nested groups, and ConvertToken turns each comparison into a
 * ConditionExpression. Every attribute is checked against entity details from the shared metadata
 * cache, and each value is converted by way of the attribute's type before it is added. Table
 * aliases in the tokens are resolved from the Source table, so top-level conditions can target
 * joined entities.
 */
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Query;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Models;
using VallaZa.Wpf.Crm2011;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution
{
    public class CriteriaManager : CriteriaParser
    {
        /// <summary>
        /// Supplies the attribute list for each entity; ConvertToken awaits it once for every
        /// condition it builds.
        /// </summary>
        private MetadataCacheAsync metadataCache;

        /// <summary>
        /// whereTokens and Source go to the base parser; Source is the table the criteria belong
        /// to, either the query root or a single join when LinkEntityManager builds this manager.
        /// </summary>
        public CriteriaManager(MetadataCacheAsync metadataCache, List<string> whereTokens, SourceTable Source) : base(whereTokens, Source)
        {
            this.metadataCache = metadataCache;
        }

        public async Task UpdateQueryExpression(QueryExpression qe, IStatementContext context)
        {
            // ToList hands the parser a fresh list, so whatever ParseExpressions does with it
            // leaves whereTokens intact, and a later call parses the full clause again.
            var e = base.ParseExpressions(whereTokens.ToList(), context);

            await ApplyExpression(qe, e, context);
        }

        /// <summary>
        /// The join variant puts the filter into the link's LinkCriteria, so it restricts the
        /// linked rows as part of the join instead of filtering the root entity.
        /// </summary>
        public async Task UpdateQueryExpression(LinkEntity le, IStatementContext context)
        {
            var e = base.ParseExpressions(whereTokens.ToList(), context);

            await ApplyExpression(le, e, context);
        }

        private async Task ApplyExpression(LinkEntity le, CriteriaExpression e, IStatementContext context)
        {
            var fe = new FilterExpression();

            // AND maps to And; any other operator, OR included, gives Or. The same mapping recurs
            // in every filter builder below.
            switch (e.LogicalOperator)
            {
                case VallaZa.SQLStudio.SQLParser.Models.LogicalOperator.AND:
                    fe.FilterOperator = Microsoft.Xrm.Sdk.Query.LogicalOperator.And;
                    break;
                default:
                    fe.FilterOperator = Microsoft.Xrm.Sdk.Query.LogicalOperator.Or;
                    break;
            }

            foreach (var s in e.Tokens)
            {
                // Conditions are checked against the linked entity whatever alias the token
                // carries, and get no EntityName, so they apply to this link.
                ConditionExpression c = await ConvertToken(s, le.LinkToEntityName, null, context);

                if (c != null)
                    fe.AddCondition(c);
            }

            foreach (var s in e.Expressions)
            {
                FilterExpression f = await ConvertExpression(s, le.LinkToEntityName, context);

                if (f != null)
                    fe.AddFilter(f);
            }

            // It is added as a child of LinkCriteria, so conditions already there stay and are
            // combined under LinkCriteria's own operator.
            le.LinkCriteria.AddFilter(fe);
        }

        private async Task ApplyExpression(QueryExpression qe, CriteriaExpression e, IStatementContext context)
        {
            var fe = new FilterExpression();

            switch (e.LogicalOperator)
            {
                case VallaZa.SQLStudio.SQLParser.Models.LogicalOperator.AND:
                    fe.FilterOperator = Microsoft.Xrm.Sdk.Query.LogicalOperator.And;
                    break;
                default:
                    fe.FilterOperator = Microsoft.Xrm.Sdk.Query.LogicalOperator.Or;
                    break;
            }

            foreach (var s in e.Tokens)
            {
                // A token without an alias refers to Source; an aliased one is resolved through
                // FindAlias from Source. Example: for WHERE c.fullname = 'x', where c aliases a
                // joined contact table, the lookup gives that join, so fullname is checked on
                // contact and the condition's EntityName becomes c. If the lookup returns Source
                // itself, the alias is dropped and the condition applies to the root entity.
                SourceTable attributeReferencedSource = s.TableAlias == null ? Source : base.FindAlias(Source, s.TableAlias ?? qe.EntityName);
                ConditionExpression c = await ConvertToken(s, attributeReferencedSource.Name, (attributeReferencedSource == Source ? null : (attributeReferencedSource.Alias ?? attributeReferencedSource.Name)), context);

                if (c != null)
                    fe.AddCondition(c);
            }

            foreach (var s in e.Expressions)
            {
                // Nested groups recurse with the root entity name, and their tokens still resolve
                // aliases from Source.
                FilterExpression f = await ConvertExpression(s, qe.EntityName, context);

                if (f != null)
                    fe.AddFilter(f);
            }

            // The filter is nested under qe.Criteria, not substituted for it, so criteria added
            // earlier remain and are joined by Criteria's own operator.
            qe.Criteria.AddFilter(fe);
        }

        /// <summary>
        /// Builds one filter per group and recurses for deeper groups. If the parser yields an AND
        /// group holding a = 1 and an OR group holding b = 2 and c = 3, the result is an And filter
        /// with a's condition plus a child Or filter with b and c. Unlike ApplyExpression, it
        /// returns the filter for the caller to attach.
        /// </summary>
        private async Task<FilterExpression> ConvertExpression(CriteriaExpression e, string EntityName, IStatementContext context)
        {
            var fe = new FilterExpression();

            switch (e.LogicalOperator)
            {
                case VallaZa.SQLStudio.SQLParser.Models.LogicalOperator.AND:
                    fe.FilterOperator = Microsoft.Xrm.Sdk.Query.LogicalOperator.And;
                    break;
                default:
                    fe.FilterOperator = Microsoft.Xrm.Sdk.Query.LogicalOperator.Or;
                    break;
            }

            foreach (var s in e.Tokens)
            {
                SourceTable attributeReferencedSource = s.TableAlias == null ? Source : base.FindAlias(Source, s.TableAlias ?? EntityName);
                ConditionExpression c = await ConvertToken(s, attributeReferencedSource.Name, (attributeReferencedSource == Source ? null : (attributeReferencedSource.Alias ?? attributeReferencedSource.Name)), context);

                if (c != null)
                    fe.AddCondition(c);
            }

            foreach (var s in e.Expressions)
            {
                FilterExpression f = await ConvertExpression(s, EntityName, context);

                if (f != null)
                    fe.AddFilter(f);
            }

            return fe;
        }

        /// <summary>
        /// Builds one condition. An attribute that is not in the entity metadata stops the whole
        /// conversion with an InfoException that reports the attribute and entity names.
        /// </summary>
        private async Task<ConditionExpression> ConvertToken(CriteriaToken token, string EntityName, string Alias, IStatementContext context)
        {
            // The matched metadata supplies the logical name written into the condition and the
            // type code used to convert every value.
            var x = await metadataCache.GetEntityDetails(EntityName);
            var metadata = x.Atributes.FirstOrDefault(g => g.LogicalName.Is(token.Attribute));

            if (metadata == null)
                throw new InfoException(string.Format("[{0}] does not exist on [{1}]", token.Attribute, EntityName));

            var c = new ConditionExpression();

            // Set only when the attribute belongs to a joined table, so a condition in the root
            // criteria can point at that link's alias.
            if (Alias != null)
                c.EntityName = Alias;

            c.AttributeName = metadata.LogicalName;

            // Operators split by arity: Null and NotNull add no values, comparison operators read
            // only Values[0], and In or NotIn convert every value in order.
            switch (token.Operator)
            {
                #region Unary Operations

                case Operator.Null:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.Null;
                    break;
                case Operator.NotNull:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.NotNull;
                    break;

                #endregion Unary Operations

                #region Binary Operations

                case Operator.Like:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.Like;
                    // The value goes through ConditionTypeConverter.Fix for this entity and
                    // attribute, then Evaluate with the context and the attribute's equivalent
                    // type; any values after Values[0] are not read.
                    c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, token.Values[0]).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));
                    break;
                case Operator.NotLike:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.NotLike;
                    c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, token.Values[0]).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));
                    break;
                case Operator.Equal:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.Equal;
                    c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, token.Values[0]).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));
                    break;
                case Operator.NotEqual:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.NotEqual;
                    c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, token.Values[0]).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));
                    break;
                case Operator.GreaterThen:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.GreaterThan;
                    c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, token.Values[0]).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));
                    break;
                case Operator.GreaterThenOrEquals:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.GreaterEqual;
                    c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, token.Values[0]).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));
                    break;
                case Operator.LessThen:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.LessThan;
                    c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, token.Values[0]).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));
                    break;
                case Operator.LessThenOrEquals:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.LessEqual;
                    c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, token.Values[0]).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));
                    break;

                #endregion Binary Operations

                #region Multary Operations

                case Operator.In:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.In;

                    // An empty Values list yields an In condition with no values.
                    foreach (var v in token.Values)
                        c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, v).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));

                    break;
                case Operator.NotIn:
                    c.Operator = Microsoft.Xrm.Sdk.Query.ConditionOperator.NotIn;

                    foreach (var v in token.Values)
                        c.Values.Add(await ConditionTypeConverter.Fix(EntityName, c.AttributeName, v).Evaluate(context, metadata.AttributeTypeCode.Equivalent()));
                    break;

                #endregion Multary Operations

                default:
                    // Any operator not handled above stops the whole conversion, with the
                    // operator's name as the message.
                    throw new NotImplementedException(token.Operator.ToString());
            }

            return c;
        }
    }
}
