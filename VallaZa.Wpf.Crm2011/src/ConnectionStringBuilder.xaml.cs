/*
 * Dialog window for editing a ConnectionString. The edited object is the window's DataContext, and
 * the ConnectionString property reads back whatever object is current there. The OK button sets
 * DialogResult to true, which closes a window opened with ShowDialog. Clear swaps in a fresh
 * instance, so the caller then receives that new object instead of the one it passed in.
 */
using MahApps.Metro.Controls;
using NLog;
using System.Windows;
using System.Windows.Controls;

namespace VallaZa.Wpf.Crm2011
{
    public partial class ConnectionStringBuilder : MetroWindow
    {
        private static Logger logger = LogManager.GetCurrentClassLogger();

        public ConnectionString ConnectionString
        {
            get
            {
                return this.DataContext as ConnectionString;
            }
        }

        public ConnectionStringBuilder()
        {
            InitializeComponent();

            this.Icon = Application.Current.Windows[0].Icon;
            this.DataContext = new ConnectionString();
        }

        public ConnectionStringBuilder(ConnectionString cs)
        {
            InitializeComponent();

            this.Icon = Application.Current.Windows[0].Icon;

            // A null argument falls back to an empty ConnectionString.
            if (cs == null)
            {
                cs = new ConnectionString();
                this.DataContext = cs;
            }
            else
            {
                this.DataContext = cs;
            }
        }

        private void Button_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }

        private void Clear_Click(object sender, RoutedEventArgs e)
        {
            this.DataContext = new ConnectionString(); //no need to copy back, because they were clearing it anyway.
        }
    }
}
