using System.Reflection;
using System.Windows;

namespace VallaZa.Wpf.Common.Controls
{
    /// <summary>
    /// Interaction logic for AboutBox.xaml: product, version and copyright of the entry assembly.
    /// </summary>
    public partial class AboutBox : MahApps.Metro.Controls.MetroWindow
    {
        public AboutBox()
        {
            InitializeComponent();
            var assembly = Assembly.GetEntryAssembly();
            // Borrows the icon of the first window in the application's window list.
            this.Icon = Application.Current.Windows[0].Icon;
            this.Title = "About " + ActivationManager.AssemblyProduct;
            tbProduct.Text = ActivationManager.AssemblyProduct;
            tbVersion.Text = "Version " + assembly.GetName().Version;
            tbCopyright.Text = assembly.GetCustomAttribute<AssemblyCopyrightAttribute>()?.Copyright;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            this.DialogResult = true;
        }
    }
}
