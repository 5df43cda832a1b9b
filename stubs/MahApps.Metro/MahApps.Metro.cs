// Stand-in for MahApps.Metro (not served here): the two controls the project names, as plain WPF
// controls, under MahApps' CLR and XAML namespaces.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    /// <summary>A window; here without the Metro chrome.</summary>
    public class MetroWindow : Window
    {
    }

    /// <summary>A progress bar; here the plain WPF one.</summary>
    public class MetroProgressBar : ProgressBar
    {
    }
}
