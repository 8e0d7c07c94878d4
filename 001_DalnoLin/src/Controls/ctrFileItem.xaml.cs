/*
 * Code-behind for a user control whose constructor only loads its XAML.
 */
using System.Windows.Controls;

namespace DalnoLin.Controls
{
    public partial class ctrFileItem : UserControl
    {
        public ctrFileItem()
        {
            InitializeComponent();
        }
    }
}
