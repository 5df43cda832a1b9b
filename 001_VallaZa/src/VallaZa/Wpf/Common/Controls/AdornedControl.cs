using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VallaZa.Wpf.Common.Controls
{
    /// <summary>
    /// Shows AdornerContent in the adorner layer over (Inside) or to the right of (Outside) its
    /// content while IsAdornerVisible is true. Without AdornerContent a busy overlay is shown.
    /// </summary>
    public class AdornedControl : ContentControl
    {
        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register(
            nameof(IsAdornerVisible), typeof(bool), typeof(AdornedControl),
            new PropertyMetadata(false, (d, e) => ((AdornedControl)d).UpdateAdorner()));

        public bool IsAdornerVisible
        {
            get { return (bool)GetValue(IsAdornerVisibleProperty); }
            set { SetValue(IsAdornerVisibleProperty, value); }
        }

        public FrameworkElement AdornerContent { get; set; }

        public AdornerPlacement AdornerPlacement { get; set; } = AdornerPlacement.Inside;

        private ContentAdorner adorner;
        private AdornerLayer layer;

        public AdornedControl()
        {
            Loaded += (s, e) => UpdateAdorner();
            Unloaded += (s, e) => RemoveAdorner();
        }

        private void UpdateAdorner()
        {
            if (!IsAdornerVisible)
            {
                RemoveAdorner();
                return;
            }
            if (layer != null || !IsLoaded)
                return;
            layer = AdornerLayer.GetAdornerLayer(this);
            if (layer == null)
                return;
            if (adorner == null)
                adorner = new ContentAdorner(this, AdornerContent ?? new Border
                {
                    Background = new SolidColorBrush(Color.FromArgb(0x80, 0xFF, 0xFF, 0xFF)),
                    Child = new ProgressBar { IsIndeterminate = true, Height = 10, Width = 120 }
                });
            layer.Add(adorner);
        }

        private void RemoveAdorner()
        {
            if (layer != null)
                layer.Remove(adorner);
            layer = null;
        }

        private class ContentAdorner : Adorner
        {
            private readonly FrameworkElement child;
            private readonly AdornedControl owner;

            public ContentAdorner(AdornedControl owner, FrameworkElement child) : base(owner)
            {
                this.owner = owner;
                this.child = child;
                AddVisualChild(child);
            }

            protected override int VisualChildrenCount { get { return 1; } }

            protected override Visual GetVisualChild(int index) { return child; }

            protected override Size MeasureOverride(Size constraint)
            {
                child.Measure(owner.AdornerPlacement == AdornerPlacement.Inside ? AdornedElement.RenderSize : new Size(double.PositiveInfinity, double.PositiveInfinity));
                return owner.AdornerPlacement == AdornerPlacement.Inside ? AdornedElement.RenderSize : child.DesiredSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                var size = AdornedElement.RenderSize;
                child.Arrange(owner.AdornerPlacement == AdornerPlacement.Inside
                    ? new Rect(size)
                    : new Rect(new Point(size.Width, 0), child.DesiredSize));
                return finalSize;
            }
        }
    }
}
