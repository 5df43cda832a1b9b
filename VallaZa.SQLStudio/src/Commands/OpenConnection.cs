/*
 * Shows the main window's backstage with its connections page selected, by calling OpenBackstage
 * and then setting the matching view model flags.
 */
namespace VallaZa.SQLStudio.Commands
{
    using VallaZa.SQLStudio.Connection;
    using VallaZa.Wpf.Common;

    public class OpenConnection : RelayCommand
    {
        public OpenConnection() :
            base(ExecuteCommand)
        {
        }

        public static void ExecuteCommand(object o)
        {
            ((MainWindow)ApplicationData.Instance.MainWindow).OpenBackstage();
            ViewModel.Instance.BackstageOpen = true;
            ViewModel.Instance.BackstageConnectionsSelected = true;
        }
    }
}
