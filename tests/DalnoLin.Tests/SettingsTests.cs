/*
 * Starts from a fresh data folder, where loading must already have written settings.xml, then
 * checks that values saved through the shared Settings come back from a new Load. Finally, the
 * branding flag ResetSettingsOnLoad makes Load ignore the saved file, so SrcDirectory comes back
 * empty instead of "/photos/source".
 */
using DalnoLin.Core;
using DalnoLin.Core.Classes;
using System.IO;
using Xunit;

namespace DalnoLin.Tests
{
    public class SettingsTests
    {
        [Fact]
        public void Load_OnNewFolder_WritesSettings_AndSaveThenLoadGivesThemBack()
        {
            string _folder = TestSetup.NewDataFolder();
            Assert.True(File.Exists(Path.Combine(_folder, "settings.xml")));

            Settings _settings = ServiceProvider.Settings;
            _settings.SrcDirectory = "/photos/source";
            _settings.DestDirectory = "/photos/dest";
            _settings.AddFileName = true;
            _settings.ChooseFileNameDirection = "W";
            _settings.Save();

            Settings _loaded = new Settings().Load();
            Assert.Equal("/photos/source", _loaded.SrcDirectory);
            Assert.Equal("/photos/dest", _loaded.DestDirectory);
            Assert.True(_loaded.AddFileName);
            Assert.Equal("W", _loaded.ChooseFileNameDirection);

            ServiceProvider.Branding.ResetSettingsOnLoad = true;
            Assert.Equal("", new Settings().Load().SrcDirectory);
        }
    }
}
