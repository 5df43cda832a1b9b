/*
 * Shows, in a WPF document tab, the catalog dependency rows between views and other relations for
 * one schema and table on a Redshift connection. The control is its own DataContext. Bind runs on
 * each Loaded event and on each button click, sets IsBusy around the ODBC query, and publishes the
 * first result table's DefaultView through Results, which raises PropertyChanged so bindings
 * refresh. A failure clears Results and opens an error dialog instead of throwing. CloseCommand
 * removes the instance from the application's document collection.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.Wpf.Common;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;

namespace VallaZa.SQLStudio.Connection.Redshift
{
    public partial class Dependency : UserControl, IDocument, INotifyPropertyChanged
    {
        #region IDocument Members

        public Guid? BackupId => null;

        public Database Database { get; set; }

        public bool Dirty { get; set; }

        #endregion IDocument Members

        #region Properties
        /// <summary>
        /// schema and table are read again at every Bind and passed to all four query parameters;
        /// neither raises a change notification.
        /// </summary>
        public string schema { get; set; }
        public string table { get; set; }
        private object _Results = null;
        #endregion


        public Dependency(string Title, string schema, string table)
        {
            this.InitializeComponent();
            // Pointing DataContext at the control itself lets the XAML bind straight to Results,
            // IsBusy and Title.
            this.DataContext = this;
            // Database is not set by the constructor, so it must be assigned before Loaded fires;
            // a null Database makes Bind fail into its error dialog.
            this.Loaded += Dependency_Loaded;
            this.Title = Title;
            this.schema = schema;
            this.table = table;
        }

        /// <summary>
        /// async void is forced by the event signature; Bind catches every exception, so none
        /// escape this handler.
        /// </summary>
        private async void Dependency_Loaded(object sender, RoutedEventArgs e)
        {
            await Bind();
        }

        private async Task Bind()
        {
            try
            {
                this.IsBusy = true;
                // Pairs pg_depend rows sharing an objid, keeps pairs whose second row is an
                // internal ('i') dependency on a view (relkind 'v') other than the source
                // relation, and returns those where either side matches the given schema and
                // table.
                string cmd = @"SELECT DISTINCT 
  
    srcnsp.nspname  + '.' + srcobj.relname AS src_object
    ,tgtnsp.nspname + '.' + tgtobj.relname AS dependent_object
FROM
    pg_catalog.pg_class AS srcobj
INNER JOIN
    pg_catalog.pg_depend AS srcdep
        ON srcobj.oid = srcdep.refobjid
INNER JOIN
    pg_catalog.pg_depend AS tgtdep
        ON srcdep.objid = tgtdep.objid
JOIN
    pg_catalog.pg_class AS tgtobj
        ON tgtdep.refobjid = tgtobj.oid
        AND srcobj.oid <> tgtobj.oid
LEFT OUTER JOIN
    pg_catalog.pg_namespace AS srcnsp
        ON srcobj.relnamespace = srcnsp.oid
LEFT OUTER JOIN
    pg_catalog.pg_namespace tgtnsp
        ON tgtobj.relnamespace = tgtnsp.oid
WHERE tgtdep.deptype = 'i' --dependency_internal
AND tgtobj.relkind = 'v' --i=index, v=view, s=sequence
and 
(
    (srcnsp.nspname = ? and srcobj.relname = ?)
    or
    (tgtnsp.nspname = ? and tgtobj.relname = ?)
)
;
";
                using (OdbcConnection connection = new System.Data.Odbc.OdbcConnection(this.Database.Source.ConnectionString))
                {
                    OdbcDataAdapter adapter = new System.Data.Odbc.OdbcDataAdapter(cmd, connection);
                    // ODBC binds '?' markers by position and not by these names, so the four adds
                    // must stay in the order source schema, source table, target schema, target
                    // table; a null schema or table is sent as an empty string.
                    adapter.SelectCommand.Parameters.AddWithValue("@srcSchema", (object)schema ?? string.Empty);
                    adapter.SelectCommand.Parameters.AddWithValue("@srcTable", (object)table ?? string.Empty);
                    adapter.SelectCommand.Parameters.AddWithValue("@tgtSchema", (object)schema ?? string.Empty);
                    adapter.SelectCommand.Parameters.AddWithValue("@tgtTable", (object)table ?? string.Empty);
                    DataSet ds = new System.Data.DataSet();
                    await adapter.FillAsync(ds);
                    // The single SELECT fills Tables[0]; its DefaultView is the object the UI
                    // binds to.
                    this.Results = ds.Tables[0].DefaultView;
                }
            }
            catch (Exception ex)
            {
                this.Results = null;
                // The first open application window is used as the dialog's owner.
                ErrorDialog.Open(System.Windows.Application.Current.Windows[0], new ErrorReportData("Unhandled Error", ex), true);
            }
            finally
            {
                // Running in finally clears the busy state whether the query succeeded or failed.
                this.IsBusy = false;
            }
        }
        public object Results
        {
            get
            {
                return _Results;
            }
            set
            {
                _Results = value;
                // Notifies on every set, even with the same value, so the bound view refreshes
                // after each Bind.
                this.RaisePropertyChanged("Results");
            }
        }

        private bool _IsActive = false;

        #region IDocument Members

        /// <summary>
        /// IsActive raises no change notification, so bindings do not see later changes to it.
        /// </summary>
        public bool IsActive
        {
            get { return _IsActive; }
            set { _IsActive = value; }
        }


        private RelayCommand _CloseCommand;

        #region Commands
        public ICommand CloseCommand
        {
            get
            {
                if (_CloseCommand == null)
                {
                    // Built once on first access and cached; executing it removes this document
                    // from the shared Documents collection.
                    _CloseCommand = new RelayCommand((object o) =>
                    {
                        ApplicationData.Instance.ViewModel.Documents.Remove(this);
                    }
                    );
                }
                return _CloseCommand;
            }

        }
        #endregion

        private bool _IsBusy = false;
        public bool IsBusy
        {
            get
            {
                return _IsBusy;
            }
            set
            {
                // The equality check keeps PropertyChanged from firing when the value is
                // unchanged.
                if (_IsBusy != value)
                {
                    _IsBusy = value;
                    RaisePropertyChanged("IsBusy");
                }
            }
        }


        private string _Title;

        public string Title
        {
            get { return _Title; }
            // Title raises no change notification, so it is set in the constructor before bindings
            // first read it.
            set { _Title = value; }
        }

        #endregion
        #region INotifyPropertyChanged Members

        public event PropertyChangedEventHandler PropertyChanged;

        private void RaisePropertyChanged(string e)
        {
            if (PropertyChanged != null)
            {
                PropertyChanged(this, new PropertyChangedEventArgs(e));
            }
        }

        #endregion
        /// <summary>
        /// Re-runs Bind with the current schema and table; each click starts a new query, and
        /// whichever finishes last sets Results.
        /// </summary>
        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            await Bind();
        }
    }
}
