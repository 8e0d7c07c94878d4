/*
 * Base window for the licence windows: it shows a software name in a named TextBlock, and its
 * button handler opens ServiceProvider.Settings.Site. UpgradeSoftwareWnd and ExpiredSoftwareWnd
 * differ only in what InitializeComponent loads.
 */
using DalnoLin.Core;
using System.Diagnostics;
using System.Windows;

namespace dalnoLin.Core.UIWindows
{
    /// <summary>
    /// Fenêtre de licence : nom du logiciel et bouton qui ouvre le site dans le navigateur.
    /// </summary>
    public class SoftwareSiteWindow : Window
    {
        public string SoftwareName
        {
            // FindName searches the loaded content, so this works only after InitializeComponent.
            // The getter gives null when the element is absent, while the setter then throws
            // NullReferenceException.
            get => (FindName("txtSoftwareName") as System.Windows.Controls.TextBlock)?.Text;
            set => ((System.Windows.Controls.TextBlock)FindName("txtSoftwareName")).Text = value;
        }

        protected void btnOpenSite_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(ServiceProvider.Settings.Site);
        }
    }

    public partial class UpgradeSoftwareWnd : SoftwareSiteWindow
    {
        public UpgradeSoftwareWnd()
        {
            InitializeComponent();
        }
    }

    public partial class ExpiredSoftwareWnd : SoftwareSiteWindow
    {
        public ExpiredSoftwareWnd()
        {
            InitializeComponent();
        }
    }
}
