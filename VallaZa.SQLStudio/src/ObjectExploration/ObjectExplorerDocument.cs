/*
 * Object Explorer panel holding the top-level tree nodes, which are the root items returned by
 * ExpandMetadata(null). It loads once at construction and again whenever ViewModel.Instance
 * reports a change to "IConnect". Closing unsubscribes from that event and removes the panel from
 * Anchorables. Load errors are reported through ErrorDialog.
 */
using System.Runtime.CompilerServices;
using System;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Threading.Tasks;
using NLog;
using VallaZa.Wpf.Common.WebAPI;
using VallaZa.SQLStudio.Connection;
using VallaZa.Wpf.Common;
using VallaZa.Wpf.Common.Controls;
using System.Windows;
using System.Linq;
using System.Windows.Input;

namespace VallaZa.SQLStudio.ObjectExploration
{
    public class ObjectExplorerDocument : IAbstractDocument, INotifyPropertyChanged
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();
        private ObservableCollection<ITreeViewItemViewModel> _Items;
        private RelayCommand _CloseCommand;

        public override Guid? BackupId
        {
            get
            {
                return null;
            }
        }

        public ObjectExplorerDocument()
        {
            Items = new ObservableCollection<ITreeViewItemViewModel>();
            // This subscription is removed in CloseCommand; while it stays attached,
            // ViewModel.Instance keeps this document reachable and keeps reloading it on
            // connection changes.
            ViewModel.Instance.PropertyChanged += Instance_PropertyChanged;
            Title = "Object Explorer";
            try
            {
                // The constructor cannot await, so the load runs on without it, and exceptions
                // raised inside DoLoad's try block are reported there.
                this.DoLoad().ConfigureAwait(false);
            }
            catch (Exception ex)
            {
                var errordata = new ErrorReportData(ex.Message, ex);

                ErrorDialog.Open(Application.Current.Windows[0], errordata, false);
            }
        }

        public ObservableCollection<ITreeViewItemViewModel> Items
        {
            get => _Items;
            set
            {
                if (_Items != value)
                {
                    _Items = value;
                    RaisePropertyChanged("Items");
                }
            }
        }

        public override ICommand CloseCommand
        {
            get
            {
                // The command is created on first use and cached, so every binding shares one
                // instance.
                if (_CloseCommand == null)
                {
                    _CloseCommand = new RelayCommand((g) =>
                    {
                        ViewModel.Instance.PropertyChanged -= Instance_PropertyChanged;
                        ViewModel.Instance.Anchorables.Remove(this);
                    });
                }
                return _CloseCommand;
            }
        }

        private bool _IsVisible = true;
        public bool IsVisible

        {
            get
            {
                return _IsVisible;
            }
            set
            {
                if (_IsVisible != value)
                {
                    _IsVisible = value;
                    RaisePropertyChanged("IsVisible");
                }
            }
        }

        private async void Instance_PropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // Only a change to the IConnect property triggers a reload; every other property
            // change is ignored.
            if (e.PropertyName == "IConnect")
            {
                await DoLoad();
            }
        }

        private async Task DoLoad()
        {
            // Clearing first makes a reconnect replace the tree instead of appending to it; when
            // IMetadata is null, the tree simply stays empty.
            Items.Clear();
            if (ViewModel.Instance.IMetadata != null)
            {
                try
                {
                    foreach (var item in (await LoadDatabases()))
                    {
                        // Every root item becomes a node created as able to have children,
                        // whatever its IsExpandable flag says.
                        Items.Add(new MetadataItemViewModel(item, true));
                    }
                    // A single root, such as one database, is expanded automatically.
                    if (Items.Count == 1)
                    {
                        Items[0].IsExpanded = true;
                    }
                }
                catch (Exception ex)
                {
                    ErrorDialog.Open(Application.Current.Windows[0], new ErrorReportData(ex.Message, ex), true);
                }
            }
        }

        private async Task<IMetadataItem[]> LoadDatabases()
        {
            // Passing null requests the root level of the metadata tree.
            return (await ViewModel.Instance.IMetadata.ExpandMetadata(null)).ToArray();
        }
    }
}
