/*
 * Comments out text in the selected Document by calling ApplyComments with true. The command is
 * available whenever the selected tab is a Document.
 */
namespace VallaZa.SQLStudio.Commands
{
    using VallaZa.Wpf.Common;

    public class CommentOut : RelayCommand
    {
        public CommentOut() :
            base(ExecuteCommand, CanExecuteCommand)
        {
        }

        public static void ExecuteCommand(object o)
        {
            var currentDocument = ViewModel.Instance.SelectedDocument as Document;
            if (currentDocument != null)
            {
                // CommentOutRemove passes false to the same method.
                currentDocument.ApplyComments(true);
            }
        }

        public static bool CanExecuteCommand(object o)
        {
            return ViewModel.Instance.SelectedDocument is Document;
        }
    }
}
