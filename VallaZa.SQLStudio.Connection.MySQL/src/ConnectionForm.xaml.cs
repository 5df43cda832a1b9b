using System.Windows;
using System.Windows.Controls;

namespace VallaZa.SQLStudio.Connection.MySQL
{
    public partial class ConnectionForm : UserControl
    {
        /// <summary>
        /// Binds the fields to the details; a PasswordBox cannot bind, so the password is copied
        /// in here and back on every change.
        /// </summary>
        public ConnectionForm(MySQLConnectionDetails details)
        {
            InitializeComponent();
            DataContext = details;
            pb.Password = details.Password ?? "";
        }

        private void Pb_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((MySQLConnectionDetails)DataContext).Password = pb.Password;
        }
    }
}
