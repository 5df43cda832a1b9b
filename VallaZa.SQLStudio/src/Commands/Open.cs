/*
 * Opens SQL files into editor tabs. With a null parameter, a multi-select file dialog chooses the
 * files; otherwise the parameter is taken as a single path. LoadFile reuses a tab whose FilePath
 * matches and creates a new tab for any other path.
 */
namespace VallaZa.SQLStudio.Commands
{
    using System.IO;
    using System.Linq;
    using Microsoft.Win32;
    using VallaZa.Wpf.Common;

    public class Open : RelayCommand
    {
        public Open() :
            base(ExecuteCommand)
        {
        }

        public static void ExecuteCommand(object o)
        {
            if (o is null)
            {
                var dialog = new OpenFileDialog();
                dialog.Multiselect = true;
                dialog.Filter = "SQL files (*.sql)|*.sql|All files (*.*)|*.*";

                if (dialog.ShowDialog().GetValueOrDefault())
                {
                    LoadFile(dialog.FileNames);
                }
            }
            else
            {
                // A non-null parameter must be a string; any other type makes this cast throw.
                LoadFile((string)o);
            }
        }

        public static void LoadFile(params string[] files)
        {
            Document currentDocument = null;
            foreach (var filename in files)
            {
                // Matching compares FilePath strings exactly, so the same file reached through a
                // differently spelled path opens a second tab.
                currentDocument = ViewModel.Instance.Documents.OfType<Document>().Where(d => d.FilePath == filename).FirstOrDefault();
                if (null == currentDocument)
                {
                    currentDocument = new Document(System.Guid.NewGuid());
                    currentDocument.FilePath = filename;
                    currentDocument.Title = Path.GetFileName(filename);
                    currentDocument.Text = File.ReadAllText(filename);
                    // Cleared after Text is assigned, so the newly read file starts out not dirty.
                    currentDocument.Dirty = false;
                    ViewModel.Instance.RecentFiles.Opened(filename);

                    ViewModel.Instance.Documents.Add(currentDocument);
                }
            }

            // The last file in the list is selected, whether it was just opened or was already
            // open; an empty list leaves the selection unchanged.
            if (currentDocument != null)
            {
                ViewModel.Instance.SelectedDocument = currentDocument;
            }
        }
    }
}
