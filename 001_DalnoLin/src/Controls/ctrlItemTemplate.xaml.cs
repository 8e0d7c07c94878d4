/*
 * Code-behind for a template item control. When its context menu opens, the menu's DataContext is
 * pointed at the window's MainViewModel, since a context menu does not inherit the control's
 * DataContext.
 */
using System.Windows;
using System.Windows.Controls;


using DalnoLin.Core;
using DalnoLin.ViewModel;

namespace DalnoLin.Controls
{
    /// <summary>
    /// Logique d'interaction pour ctrlItemTemplate.xaml
    /// </summary>
    public partial class ctrlItemTemplate : UserControl
    {
        public ctrlItemTemplate()
        {
            InitializeComponent();
        }

        public void OnContextMenuOpened(object sender, RoutedEventArgs args) {

            // The window's DataContext must be a MasterViewModel; another type makes the cast
            // throw.
            MasterViewModel data = (MasterViewModel)Window.GetWindow(this)?.DataContext;
            (sender as ContextMenu).DataContext = data.MainVModel;
        }
    }
}
