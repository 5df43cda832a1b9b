using System.Windows;

namespace VallaZa.Wpf.Common.Controls
{
    /// <summary>
    /// Interaction logic for Dialog.xaml: a message with an OK button.
    /// </summary>
    public partial class Dialog : MahApps.Metro.Controls.MetroWindow
    {
        public Dialog()
        {
            InitializeComponent();
        }

        /// <summary>
        /// Shows the message modally; owner may be null.
        /// </summary>
        public static void Open(Window owner, string title, string message)
        {
            var dlg = new Dialog();
            if (owner != null)
            {
                dlg.Owner = owner;
                dlg.Icon = owner.Icon;
            }
            dlg.Title = title;
            dlg.tbMessage.Text = message;
            dlg.ShowDialog();
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
