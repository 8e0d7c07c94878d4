/*
 * Bare Metro window usable as a main-window plugin: it holds a display name, and its interface
 * Show forwards to the window's Show.
 */
using System.Windows;

namespace DalnoLin
{
    public partial class StartupWindow : MahApps.Metro.Controls.MetroWindow, DalnoLin.Core.Interfaces.IMainWindowPlugin
    {
        public StartupWindow()
        {
            InitializeComponent();
        }

        public string DisplayName { get; set; }

        void DalnoLin.Core.Interfaces.IMainWindowPlugin.Show()
        {
            base.Show();
        }
    }
}
