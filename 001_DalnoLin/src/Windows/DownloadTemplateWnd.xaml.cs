using MahApps.Metro.Controls;

using DalnoLin.ViewModel;

namespace DalnoLin.Windows
{
    /// <summary>
    /// Lists the templates of the site that the licence may download; the checked ones are
    /// downloaded into the template folder.
    /// </summary>
    public partial class DownloadTemplateWnd : MetroWindow
    {
        public DownloadTemplateWnd()
        {
            InitializeComponent();
            DataContext = new DownloadTemplateViewModel();
        }
    }
}
