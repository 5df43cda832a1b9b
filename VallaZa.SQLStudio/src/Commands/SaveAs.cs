/*
 * Always asks for a file name, then writes the selected Document's text there. The Document then
 * takes that path as FilePath and its file name as Title, has Dirty cleared and is added to recent
 * files. Unlike Save, it suggests no file name.
 */
namespace VallaZa.SQLStudio.Commands
{
    using System;
    using System.IO;
    using Microsoft.Win32;
    using VallaZa.Wpf.Common;

    public class SaveAs : RelayCommand
    {
        public SaveAs() :
            base(ExecuteCommand, CanExecuteCommand)
        {
        }

        public static void ExecuteCommand(object o)
        {
            var currentTabItem = ViewModel.Instance.SelectedDocument;
            var currentDocument = currentTabItem as Document;
            var dialog = new SaveFileDialog();
            dialog.OverwritePrompt = true;
            dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
            dialog.Filter = "SQL files (*.sql)|*.sql|All files (*.*)|*.*";
            // A cancelled dialog leaves the Document and the recent files list unchanged.
            if (dialog.ShowDialog().GetValueOrDefault())
            {
                currentDocument.FilePath = dialog.FileName;

                File.WriteAllText(dialog.FileName, currentDocument.Text);
                currentDocument.Title = Path.GetFileName(currentDocument.FilePath);
                currentDocument.Dirty = false;
                ViewModel.Instance.RecentFiles.Opened(dialog.FileName);
            }
        }

        public static bool CanExecuteCommand(object o)
        {
            var currentTabItem = ViewModel.Instance.SelectedDocument;

            // Enabled only for a Document whose FilePath is not null; an empty string still passes
            // this check.
            return currentTabItem is Document && (currentTabItem as Document).FilePath != null;
        }
    }
}
