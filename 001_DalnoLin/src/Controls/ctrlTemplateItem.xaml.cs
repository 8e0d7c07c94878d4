/*
 * Code-behind for a template item user control; its constructor only loads the XAML markup.
 */
using System.Windows;
using System.Windows.Controls;

using dalnoLin.Core.UIWindows;

using DalnoLin.Core.Classes;
using DalnoLin.ViewModel;

namespace DalnoLin.Controls
{
    public partial class ctrlTemplateItem : UserControl
    {
        public ctrlTemplateItem()
        {
            InitializeComponent();
        }
    }
}
