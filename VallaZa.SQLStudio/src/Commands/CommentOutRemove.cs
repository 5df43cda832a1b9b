/*
 * Counterpart of CommentOut: it passes false to ApplyComments on the selected Document. It is
 * enabled under the same condition, that the selected tab is a Document.
 */
namespace VallaZa.SQLStudio.Commands
{
    using VallaZa.Wpf.Common;

    public class CommentOutRemove : RelayCommand
    {
        public CommentOutRemove() :
            base(ExecuteCommand, CanExecuteCommand)
        {
        }

        public static void ExecuteCommand(object o)
        {
            var currentDocument = ViewModel.Instance.SelectedDocument as Document;
            // Other tab kinds are ignored, because the as-cast yields null for them.
            if (currentDocument != null)
            {
                currentDocument.ApplyComments(false);
            }
        }

        public static bool CanExecuteCommand(object o)
        {
            return ViewModel.Instance.SelectedDocument is Document;
        }
    }
}
