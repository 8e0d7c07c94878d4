/*
 * Sends a crash report through HelperProvider to a local MailService on the port of the MailGunURL
 * setting, then reads what it left in the outbox folder. There must be exactly one message
 * directory, its text must hold the client id from the settings, and its zip must hold the log
 * file.
 */
using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Devices;
using DalnoLin.Servers;
using System;
using System.Configuration;
using System.IO;
using System.IO.Compression;
using System.Linq;
using Xunit;

namespace DalnoLin.Tests
{
    public class CrashReportTests
    {
        [Fact]
        public void SendCrashReport_SendsTheZippedLogFolder_WithTheClientId()
        {
            string _folder = TestSetup.NewDataFolder();
            // Writing a line makes sure dalnoLin.log exists in the fresh data folder before the
            // log folder is zipped.
            Log.Info("Ligne du journal");
            string _outbox = Path.Combine(_folder, "outbox");
            using (new MailService(_outbox, new Uri(ConfigurationManager.AppSettings["MailGunURL"]).Port))
            {
                HelperProvider.SendCrashReport("Le rendu s'arrête", "Log file", "client@example.test");
            }

            string _message = Directory.GetDirectories(_outbox).Single();
            Assert.Contains(ServiceProvider.Settings.ClientId, File.ReadAllText(Path.Combine(_message, "message.txt")));
            using (ZipArchive _zip = ZipFile.OpenRead(Directory.GetFiles(_message, "*.zip").Single()))
            {
                Assert.Contains(_zip.Entries, _entry => _entry.Name == "dalnoLin.log");
            }
        }
    }
}
