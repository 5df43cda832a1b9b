namespace VallaZa.SQLStudio
{
    using System.Windows;
    using System.Windows.Controls;
    using System.Windows.Input;
    using VallaZa.SQLStudio.ObjectExploration;

    /// <summary>
    /// The main window: menus, the connections backstage, the object explorer and the query tabs.
    /// </summary>
    public partial class MainWindow : Window
    {
        public MainWindow()
        {
            InitializeComponent();
            DataContext = ViewModel.Instance;
            ViewModel.Instance.ConnectionChanged += (s, e) => ViewModel.Instance.BackstageOpen = false;
        }

        /// <summary>
        /// Brings the window forward for the backstage that the view model's flags show.
        /// </summary>
        public void OpenBackstage()
        {
            Activate();
        }

        private void Back_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Instance.BackstageOpen = false;
        }

        private void RecentFile_Click(object sender, RoutedEventArgs e)
        {
            ViewModel.Instance.Commands.Commands["Open"].Execute((sender as Button).Content);
            ViewModel.Instance.BackstageOpen = false;
        }

        /// <summary>
        /// Dragging a tree item carries its DragText, to be dropped into a query.
        /// </summary>
        private void Tree_PreviewMouseMove(object sender, MouseEventArgs e)
        {
            var item = (e.OriginalSource as FrameworkElement)?.DataContext as MetadataItemViewModel;
            if (e.LeftButton == MouseButtonState.Pressed && item?.MetadataItem.DragText != null)
                DragDrop.DoDragDrop((DependencyObject)sender, item.MetadataItem.DragText, DragDropEffects.Copy);
        }
    }
}
