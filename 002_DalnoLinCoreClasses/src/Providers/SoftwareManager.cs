using DalnoLin.Devices;
using System;
using System.IO;
using System.Xml.Serialization;

namespace DalnoLin.Core.Classes.Providers
{
    /// <summary>
    /// Licence de l'installation : fichier local licence.xml et serveur d'API. Les erreurs réseau
    /// sont journalisées, jamais propagées.
    /// </summary>
    public class SoftwareManager
    {
        private readonly string m_softwareName;

        public SoftwareProperties SoftwareProperties { get; set; }

        private static string LicenceFile => Path.Combine(Settings.DataFolder, "licence.xml");

        public SoftwareManager(string _softwareName)
        {
            m_softwareName = _softwareName;
        }

        /// <summary>
        /// Lit licence.xml ; sans lui, enregistre une nouvelle installation (en essai) sur le serveur
        /// puis garde la fiche que le serveur renvoie. Faux si le serveur refuse ou ne répond pas.
        /// </summary>
        public bool GetLocalSoftwareInfos()
        {
            try
            {
                if (File.Exists(LicenceFile))
                {
                    using (FileStream _stream = File.OpenRead(LicenceFile))
                    {
                        SoftwareProperties = (SoftwareProperties)new XmlSerializer(typeof(SoftwareProperties)).Deserialize(_stream);
                    }
                    return true;
                }

                Log.Info(" --- Nouvelle installation, enregistrement auprès du serveur");
                SoftwareProperties _installation = new SoftwareProperties()
                {
                    UniqueID = "[" + Guid.NewGuid() + "]",
                    Name = Environment.UserName,
                    SoftwareName = m_softwareName,
                    LicenseType = RegistrationType.Trial
                };
                if (!WebServicesApiClient.CreateSoftwareInfos(_installation))
                {
                    return false;
                }
                SoftwareProperties = _installation;
                return UpdateSoftwareProperties();
            }
            catch (Exception ex)
            {
                Log.Error("Erreur lors de la récupération de la licence", ex);
                return false;
            }
        }

        private void SaveLocalSoftwareInfos()
        {
            Directory.CreateDirectory(Settings.DataFolder);
            using (FileStream _stream = File.Create(LicenceFile))
            {
                new XmlSerializer(typeof(SoftwareProperties)).Serialize(_stream, SoftwareProperties);
            }
        }

        /// <summary>
        /// Vrai tant que la date d'expiration n'est pas fixée ou pas encore passée.
        /// </summary>
        public bool CheckSoftware()
        {
            return SoftwareProperties.ExpiredDate == DateTime.MinValue || SoftwareProperties.ExpiredDate >= DateTime.Now;
        }

        /// <summary>
        /// Relit la fiche du serveur et la garde (GetSoftwareInfos y remet le même UniqueID) ;
        /// faux sans réponse valable.
        /// </summary>
        public bool UpdateSoftwareProperties()
        {
            try
            {
                SoftwareProperties _serverProperties = WebServicesApiClient.GetSoftwareInfos(SoftwareProperties.UniqueID, m_softwareName, SoftwareProperties.Name);
                if (_serverProperties == null)
                {
                    return false;
                }
                SoftwareProperties = _serverProperties;
                SaveLocalSoftwareInfos();
                return true;
            }
            catch (Exception ex)
            {
                Log.Error("Erreur lors de la mise à jour de la licence", ex);
                return false;
            }
        }

        public ReturnSynchro SynchronizeInfos()
        {
            try
            {
                if (!WebServicesApiClient.UpdateLastAccessSoftwareInfos(SoftwareProperties))
                {
                    return ReturnSynchro.Error;
                }
            }
            catch (Exception ex)
            {
                Log.Error("Erreur lors de la synchronisation de la licence", ex);
                return ReturnSynchro.Error;
            }
            return UpdateSoftwareProperties() ? ReturnSynchro.OK : ReturnSynchro.Error;
        }
    }
}
