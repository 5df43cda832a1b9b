namespace VallaZa.SQLStudio
{
    using System;
    using System.Linq;
    using System.Windows;
    using System.Windows.Controls;
    using VallaZa.SQLStudio.Connection;
    using VallaZa.Wpf.Common.Controls;

    /// <summary>
    /// Sets up a connection: pick a connector (when editing, the edited one is picked first) and fill in its form. OK with
    /// ready details closes the dialog with the connector in Tag.
    /// </summary>
    public partial class ConnectionManager : Window
    {
        public ConnectionManager(IConnect connect, bool edit)
        {
            InitializeComponent();
            Title = edit ? "Edit Connection" : "New Connection";
            var connectors = PluginManager.SupportedTypes()
                .Select(t => connect != null && connect.GetType() == t ? connect : (IConnect)Activator.CreateInstance(t)).ToList();
            cbType.ItemsSource = connectors;
            cbType.SelectedItem = connect != null && connectors.Contains(connect) ? connect : connectors.FirstOrDefault();
        }

        private IConnect Current => cbType.SelectedItem as IConnect;

        private void Type_SelectionChanged(object sender, SelectionChangedEventArgs e)
        {
            form.Content = Current?.SetupConnection();
        }

        private void Reset_Click(object sender, RoutedEventArgs e)
        {
            Current?.Reset();
            form.Content = Current?.SetupConnection();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            if (Current != null && Current.IConnectionString.Ready)
            {
                Tag = Current;
                DialogResult = true;
            }
            else
            {
                Dialog.Open(this, Title, "The connection details are not complete.");
            }
        }
    }
}
