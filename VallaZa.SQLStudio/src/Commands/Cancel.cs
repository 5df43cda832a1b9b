/*
 * Cancels the query running in the selected editor tab. The command is enabled only while an
 * executor is set and the selected tab is a Document whose execution context reports that it is
 * executing.
 */
namespace VallaZa.SQLStudio.Commands
{
    using VallaZa.Wpf.Common;

    public class Cancel : RelayCommand
    {
        public Cancel() :
            base(ExecuteCommand, CanExecuteCommand)
        {}

        public static void ExecuteCommand(object o)
        {
            // This assumes CanExecuteCommand held: the selected tab is a Document with a non-null
            // execution context.
            var currentDocument = ViewModel.Instance.SelectedDocument as Document;
            currentDocument.ExecutionContext.Cancel();
        }

        public static bool CanExecuteCommand(object o)
        {
            var currentTabItem = ViewModel.Instance.SelectedDocument;
            var currentDocument = currentTabItem as Document;

            return ViewModel.Instance.IExecute != null
                && currentDocument != null
                && currentDocument.ExecutionContext != null
                && currentDocument.ExecutionContext.IsExecuting;
        }
    }
}
