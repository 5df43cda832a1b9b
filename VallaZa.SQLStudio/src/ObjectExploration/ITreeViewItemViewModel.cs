/*
 * Describes a node in a tree view model: its parent, its child nodes, whether it holds a
 * placeholder child, and its expansion and selection state, with change notification.
 */
namespace VallaZa.SQLStudio.ObjectExploration
{
    using System.Collections.ObjectModel;
    using System.ComponentModel;

    public interface ITreeViewItemViewModel : INotifyPropertyChanged
    {
        ObservableCollection<TreeViewItemViewModel> Children { get; }

        bool HasDummyChild { get; }

        bool IsExpanded { get; set; }

        bool IsSelected { get; set; }

        TreeViewItemViewModel Parent { get; }
    }
}
