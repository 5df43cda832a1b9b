/*
 * Modal text prompt window. Open builds the dialog, puts msg in tbName and sets the title, then
 * returns the text typed in tb if ShowDialog returns true, or null otherwise. Focus is pushed to
 * tb on load, on activation and on every focus event, so the user can type at once.
 */
using System.Windows;


namespace VallaZa.Wpf.Common.Controls
{
    /// <summary>
    /// Interaction logic for InputDialog.xaml
    /// </summary>
    public partial class InputDialog : MahApps.Metro.Controls.MetroWindow
    {
        public InputDialog()
        {
            InitializeComponent();
            // At least one application window must already exist, because the icon is copied from
            // Windows[0].
            this.Icon = Application.Current.Windows[0].Icon;
            this.Loaded += InputDialog_Loaded;
            this.GotFocus += InputDialog_GotFocus;
            this.Activated += InputDialog_Activated;
        }
        private void InputDialog_Activated(object sender, System.EventArgs e)
        {
            tb.Focus();
        }
        private void InputDialog_GotFocus(object sender, RoutedEventArgs e)
        {
            tb.Focus();
        }
        private void InputDialog_Loaded(object sender, RoutedEventArgs e)
        {
            tb.Focus();
        }
        public static string Open(Window owner, string msg)
        {
            return Open(owner, "", msg);
        }
        public static string Open(Window owner, string title, string msg)
        {
            var dlg = new InputDialog();
            dlg.Owner = owner;
            dlg.tbName.Text = msg;
            dlg.Title = title;
            if (dlg.ShowDialog() == true)
            {
                // If the dialog is confirmed with null text, the result becomes an empty string,
                // so callers can tell a confirmed empty entry from a cancel, which returns null.
                return dlg.Text ?? "";
            }
            return null;
        }

        public string Text
        {
            get { return tb.Text; }
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
