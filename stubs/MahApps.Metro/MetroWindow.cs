// Stand-in for MahApps.Metro's MetroWindow (the package is not served here): a plain Window,
// reachable from XAML under the package's own namespace URI.
using System.Windows;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }
}
