using System;
using System.Collections.Generic;
using microsoft=global::Microsoft.Xrm.Sdk;

namespace VallaZa.Wpf.Crm2011.SerializationHelpers
{
    /// <summary>
    /// Serializable version of the System.Entity class
    /// Can be deserialized to a System.Entity class
    /// </summary>
    public class Entity
    {
        #region Properties

        /// <summary>
        /// The logical name of the entity the entityreference will reference
        /// </summary>
        public String LogicalName { get; set; }

        /// <summary>
        /// The guid acting as the unique primary key of the referenced entity
        /// </summary>
        public Guid Id { get; set; }

        public List<Attribute> Attributes { get; set; }


        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterless constructor used by XmlSerializer. It leaves Attributes null.
        /// </summary>
        public Entity() { }

        /// <summary>
        /// Constructor that deserializes the Microsoft Objects into the serializable objects
        /// </summary>
        /// <param name="microsoft"></param>
        public Entity(microsoft::Entity microsoft)
        {
            this.LogicalName = microsoft.LogicalName;
            this.Id = microsoft.Id;

            Attributes = new List<Attribute>();
            if (microsoft.Attributes != null)
            {
                foreach (var item in microsoft.Attributes)
                {
                    Attribute atr = new Attribute();
                    atr.Key = item.Key;
                    atr.Value = item.Value;
                    Attributes.Add(atr);
                }
            }
        }

        #endregion Constructors
    }
}
