/*
 * Describes a grouping node of the metadata tree that always shows as expandable, with refresh and
 * filter buttons. Its actions and children come from optional action and expando sources. Both
 * sources receive the folder itself, so one source can serve many folders. Without a source, the
 * folder has no actions and expands to an empty list.
 */
using System.Collections.Generic;
using System.Threading.Tasks;

namespace VallaZa.SQLStudio.Connection.MetadataModels
{
    /// <summary>
    /// A grouping node (Tables, Views, Users...), optionally limited to one schema. A schema filter
    /// of its siblings leaves it alone.
    /// </summary>
    public class Folder : IMetadataItem, IMetadataExpando, IFilterIgnore
    {
        public Database database { get; }

        public string DisplayName { get; }

        public string Name { get; }

        public string SchemaFilter { get; }

        public IMetadataActionSource actionsource { get; }

        public IMetadataExpandoSource expandoSource { get; }

        public Folder(Database database, string DisplayName, string Name, string SchemaFilter = null, IMetadataActionSource actionsource = null, IMetadataExpandoSource expandoSource = null)
        {
            this.database = database;
            this.DisplayName = DisplayName;
            this.Name = Name;
            this.SchemaFilter = SchemaFilter;
            this.actionsource = actionsource;
            this.expandoSource = expandoSource;
        }

        public List<MetadataAction> Actions => actionsource != null ? actionsource.Actions(this) : new List<MetadataAction>();

        /// <summary>
        /// Dragging inserts Name rather than DisplayName, so the shown caption can differ from the
        /// inserted text.
        /// </summary>
        public string DragText => Name;

        public string IconPath => "/Resources/folder.png";

        public bool ShowRefresh => true;

        public bool ShowFilter => true;

        public bool IsExpandable => true;

        async Task<List<IMetadataItem>> IMetadataExpando.Expand()
        {
            // The source is initialized with this folder on every expand and then expanded, so a
            // refresh always works from the folder's current fields.
            if (expandoSource != null)
                return await expandoSource.Initialize(this).Expand();
            return new List<IMetadataItem>();
        }
    }
}
