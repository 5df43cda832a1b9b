/*
 * Backs a node of the object explorer tree whose children load on demand. A node built with lazy
 * loading holds the shared DummyChild. Setting IsExpanded expands every ancestor and, while the
 * dummy is still the only child, starts Reload, which gets the children from the overridable
 * LoadChildren. Reload, also run by the refresh command, clears the stored filter state before
 * loading. Loading keeps the most recent load task so callers can await it.
 */
namespace VallaZa.SQLStudio.ObjectExploration
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using System.Threading.Tasks;
    using System.Windows.Input;
    using VallaZa.Wpf.Common;

    /// <summary>
    /// A tree node whose children are loaded when it is first expanded; until then a dummy child
    /// gives it an expand arrow. Refresh loads them again and drops any filter.
    /// </summary>
    public class TreeViewItemViewModel : ITreeViewItemViewModel
    {
        /// <summary>
        /// A single static instance is shared by all nodes, so HasDummyChild can recognise it by
        /// reference.
        /// </summary>
        private static readonly TreeViewItemViewModel DummyChild = new TreeViewItemViewModel();

        protected TreeViewItemViewModel[] unfilteredChildren;
        protected FilterWithSchema.Filter persistedFilter;
        protected string _filter;
        private bool _IsExpanded, _IsSelected, _IsFiltered;

        public TreeViewItemViewModel(TreeViewItemViewModel parent, bool lazyLoadChildren)
        {
            Parent = parent;
            if (lazyLoadChildren)
                Children.Add(DummyChild);
        }

        /// <summary>
        /// Used only for DummyChild, which has no parent and no children.
        /// </summary>
        private TreeViewItemViewModel()
        {
        }

        public ObservableCollection<TreeViewItemViewModel> Children { get; } = new ObservableCollection<TreeViewItemViewModel>();
        public bool HasDummyChild => Children.Count == 1 && Children[0] == DummyChild;
        public TreeViewItemViewModel Parent { get; }

        /// <summary>
        /// The last load of the children; a finished task when none was started.
        /// </summary>
        public Task Loading { get; private set; } = Task.FromResult(0);

        public bool IsExpanded
        {
            get { return _IsExpanded; }
            set
            {
                if (value != _IsExpanded)
                {
                    _IsExpanded = value;
                    RaisePropertyChanged(nameof(IsExpanded));
                }
                // This runs even when the value did not change, so setting true walks up the
                // ancestors every time; expanding a column node opens its table, its schema and
                // the root.
                if (_IsExpanded && Parent != null)
                    Parent.IsExpanded = true;
                // The dummy stays in Children until the loaded children replace it.
                if (_IsExpanded && HasDummyChild)
                    Loading = Reload();
            }
        }

        public bool IsSelected { get { return _IsSelected; } set { if (value != _IsSelected) { _IsSelected = value; RaisePropertyChanged(nameof(IsSelected)); } } }
        public bool IsFiltered { get { return _IsFiltered; } set { if (value != _IsFiltered) { _IsFiltered = value; RaisePropertyChanged(nameof(IsFiltered)); } } }

        /// <summary>
        /// A new command object is built on every read. It reloads even when children are already
        /// present.
        /// </summary>
        public ICommand CommandRefresh => new RelayCommand(o => Loading = Reload());

        private async Task Reload()
        {
            // Filter state is reset first, so the reloaded children are never shown through a
            // filter made for the old list.
            unfilteredChildren = null;
            persistedFilter = null;
            _filter = null;
            IsFiltered = false;
            var children = await LoadChildren();
            // Children are cleared only after the load completes, so the old children, or the
            // dummy, stay visible while it runs.
            Children.Clear();
            foreach (var child in children)
                Children.Add(child);
        }

        protected virtual Task<IEnumerable<TreeViewItemViewModel>> LoadChildren()
        {
            // The base node has no children, so a lazy node of this exact type expands to an empty
            // list.
            return Task.FromResult<IEnumerable<TreeViewItemViewModel>>(new TreeViewItemViewModel[0]);
        }

        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
