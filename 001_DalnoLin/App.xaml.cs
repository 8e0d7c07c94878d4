using System;
using System.Windows;
using System.Windows.Threading;

using Microsoft.Extensions.DependencyInjection;

using dalnoLin.Core.UIWindows;
using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Core.Interfaces;
using DalnoLin.Core.Settings;
using DalnoLin.Devices;
using DalnoLin.ViewModel;

using ServiceProvider = DalnoLin.Core.ServiceProvider;

namespace DalnoLin
{
    /// <summary>
    /// Start of the program: loads the settings, checks the licence and the templates while the
    /// startup window shows, then opens the main window. The settings are saved at exit.
    /// </summary>
    public partial class App : Application
    {
        /// <summary>
        /// View models that are shared between windows (MainMenuViewModel asks for MainViewModel).
        /// </summary>
        public static IServiceProvider Services { get; private set; }

        protected override void OnStartup(StartupEventArgs e)
        {
            base.OnStartup(e);

            var _startupWindow = new StartupWindow();
            ((IMainWindowPlugin)_startupWindow).Show();
            // The loading below holds the dispatcher: the window is drawn before it starts.
            _startupWindow.Dispatcher.Invoke(DispatcherPriority.Render, new Action(() => { }));

            ServiceProvider.Branding = new Branding();
            ServiceProvider.Settings = new Settings().Load();
            Log.Info(" --- Démarrage de " + Settings.AppName);

            ServiceProvider.LicenseManager = LicenseManager.LoadLicenseManager();
            if (!ServiceProvider.LicenseManager.GetRegistrationInfos(Settings.AppName))
            {
                Log.Error(" --- Impossible de récupérer les informations de licence");
                MessageBox.Show(TranslationStrings.InternetRequired, TranslationStrings.InternetRequiredTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                Shutdown();
                return;
            }

            ServiceProvider.LicenseManager.CheckSynchro();
            if (!ServiceProvider.LicenseManager.ControlRegistrationProcess())
            {
                Log.Error(" --- Licence non valide ou expirée...");
                ExpiredSoftwareWnd expireWin = new ExpiredSoftwareWnd();
                expireWin.SoftwareName = Settings.AppName;
                expireWin.ShowDialog();
                Shutdown();
                return;
            }

            ServiceProvider.TemplateManager = TemplateManager.LoadTemplateManager();
            ServiceProvider.OutputOptions = new OutputOptions();
            ServiceProvider.WindowsManager = new WindowsManager();

            Services = new ServiceCollection()
                .AddSingleton<MainViewModel>()
                .BuildServiceProvider();

            var _mainForm = new MainForm();
            MainWindow = _mainForm;
            ShutdownMode = ShutdownMode.OnMainWindowClose;
            ((IMainWindowPlugin)_mainForm).Show();
            _startupWindow.Close();
        }

        protected override void OnExit(ExitEventArgs e)
        {
            // Keeps the remembered source and destination folders for the next start.
            ServiceProvider.Settings?.Save();
            Log.Info(" --- Fermeture de " + Settings.AppName);
            base.OnExit(e);
        }
    }
}
