using System.Windows;
using System.Windows.Controls;

namespace VallaZa.SQLStudio.Connection.SQLServer
{
    public partial class ConnectionForm : UserControl
    {
        public ConnectionForm(SQLServerConnectionDetails details)
        {
            InitializeComponent();
            DataContext = details;
            pb.Password = details.Password ?? "";
        }

        // A PasswordBox can't be bound, so its text is copied into the details.
        private void pb_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((SQLServerConnectionDetails)DataContext).Password = pb.Password;
        }
    }
}
