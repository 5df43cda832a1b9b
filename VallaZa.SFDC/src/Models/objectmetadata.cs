/*
 * Shapes the two metadata views that MetadataCache stores. objectmetadata is one entry of the
 * global object list, and ObjectMetdata_full is a single object's describe result with its field
 * list. Both are written to cache files with property names as XML element names.
 */
using System.Collections.Generic;

namespace VallaZa.SFDC.Models
{
    public class objectmetadata
    {
        public string label { get; set;  }
        public string labelPlural { get; set; }
        public string name { get; set; }
        public bool queryable { get; set; }
        public bool updateable { get; set; }
        public bool retrieveable { get; set; }
        public bool searchable { get; set; }
        /// <summary>
        /// The Id prefix shared by every record of this object.
        /// </summary>
        public string keyPrefix { get; set; }
        public bool createable { get; set; }
        /// <summary>
        /// REST resource paths for the object, its describe call and its row template.
        /// </summary>
        public objectmetadataurls urls { get; set; }
    }
    public class objectmetadataurls
    {
        public string sobject { get; set; }
        public string describe { get; set; }
        public string rowTemplate { get; set; }

    }
    public class ObjectMetdata_full
    {
        public bool activateable {get;set;}
        public string createable {get;set;}
        public bool custom {get;set;}
        public bool deletable {get;set;}
        public bool deprecatedAndHidden {get;set;}
        public bool feedEnabled {get;set;}
        public List<fieldmetadata> fields {get;set;}
        public string label {get;set;}
        public string labelPlural {get;set;}
        public string name {get;set;}
    }
}
