/*
 * Static slots for the application's shared services. Each stays null until assigned, and all
 * readers share whatever instance was last set.
 */
using DalnoLin.Core.Classes;
using DalnoLin.Core.Settings;

namespace DalnoLin.Core
{
    /// <summary>
    /// Services partagés de l'application, renseignés au démarrage du programme.
    /// </summary>
    public static class ServiceProvider
    {
        public static Classes.Settings Settings { get; set; }

        public static Branding Branding { get; set; }

        public static LicenseManager LicenseManager { get; set; }

        public static TemplateManager TemplateManager { get; set; }

        public static OutputOptions OutputOptions { get; set; }

        public static WindowsManager WindowsManager { get; set; }
    }
}
