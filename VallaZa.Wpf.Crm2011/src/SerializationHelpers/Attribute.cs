using System;
using System.Xml.Serialization;

namespace VallaZa.Wpf.Crm2011.SerializationHelpers
{
    /// <summary>
    /// Serializable version of a field inside an entity
    /// Realy just an Microsoft Key/Value pair
    /// </summary>
    [System.Xml.Serialization.XmlInclude(typeof(Microsoft.Xrm.Sdk.EntityReference))]
    [System.Xml.Serialization.XmlInclude(typeof(Microsoft.Xrm.Sdk.Money))]
    [System.Xml.Serialization.XmlInclude(typeof(Microsoft.Xrm.Sdk.OptionSetValue))]
    public class Attribute
    {
        public String Key { get; set; }

        /// <summary>
        /// Typed as object, so XmlSerializer can only write runtime types it knows. The XmlInclude
        /// list on this class names the SDK types allowed here.
        /// </summary>
        public Object Value { get; set; }
    }
}
