using System.Collections.Generic;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// A node of the object explorer.
    /// </summary>
    public interface IMetadataItem
    {
        string DisplayName { get; }
        string DragText { get; }
        string IconPath { get; }
        bool ShowRefresh { get; }
        bool ShowFilter { get; }
        bool IsExpandable { get; }

        /// <summary>
        /// The context actions; a null entry is a separator.
        /// </summary>
        List<MetadataAction> Actions { get; }
    }
}
