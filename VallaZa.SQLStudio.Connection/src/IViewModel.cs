using System;
using System.Collections.ObjectModel;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// What plug-ins see of the application's view model.
    /// </summary>
    public interface IViewModel
    {
        IConnect IConnect { get; }
        ObservableCollection<IDocument> Documents { get; }
        IDocument SelectedDocument { get; set; }

        /// <summary>
        /// Makes the given connector the current connection.
        /// </summary>
        void ChangeConnection(IConnect connect);

        /// <summary>
        /// Raised after the current connection changed.
        /// </summary>
        event EventHandler ConnectionChanged;
    }
}
