/*
 * Holds application settings that are saved to and restored from settings.xml with XmlSerializer,
 * and resolves the data, preview, description and branding folders the rest of the program reads
 * and writes. Load builds a fresh instance, applies the branding default-settings file if one
 * exists, then applies the user's settings.xml unless branding asks to reset on load. Folder paths
 * depend on ServiceProvider.Branding, so branding must be set before Settings is constructed or
 * loaded. Bindable properties raise NotifyPropertyChanged with their own name.
 */
using DalnoLin.Devices;
using DalnoLin.Devices.Classes;
using System;
using System.Configuration;
using System.IO;
using System.Reflection;
using System.Windows;
using System.Xml.Serialization;

namespace DalnoLin.Core.Classes
{
    public class Settings : BaseFieldClass
    {
        /// <summary>
        /// Read once from the application's appSettings "MailFrom" key when the type is first used.
        /// </summary>
        public static string SUPPORT_DALNOLIN = ConfigurationManager.AppSettings["MailFrom"];

        public static string AppName = "dalnoLin";
        public static string UrlSite = "https://site.example";
        public static string UrlAPI = "https://api.example";

        private string ConfigFile = "";

        public DateTime LastUpdateCheckDate { get; set; }

        public string Site { get => Settings.UrlSite; }

        public string APISite { get => Settings.UrlAPI; }

        /// <summary>
        /// A branding folder wins when it is set; a relative one is resolved against the current
        /// working directory by GetFullPath. Otherwise it is the AppName folder under the user's
        /// roaming application data.
        /// </summary>
        public static string DataFolder
        {
            get
            {
                if (ServiceProvider.Branding != null && !string.IsNullOrEmpty(ServiceProvider.Branding.ApplicationDataFolder))
                {
                    return Path.GetFullPath(ServiceProvider.Branding.ApplicationDataFolder);
                }

                return Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ApplicationData), AppName);
            }
        }

        public string PreviewFolder
        {
            get
            {
                return Path.Combine(DataFolder, "Preview");
            }
        }

        /// <summary>
        /// Creates the Desc folder on first read if it is missing, so callers such as the template
        /// scan can enumerate it without checking. PreviewFolder does not do this.
        /// </summary>
        public string DescFolder
        {
            get
            {
                if (!Directory.Exists(Path.Combine(DataFolder, "Desc")))
                {
                    Directory.CreateDirectory(Path.Combine(DataFolder, "Desc"));
                }
                return Path.Combine(DataFolder, "Desc");
            }
        }

        public static string ApplicationFolder
        {
            get
            {
                return Path.GetDirectoryName(Assembly.GetExecutingAssembly().Location);
            }
        }

        public static string BrandingFolder
        {
            get
            {
                return Path.Combine(ApplicationFolder, "Branding");
            }
        }

        public string SrcDirectory = "";

        public string DestDirectory = "";

        private bool _addFileName;
        public bool AddFileName
        {
            get => _addFileName;
            set
            {
                _addFileName = value;
                NotifyPropertyChanged("AddFileName");
            }
        }

        private string _chooseFileNameDirection;
        public string ChooseFileNameDirection
        {
            get => _chooseFileNameDirection;
            set
            {
                _chooseFileNameDirection = value;
                NotifyPropertyChanged("ChooseFileNameDirection");
            }
        }


        private string _selectedLanguage;
        public string SelectedLanguage
        {
            get => _selectedLanguage;
            set
            {
                _selectedLanguage = value;
                NotifyPropertyChanged("SelectedLanguage");
            }
        }

        private string _clientId;
        public string ClientId
        {
            get => _clientId;
            set
            {
                _clientId = value;
                NotifyPropertyChanged("ClientId");
            }
        }

        /// <summary>
        /// The stored value is returned only when branding enables the theme selector; otherwise
        /// the getter always yields the branding default model, though the setter still stores and
        /// notifies.
        /// </summary>
        private string _currentModel;
        public string CurrentModel
        {
            get
            {
                return ServiceProvider.Branding.UseThemeSelector ? _currentModel : ServiceProvider.Branding.DefaultModel;
            }
            set
            {
                _currentModel = value;
                NotifyPropertyChanged("CurrentModel");
            }
        }

        public Settings()
        {
            // ConfigFile is private, so XmlSerializer never writes it; every instance, including
            // one created during deserialization, recomputes it here.
            ConfigFile = Path.Combine(DataFolder,@"settings.xml");

            ResetSettings();
        }

        /// <summary>
        /// A new GUID is generated for each instance, so a settings file without a ClientId element
        /// yields a different id on every load.
        /// </summary>
        public void ResetSettings()
        {
            ClientId = Guid.NewGuid().ToString();
            LastUpdateCheckDate = DateTime.MinValue;
        }

        /// <summary>
        /// Ignores this instance's state and always starts from a new Settings. Order matters:
        /// branding defaults first, then the user file, so user values replace the defaults.
        /// </summary>
        public Settings Load()
        {
            Settings settings = new Settings();

            if (File.Exists(ServiceProvider.Branding.DefaultSettings))
            {
                settings = LoadSettings(ServiceProvider.Branding.DefaultSettings, settings);
            }

            // With reset on load, the user's settings.xml is neither read nor written.
            if (ServiceProvider.Branding.ResetSettingsOnLoad)
            {
                return settings;
            }


            try
            {
                if (!Directory.Exists(Path.GetDirectoryName(ConfigFile)))
                {
                    Directory.CreateDirectory(Path.GetDirectoryName(ConfigFile));
                }
                if (File.Exists(ConfigFile))
                {
                    // Deserialization builds a new object from the file alone; elements missing
                    // from the user file take constructor values, not the branding defaults loaded
                    // above.
                    settings = LoadSettings(ConfigFile, settings);
                }
                else
                {
                    // On first run this writes the current values so the file exists for later
                    // loads.
                    settings.Save();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error loading config file ", ex);
            }
            return settings;
        }

        /// <summary>
        /// Returns the deserialized object, or the passed-in defaultSettings unchanged when the
        /// file is missing or cannot be parsed; errors are only logged.
        /// </summary>
        public Settings LoadSettings(string fileName, Settings defaultSettings)
        {
            try
            {
                if (File.Exists(fileName))
                {
                    XmlSerializer xs = new XmlSerializer(typeof(Settings));
                    using FileStream readStream = new FileStream(fileName, FileMode.Open);
                    defaultSettings = (Settings)xs.Deserialize(readStream);
                    readStream.Close();
                }
            }
            catch (Exception ex)
            {
                Log.Error("Error loading config file ", ex);
            }
            return defaultSettings;
        }

        /// <summary>
        /// FileMode.Create truncates any existing file before writing all public read-write
        /// members. Failures are logged and not rethrown, so callers cannot tell whether the save
        /// succeeded.
        /// </summary>
        public void Save()
        {
            try
            {
                XmlSerializer xs = new XmlSerializer(typeof(Settings));
                Stream writeStream = new FileStream(ConfigFile, FileMode.Create);
                xs.Serialize(writeStream, this);
                writeStream.Close();
            }
            catch (Exception ex)
            {
                Log.Error("Unable to save settings ", ex);
            }
        }



    }
}
