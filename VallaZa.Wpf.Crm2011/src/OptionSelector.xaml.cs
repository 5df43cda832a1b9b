/*
 * Dialog that closes with DialogResult true when OK is clicked, or when a list item is
 * double-clicked while the list named lb has a selection.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Input;

namespace VallaZa.Wpf.Crm2011
{
    /// <summary>
    /// Interaction logic for OptionSelector.xaml
    /// </summary>
    public partial class OptionSelector : Window 
    {
        public OptionSelector()
        {
            InitializeComponent();
            // Uses the icon of the application's first open window.
            Icon = Application.Current.Windows[0].Icon;
        }

        private void OK_Click(object sender, RoutedEventArgs e)
        {
            DialogResult = true;
        }

        private void ListBoxItem_MouseDoubleClick(object sender, MouseButtonEventArgs e)
        {
            if (lb.SelectedItem != null)
            {
                DialogResult = true;
            }
        }
    }
}
