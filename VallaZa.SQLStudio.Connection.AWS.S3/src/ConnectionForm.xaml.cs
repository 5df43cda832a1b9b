/*
 * Hosts the S3 connection settings form, with the given S3ConnectionDetails as DataContext so the
 * XAML bindings read and write that object directly.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Threading;
using VallaZa.SQLStudio.Connection;
using VallaZa.SQLStudio.Connection.MetadataModels;

namespace VallaZa.SQLStudio.Connection.AWS.S3
{
    /// <summary>
    /// Interaction logic for ConnectionForm.xaml
    /// </summary>
    public partial class ConnectionForm : UserControl
    {
        public ConnectionForm(S3ConnectionDetails s3ConnectionDetails)
        {

            InitializeComponent();

            this.DataContext = s3ConnectionDetails;

        }

    }
}
