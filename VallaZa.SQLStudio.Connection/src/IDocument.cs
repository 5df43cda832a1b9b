using System;
using System.Windows.Input;

namespace VallaZa.SQLStudio.Connection
{
    /// <summary>
    /// A document shown as a tab: a query, or a plug-in's own view.
    /// </summary>
    public interface IDocument
    {
        string Title { get; set; }
        bool Dirty { get; set; }
        bool IsActive { get; set; }
        Guid? BackupId { get; }
        ICommand CloseCommand { get; }
    }
}
