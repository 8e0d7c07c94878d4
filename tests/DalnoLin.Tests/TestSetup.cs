using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Core.Settings;
using System;
using System.IO;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

namespace DalnoLin.Tests
{
    /// <summary>
    /// Met en place les services comme le fait le démarrage du programme, sur un dossier de
    /// données neuf.
    /// </summary>
    internal static class TestSetup
    {
        public static string NewDataFolder()
        {
            string _folder = Path.Combine(Path.GetTempPath(), "dalnoLin-tests", Guid.NewGuid().ToString("N"));
            ServiceProvider.Branding = new Branding() { ApplicationDataFolder = _folder, DefaultSettings = Path.Combine(_folder, "none.xml") };
            ServiceProvider.Settings = new Settings().Load();
            ServiceProvider.OutputOptions = new OutputOptions();
            return _folder;
        }
    }
}
