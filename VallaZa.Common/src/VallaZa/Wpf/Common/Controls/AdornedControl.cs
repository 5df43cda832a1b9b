/*
 * Draws a semi-transparent white layer with an indeterminate progress bar over the control's
 * content while IsAdornerVisible is true. Property changes and the Loaded event both go through
 * UpdateAdorner, which adds a lazily built adorner to the element's adorner layer. Unloaded and a
 * false value go through RemoveAdorner. The layer field doubles as the record of whether the
 * adorner is currently shown.
 */
using System.Windows;
using System.Windows.Controls;
using System.Windows.Documents;
using System.Windows.Media;

namespace VallaZa.Wpf.Common.Controls
{
    /// <summary>
    /// Shows a busy overlay in the adorner layer over its content while IsAdornerVisible is true.
    /// </summary>
    public class AdornedControl : ContentControl
    {
        /// <summary>
        /// The change callback runs on every value change, so setting the property is enough to
        /// show or hide the overlay.
        /// </summary>
        public static readonly DependencyProperty IsAdornerVisibleProperty = DependencyProperty.Register(
            nameof(IsAdornerVisible), typeof(bool), typeof(AdornedControl),
            new PropertyMetadata(false, (d, e) => ((AdornedControl)d).UpdateAdorner()));

        public bool IsAdornerVisible
        {
            get { return (bool)GetValue(IsAdornerVisibleProperty); }
            set { SetValue(IsAdornerVisibleProperty, value); }
        }

        /// <summary>
        /// Built once and reused; layer is non-null exactly while the adorner sits in an adorner
        /// layer.
        /// </summary>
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
            // Returns early when the adorner is already shown, so repeated calls never add it
            // twice. It also returns before Loaded, when no layer can be looked up yet; the Loaded
            // handler calls this again.
            if (layer != null || !IsLoaded)
                return;
            layer = AdornerLayer.GetAdornerLayer(this);
            // GetAdornerLayer returns null when no adorner layer is above the control; then
            // nothing is shown, and layer stays null so a later call can retry.
            if (layer == null)
                return;
            if (adorner == null)
                adorner = new ContentAdorner(this, new Border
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

            public ContentAdorner(UIElement owner, FrameworkElement child) : base(owner)
            {
                this.child = child;
                AddVisualChild(child);
            }

            protected override int VisualChildrenCount { get { return 1; } }

            protected override Visual GetVisualChild(int index) { return child; }

            protected override Size MeasureOverride(Size constraint)
            {
                // Sized to the adorned element's rendered size so the overlay covers exactly its
                // content.
                child.Measure(AdornedElement.RenderSize);
                return AdornedElement.RenderSize;
            }

            protected override Size ArrangeOverride(Size finalSize)
            {
                child.Arrange(new Rect(AdornedElement.RenderSize));
                return finalSize;
            }
        }
    }
}
