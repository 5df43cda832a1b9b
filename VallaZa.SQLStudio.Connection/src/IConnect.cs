using System;
using System.IO;
using System.Windows.Controls;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// Provides interface for connecting wizard based plugin
    /// </summary>
    public abstract class IConnect
    {
        public Guid Id { get; set; }

        /// <summary>
        /// Name of the plugin
        /// </summary>
        public abstract string Name { get; }

        /// <summary>
        /// Title of IConnectionString Window. Configurable so it can act like a database proper name to support ADO.NET
        /// </summary>
        public abstract string ApplicationTitle { get; }

        /// <summary>
        /// The information associated with with database connection.
        /// Must be inheited from IConnectionString.
        /// </summary>
        public abstract IConnectionString IConnectionString { get; set; }

        /// <summary>
        /// Supplied usercontrols to setup the IConnectionString information.
        /// </summary>
        public abstract UserControl SetupConnection();

        /// <summary>
        /// Reset the form to defaults
        /// </summary>
        public abstract void Reset();


        /// <summary>
        /// Each plugin supplies its own syntax highlighting definition as a stream.
        /// </summary>
        public abstract Stream SyntaxHighlightingConfiguration { get; }
    }
}
