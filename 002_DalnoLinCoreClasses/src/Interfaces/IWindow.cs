namespace DalnoLin.Core.Interfaces
{
    /// <summary>
    /// Fenêtre qui reçoit les commandes du WindowsManager.
    /// </summary>
    public interface IWindow
    {
        bool IsVisible { get; }

        void ExecuteCommand(string cmd);

        void ExecuteCommand(string cmd, object param);
    }
}
