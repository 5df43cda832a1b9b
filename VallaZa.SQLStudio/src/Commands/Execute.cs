/*
 * Runs a Document's query. The Document comes from the command parameter when one is passed, and
 * from the selected tab otherwise.
 */
namespace VallaZa.SQLStudio.Commands
{
    using VallaZa.Wpf.Common;

    public class Execute : RelayCommand
    {
        public Execute() :
            base(ExecuteCommand, CanExecuteCommand)
        {
        }

        public static void ExecuteCommand(object o)
        {
            // Lets a caller run a specific Document rather than only the selected one.
            if (o is Document)
            {
                (o as Document).Execute();
            }
            else
            {
                var currentTabItem = ViewModel.Instance.SelectedDocument;
                var currentDocument = currentTabItem as Document;
                currentDocument.Execute();
            }
        }
        /// <summary>
        /// Enablement checks only the selected tab, even when a Document is passed as the
        /// parameter: an executor must exist, and that tab's Document must not be executing, where
        /// a null context counts as idle.
        /// </summary>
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
