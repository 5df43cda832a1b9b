namespace VallaZa.SQLStudio
{
    using System.Collections.ObjectModel;
    using VallaZa.SQLStudio.Connection;

    /// <summary>
    /// What a window that shows documents offers: the main window's ViewModel or a TabHostWindow.
    /// </summary>
    public interface IBaseViewModel
    {
        ObservableCollection<IDocument> Documents { get; }

        IDocument SelectedDocument { get; set; }
    }
}
