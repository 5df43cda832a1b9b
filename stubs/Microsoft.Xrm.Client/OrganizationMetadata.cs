// Stand-in for a CRM server's entity metadata (behind Microsoft.Xrm.Client, not served): metadata.xml read into
// the SDK's metadata classes, with the relationships its lookups and intersect entities make.
using System;
using System.Linq;
using System.Xml.Linq;
using Microsoft.Xrm.Sdk;
using Microsoft.Xrm.Sdk.Metadata;

namespace Microsoft.Xrm.Client.Services
{
    internal static class OrganizationMetadata
    {
        internal static readonly EntityMetadata[] Entities = Load();

        // Many members have internal setters: a server's metadata arrives deserialized, here it is set by name.
        private static void Set(object o, string property, object value) => o.GetType().GetProperty(property).SetValue(o, value);

        /// <summary>
        /// Labels carry only LCID 1033, where a server returns one localized label for each
        /// language it has installed.
        /// </summary>
        private static Label L(string text) => text == null ? null : new Label(new LocalizedLabel(text, 1033), new[] { new LocalizedLabel(text, 1033) });

        private static EntityMetadata[] Load()
        {
            var xml = XDocument.Load(typeof(OrganizationMetadata).Assembly.GetManifestResourceStream("metadata.xml"));
            var entities = xml.Root.Elements("e").Select(x =>
            {
                var name = (string)x.Attribute("n");
                // The MetadataId here and at each attribute is a new random Guid, so ids differ
                // from run to run, unlike a server's, which keep theirs.
                var m = new EntityMetadata { LogicalName = name, SchemaName = name, DisplayName = L((string)x.Attribute("d")), DisplayCollectionName = L((string)x.Attribute("c")), MetadataId = Guid.NewGuid() };
                Set(m, "PrimaryIdAttribute", (string)x.Attribute("id"));
                Set(m, "PrimaryNameAttribute", (string)x.Attribute("pn"));
                Set(m, "ObjectTypeCode", (int?)x.Attribute("otc"));
                Set(m, "IsIntersect", (bool?)(x.Attribute("nn") != null));
                // Every entity is valid for Advanced Find and every attribute is valid for create,
                // update and read, where a server reports these flags for each entity and
                // attribute.
                Set(m, "IsValidForAdvancedFind", (bool?)true);
                Set(m, "Attributes", x.Elements("a").Select(a => Attribute(name, a)).ToArray());
                return m;
            }).ToArray();

            var oneToMany = entities.SelectMany(e => e.Attributes.OfType<LookupAttributeMetadata>().SelectMany(a => a.Targets.Select(t => new OneToManyRelationshipMetadata
            {
                SchemaName = $"{t}_{e.LogicalName}_{a.LogicalName}", ReferencedEntity = t, ReferencingEntity = e.LogicalName, ReferencingAttribute = a.LogicalName,
                ReferencedAttribute = entities.First(r => r.LogicalName == t).PrimaryIdAttribute
            }))).ToList();
            var manyToMany = xml.Root.Elements("e").Where(x => x.Attribute("nn") != null).Select(x =>
            {
                var ends = ((string)x.Attribute("nn")).Split('-', '.');
                return new ManyToManyRelationshipMetadata { SchemaName = (string)x.Attribute("n"), IntersectEntityName = (string)x.Attribute("n"), Entity1LogicalName = ends[0], Entity1IntersectAttribute = ends[1], Entity2LogicalName = ends[2], Entity2IntersectAttribute = ends[3] };
            }).ToList();
            foreach (var e in entities)
            {
                Set(e, "OneToManyRelationships", oneToMany.Where(r => r.ReferencedEntity == e.LogicalName).ToArray());
                Set(e, "ManyToOneRelationships", oneToMany.Where(r => r.ReferencingEntity == e.LogicalName).ToArray());
                Set(e, "ManyToManyRelationships", manyToMany.Where(r => r.Entity1LogicalName == e.LogicalName || r.Entity2LogicalName == e.LogicalName).ToArray());
            }
            return entities;
        }

        private static AttributeMetadata Attribute(string entity, XElement x)
        {
            var type = (AttributeTypeCode)Enum.Parse(typeof(AttributeTypeCode), (string)x.Attribute("t"));
            var sdkClass = type == AttributeTypeCode.Customer || type == AttributeTypeCode.Owner ? "Lookup" : type == AttributeTypeCode.Uniqueidentifier ? "UniqueIdentifier" : type == AttributeTypeCode.Virtual ? "" : type.ToString();
            var a = (AttributeMetadata)Activator.CreateInstance(typeof(AttributeMetadata).Assembly.GetType($"Microsoft.Xrm.Sdk.Metadata.{sdkClass}AttributeMetadata"));
            a.LogicalName = a.SchemaName = (string)x.Attribute("n");
            a.DisplayName = L((string)x.Attribute("d"));
            a.MetadataId = Guid.NewGuid();
            a.IsValidForCreate = a.IsValidForUpdate = true;
            Set(a, "IsValidForRead", (bool?)true);
            Set(a, "AttributeType", (AttributeTypeCode?)type);
            Set(a, "EntityLogicalName", entity);
            Set(a, "AttributeOf", (string)x.Attribute("of"));
            var options = ((string)x.Attribute("o"))?.Split(';').Select(o => o.Split('=')).Select(o => new OptionMetadata(L(o[1]), int.Parse(o[0]))).ToArray();
            if (a is BooleanAttributeMetadata b) b.OptionSet = new BooleanOptionSetMetadata(options[0], options[1]);
            else if (a is EnumAttributeMetadata en && options != null) en.OptionSet = new OptionSetMetadata(new OptionMetadataCollection(options));
            if (a is LookupAttributeMetadata l) l.Targets = ((string)x.Attribute("to")).Split(',');
            return a;
        }
    }
}
