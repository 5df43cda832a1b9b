/*
 * Runs the selected Document in debug mode by calling Execute(true). Enabled only when an executor
 * exists and supports debugging, and the selected tab is a Document that has no execution context
 * or one that is not executing.
 */
namespace VallaZa.SQLStudio.Commands
{
    using VallaZa.Wpf.Common;

    public class Debug : RelayCommand
    {
        public Debug() :
            base(ExecuteCommand, CanExecuteCommand)
        {
        }

        public static void ExecuteCommand(object o)
        {
            var currentTabItem = ViewModel.Instance.SelectedDocument;
            var currentDocument = currentTabItem as Document;
            // Assumes CanExecuteCommand held; a non-Document selection leaves currentDocument null
            // here.
            currentDocument.Execute(true);
        }

        public static bool CanExecuteCommand(object o)
        {
            var currentTabItem = ViewModel.Instance.SelectedDocument;
            var currentDocument = currentTabItem as Document;

            return ViewModel.Instance.IExecute != null
                && ViewModel.Instance.IExecute.SupportsDebug
                && currentDocument != null
                && (currentDocument.ExecutionContext == null || !currentDocument.ExecutionContext.IsExecuting);
        }
    }
}
