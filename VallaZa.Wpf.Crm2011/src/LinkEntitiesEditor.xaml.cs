using System.Windows.Controls;

namespace VallaZa.Wpf.Crm2011
{
    /// <summary>
    /// Lists the link entities of its DataContext (a Models.ILinkEntities), one LinkEntityEditor each.
    /// </summary>
    public partial class LinkEntitiesEditor : UserControl
    {
        public LinkEntitiesEditor()
        {
            InitializeComponent();
        }
    }
}
