using System.Windows;
using System.Windows.Controls;

namespace VallaZa.SQLStudio.Connection.Redshift
{
    public partial class ConnectionForm : UserControl
    {
        /// <summary>
        /// Binds the fields to the details; a PasswordBox cannot bind, so its text is copied over.
        /// </summary>
        public ConnectionForm(RedShiftConnectionDetails details)
        {
            InitializeComponent();
            DataContext = details;
            password.Password = details.Password ?? "";
        }

        private void Password_PasswordChanged(object sender, RoutedEventArgs e)
        {
            ((RedShiftConnectionDetails)DataContext).Password = password.Password;
        }
    }
}
