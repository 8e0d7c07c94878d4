/*
 * Backs the main menu with commands that forward a named command to the windows manager, check for
 * updates, show the change log, open a log-file report, refresh the licence profile and open the
 * upgrade dialog. Licence data is read live from ServiceProvider.LicenseManager on each access,
 * and IsFreeVersion recomputes from it on every read. UpdateProfil refreshes the licence
 * properties online, then validates them, and either exits the process on an invalid licence or
 * raises the IsFreeVersion change so bound views re-read it.
 */
using System;
using System.ComponentModel;
using System.Windows;

using CommunityToolkit.Mvvm.ComponentModel;
using CommunityToolkit.Mvvm.Input;

using Microsoft.Extensions.DependencyInjection;

using dalnoLin.Core.UIWindows;
using DalnoLin.Devices;
using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Windows;

using ServiceProvider = DalnoLin.Core.ServiceProvider;


namespace DalnoLin.ViewModel
{
    public class MainMenuViewModel : ObservableObject
    {
        #region Properties

        public Action? CloseAction { get; set; }

        public RelayCommand<string> SendCommand { get; set; }
        public RelayCommand CheckUpdateCommand       { get; set; }
        public RelayCommand ShowChangeLogCommand     { get; set; }
        public RelayCommand SendLogFileCommand       { get; set; }
        public RelayCommand UpdateProfilCommand      { get; set; }
        public RelayCommand UpgradeSoftwareCommand   { get; set; }

        /// <summary>
        /// Null when SoftwareManager is null; IsFreeVersion dereferences it, so a SoftwareManager
        /// must exist before that property is read.
        /// </summary>
        public SoftwareProperties SoftwareProperties => ServiceProvider.LicenseManager.SoftwareManager?.SoftwareProperties;
        
        public Settings Settings => ServiceProvider.Settings;
        
        public bool IsFreeVersion
        {
            // The getter overwrites the backing field from the licence type on every read, so a
            // value assigned through the setter lasts only until the next read.
            get
            {
                // Both Free and FreeSansProfil count as free; every other licence type gives
                // false.
                if ((SoftwareProperties.LicenseType == RegistrationType.Free)||(SoftwareProperties.LicenseType == RegistrationType.FreeSansProfil))
                {
                    m_isFreeVersion = true;
                }
                
                else
                {
                    m_isFreeVersion = false;
                }

                return m_isFreeVersion;
            }

            set
            {
                m_isFreeVersion = value;  
                OnPropertyChanged("IsFreeVersion");
            }
        }
        
        #endregion

        #region Fields

        MainViewModel mainViewModel;

        private bool m_isFreeVersion;

        #endregion

    
        private void Send(string command)
        {
            ServiceProvider.WindowsManager.ExecuteCommand(command);
        }

        #region Ctor

        public MainMenuViewModel()
        {
            // GetRequiredService throws if MainViewModel is not registered in App.Services, so
            // registration must happen before this constructor runs.
            mainViewModel = App.Services.GetRequiredService<MainViewModel>();

            // The command parameter string is passed unchanged to WindowsManager.ExecuteCommand.
            SendCommand = new RelayCommand<string>(Send);

            CheckUpdateCommand = new RelayCommand(() =>
            {
                NewVersionWnd.CheckForUpdate(Settings.AppName, verbose:true);
            });
            ShowChangeLogCommand = new RelayCommand(NewVersionWnd.ShowChangeLog);
            
            SendLogFileCommand = new RelayCommand(() =>
                {
                    ErrorReportWnd _errorReportWin = new ErrorReportWnd("Log file", "");
                    _errorReportWin.ShowDialog();
                });
            
            UpdateProfilCommand = new RelayCommand(UpdateProfil);
            UpgradeSoftwareCommand = new RelayCommand(UpgradeSoftware);
        }

        #endregion Ctor

        #region Commands

        private void UpgradeSoftware()
        {
            Log.Info(" --- Demande de passage à la version commerciale...");
            UpgradeSoftwareWnd upgradeWin = new UpgradeSoftwareWnd();
            upgradeWin.SoftwareName = Settings.AppName;
            upgradeWin.ShowDialog();
        }

        private void UpdateProfil()
        {
            // Paired with the call at the end of the method; the Environment.Exit path never
            // reaches that second call.
            UiServices.SetBusyState();
            
            // A false return is reported as needing an internet connection, and licence validation
            // is skipped.
            if (!ServiceProvider.LicenseManager.SoftwareManager.UpdateSoftwareProperties())
            {
                MessageBox.Show(TranslationStrings.InternetRequired, TranslationStrings.InternetRequiredTitle, MessageBoxButton.OK, MessageBoxImage.Error);
            }
            else
            {
                if (ServiceProvider.LicenseManager.SoftwareManager.CheckSoftware() == false)
                {
                    Log.Error(" --- Licence non valide ou expirée...");
                    ExpiredSoftwareWnd expireWin = new ExpiredSoftwareWnd();
                    expireWin.SoftwareName = Settings.AppName;
                    expireWin.ShowDialog();
                    // Ends the process with exit code 0 once the expired-licence dialog has been
                    // closed.
                    Environment.Exit(0);
                }
                else
                {
                    MessageBox.Show(TranslationStrings.MsgRegistrationUpToDate, TranslationStrings.RegistrationWndTitle, MessageBoxButton.OK, MessageBoxImage.Information);
                    // Bindings re-read IsFreeVersion, whose getter now recomputes from the
                    // refreshed licence type.
                    OnPropertyChanged("IsFreeVersion");
                }
            }
            UiServices.SetBusyState();
        } // UpdateProfil

        #endregion Commands
    }
}
