/*
 * Holds one field of a described Salesforce object. The describe response fills it, and
 * XmlSerializer writes it to the cache file using each property name as its element name.
 */
using System.Collections.Generic;

namespace VallaZa.SFDC.Models
{
    public class fieldmetadata
    {
        public bool aggregatable { get; set; }
        public bool autoNumber { get; set; }
        public bool caseSensitive { get; set; }
        public bool createable { get; set; }
        public bool filterable { get; set; }
        public bool groupable { get; set; }
        public bool idLookup { get; set; }
        public string label { get; set; }
        public string name { get; set; }
        public bool nameField { get; set; }
        public List<fieldpicklistmetadata> picklistValues { get; set; }
        public bool sortable { get; set; }
        public string  type { get; set; }
        public bool updateable { get; set; }
        public string relationshipName { get; set; }
    }
    /// <summary>
    /// One picklist entry: value is what gets stored, label is what users see, and active and
    /// defaultValue are its flags.
    /// </summary>
    public class fieldpicklistmetadata
    {
        public bool active { get; set; }
        public bool defaultValue { get; set; }
        public string label { get; set; }
        public string value { get; set; }
    }
}
