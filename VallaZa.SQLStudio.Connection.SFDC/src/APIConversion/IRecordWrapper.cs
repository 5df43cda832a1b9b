/*
 * Wraps one JSON record returned for a source table so the query engine can read its fields
 * through IRecord. The constructor fetches the table's describe metadata and indexes the record's
 * property names by their lower-case form. ContainsValue and Value resolve a column only when the
 * requested alias is empty or matches the source alias, or the table name when no alias is set.
 * With NameOf, Value instead follows a lookup field's relationship and reads the related record's
 * Name.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using Newtonsoft.Json.Linq;
using VallaZa.SFDC;
using VallaZa.SQLStudio.SQLParser;

namespace VallaZa.SQLStudio.Connection.SFDC.APIConversion
{
    public class IRecordWrapper : IRecord
    {
        public SourceTable Source { get; }

        /// <summary>
        /// Maps each lower-cased property name to the exact spelling used in the JSON, so a name
        /// such as "accountid" finds the "AccountId" property.
        /// </summary>
        private Dictionary<string, string> caseMapper = new Dictionary<string, string>();
        public IRecordWrapper(SourceTable Source, JObject e)
        {
            this.Source = Source;
            this.ContextOf = e;
            var describeTask = VallaZa.SFDC.MetadataCache.Describe(Source.Name);
            // The constructor blocks until the describe call finishes because Value needs the
            // field metadata for NameOf lookups.
            describeTask.Wait();
            this.metadata = describeTask.Result;
            // Each child of a JObject is a JProperty, so the cast holds for every item here.
            foreach (JToken item in e.Children())
            {
                JProperty prop = (JProperty)item;
                caseMapper[prop.Name.ToLower()] = prop.Name;
            }
        }

        private Newtonsoft.Json.Linq.JToken ContextOf;
        private VallaZa.SFDC.Models.ObjectMetdata_full metadata;

        public bool ContainsValue(string tablealias, string name, bool NameOf)
        {
            string fieldname=null;
            // An empty alias means unqualified, so the column is looked up on this record.
            if (string.IsNullOrEmpty(tablealias) || StringExtensions.Is(tablealias, this.Source.Alias ?? this.Source.Name))
            {
                // An unknown name gives an empty key, which finds no property, so the method
                // reports false rather than throwing.
                fieldname = caseMapper.ContainsKey(name) ? caseMapper[name] : "";
            }
            
            // A null name means the alias belonged to another table, and this record holds no
            // value for it.
            if (fieldname != null)
            {
                var val = ContextOf[fieldname];
                return val != null && val.Type != JTokenType.Null;
            }
            return false;
        }

        public object Value(string tablealias, string name, bool NameOf)
        {
            if (NameOf)
            {
                // The relationship is taken from metadata, not from the record, because the lookup
                // column holds only the related Id.
                var field = metadata.fields.FirstOrDefault(g => g.name.Is(name));


                if (field == null || field.relationshipName == null)
                {
                    throw new InfoException($"[{name}] is not part of a relationship");
                }
                // For a field whose relationshipName is "Owner", this returns the text of
                // record["Owner"]["Name"], or null when that nested object or its Name is absent.
                return (ContextOf[field.relationshipName] as JObject)?["Name"]?.ToString();
            }
            string fieldname = null;
            if (string.IsNullOrEmpty(tablealias) || StringExtensions.Is(tablealias, this.Source.Alias ?? this.Source.Name))
            {
                // Unlike ContainsValue, an unmatched name is tried as given rather than replaced
                // with an empty key.
                fieldname = caseMapper.ContainsKey(name) ? caseMapper[name] : name;
            }


            var val = ContextOf[fieldname];

            if (val != null && val.Type != JTokenType.Null)
            {
                // Values are returned as text; a missing or null field gives null.
                return val.ToString();
            }
            return null;
        }
    }
}
