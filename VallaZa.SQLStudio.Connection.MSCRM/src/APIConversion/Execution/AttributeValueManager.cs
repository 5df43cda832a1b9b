/*
 * Turns SQL-style attribute assignments into Dynamics CRM SDK values and writes them into an
 * entity or into associate and list-member requests. The assignments arrive either as a raw token
 * list, which ConvertToPairs parses into attribute/expression pairs, or as tokens that are already
 * parsed. The pairs are kept in Pairs. Each UpdateEntity or UpdateRequest call evaluates the
 * expressions in a given statement context and converts the results by the attribute's metadata
 * type. Attribute names are checked against the entity details that the shared MetadataCacheAsync
 * returns.
 */
using System;
using System.Linq;
using System.Text;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using System.Collections.Generic;
using Microsoft.Xrm.Sdk.Metadata.Query;
using Microsoft.Xrm.Sdk.Query;
using VallaZa.SQLStudio.SQLParser;
using VallaZa.SQLStudio.SQLParser.Expressions;
using VallaZa.Wpf.Crm2011;
using VallaZa.Wpf.Crm2011.Models;
using EntityReference = Microsoft.Xrm.Sdk.EntityReference;

namespace VallaZa.SQLStudio.Connection.MSCRM.APIConversion.Execution
{
    public class AttributeValueManager : IAttributeValueManager
    {
        /// <summary>
        /// Cache used to look up entity and attribute metadata; every conversion depends on it.
        /// </summary>
        private MetadataCacheAsync metadataCache;

        /// <summary>
        /// Assignments in statement order, keyed by attribute logical name; a null value means an
        /// explicit NULL assignment.
        /// </summary>
        public List<KeyValuePair> Pairs { get; set; }

        /// <summary>
        /// Parses the raw tokens at construction time, so syntax errors and unknown attributes are
        /// raised here. The caller's token list is emptied by the parse.
        /// </summary>
        public AttributeValueManager(MetadataCacheAsync metadataCache, string LogicalName, List<string> tokens)
        {
            this.metadataCache = metadataCache;
            var pairTask = ConvertToPairs(LogicalName, tokens);
            // The constructor blocks until parsing finishes; any failure surfaces from Wait
            // wrapped in an AggregateException.
            pairTask.Wait();
            Pairs = pairTask.Result;
        }

        /// <summary>
        /// Takes already parsed assignments as they are, without checking them against metadata.
        /// </summary>
        public AttributeValueManager(MetadataCacheAsync metadataCache, string LogicalName, List<AttributeAssignmentToken> tokens)
        {
            this.metadataCache = metadataCache;
            Pairs = tokens.Select(g => new KeyValuePair(g.Attribute, g.Value)).ToList();
        }
        
        /// <summary>
        /// Walks the pairs in order and evaluates each one into an SDK-typed attribute value on the
        /// entity. A pair that names the primary id attribute sets entity.Id instead of an
        /// attribute. Throws InfoException when the entity or an attribute is not in the cache.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateEntity(Entity entity, List<KeyValuePair> tokens, IStatementContext context)
        {
            var metadata = await metadataCache.GetEntityDetails(entity.LogicalName);

            if (metadata == null)
            {
                throw new InfoException(entity.LogicalName + " is not a valid entity");
            }
            
            foreach (KeyValuePair pair in tokens)
            {
                // Keys are matched to metadata with the Is extension; the stored attribute uses
                // the metadata's logical name, not the key's spelling.
                var attribute = metadata.Atributes.FirstOrDefault(g => g.LogicalName.Is(pair.Key));
                if (attribute == null) throw new InfoException(pair.Key + " could not be found in the local metadata cache");

                // An explicit NULL is stored as a null attribute without evaluating anything.
                if (pair.Value == null)
                {
                    entity.Attributes[attribute.LogicalName] = null;
                }
                else
                {
                    // The expression is evaluated as the variable type that corresponds to the
                    // attribute's CRM type.
                    var value = await pair.Value.Evaluate(context, attribute.AttributeTypeCode.Equivalent());
                    if (value != null)
                    {
                        // Lookup-style attributes need an EntityReference, so a bare Guid or
                        // string is turned into one here; any other value type is stored
                        // unchanged.
                        if (attribute.AttributeTypeCode == AttributeTypeCode.Customer || attribute.AttributeTypeCode == AttributeTypeCode.Lookup ||
                            attribute.AttributeTypeCode == AttributeTypeCode.Owner)
                        {
                            if (value is Guid)
                            {
                                // A bare id is enough only when the lookup targets exactly one
                                // entity, because that entity supplies the reference's logical
                                // name.
                                if (attribute.LookupEntityNames.Length == 1)
                                {
                                    value = new EntityReference(attribute.LookupEntityNames[0], (Guid)value);
                                }
                                else
                                {
                                    throw new InfoException(String.Format("{0} must be an EntityReference", attribute.LogicalName));
                                }
                            }
                            else if (value is string)
                            {
                                // A string is either a bare id or "entity:id". For example,
                                // "account:<guid>" gives two parts and becomes
                                // EntityReference("account", guid).
                                var valueParts = value.ToString().Split(':');
                                if (valueParts.Length == 1)
                                {
                                    if (attribute.LookupEntityNames.Length == 1)
                                    {
                                        value = new EntityReference(attribute.LookupEntityNames[0], Guid.Parse(valueParts[0]));
                                    }
                                    else
                                    {
                                        throw new InfoException(String.Format("{0} must be an EntityReference", attribute.LogicalName));
                                    }
                                }
                                else if (valueParts.Length == 2)
                                {
                                    value = new EntityReference(valueParts[0], Guid.Parse(valueParts[1]));
                                }
                                else throw new FormatException("Invalid Entity Reference Format");
                            }
                        }
                        else if (attribute.AttributeTypeCode == AttributeTypeCode.PartyList)
                        {
                            var p = (string)ImplicitConverter.Convert(VariableType.String, value);
                            // A party list is written as comma-separated "entity:id" items and
                            // empty items are dropped. For example, "contact:G1,,account:G2"
                            // yields two Entity objects. Guid.Parse throws on an id that is not a
                            // valid GUID.
                            value = new EntityCollection(value.ToString()
                                .Split(',').Where(s => !string.IsNullOrEmpty(s)).Select(s => s.Split(':'))
                                .Select(e => new Entity(e[0], Guid.Parse(e[1]))).ToArray());
                        }
                        else
                        {
                            // The primary id is not sent as an attribute. It goes into entity.Id,
                            // and continue skips the assignment at the end of the loop.
                            if (metadata.PrimaryIdAttribute == attribute.LogicalName)
                            {
                                if (value is Guid)
                                {
                                    entity.Id = (Guid)value;
                                }
                                else
                                {
                                    entity.Id = Guid.Parse(value.ToString());
                                }
                                continue;
                            }
                            else if (attribute.AttributeTypeCode == AttributeTypeCode.Picklist || attribute.AttributeTypeCode == AttributeTypeCode.Status || attribute.AttributeTypeCode == AttributeTypeCode.State)
                            {
                                // The unboxing cast works only if the evaluated value is a boxed
                                // int; any other boxed type throws InvalidCastException.
                                value = new OptionSetValue((int) value);
                            }
                            // Money and Double evaluate as decimal; CRM takes them as Money and double.
                            else if (attribute.AttributeTypeCode == AttributeTypeCode.Money)
                                value = new Money((decimal)value);
                            else if (attribute.AttributeTypeCode == AttributeTypeCode.Double)
                                value = Convert.ToDouble(value);
                        }
                    }

                    // Values that evaluated to null, and types with no special handling, are
                    // stored exactly as evaluated.
                    entity.Attributes[attribute.LogicalName] = value;
                }
            }
        }

        /// <summary>
        /// Fills an AssociateRequest from the pairs. The first resolved reference becomes Target
        /// and the second becomes the only related entity; any later pairs are resolved but not
        /// stored. Null values are rejected because an association needs concrete records.
        /// </summary>
        internal async System.Threading.Tasks.Task UpdateRequest(AssociateRequest req, List<KeyValuePair> tokens, IStatementContext context)
        {
            // Details are looked up under the relationship's schema name, and each key is resolved
            // against that entry's attributes.
            var metadata = await metadataCache.GetEntityDetails(req.Relationship.SchemaName);
            // The related collection is created on demand so that Count can be checked below.
            if (req.RelatedEntities == null) req.RelatedEntities = new EntityReferenceCollection();
            
            foreach (KeyValuePair pair in tokens)
            {
                EntityReference r;

                var attribute = metadata.Atributes.FirstOrDefault(g => g.LogicalName.Is(pair.Key));
                if (attribute == null) throw new InfoException(pair.Key + " could not be found in the local metadata cache");

                if (pair.Value == null) throw new InfoException("AssociateRequest does not support null attributes ("+pair.Key+")");

                {
                    // Evaluated as a string so that both bare ids and "entity:id" text can be
                    // split.
                    var value = await pair.Value.Evaluate(context, VariableType.String);

                    r = null;
                    // Every branch below assigns id or throws, which satisfies definite assignment
                    // before id.HasValue is read.
                    Guid? id;
                    if (value is Guid)
                    {
                        id = (Guid) value;
                    }
                    else if (value is string)
                    {
                        var valueParts = value.ToString().Split(':');
                        // With a bare id the entity name is still unknown, so r stays null and is
                        // resolved after this block.
                        if (valueParts.Length == 1)
                        {
                            if (attribute.LookupEntityNames.Length == 1)
                            {
                                id = Guid.Parse(valueParts[0]);
                            }
                            else
                            {
                                throw new InfoException(String.Format("{0} must be an EntityReference", attribute.LogicalName));
                            }
                        }
                        else if (valueParts.Length == 2)
                        {
                            id = Guid.Parse(valueParts[1]);

                             // The "entity:id" form names the entity directly, so no metadata
                             // lookup is needed.
                             r = new EntityReference(valueParts[0],id.Value);
                        }
                        else throw new InfoException("Invalid Entity Reference Format");
                    }
                    else throw new InfoException("Invalid Entity Reference Format");


                    // For a bare id, the entity is found by searching all entity metadata for the
                    // one whose primary id attribute has the same name as this attribute. For
                    // example, an attribute named accountid resolves to the entity whose
                    // PrimaryIdAttribute is accountid.
                    if (r == null&& id.HasValue)
                    {
                        var em = (await metadataCache.GetAllEntityMetadata()).FirstOrDefault(g => g.PrimaryIdAttribute.Is(attribute.LogicalName));
                        if (em != null)
                        {
                            r = new EntityReference(em.LogicalName,id.Value);
                        }
                    }
                    

                    // Reached when no entity owns this attribute as its primary id.
                    if (r == null)
                    {
                        throw new InfoException(String.Format("{0} must be an EntityReference", attribute.LogicalName));
                    }
                    
                }

                // The order of pairs decides the roles: the first becomes the target and the
                // second becomes the related record.
                if (req.Target == null)
                {
                    req.Target = r;
                }
                else if(req.RelatedEntities.Count == 0)
                {
                    req.RelatedEntities.Add(r);
                }
            }
        }
        
        /// <summary>
        /// Fills an AddListMembersListRequest. Only the keys listid and entityid are accepted, and
        /// any other key throws. Both accept a Guid, a bare id string, or "entity:id", where only
        /// the id part is used. A repeated entityid replaces MemberIds, so the request always holds
        /// at most one member.
        /// </summary>
        public async System.Threading.Tasks.Task UpdateRequest(AddListMembersListRequest req, List<KeyValuePair> tokens, IStatementContext context)
        {
            var metadata = await metadataCache.GetEntityDetails("listmember");

            foreach (KeyValuePair pair in tokens)
            {
                if (pair.Value == null) throw new InfoException("AddListMembersListRequest does not support null attributes (" + pair.Key + ")");
                var value = await pair.Value.Evaluate(context, VariableType.String);

                if (pair.Key.Is("listid"))
                {
                    if (value is Guid)
                    {
                        req.ListId = (Guid)value;
                    }
                    else if (value is string)
                    {
                        var valueParts = value.ToString().Split(':');
                        // A string is split on ':' so that the "entity:id" form can supply just
                        // the id part.
                        if (valueParts.Length == 1)
                        {
                            req.ListId = Guid.Parse(valueParts[0]);
                        }
                        if (valueParts.Length == 2)
                        {
                            req.ListId = Guid.Parse(valueParts[1]);
                        }
                    }
                    else throw new InfoException("Wrong datatype of ListId");
                }
                else if(pair.Key.Is("entityid"))
                {
                    if (value is Guid)
                    {
                        req.MemberIds = new []{ (Guid)value };
                    }
                    else if (value is string)
                    {
                        var valueParts = value.ToString().Split(':');
                        if (valueParts.Length == 1)
                        {
                            req.MemberIds = new[] { Guid.Parse(valueParts[0]) };
                        }
                        if (valueParts.Length == 2)
                        {
                            req.MemberIds = new[] { Guid.Parse(valueParts[1]) };
                        }
                    }
                    else throw new InfoException("Wrong datatype of entityid");
                }
                else
                {
                    throw new InfoException("AddListMembersListRequest does not support (" + pair.Key + ")");
                }
            }
        }

        /// <summary>
        /// Converts one raw token into a value for an attribute's CRM type. It runs the token
        /// through OperationEvaluator as the matching variable type and parses the resulting
        /// string. An empty or null token yields null.
        /// </summary>
        private object ConvertValueForRequest(AtributeMetadata metadata, string token, StatementContext context)
        {
            if (string.IsNullOrEmpty(token))
            {
                return null;
            }

            switch (metadata.AttributeTypeCode)
            {
                case AttributeTypeCode.String:
                case AttributeTypeCode.EntityName:
                case AttributeTypeCode.Memo:
                    // Text types are evaluated as strings and have their surrounding quotes
                    // removed.
                    return OperationEvaluator.Execute(VariableType.String, context, new[] { token }).RemoveQuotes();
                case AttributeTypeCode.Integer:
                    return int.Parse(OperationEvaluator.Execute(VariableType.Int, context, new[] { token }));
                case AttributeTypeCode.DateTime:
                    return DateTime.Parse(OperationEvaluator.Execute(VariableType.Date, context, new[] { token }));
                case AttributeTypeCode.BigInt:
                    return long.Parse(OperationEvaluator.Execute(VariableType.Long, context, new[] { token }));
                case AttributeTypeCode.Boolean:
                    // Booleans are parsed straight from the token without evaluation, so only the
                    // literal text true or false (in any case) is accepted.
                    return bool.Parse(token);
                case AttributeTypeCode.Decimal:
                    return decimal.Parse(OperationEvaluator.Execute(VariableType.Decimal, context, new[] { token }));
                case AttributeTypeCode.Double:
                    return double.Parse(OperationEvaluator.Execute(VariableType.Decimal, context, new[] { token }));
                case AttributeTypeCode.Uniqueidentifier:
                    return Guid.Parse(OperationEvaluator.Execute(VariableType.Guid, context, new[] { token }).RemoveQuotes());
                case AttributeTypeCode.Customer:
                case AttributeTypeCode.Lookup:
                case AttributeTypeCode.Owner:
                    // The evaluated Guid text is expected to be wrapped in one character on each
                    // side, which Substring(1, Length - 2) strips before parsing.
                    var v = OperationEvaluator.Execute(VariableType.Guid, context, new[] { token });
                    if (metadata.LookupEntityNames != null)
                    {
                        // With a single lookup target a bare id is enough. With several targets
                        // the value must carry its entity as "entity:id".
                        if (metadata.LookupEntityNames.Length == 1)
                        {
                            return new EntityReference(metadata.LookupEntityNames[0], Guid.Parse(v.Substring(1, v.Length - 2)));
                        }
                        else
                        {
                            if (v.Contains(":"))
                            {
                                // The outer quotes are stripped before splitting into type and id.
                                string[] split = v.Substring(1, v.Length - 2).Split(':');
                                if (split.Length != 2) throw new System.FormatException("Invalid Entity Reference Format");
                                return new EntityReference(split[0], Guid.Parse(split[1]));
                            }
                            else
                            {
                                throw new System.FormatException("Invalid Entity Reference Format");
                            }
                        }
                    }
                    else
                    {
                        // Without lookup target metadata, a plain Guid is returned instead of an
                        // EntityReference.
                        return Guid.Parse(v.Substring(1, v.Length - 2));
                    }
                case AttributeTypeCode.Money:
                    // Money comes back as a plain decimal here, not wrapped in Money.
                    return decimal.Parse(OperationEvaluator.Execute(VariableType.Decimal, context, new[] { token }));
                case AttributeTypeCode.Picklist:
                    // Picklists are wrapped in OptionSetValue, while Status and State below are
                    // returned as plain ints.
                    return new OptionSetValue(int.Parse(OperationEvaluator.Execute(VariableType.Int, context, new[] { token })));
                case AttributeTypeCode.Status:
                    return int.Parse(OperationEvaluator.Execute(VariableType.Int, context, new[] { token }));
                case AttributeTypeCode.State:
                    return int.Parse(OperationEvaluator.Execute(VariableType.Int, context, new[] { token }));
                default:
                    throw new NotSupportedException(string.Format("Attribute Type '{0}' not support in query", metadata.AttributeTypeCode.ToString()));
            }
        }

        /// <summary>
        /// Consumes the token list from the front, one assignment at a time, in the form name, "=",
        /// value, followed by an optional ",". For example, [name, =, 'x', ",", telephone1, =,
        /// NULL] yields (name, expression) and (telephone1, null). The caller's list is emptied as
        /// it goes.
        /// </summary>
        private async System.Threading.Tasks.Task<List<KeyValuePair>> ConvertToPairs(string LogicalName, List<string> tokens)
        {
            List<KeyValuePair> results = new List<KeyValuePair>();
            var metadata = await metadataCache.GetEntityDetails(LogicalName);
            if (metadata == null) throw new InfoException(LogicalName + " is not a valid entity");
            
            ExpressionParser parser = new ExpressionParser(null);
            while (tokens.Count > 0)
            {
                // Attribute names must match the metadata logical name exactly, because == is an
                // ordinal, case-sensitive comparison.
                var matchedMetadata = metadata.Atributes.FirstOrDefault(g => g.LogicalName == tokens[0]);

                if (matchedMetadata == null)
                {
                    throw new NotSupportedException(tokens[0] + " is not a valid attribute");
                }

                // Checked after the name lookup, so an unknown name is reported before a missing
                // "=" or value.
                if (tokens.Count < 3) throw new Exception("Syntax Error");

                if (tokens[1] != "=") throw new NotSupportedException("Operator Not Supported");

                // NULL is recognised in any letter case and stored as a null expression, so
                // nothing is evaluated for it later.
                if (String.Equals(tokens[2], "NULL", StringComparison.InvariantCultureIgnoreCase))
                {
                    results.Add(new KeyValuePair(matchedMetadata.LogicalName, null));
                    tokens.RemoveAt(0);
                    tokens.RemoveAt(0);
                    tokens.RemoveAt(0);
                }
                else
                {

                    tokens.RemoveAt(0);
                    tokens.RemoveAt(0);//Remove both the = and Attribute Name
                    // The parser reads the value expression from the same shared list. The comma
                    // check below expects the expression's tokens to have been removed by this
                    // call.
                    results.Add(new KeyValuePair(matchedMetadata.LogicalName, parser.Parse(tokens)));
                }

                // Any remaining assignment must be separated by a comma; trailing tokens of any
                // other kind are a syntax error.
                if (tokens.Count > 0)
                {
                    if (tokens[0] != ",")
                        throw new FormatException("Invalid Syntax");
                    tokens.RemoveAt(0);
                }
            }

            return results;
        }
    }
}
