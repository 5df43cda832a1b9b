using System.Windows;
using System.Windows.Controls;

namespace VallaZa.SQLStudio.Connection.ODBC
{
    public partial class ConnectionForm : UserControl
    {
        /// <summary>
        /// Binds the grid to the given details, so the Add and Remove handlers below cast
        /// DataContext back to ODBCConnectionDetails.
        /// </summary>
        public ConnectionForm(ODBCConnectionDetails details)
        {
            InitializeComponent();
            DataContext = details;
        }

        private void AddButton_Click(object sender, RoutedEventArgs e)
        {
            ((ODBCConnectionDetails)DataContext).Parts.Add(new ConnectionStringPart());
        }

        private void RemoveButton_Click(object sender, RoutedEventArgs e)
        {
            // Does nothing when no row is selected or the selection is not a ConnectionStringPart,
            // such as the grid's new-item placeholder.
            if (dg.SelectedItem is ConnectionStringPart item)
            {
                ((ODBCConnectionDetails)DataContext).Parts.Remove(item);
            }
        }
    }
}
