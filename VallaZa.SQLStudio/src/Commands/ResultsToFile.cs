/*
 * Switches result output to file by setting ResultsToFile and clearing ResultsToGrid, which keeps
 * the two flags exclusive. Allowed only while an executor exists and the selected Document is not
 * running a query, so the mode cannot be changed mid-run through this command.
 */
namespace VallaZa.SQLStudio.Commands
{
    using VallaZa.Wpf.Common;

    public class ResultsToFile : RelayCommand
    {
        public ResultsToFile() :
            base(ExecuteCommand, CanExecuteCommand)
        {
        }

        public static void ExecuteCommand(object o)
        {
            ViewModel.Instance.ResultsToFile = true;
            ViewModel.Instance.ResultsToGrid = false;
        }

        public static bool CanExecuteCommand(object o)
        {
            var currentTabItem = ViewModel.Instance.SelectedDocument;
            var currentDocument = currentTabItem as Document;

            return ViewModel.Instance.IExecute != null
                && currentDocument != null
                && (currentDocument.ExecutionContext == null || !currentDocument.ExecutionContext.IsExecuting);
        }
    }
}
