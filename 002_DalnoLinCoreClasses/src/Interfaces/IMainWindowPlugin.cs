/*
 * Plugin contract: a settable display name and a Show method.
 */
namespace DalnoLin.Core.Interfaces
{
    public interface IMainWindowPlugin
    {
        string DisplayName { get; set; }

        void Show();
    }
}
