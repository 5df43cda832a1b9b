using System.Xml.Serialization;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Provide interface for add-on connection string data for ConnectionString objects
    /// </summary>
    public abstract class IConnectionString
    {
        /// <summary>
        /// Title of Connection at the top of an IDocument screen
        /// </summary>
        public abstract string Title { get; set; }

        /// <summary>
        /// Short Description about the connection
        /// </summary>
        public abstract string DisplayName { get; }
        /// <summary>
        /// Connection String for IDE Source
        /// </summary>
        [XmlIgnore]
        public abstract string ConnectionString { get; set; }

        /// <summary>
        /// Are the setup filled out correctly
        /// </summary>
        public abstract bool Ready { get; set; }

        /// <summary>
        /// Reset the form to defaults
        /// </summary>
        public abstract void Reset();
    }
}
