/*
 * Code-behind for a MahApps Metro window whose layout comes from XAML.
 */
using MahApps.Metro.Controls;

namespace VallaZa.Wpf.Crm2011
{
    public partial class MetadataCacheWindow : MetroWindow
    {
        public MetadataCacheWindow()
        {
            // Named XAML elements are null until this call loads the markup.
            InitializeComponent();
        }
    }
}
