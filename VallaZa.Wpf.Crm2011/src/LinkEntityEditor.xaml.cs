using System.Windows.Controls;

namespace VallaZa.Wpf.Crm2011
{
    /// <summary>
    /// One link entity (its DataContext, a Models.LinkEntity): its criteria and its own link entities.
    /// </summary>
    public partial class LinkEntityEditor : UserControl
    {
        public LinkEntityEditor()
        {
            InitializeComponent();
        }
    }
}
