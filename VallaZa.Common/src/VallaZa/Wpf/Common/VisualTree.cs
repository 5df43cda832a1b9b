using System.Collections.Generic;
using System.Linq;
using System.Windows;
using System.Windows.Media;

namespace VallaZa.Wpf.Common
{
    public static class VisualTree
    {
        /// <summary>
        /// Ancestors from the parent up to the root; the element itself is not included. Elements
        /// outside the visual tree (content elements) are walked through their logical parent.
        /// </summary>
        public static IEnumerable<DependencyObject> GetVisualAncestors(this DependencyObject element)
        {
            var parent = GetParent(element);
            while (parent != null)
            {
                yield return parent;
                parent = GetParent(parent);
            }
        }

        public static IEnumerable<T> GetVisualAncestors<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.GetVisualAncestors().OfType<T>();
        }

        /// <summary>
        /// The nearest ancestor of type T, or null.
        /// </summary>
        public static T GetVisualAncestor<T>(this DependencyObject element) where T : DependencyObject
        {
            return element.GetVisualAncestors<T>().FirstOrDefault();
        }

        private static DependencyObject GetParent(DependencyObject element)
        {
            if (element is Visual || element is System.Windows.Media.Media3D.Visual3D)
                return VisualTreeHelper.GetParent(element) ?? LogicalTreeHelper.GetParent(element);
            return LogicalTreeHelper.GetParent(element);
        }
    }
}
