using System;
using System.Diagnostics;
using System.Windows;

using MahApps.Metro.Controls;
using Newtonsoft.Json;

using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Core.Constantes;
using DalnoLin.Devices;

namespace DalnoLin.Windows
{
    /// <summary>
    /// Shows the change log of the version published on the site, with a button that opens its
    /// download page when it is newer than the running program.
    /// </summary>
    public partial class NewVersionWnd : MetroWindow
    {
        /// <summary>
        /// Content of &lt;Site&gt;/update/&lt;appName&gt;.json.
        /// </summary>
        private class VersionInfo
        {
            public string Version { get; set; }
            public string Url { get; set; }
            public string ChangeLog { get; set; }
        }

        private readonly string m_url;

        private NewVersionWnd(VersionInfo _info, bool _isNewer)
        {
            InitializeComponent();
            m_url = _info.Url;
            lblVersion.Text = _isNewer
                ? string.Format("La version {0} est disponible (version installée : {1}).", _info.Version, ApplicationInformation.ExecutingAssemblyVersion)
                : string.Format("Version {0}", ApplicationInformation.ExecutingAssemblyVersion);
            txtChangeLog.Text = _info.ChangeLog;
            btnDownload.Visibility = _isNewer && !string.IsNullOrEmpty(m_url) ? Visibility.Visible : Visibility.Collapsed;
        }

        /// <summary>
        /// Opens the window when the site publishes a newer version. Otherwise, only when verbose,
        /// tells that the program is up to date, or that the site could not be reached.
        /// </summary>
        public static void CheckForUpdate(string appName, bool verbose)
        {
            Log.Info(" --- Recherche d'une nouvelle version de " + appName);
            VersionInfo _info = ReadVersionInfo(appName);
            if (_info == null)
            {
                if (verbose)
                {
                    MessageBox.Show(TranslationStrings.InternetRequired, TranslationStrings.InternetRequiredTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                }
                return;
            }

            if (IsNewer(_info))
            {
                Log.Info(" --- Nouvelle version disponible : " + _info.Version);
                new NewVersionWnd(_info, true).ShowDialog();
            }
            else if (verbose)
            {
                MessageBox.Show("Vous utilisez la dernière version du logiciel.", "Mise à jour", MessageBoxButton.OK, MessageBoxImage.Information);
            }
        }

        /// <summary>
        /// Shows the change log published on the site; the download button only when that
        /// version is newer.
        /// </summary>
        public static void ShowChangeLog()
        {
            VersionInfo _info = ReadVersionInfo(Settings.AppName);
            if (_info == null)
            {
                MessageBox.Show(TranslationStrings.InternetRequired, TranslationStrings.InternetRequiredTitle, MessageBoxButton.OK, MessageBoxImage.Error);
                return;
            }
            new NewVersionWnd(_info, IsNewer(_info)).ShowDialog();
        }

        /// <summary>
        /// Null when the site cannot be reached or its answer cannot be read.
        /// </summary>
        private static VersionInfo ReadVersionInfo(string appName)
        {
            string _json = NetServiceProvider.GetData(ServiceProvider.Settings.Site + "/update/" + appName + ".json");
            if (string.IsNullOrEmpty(_json))
            {
                Log.Error(" --- Impossible de lire les informations de version");
                return null;
            }
            try
            {
                return JsonConvert.DeserializeObject<VersionInfo>(_json);
            }
            catch (JsonException ex)
            {
                Log.Error(" --- Informations de version illisibles", ex);
                return null;
            }
        }

        /// <summary>
        /// A version text that cannot be read counts as not newer.
        /// </summary>
        private static bool IsNewer(VersionInfo _info)
        {
            return Version.TryParse(_info.Version, out Version _version) && _version > ApplicationInformation.ExecutingAssemblyVersion;
        }

        private void btnDownload_Click(object sender, RoutedEventArgs e)
        {
            Process.Start(m_url);
            Close();
        }
    }
}
