// Stand-in for MahApps.Metro (not served here): only the two controls the program uses, as plain
// WPF controls, and the XAML namespace that its windows declare. No Metro styling.
using System.Windows;
using System.Windows.Controls;
using System.Windows.Markup;

[assembly: XmlnsDefinition("http://metro.mahapps.com/winfx/xaml/controls", "MahApps.Metro.Controls")]

namespace MahApps.Metro.Controls
{
    public class MetroWindow : Window
    {
    }

    public class MetroProgressBar : ProgressBar
    {
    }
}
