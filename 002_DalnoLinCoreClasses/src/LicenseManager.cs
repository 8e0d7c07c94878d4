/*
 * Holds a SoftwareManager and passes licence checks to it. GetRegistrationInfos must run first,
 * because it creates the SoftwareManager that CheckSynchro and ControlRegistrationProcess use. The
 * constructors and LoadLicenseManager leave it unset.
 */
using DalnoLin.Core.Classes.Providers;
using DalnoLin.Core.Settings;
using DalnoLin.Devices;
using DalnoLin.Devices.Classes;
using System.ComponentModel;

namespace DalnoLin.Core.Classes
{
    public class LicenseManager : BaseFieldClass
    {
        public SoftwareManager SoftwareManager { get; set; }

        public LicenseManager(bool _forceRegistration)
        {
        }
        public LicenseManager()
        {
         
        }

        public bool GetRegistrationInfos(string _appName)
        {
            // Each call replaces any earlier SoftwareManager, and false comes back when local
            // information cannot be read.
            SoftwareManager = new SoftwareManager(_appName);
            Log.Debug( " --- Récupération des infos locales");
            if (!SoftwareManager.GetLocalSoftwareInfos())
            {
                return false;
            }

            return true;
        }

    
        /// <summary>
        /// Check infos in database
        /// </summary>
        /// <returns></returns>
        public ReturnSynchro CheckSynchro()
        {
            return SoftwareManager.SynchronizeInfos();
        }
        

        /// <summary>
        /// Start the licence process
        /// </summary>
        public bool ControlRegistrationProcess()
        {
            // True only when CheckSoftware succeeds.
            if (!SoftwareManager.CheckSoftware())
            {
                return false;
            }

            return true;
        }

        public static LicenseManager LoadLicenseManager() 
        {
            LicenseManager licenseManager = new LicenseManager();
         
            return licenseManager;
        }
    }
}
