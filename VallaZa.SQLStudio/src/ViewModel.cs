/*
 * Holds the application's shared UI state in one static instance: the current connection, the open
 * documents, the tool panes, the recent lists and the output options. Simple properties go through
 * Set, which raises PropertyChanged only when object.Equals reports a change. IConnect has no such
 * check. IExecute and IMetadata are derived from IConnect by a cast and give null when the
 * connection lacks that capability.
 */
namespace VallaZa.SQLStudio
{
    using System;
    using System.Collections.ObjectModel;
    using System.ComponentModel;
    using VallaZa.SQLStudio.Connection;

    /// <summary>
    /// The program's one view model: the connection, the open documents, the tool panes and the
    /// recent lists. It is also ApplicationData.Instance.ViewModel for the plug-ins.
    /// </summary>
    public class ViewModel : IViewModel, IBaseViewModel, INotifyPropertyChanged
    {
        /// <summary>
        /// Created once, when the type is initialized, and never replaced.
        /// </summary>
        public static ViewModel Instance { get; } = new ViewModel();

        private IConnect _IConnect;
        private IDocument _SelectedDocument;
        private string _Title = "VallaZa SQL Studio";
        /// <summary>
        /// Results go to the grid by default, and file output starts off.
        /// </summary>
        private bool _ResultsToFile, _ResultsToGrid = true, _BackstageOpen, _BackstageConnectionsSelected;

        public CommandList Commands { get; } = new CommandList();
        public ObservableCollection<IDocument> Documents { get; } = new ObservableCollection<IDocument>();
        public ObservableCollection<IAbstractDocument> Anchorables { get; } = new ObservableCollection<IAbstractDocument>();
        public RecentConnections RecentItems { get; } = new RecentConnections();
        public RecentFiles RecentFiles { get; } = new RecentFiles();

        public event PropertyChangedEventHandler PropertyChanged;
        public event EventHandler ConnectionChanged;

        /// <summary>
        /// Every assignment is announced as PropertyChanged("IConnect") and ConnectionChanged.
        /// </summary>
        public IConnect IConnect
        {
            get { return _IConnect; }
            set
            {
                _IConnect = value;
                RaisePropertyChanged(nameof(IConnect));
                ConnectionChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// A connector that does not implement IExecute yields null here, so callers must handle
        /// null.
        /// </summary>
        public IExecute IExecute => IConnect as IExecute;
        public IMetadataExplorer IMetadata => IConnect as IMetadataExplorer;

        public void ChangeConnection(IConnect connect)
        {
            // Goes through the IConnect setter, so both events fire even when the same connector
            // is passed again.
            IConnect = connect;
        }

        public IDocument SelectedDocument { get { return _SelectedDocument; } set { Set(ref _SelectedDocument, value, nameof(SelectedDocument)); } }
        public string Title { get { return _Title; } set { Set(ref _Title, value, nameof(Title)); } }
        public bool ResultsToFile { get { return _ResultsToFile; } set { Set(ref _ResultsToFile, value, nameof(ResultsToFile)); } }
        public bool ResultsToGrid { get { return _ResultsToGrid; } set { Set(ref _ResultsToGrid, value, nameof(ResultsToGrid)); } }
        public bool BackstageOpen { get { return _BackstageOpen; } set { Set(ref _BackstageOpen, value, nameof(BackstageOpen)); } }
        public bool BackstageConnectionsSelected { get { return _BackstageConnectionsSelected; } set { Set(ref _BackstageConnectionsSelected, value, nameof(BackstageConnectionsSelected)); } }

        private void Set<T>(ref T field, T value, string name)
        {
            // Uses object.Equals, so two nulls count as unchanged, and equal strings or equal
            // booleans raise nothing.
            if (Equals(field, value)) return;
            field = value;
            RaisePropertyChanged(name);
        }

        private void RaisePropertyChanged(string name)
        {
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(name));
        }
    }
}
