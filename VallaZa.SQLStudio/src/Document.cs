namespace VallaZa.SQLStudio
{
    using System;
    using System.Threading.Tasks;
    using System.Windows;
    using System.Windows.Input;
    using Microsoft.Win32;
    using VallaZa.SQLStudio.Connection;
    using VallaZa.Wpf.Common;

    /// <summary>
    /// A query tab: its text and file, the editor's state and the results of its last execution.
    /// </summary>
    public class Document : IAbstractDocument
    {
        private readonly Guid id;
        private string _Text;
        private bool _ResultsExpanded;
        private decimal _ZoomFactor = 1;
        private GridLength _QueryHeight = new GridLength(2, GridUnitType.Star), _ResultsHeight = new GridLength(1, GridUnitType.Star);
        private DocumentExecutionContext _ExecutionContext;
        private ICommand _CloseCommand;

        public Document(Guid id)
        {
            this.id = id;
        }

        public override Guid? BackupId => id;

        /// <summary>
        /// Setting a different text marks the document dirty.
        /// </summary>
        public string Text { get { return _Text; } set { if (_Text != value) { _Text = value; Dirty = true; RaisePropertyChanged(nameof(Text)); } } }
        public string FilePath { get; set; }
        public string SelectedText { get; set; }
        public int CaretPosition { get; set; }
        public double VerticalOffset { get; set; }

        public bool ResultsExpanded { get { return _ResultsExpanded; } set { if (_ResultsExpanded != value) { _ResultsExpanded = value; RaisePropertyChanged(nameof(ResultsExpanded)); } } }
        public decimal ZoomFactor { get { return _ZoomFactor; } set { if (_ZoomFactor != value) { _ZoomFactor = value; RaisePropertyChanged(nameof(ZoomFactor)); } } }
        public GridLength QueryHeight { get { return _QueryHeight; } set { if (_QueryHeight != value) { _QueryHeight = value; RaisePropertyChanged(nameof(QueryHeight)); } } }
        public GridLength ResultsHeight { get { return _ResultsHeight; } set { if (_ResultsHeight != value) { _ResultsHeight = value; RaisePropertyChanged(nameof(ResultsHeight)); } } }

        /// <summary>
        /// The last execution; null before the first.
        /// </summary>
        public DocumentExecutionContext ExecutionContext { get { return _ExecutionContext; } private set { _ExecutionContext = value; RaisePropertyChanged(nameof(ExecutionContext)); } }

        /// <summary>
        /// Raised with this document as sender; the query window edits the selected lines.
        /// </summary>
        public event EventHandler AddComments, RemoveComments;

        public void ApplyComments(bool add)
        {
            (add ? AddComments : RemoveComments)?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Removes the document from the window's view model given as parameter, or from the main one.
        /// </summary>
        public override ICommand CloseCommand => _CloseCommand ?? (_CloseCommand = new RelayCommand(o => ((o as IBaseViewModel) ?? ViewModel.Instance).Documents.Remove(this)));

        /// <summary>
        /// Runs the selected text, or else the whole text, on the current connection. With results to
        /// file the grids are written to resultsFile, which is asked for when not given; cancelling
        /// that prompt runs nothing. An error ends as a message.
        /// </summary>
        public async Task Execute(bool debug = false, string resultsFile = null)
        {
            bool toFile = ViewModel.Instance.ResultsToFile;
            if (toFile && resultsFile == null)
            {
                var dialog = new SaveFileDialog { OverwritePrompt = true, Filter = "CSV files (*.csv)|*.csv|All files (*.*)|*.*" };
                if (!dialog.ShowDialog().GetValueOrDefault())
                    return;
                resultsFile = dialog.FileName;
            }

            var context = ExecutionContext = new DocumentExecutionContext(string.IsNullOrEmpty(SelectedText) ? Text : SelectedText, debug);
            ResultsExpanded = true;
            try
            {
                var execute = ViewModel.Instance.IExecute;
                // Off the UI thread, so the window stays live and Cancel can be clicked.
                await Task.Run(() => toFile ? execute.ExecuteDataSetToFile(resultsFile, context) : execute.ExecuteDataSet(context));
            }
            catch (Exception ex)
            {
                context.InfoMessage(ex.Message);
            }
            finally
            {
                context.IsExecuting = false;
            }
        }
    }
}
