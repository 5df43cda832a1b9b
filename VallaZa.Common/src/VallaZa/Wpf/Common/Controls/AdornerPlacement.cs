/*
 * Two choices for placing an adorner: inside or outside its element.
 */
using System.Windows;
using System.Windows.Controls;
using VallaZa.Wpf.Common.Controls;

namespace VallaZa.Wpf.Common.Controls
{
    public enum AdornerPlacement
    {
        Inside,
        Outside
    }
}
