/*
 * Holds the application's branding options with their defaults, the list of photos and the
 * selected photo. Only CurrentPhoto raises PropertyChanged, so a binding sees changes to it but
 * not to the plain auto-properties.
 */
using DalnoLin.Core.Classes;
using DalnoLin.Devices.Classes;
using System;
using System.Collections.ObjectModel;
using System.IO;

namespace DalnoLin.Core.Settings
{
    /// <summary>
    /// Personnalisation de l'application : dossiers, réglages par défaut et photos en cours.
    /// </summary>
    public class Branding : BaseFieldClass
    {
        /// <summary>
        /// Evaluated once per instance, from the roaming application data folder and
        /// Settings.AppName.
        /// </summary>
        public string ApplicationDataFolder { get; set; } = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), Classes.Settings.AppName);

        public string DefaultSettings { get; set; } = Path.Combine(Classes.Settings.BrandingFolder, "settings.xml");

        public bool ResetSettingsOnLoad { get; set; } = false;

        public bool UseThemeSelector { get; set; } = false;

        public string DefaultModel { get; set; }

        public bool CheckForUpdate { get; set; } = true;

        /// <summary>
        /// Getter-only, so one collection serves the whole object; its own change events report
        /// added and removed photos.
        /// </summary>
        public ObservableCollection<PhotoInfo> PhotoList { get; } = new ObservableCollection<PhotoInfo>();

        private PhotoInfo m_currentPhoto;
        public PhotoInfo CurrentPhoto
        {
            get => m_currentPhoto;
            set
            {
                m_currentPhoto = value;
                NotifyPropertyChanged("CurrentPhoto");
            }
        }
    }
}
