/*
 * Describes a leaf node for a database user, shown and dragged by its name, with actions from an
 * optional source.
 */
using System.Collections.Generic;

namespace VallaZa.SQLStudio.Connection.MetadataModels
{
    /// <summary>
    /// A database user; a leaf.
    /// </summary>
    public class User : IMetadataItem
    {
        public string Name { get; }

        public IMetadataActionSource actionsource { get; }

        public User(string Name, IMetadataActionSource actionsource)
        {
            this.Name = Name;
            this.actionsource = actionsource;
        }

        public string DisplayName => Name;

        public string DragText => Name;

        public List<MetadataAction> Actions => actionsource != null ? actionsource.Actions(this) : new List<MetadataAction>();

        public string IconPath => null;

        public bool ShowRefresh => false;

        public bool ShowFilter => false;

        public bool IsExpandable => false;
    }
}
