/*
 * Shows the rows of one fixed SQL text in a document tab. When the control loads, and on each
 * button click, Bind opens a new ODBC connection from Database.Source, fills a DataSet and puts
 * the first table's view into Results. The XAML binds to Results because the DataContext is the
 * control itself. Database must be assigned before the control loads, since Bind reads it at that
 * point. A failed query clears Results and opens an error dialog, so no exception escapes the
 * async handlers.
 */
using System;
using System.ComponentModel;
using System.Data;
using System.Data.Odbc;
using System.Threading.Tasks;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;
using VallaZa.SQLStudio.Connection.MetadataModels;
using VallaZa.Wpf.Common;
using VallaZa.Wpf.Common.Controls;
using VallaZa.Wpf.Common.WebAPI;

namespace VallaZa.SQLStudio.Connection.Redshift
{
    /// <summary>
    /// A tab that runs one fixed query against Database when shown (or refreshed) and lists its rows.
    /// </summary>
    public partial class StaticQueryResults : UserControl, IDocument, INotifyPropertyChanged
    {
        private readonly string sql;
        private object _Results;
        private RelayCommand _CloseCommand;

        public StaticQueryResults(string Title, string sql)
        {
            this.InitializeComponent();
            // The control is its own binding source, so a change to Results reaches the view
            // through PropertyChanged.
            this.DataContext = this;
            this.Loaded += StaticQueryResults_Loaded;
            this.Title = Title;
            this.sql = sql;
        }

        public Database Database { get; set; }
        public string Title { get; set; }
        public bool Dirty { get; set; }
        public bool IsActive { get; set; }
        public Guid? BackupId => null;
        /// <summary>
        /// The command is created on first read and reused after that. Running it removes this tab
        /// from the application view model's shared document list.
        /// </summary>
        public ICommand CloseCommand => _CloseCommand ?? (_CloseCommand = new RelayCommand(o => ApplicationData.Instance.ViewModel.Documents.Remove(this)));

        public object Results
        {
            get { return _Results; }
            // PropertyChanged is raised on every set, even when the value is the same, so each
            // refresh rebinds the view.
            set { _Results = value; PropertyChanged?.Invoke(this, new PropertyChangedEventArgs("Results")); }
        }

        public event PropertyChangedEventHandler PropertyChanged;

        private async void StaticQueryResults_Loaded(object sender, RoutedEventArgs e)
        {
            await Bind();
        }

        private async void Button_Click(object sender, RoutedEventArgs e)
        {
            await Bind();
        }

        private async Task Bind()
        {
            try
            {
                using (var conn = new OdbcConnection(this.Database.Source.ConnectionString))
                {
                    var ds = new DataSet();
                    // The adapter fills every result set, but only the first table is shown.
                    await new OdbcDataAdapter(sql, conn).FillAsync(ds);
                    this.Results = ds.Tables[0].DefaultView;
                }
            }
            catch (Exception ex)
            {
                // Clearing Results empties the view, so rows from an earlier run are not left next
                // to the error.
                this.Results = null;
                ErrorDialog.Open(Application.Current.Windows[0], new ErrorReportData("Unhandled Error", ex), true);
            }
        }
    }
}
