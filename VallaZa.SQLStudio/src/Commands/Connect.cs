/*
 * Makes a connection current and then prepares the workspace for it. Execute takes one of three
 * paths. A ready IConnect passed as the parameter is used directly. Otherwise, if a connection is
 * already active, a ConnectionManager dialog edits a clone. With no active connection, the dialog
 * starts from the parameter as it is. After each success the connection becomes
 * ViewModel.Instance.IConnect and is recorded in RecentItems. The object explorer is then added or
 * cleared depending on IMetadata, and a first query tab opens when execution is available and no
 * tab exists.
 */
namespace VallaZa.SQLStudio.Commands
{
    using System;
    using System.Windows.Input;
    using VallaZa.SQLStudio.Connection;
    using VallaZa.Wpf.Common;
    using VallaZa.SQLStudio.ObjectExploration;

    public class Connect : ICommand
    {
        /// <summary>
        /// Passed to RecentItems.Opened on the direct path only; the dialog paths always pass true.
        /// </summary>
        private bool changeTitle;

        public Connect(bool changeTitle)
        {
            this.changeTitle = changeTitle;
        }

        public event EventHandler CanExecuteChanged;

        /// <summary>
        /// Lets callers make bound controls query CanExecute again.
        /// </summary>
        public void RaiseCanExecuteChanged()
        {
            if (this.CanExecuteChanged != null)
            {
                this.CanExecuteChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Always enabled; each path of Execute handles its own input, including a null parameter.
        /// </summary>
        public bool CanExecute(object parameter)
        {
            return true;
        }

        public void Execute(object o)
        {
            var currentIConnect = o as IConnect;
            // The direct path needs both a non-null IConnect and a ready connection string; an
            // IConnect whose string is not ready falls through to the dialog paths.
            if (currentIConnect != null && currentIConnect.IConnectionString.Ready)
            {
                // Running from recents
                ViewModel.Instance.IConnect = currentIConnect;
                ViewModel.Instance.RecentItems.Opened(currentIConnect, this.changeTitle);

                if (ViewModel.Instance.IMetadata != null)
                {
                    // Only one object explorer is added: if Anchorables already holds any item, it
                    // is left as is.
                    if (ViewModel.Instance.Anchorables.Count == 0)
                    {
                        ViewModel.Instance.Anchorables.Add(new ObjectExplorerDocument());
                    }
                }
                else
                {
                    // When the connection offers no IMetadata, all anchorable panels are removed.
                    ViewModel.Instance.Anchorables.Clear();
                }

                // Opens a blank query tab so that a connection able to execute does not leave the
                // workspace with no document.
                if (ViewModel.Instance.IExecute != null && ViewModel.Instance.Documents.Count == 0)
                {
                    New.ExecuteCommand(null);
                }
            }
            else if (ViewModel.Instance.IConnect != null)
            {
                // The dialog edits an XML clone of the chosen entry, or else of the active
                // connection, so cancelling leaves both unchanged.
                var connectionManager = new ConnectionManager(Helper.XMLClone(currentIConnect ?? ViewModel.Instance.IConnect), true);
                // Setting Owner ties the modal dialog to the main window.
                connectionManager.Owner = ApplicationData.Instance.MainWindow;
                // A dialog that is cancelled or closed returns false or null, and both leave the
                // current connection unchanged.
                if (connectionManager.ShowDialog().GetValueOrDefault())
                {
                    // The dialog hands back the resulting connection through its Tag; if Tag is
                    // not an IConnect, the current connection becomes null.
                    ViewModel.Instance.IConnect =
                        connectionManager.Tag as VallaZa.SQLStudio.Connection.IConnect;
                    ViewModel.Instance.RecentItems.Opened(ViewModel.Instance.IConnect, true);

                    if (ViewModel.Instance.IMetadata != null)
                    {
                        if (ViewModel.Instance.Anchorables.Count == 0)
                        {
                            ViewModel.Instance.Anchorables.Add(new ObjectExplorerDocument());
                        }
                    }
                    else
                    {
                        ViewModel.Instance.Anchorables.Clear();
                    }

                    // Prevent opening unmanaged window when a backup session is loading.
                    if (ViewModel.Instance.IExecute != null && ViewModel.Instance.Documents.Count == 0 && ApplicationData.Instance.Settings.general_sessionbackup_mode != 1)
                    {
                        New.ExecuteCommand(null);
                    }
                }
            }
            else
            {
                // Add New
                var connectionManager = new ConnectionManager(currentIConnect, false);
                // On this path currentIConnect is null or not ready. It is passed without cloning
                // and with false, unlike the edit path, which passes a clone with true.
                connectionManager.Owner = ApplicationData.Instance.MainWindow;
                if (connectionManager.ShowDialog().GetValueOrDefault())
                {
                    ViewModel.Instance.IConnect =
                        connectionManager.Tag as VallaZa.SQLStudio.Connection.IConnect;
                    ViewModel.Instance.RecentItems.Opened(ViewModel.Instance.IConnect, true);

                    if (ViewModel.Instance.IMetadata != null)
                    {
                        if (ViewModel.Instance.Anchorables.Count == 0)
                        {
                            ViewModel.Instance.Anchorables.Add(new ObjectExplorerDocument());
                        }
                    }
                    else
                    {
                        ViewModel.Instance.Anchorables.Clear();
                    }

                    if (ViewModel.Instance.IExecute != null && ViewModel.Instance.Documents.Count == 0)
                    {
                        New.ExecuteCommand(null);
                    }
                }
            }
        }
    }
}
