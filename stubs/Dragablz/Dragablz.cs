// Stand-in for Dragablz (not served here): a TabControl whose tabs can be dragged out of their window
// into a new window that the IInterTabClient supplies, under Dragablz' CLR and XAML namespaces.
using System.Collections;
using System.Windows;
using System.Windows.Controls;
using System.Windows.Controls.Primitives;
using System.Windows.Input;
using System.Windows.Markup;
using System.Windows.Media;

[assembly: XmlnsDefinition("http://dragablz.net/winfx/xaml/dragablz", "Dragablz")]

namespace Dragablz
{
    /// <summary>
    /// Only DoNothing exists here, and TearOff ignores whatever the client returns; Dragablz also
    /// has CloseWindowOrLayoutBranch, which closes the emptied window.
    /// </summary>
    public enum TabEmptiedResponse { DoNothing }

    public interface INewTabHost<out TElement> where TElement : UIElement
    {
        TElement Container { get; }
        TabablzControl TabablzControl { get; }
    }

    public class NewTabHost<TElement> : INewTabHost<TElement> where TElement : UIElement
    {
        public NewTabHost(TElement container, TabablzControl tabablzControl)
        {
            Container = container;
            TabablzControl = tabablzControl;
        }

        public TElement Container { get; }
        public TabablzControl TabablzControl { get; }
    }

    public interface IInterTabClient
    {
        INewTabHost<Window> GetNewHost(IInterTabClient interTabClient, object partition, TabablzControl source);
        TabEmptiedResponse TabEmptiedHandler(TabablzControl tabControl, Window window);
    }

    /// <summary>Says which client hosts the tabs dragged out of a TabablzControl.</summary>
    public class InterTabController
    {
        public IInterTabClient InterTabClient { get; set; }
    }

    public class TabablzControl : TabControl
    {
        private object dragged;
        private Point start;

        public InterTabController InterTabController { get; set; }

        protected override void OnPreviewMouseLeftButtonDown(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonDown(e);
            dragged = null;
            for (var d = e.OriginalSource as DependencyObject; d != null && d != this && !(d is ButtonBase); d = VisualTreeHelper.GetParent(d))
            {
                if (d is TabItem tab)
                {
                    dragged = ItemContainerGenerator.ItemFromContainer(tab);
                    start = e.GetPosition(this);
                    break;
                }
            }
        }

        protected override void OnPreviewMouseMove(MouseEventArgs e)
        {
            base.OnPreviewMouseMove(e);
            var client = InterTabController?.InterTabClient;
            var window = Window.GetWindow(this);
            if (dragged == null || client == null || window == null || e.LeftButton != MouseButtonState.Pressed) return;
            if (!IsMouseCaptured)
            {
                var moved = e.GetPosition(this) - start;
                if (System.Math.Abs(moved.X) + System.Math.Abs(moved.Y) > 10) CaptureMouse();
                return;
            }
            var p = e.GetPosition(window);
            if (p.X >= 0 && p.Y >= 0 && p.X <= window.ActualWidth && p.Y <= window.ActualHeight) return;
            var item = dragged;
            dragged = null;
            ReleaseMouseCapture();
            TearOff(client, item, window, window.PointToScreen(p));
        }

        protected override void OnPreviewMouseLeftButtonUp(MouseButtonEventArgs e)
        {
            base.OnPreviewMouseLeftButtonUp(e);
            dragged = null;
            if (IsMouseCaptured) ReleaseMouseCapture();
        }

        /// <summary>Moves the item from this control's list into a new host window placed at the mouse.</summary>
        private void TearOff(IInterTabClient client, object item, Window window, Point screen)
        {
            // The partition is always null here because this InterTabController has no Partition;
            // Dragablz passes the controller's Partition so that clients can keep groups of tab
            // controls apart.
            var host = client.GetNewHost(client, null, this);
            var source = ItemsSource as IList ?? Items;
            source.Remove(item);
            var target = host.TabablzControl.ItemsSource as IList ?? host.TabablzControl.Items;
            target.Add(item);
            host.TabablzControl.SelectedItem = item;
            host.TabablzControl.InterTabController = host.TabablzControl.InterTabController ?? InterTabController;
            var fromDevice = PresentationSource.FromVisual(window).CompositionTarget.TransformFromDevice.Transform(screen);
            host.Container.Left = fromDevice.X - 40;
            host.Container.Top = fromDevice.Y - 10;
            host.Container.Show();
            if (source.Count == 0) client.TabEmptiedHandler(this, window);
        }
    }
}
