namespace VallaZa.SQLStudio
{
    using System.Collections.ObjectModel;
    using System.Windows;
    using VallaZa.SQLStudio.Connection;

    /// <summary>
    /// A window for the tabs dragged out of another; it is its own view model of documents.
    /// </summary>
    public partial class TabHostWindow : Window, IBaseViewModel
    {
        public static readonly DependencyProperty SelectedDocumentProperty =
            DependencyProperty.Register(nameof(SelectedDocument), typeof(IDocument), typeof(TabHostWindow));

        public TabHostWindow()
        {
            InitializeComponent();
            DataContext = this;
        }

        public ObservableCollection<IDocument> Documents { get; } = new ObservableCollection<IDocument>();

        public IDocument SelectedDocument { get { return (IDocument)GetValue(SelectedDocumentProperty); } set { SetValue(SelectedDocumentProperty, value); } }
    }
}
