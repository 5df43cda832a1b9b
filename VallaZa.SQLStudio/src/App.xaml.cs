namespace VallaZa.SQLStudio
{
    using System.Windows;
    using VallaZa.SQLStudio.Connection;
    using VallaZa.Wpf.Common;

    /// <summary>
    /// Starts the program: wires ApplicationData, shows the main window, then checks the licence.
    /// Without a licence the shutdown is already queued and nothing else starts.
    /// </summary>
    public partial class App : Application
    {
        protected override async void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);
            ApplicationData.Instance.ViewModel = ViewModel.Instance;
            ApplicationData.Instance.Settings = VallaZa.SQLStudio.Properties.Settings.Default;
            var window = new MainWindow();
            ApplicationData.Instance.MainWindow = MainWindow = window;
            window.Show();

            if (!await ActivationManager.StartAsync(window))
                return;

            ViewModel.Instance.Commands.Commands["OpenConnection"].Execute(null);
        }
    }
}
