/*
 * Groups the three view models a window binds to and creates each one in its constructor;
 * ctrlItemTemplate casts the window's DataContext to this type to reach MainVModel.
 */
namespace DalnoLin.ViewModel
{
    class MasterViewModel
    {
        public MainMenuViewModel MMenuVModel { get; set; }
        public MainViewModel MainVModel { get; set; }
        public AdjustPanelViewModel AdjustViewModel { get; set; }

        public MasterViewModel()
        {
            MMenuVModel = new MainMenuViewModel();
            MainVModel = new MainViewModel();
            AdjustViewModel = new AdjustPanelViewModel();
        }
    }
}
