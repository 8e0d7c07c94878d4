/*
 * Passes a command string to the application's windows: All_Close closes every window, and any
 * other command reaches only visible windows that implement IWindow.
 */
using DalnoLin.Core.Interfaces;
using DalnoLin.Devices;
using System.Linq;
using System.Windows;

namespace DalnoLin.Core
{
    /// <summary>
    /// Transmet les commandes aux fenêtres ouvertes de l'application.
    /// </summary>
    public class WindowsManager
    {
        public void ExecuteCommand(string cmd)
        {
            Log.Debug(" --- Commande : " + cmd);
            // A snapshot, because closing a window removes it from Application.Current.Windows
            // during the loop.
            var _windows = Application.Current.Windows.OfType<Window>().ToList();
            if (cmd == "All_Close")
            {
                foreach (Window _window in _windows)
                {
                    _window.Close();
                }
                return;
            }
            foreach (IWindow _window in _windows.OfType<IWindow>().Where(_wnd => _wnd.IsVisible))
            {
                _window.ExecuteCommand(cmd);
            }
        }
    }
}
