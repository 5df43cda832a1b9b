// Stand-in for a CRM server (behind Microsoft.Xrm.Client, not served): one in-memory organization per service
// address, for the process's life. It checks names and value types against its metadata (OrganizationMetadata)
// and answers the messages the project sends; its faults are FaultException<OrganizationServiceFault>.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Text.RegularExpressions;
using Microsoft.Crm.Sdk.Messages;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Messages;
using Microsoft.Xrm.Sdk.Metadata;
using Microsoft.Xrm.Sdk.Query;

namespace Microsoft.Xrm.Client.Services
{
    internal class Organization : IOrganizationService
    {
        private static readonly ConcurrentDictionary<string, Organization> all = new ConcurrentDictionary<string, Organization>();
        internal static Organization At(Uri address) => all.GetOrAdd(address.AbsoluteUri.TrimEnd('/').ToLowerInvariant(), _ => new Organization());

        private static readonly Dictionary<AttributeTypeCode, Type> valueTypes = new Dictionary<AttributeTypeCode, Type>
        {
            [AttributeTypeCode.String] = typeof(string), [AttributeTypeCode.Memo] = typeof(string), [AttributeTypeCode.EntityName] = typeof(string),
            [AttributeTypeCode.Integer] = typeof(int), [AttributeTypeCode.BigInt] = typeof(long), [AttributeTypeCode.Decimal] = typeof(decimal),
            [AttributeTypeCode.Double] = typeof(double), [AttributeTypeCode.Money] = typeof(Money), [AttributeTypeCode.Boolean] = typeof(bool),
            [AttributeTypeCode.DateTime] = typeof(DateTime), [AttributeTypeCode.Uniqueidentifier] = typeof(Guid), [AttributeTypeCode.PartyList] = typeof(EntityCollection),
            [AttributeTypeCode.Picklist] = typeof(OptionSetValue), [AttributeTypeCode.State] = typeof(OptionSetValue), [AttributeTypeCode.Status] = typeof(OptionSetValue),
            [AttributeTypeCode.Lookup] = typeof(EntityReference), [AttributeTypeCode.Customer] = typeof(EntityReference), [AttributeTypeCode.Owner] = typeof(EntityReference),
        };

        private readonly Dictionary<string, List<Entity>> tables = new Dictionary<string, List<Entity>>();
        private readonly string timestamp = DateTime.UtcNow.Ticks.ToString();

        private static FaultException<OrganizationServiceFault> Fault(string message) => new FaultException<OrganizationServiceFault>(new OrganizationServiceFault { Message = message }, new FaultReason(message));

        private static EntityMetadata Meta(string entity) => OrganizationMetadata.Entities.FirstOrDefault(e => e.LogicalName == entity)
            ?? throw Fault($"The entity with a name = '{entity}' was not found in the MetadataCache.");

        private static AttributeMetadata Attribute(EntityMetadata m, string attribute) => m.Attributes.FirstOrDefault(a => a.LogicalName == attribute)
            ?? throw Fault($"'{m.LogicalName}' entity doesn't contain attribute with Name = '{attribute}'.");

        private List<Entity> Table(string entity) => tables.TryGetValue(entity, out var t) ? t : tables[entity] = new List<Entity>();

        private Entity Find(string entity, Guid id) => Table(entity).FirstOrDefault(e => e.Id == id);

        private Entity Existing(string entity, Guid id) => Find(Meta(entity).LogicalName, id) ?? throw Fault($"{entity} With Id = {id} Does Not Exist");

        private static object Get(Entity e, string attribute) => e != null && e.Attributes.TryGetValue(attribute, out var v) ? v : null;

        private void Write(EntityMetadata m, Entity record, Entity values)
        {
            foreach (var pair in values.Attributes)
            {
                var a = Attribute(m, pair.Key);
                if (pair.Value != null && valueTypes.TryGetValue(a.AttributeType.Value, out var type) && !type.IsInstanceOfType(pair.Value))
                    throw Fault($"Incorrect type of attribute value {pair.Value.GetType()}");
                if (pair.Value is EntityReference r) Existing(r.LogicalName, r.Id);
                record[a.LogicalName] = pair.Value;
            }
        }

        public Guid Create(Entity entity)
        {
            lock (this)
            {
                var m = Meta(entity.LogicalName);
                var record = new Entity(m.LogicalName, entity.Id == Guid.Empty ? Guid.NewGuid() : entity.Id);
                if (Find(m.LogicalName, record.Id) != null) throw Fault("Cannot insert duplicate key.");
                Write(m, record, entity);
                record[m.PrimaryIdAttribute] = record.Id;
                Table(m.LogicalName).Add(record);
                return record.Id;
            }
        }

        public void Update(Entity entity)
        {
            lock (this) Write(Meta(entity.LogicalName), Existing(entity.LogicalName, entity.Id), entity);
        }

        public void Delete(string entityName, Guid id)
        {
            // Only the record itself is removed here; a CRM server also deletes its N:N intersect
            // rows and cascades the delete over its relationships, so rows that point at it stay
            // in these tables.
            lock (this) Table(entityName).Remove(Existing(entityName, id));
        }

        public Entity Retrieve(string entityName, Guid id, ColumnSet columnSet)
        {
            lock (this) return Project(Meta(entityName), new Dictionary<string, Entity> { [""] = Existing(entityName, id) }, new QueryExpression(entityName) { ColumnSet = columnSet });
        }

        public void Associate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            lock (this)
                foreach (var (r, a, b) in Pairs(entityName, entityId, relationship, relatedEntities))
                {
                    if (Table(r.IntersectEntityName).Any(x => Equals(x[r.Entity1IntersectAttribute], a) && Equals(x[r.Entity2IntersectAttribute], b))) throw Fault("Cannot insert duplicate key.");
                    var id = Guid.NewGuid();
                    Table(r.IntersectEntityName).Add(new Entity(r.IntersectEntityName, id) { [Meta(r.IntersectEntityName).PrimaryIdAttribute] = id, [r.Entity1IntersectAttribute] = a, [r.Entity2IntersectAttribute] = b });
                }
        }

        public void Disassociate(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection relatedEntities)
        {
            lock (this)
                foreach (var (r, a, b) in Pairs(entityName, entityId, relationship, relatedEntities))
                    Table(r.IntersectEntityName).RemoveAll(x => Equals(x[r.Entity1IntersectAttribute], a) && Equals(x[r.Entity2IntersectAttribute], b));
        }

        /// <summary>The N:N relationship named and, per related record, the (entity 1 id, entity 2 id) of its row.</summary>
        private IEnumerable<(ManyToManyRelationshipMetadata, Guid, Guid)> Pairs(string entityName, Guid entityId, Relationship relationship, EntityReferenceCollection related)
        {
            var r = OrganizationMetadata.Entities.SelectMany(e => e.ManyToManyRelationships).FirstOrDefault(x => x.SchemaName == relationship?.SchemaName)
                ?? throw Fault($"Relationship {relationship?.SchemaName} was not found");
            var target = new EntityReference(entityName, entityId);
            foreach (var other in related ?? new EntityReferenceCollection())
            {
                var first = target.LogicalName == r.Entity1LogicalName ? target : other;
                var second = first == target ? other : target;
                if (first.LogicalName != r.Entity1LogicalName || second.LogicalName != r.Entity2LogicalName) throw Fault($"{target.LogicalName} and {other.LogicalName} are not the ends of {r.SchemaName}");
                Existing(first.LogicalName, first.Id);
                Existing(second.LogicalName, second.Id);
                yield return (r, first.Id, second.Id);
            }
        }

        public OrganizationResponse Execute(OrganizationRequest request)
        {
            lock (this)
                switch (request)
                {
                    case AssociateRequest r:
                        Associate(r.Target.LogicalName, r.Target.Id, r.Relationship, r.RelatedEntities);
                        return new AssociateResponse();
                    case DisassociateRequest r:
                        Disassociate(r.Target.LogicalName, r.Target.Id, r.Relationship, r.RelatedEntities);
                        return new DisassociateResponse();
                    case AddListMembersListRequest r:
                        var list = Existing("list", r.ListId);
                        foreach (var id in r.MemberIds.Where(id => !Table("listmember").Any(x => ((EntityReference)x["listid"]).Id == r.ListId && ((EntityReference)x["entityid"]).Id == id)))
                        {
                            var member = tables.Values.SelectMany(t => t).FirstOrDefault(x => x.Id == id && x.LogicalName != "listmember") ?? throw Fault($"Member With Id = {id} Does Not Exist");
                            Create(new Entity("listmember") { ["listid"] = list.ToEntityReference(), ["entityid"] = member.ToEntityReference() });
                        }
                        return new AddListMembersListResponse();
                    case RemoveMemberListRequest r:
                        Table("listmember").RemoveAll(x => ((EntityReference)x["listid"]).Id == r.ListId && ((EntityReference)x["entityid"]).Id == r.EntityId);
                        return new RemoveMemberListResponse();
                    case RetrieveAllEntitiesRequest r:
                        // The full metadata list is returned whatever the request's EntityFilters
                        // say; a CRM server trims each entity to the parts those filters name.
                        return new RetrieveAllEntitiesResponse { Results = { ["EntityMetadata"] = OrganizationMetadata.Entities, ["Timestamp"] = timestamp } };
                    case RetrieveEntityRequest r:
                        return new RetrieveEntityResponse { Results = { ["EntityMetadata"] = Meta(r.LogicalName) } };
                    case RetrieveTimestampRequest r:
                        return new RetrieveTimestampResponse { Results = { ["Timestamp"] = timestamp } };
                    case RetrieveVersionRequest r:
                        // This reports the version of the loaded SDK assembly, where a CRM server
                        // reports its own build.
                        return new RetrieveVersionResponse { Results = { ["Version"] = typeof(Entity).Assembly.GetName().Version.ToString() } };
                    default:
                        throw Fault($"The message {request.RequestName} is not supported here");
                }
        }

        public EntityCollection RetrieveMultiple(QueryBase query)
        {
            // A CRM server also answers FetchExpression and QueryByAttribute queries; here both
            // fault.
            var q = query as QueryExpression ?? throw Fault("Only QueryExpression is supported here");
            lock (this)
            {
                var m = Meta(q.EntityName);
                IEnumerable<Dictionary<string, Entity>> rows = Table(m.LogicalName).Select(e => new Dictionary<string, Entity> { [""] = e });
                foreach (var link in q.LinkEntities) rows = Join(rows, "", link);
                var found = rows.Where(row => Match(q.Criteria, alias => row.TryGetValue(alias ?? "", out var e) ? e : null)).ToList();
                foreach (var order in q.Orders.Reverse())
                {
                    Attribute(m, order.AttributeName);
                    Func<Dictionary<string, Entity>, object> key = row => Get(row[""], order.AttributeName);
                    var comparer = Comparer<object>.Create(Compare);
                    found = (order.OrderType == OrderType.Ascending ? found.OrderBy(key, comparer) : found.OrderByDescending(key, comparer)).ToList();
                }
                var result = found.Select(row => Project(m, row, q)).ToList();
                if (q.Distinct) result = result.GroupBy(e => string.Join("|", e.Attributes.Select(a => a.Key + "=" + Plain(a.Value)))).Select(g => g.First()).ToList();
                if (q.TopCount != null) result = result.Take(q.TopCount.Value).ToList();

                int size = q.PageInfo?.Count > 0 ? q.PageInfo.Count : 5000, page = Math.Max(q.PageInfo?.PageNumber ?? 1, 1);
                var collection = new EntityCollection(result.Skip((page - 1) * size).Take(size).ToList()) { EntityName = m.LogicalName, MoreRecords = result.Count > page * size };
                if (collection.MoreRecords) collection.PagingCookie = $"<cookie page=\"{page}\"><{m.PrimaryIdAttribute} last=\"{collection.Entities.Last().Id:B}\" /></cookie>";
                return collection;
            }
        }

        /// <summary>Each row gains the link's matching records under its alias: none drops it (inner) or keeps it (outer).</summary>
        private IEnumerable<Dictionary<string, Entity>> Join(IEnumerable<Dictionary<string, Entity>> rows, string from, LinkEntity link)
        {
            var m = Meta(link.LinkToEntityName);
            Attribute(m, link.LinkToAttributeName);
            var alias = link.EntityAlias ?? link.LinkToEntityName;
            var candidates = Table(m.LogicalName).Where(e => Match(link.LinkCriteria, a => a == null ? e : null)).ToList();
            var joined = rows.SelectMany(row =>
            {
                var parent = row.TryGetValue(from, out var p) ? Get(p, link.LinkFromAttributeName) : null;
                var matches = parent == null ? new List<Entity>() : candidates.Where(e => Compare(parent, Get(e, link.LinkToAttributeName)) == 0).ToList();
                if (matches.Count == 0) return link.JoinOperator == JoinOperator.Inner ? new Dictionary<string, Entity>[0] : new[] { row };
                return matches.Select(e => new Dictionary<string, Entity>(row) { [alias] = e });
            });
            foreach (var child in link.LinkEntities) joined = Join(joined, alias, child);
            return joined;
        }

        private bool Match(FilterExpression filter, Func<string, Entity> record)
        {
            var results = filter.Conditions.Select(c => Test(c, record(c.EntityName))).Concat(filter.Filters.Select(f => Match(f, record)));
            return filter.FilterOperator == LogicalOperator.And ? results.All(r => r) : !results.Any() || results.Any(r => r);
        }

        private bool Test(ConditionExpression c, Entity e)
        {
            if (e != null) Attribute(Meta(e.LogicalName), c.AttributeName);
            var v = Get(e, c.AttributeName);
            var first = c.Values.Count > 0 ? c.Values[0] : null;
            switch (c.Operator)
            {
                case ConditionOperator.Null: return v == null;
                case ConditionOperator.NotNull: return v != null;
                case ConditionOperator.Equal: return v != null && Compare(v, first) == 0;
                case ConditionOperator.NotEqual: return v != null && Compare(v, first) != 0;
                case ConditionOperator.GreaterThan: return v != null && Compare(v, first) > 0;
                case ConditionOperator.GreaterEqual: return v != null && Compare(v, first) >= 0;
                case ConditionOperator.LessThan: return v != null && Compare(v, first) < 0;
                case ConditionOperator.LessEqual: return v != null && Compare(v, first) <= 0;
                case ConditionOperator.In: return v != null && c.Values.Any(x => Compare(v, x) == 0);
                case ConditionOperator.NotIn: return v != null && !c.Values.Any(x => Compare(v, x) == 0);
                case ConditionOperator.Like: return v != null && Like(v, first);
                case ConditionOperator.NotLike: return v != null && !Like(v, first);
                // The date operators such as Today or LastXDays, EqualUserId, Between and text
                // operators such as BeginsWith fault here, while a CRM server evaluates them.
                default: throw Fault($"The condition operator {c.Operator} is not supported here");
            }
        }

        /// <summary>
        /// Only % and _ act as wildcards here; the bracketed character ranges of SQL LIKE, which a
        /// CRM server honours, match literally because Regex.Escape escapes the opening bracket.
        /// </summary>
        private static bool Like(object value, object pattern) =>
            Regex.IsMatch(Plain(value).ToString(), "^" + Regex.Escape(pattern.ToString()).Replace("%", ".*").Replace("_", ".") + "$", RegexOptions.IgnoreCase | RegexOptions.Singleline);

        private static object Plain(object v) => v is EntityReference r ? r.Id : v is OptionSetValue o ? o.Value : v is Money money ? money.Value : v is AliasedValue a ? Plain(a.Value) : v;

        /// <summary>As the server compares: references, option sets and money by their value; Guids and dates also given as text; text without case.</summary>
        private static int Compare(object x, object y)
        {
            x = Plain(x);
            y = Plain(y);
            if (x == null || y == null) return x == null ? (y == null ? 0 : -1) : 1;
            if (x is Guid || y is Guid) return ToGuid(x).CompareTo(ToGuid(y));
            if (x is DateTime || y is DateTime) return Convert.ToDateTime(x).CompareTo(Convert.ToDateTime(y));
            if (x is string || y is string) return string.Compare(x.ToString(), y.ToString(), StringComparison.OrdinalIgnoreCase);
            return Convert.ToDecimal(x).CompareTo(Convert.ToDecimal(y));
        }

        private static Guid ToGuid(object v) => v is Guid g ? g : Guid.TryParse(v.ToString(), out g) ? g : throw Fault($"'{v}' is not a valid Guid");

        /// <summary>The columns asked for (the primary id too unless Distinct), and each link's as AliasedValue "alias.column".</summary>
        private Entity Project(EntityMetadata m, Dictionary<string, Entity> row, QueryExpression q)
        {
            var record = row[""];
            var result = new Entity(m.LogicalName, record.Id);
            var columns = Columns(m, q.ColumnSet);
            if (!q.Distinct && !columns.Contains(m.PrimaryIdAttribute)) columns.Add(m.PrimaryIdAttribute);
            foreach (var c in columns) Put(result, c, Attribute(m, c), Get(record, c), v => v);
            void Links(IEnumerable<LinkEntity> links)
            {
                foreach (var link in links)
                {
                    // An unaliased link's columns are keyed by its entity name here, e.g.
                    // "contact.fullname", while a CRM server keys them by an alias it generates,
                    // such as "contact1.fullname".
                    var alias = link.EntityAlias ?? link.LinkToEntityName;
                    var lm = Meta(link.LinkToEntityName);
                    if (row.TryGetValue(alias, out var linked))
                        foreach (var c in Columns(lm, link.Columns)) Put(result, alias + "." + c, Attribute(lm, c), Get(linked, c), v => new AliasedValue(lm.LogicalName, c, v));
                    Links(link.LinkEntities);
                }
            }
            Links(q.LinkEntities);
            return result;
        }

        private static List<string> Columns(EntityMetadata m, ColumnSet set) =>
            set.AllColumns ? m.Attributes.Where(a => a.AttributeOf == null).Select(a => a.LogicalName).ToList() : set.Columns.Select(c => Attribute(m, c).LogicalName).ToList();

        /// <summary>Nulls are left out; a lookup gets its record's name, an option set or two-option value its label.</summary>
        private void Put(Entity result, string key, AttributeMetadata a, object value, Func<object, object> wrap)
        {
            if (value == null) return;
            if (value is EntityReference r)
            {
                var target = Find(r.LogicalName, r.Id);
                var nameAttribute = Meta(r.LogicalName).PrimaryNameAttribute;
                value = new EntityReference(r.LogicalName, r.Id) { Name = nameAttribute == null ? null : Get(target, nameAttribute) as string };
            }
            // Only option set and two-option values get a FormattedValues entry here; a CRM server
            // also formats values such as money, dates and numbers.
            var options = a is EnumAttributeMetadata en ? en.OptionSet.Options.ToList() : a is BooleanAttributeMetadata b ? new List<OptionMetadata> { b.OptionSet.TrueOption, b.OptionSet.FalseOption } : null;
            int? number = value is bool flag ? (flag ? 1 : 0) : Plain(value) as int?;
            var option = options?.FirstOrDefault(o => o.Value == number);
            if (option != null) result.FormattedValues[key] = option.Label.UserLocalizedLabel.Label;
            result[key] = wrap(value);
        }
    }
}
