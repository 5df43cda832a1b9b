/*
 * Saves the selected Document. A Document with a file path is written over that file. One without
 * a path goes through a dialog that suggests its title as the file name in the user's documents
 * folder, and afterwards its path, title and the recent files list are updated. Dirty is cleared
 * after each successful write.
 */
namespace VallaZa.SQLStudio.Commands
{
    using System;
    using System.IO;
    using Microsoft.Win32;
    using VallaZa.Wpf.Common;

    public class Save : RelayCommand
    {
        public Save() :
            base(ExecuteCommand, CanExecuteCommand)
        {
        }

        public static void ExecuteCommand(object o)
        {
            var currentTabItem = ViewModel.Instance.SelectedDocument;
            var currentDocument = currentTabItem as Document;

            // Null and empty paths both count as never saved, so a new tab goes to the dialog.
            if (!String.IsNullOrEmpty(currentDocument.FilePath))
            {
                // WriteAllText replaces the file's contents; if it throws, Dirty is not cleared.
                File.WriteAllText(currentDocument.FilePath, currentDocument.Text);
                currentDocument.Dirty = false;
                return;
            }
            else
            {
                var dialog = new SaveFileDialog();

                // SpecialFolder.Personal is the user's documents folder.
                dialog.InitialDirectory = Environment.GetFolderPath(Environment.SpecialFolder.Personal);
                dialog.OverwritePrompt = true;
                dialog.FileName = currentDocument.Title; 
                dialog.Filter = "SQL files (*.sql)|*.sql|All files (*.*)|*.*";

                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    currentDocument.FilePath = dialog.FileName;

                    File.WriteAllText(dialog.FileName, currentDocument.Text);
                    // The title follows the chosen file name; for example, C:\q\report.sql gives
                    // report.sql.
                    currentDocument.Title = Path.GetFileName(currentDocument.FilePath);
                    currentDocument.Dirty = false;
                    ViewModel.Instance.RecentFiles.Opened(dialog.FileName);
                }
            }
        }

        public static bool CanExecuteCommand(object o)
        {
            var currentTabItem = ViewModel.Instance.SelectedDocument;
            return currentTabItem is Document;
        }
    }
}
