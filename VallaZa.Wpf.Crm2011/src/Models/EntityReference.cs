using System;
using System.Xml.Serialization;

namespace VallaZa.Wpf.Crm2011.Models
{
    /// <summary>
    /// Serializable version of the System.EntityReference
    /// Datatype used to storing a reference in an entity to the unique primary key of a different entity
    /// </summary>
    [Serializable()]
    public class EntityReference
    {
        #region Properties

        /// <summary>
        /// The logical name of the entity the entityreference will reference
        /// </summary>
        [XmlAttribute]
        public String EntityName { get; set; }

        /// <summary>
        /// An alias for The guid acting as the unique primary key of the referenced entity
        /// </summary>
        [XmlAttribute]
        public String Name { get; set; }

        /// <summary>
        /// The guid acting as the unique primary key of the referenced entity
        /// </summary>
        [XmlAttribute]
        public Guid Id { get; set; }

        #endregion Properties

        #region Constructors

        /// <summary>
        /// Parameterless constructor required for serialization
        /// </summary>
        public EntityReference() { }

        /// <summary>
        /// Constructor to instanciate entity reference with typical CRM values
        /// </summary>
        /// <param name="entityname"></param>
        /// <param name="id"></param>
        public EntityReference(String entityname, Guid id)
        {
            // Name stays null, so ToString returns null for references built this way.
            this.EntityName = entityname;
            this.Id = id;
        }

        /// <summary>
        /// Constructor to instanciate entity reference with typical CRM values
        /// </summary>
        /// <param name="entityname"></param>
        /// <param name="id"></param>
        /// <param name="name"></param>
        public EntityReference(String entityname, Guid id, String name)
        {
            this.EntityName = entityname;
            this.Id = id;
            this.Name = name;
        }

        #endregion Constructors

        /// <summary>
        /// Equality uses only Id, and GetHashCode matches this. Two references with the same Guid
        /// but a different EntityName or Name count as equal and collapse to one entry in a set.
        /// All instances with Guid.Empty are equal to each other.
        /// </summary>
        public override bool Equals(object obj)
        {
            if (obj is EntityReference)
            {
                return (obj as EntityReference).Id == this.Id;
            }
            // For any other type this falls back to reference equality, which returns false.
            return base.Equals(obj);
        }

        public override string ToString()
        {
            // Returns the display name, which may be null.
            return Name;
        }

        public override int GetHashCode()
        {
            return Id.GetHashCode();
        }
    }
}
