using System.Windows.Controls;

namespace VallaZa.SQLStudio.Connection.SFDC
{
    /// <summary>
    /// Plain fields bound straight to the connection details.
    /// </summary>
    public partial class ConnectionForm : UserControl
    {
        public ConnectionForm(SFDCConnectionDetails details)
        {
            InitializeComponent();
            DataContext = details;
        }
    }
}
