/*
 * Describes a schema node of the metadata tree. Like Folder, it gets its actions and children from
 * optional sources that are handed the node itself, and it expands to an empty list without a
 * source.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MetadataModels
{
    /// <summary>
    /// A schema of a database; its name is its display name.
    /// </summary>
    public class Schema : IMetadataItem, IMetadataExpando
    {
        public Database database { get; }

        public string DisplayName { get; }

        public IMetadataActionSource actionsource { get; }

        public IMetadataExpandoSource expandoSource { get; }

        public Schema(Database database, string Name, IMetadataActionSource actionsource = null, IMetadataExpandoSource expandoSource = null)
        {
            this.database = database;
            this.DisplayName = Name;
            this.actionsource = actionsource;
            this.expandoSource = expandoSource;
        }

        public List<MetadataAction> Actions => actionsource != null ? actionsource.Actions(this) : new List<MetadataAction>();

        /// <summary>
        /// When a database is set, the name is formatted with its SystemFormatter, so under the SQL
        /// Server bracket quoting a]b becomes [a]]b]. Without a database, the bare name is used.
        /// </summary>
        public string DragText => database != null ? database.SystemFormatter(DisplayName) : DisplayName;

        public string IconPath => "/Resources/folder.png";

        public bool ShowRefresh => true;

        public bool ShowFilter => false;

        public bool IsExpandable => true;

        /// <summary>
        /// Each expand initializes the source with this schema again before expanding it.
        /// </summary>
        async Task<List<IMetadataItem>> IMetadataExpando.Expand()
        {
            if (expandoSource != null)
                return await expandoSource.Initialize(this).Expand();
            return new List<IMetadataItem>();
        }
    }
}
