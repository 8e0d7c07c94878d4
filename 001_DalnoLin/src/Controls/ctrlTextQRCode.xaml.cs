using System.Windows.Controls;

namespace DalnoLin.Controls
{
    /// <summary>
    /// Editor of the text of a QRCodeItem, its DataContext.
    /// </summary>
    public partial class ctrlTextQRCode : UserControl
    {
        public ctrlTextQRCode()
        {
            InitializeComponent();
        }
    }
}
