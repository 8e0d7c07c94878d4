/*
 * Serves a folder through TemplateSite and checks how the template list is filtered for partner P1
 * with reference R1, then how a template file is downloaded into a local folder. NewSiteFolder
 * gives each test a fresh data folder whose site subfolder holds templates/sub, the layout that
 * both tests write their files into.
 */
using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Core.Classes.Providers;
using DalnoLin.Servers;
using System.IO;
using System.Linq;
using Xunit;

namespace DalnoLin.Tests
{
    /// <summary>
    /// Liste et fichiers des modèles, servis par le remplaçant du site des modèles.
    /// </summary>
    public class TemplateSiteTests
    {
        /// <summary>
        /// With partner P1 and reference R1, only Public, ForP1, PrivateR1 and Expired are
        /// expected. Hidden is not visible, "!P1" excludes P1, and ForP2 and PrivateR2 name another
        /// partner or reference; the order of the file is kept.
        /// </summary>
        private const string TemplateList = @"[
  { ""IdTemplate"": ""Public"", ""IsVisible"": true, ""URLJsonTemplate"": ""public.json"", ""ExpiredDate"": """" },
  { ""IdTemplate"": ""Hidden"", ""IsVisible"": false },
  { ""IdTemplate"": ""NotForP1"", ""IsVisible"": true, ""Partners"": ""!P1"" },
  { ""IdTemplate"": ""ForP1"", ""IsVisible"": true, ""Partners"": ""P1;P2"" },
  { ""IdTemplate"": ""ForP2"", ""IsVisible"": true, ""Partners"": ""P2"" },
  { ""IdTemplate"": ""PrivateR1"", ""IsVisible"": true, ""IsPrivate"": true, ""RefPartners"": [ ""R1"" ] },
  { ""IdTemplate"": ""PrivateR2"", ""IsVisible"": true, ""IsPrivate"": true, ""RefPartners"": [ ""R2"" ] },
  { ""IdTemplate"": ""Expired"", ""IsVisible"": true, ""ExpiredDate"": ""2000-01-01"" }
]";

        private static string NewSiteFolder()
        {
            string _folder = Path.Combine(TestSetup.NewDataFolder(), "site");
            Directory.CreateDirectory(Path.Combine(_folder, "templates", "sub"));
            return _folder;
        }

        [Fact]
        public void CheckTemplate_KeepsAuthorizedTemplates_AndMarksTheNewOnes()
        {
            string _siteFolder = NewSiteFolder();
            File.WriteAllText(Path.Combine(_siteFolder, "templates", "lstTemplates.json"), TemplateList);
            // The LicenseManager is built in memory rather than loaded, so the partner code and
            // reference come from these properties alone.
            ServiceProvider.LicenseManager = new LicenseManager() { SoftwareManager = new SoftwareManager(Settings.AppName) { SoftwareProperties = new SoftwareProperties() { PartnerCode = "P1", PartnerReference = "R1" } } };
            using (TemplateSite _site = new TemplateSite(_siteFolder))
            {
                Settings.UrlSite = _site.Url;
                // The constructor already fetches and filters the list, so UrlSite must be set
                // before it runs.
                TemplateManager _manager = new TemplateManager();

                Assert.Equal(new[] { "Public", "ForP1", "PrivateR1", "Expired" }, _manager.AuthorizeTemplateList.Select(_item => _item.IdTemplate));
                // In a fresh data folder every authorized template is expected to be new except
                // Expired, which carries a past ExpiredDate.
                Assert.Equal(new[] { "Public", "ForP1", "PrivateR1" }, _manager.AuthorizeTemplateList.Where(_item => _item.IsNew).Select(_item => _item.IdTemplate));
            }
        }

        [Fact]
        public void DownloadFileFromURLAndCopy_CopiesIntoNewSubFolder_AndRefusesClimbingOut()
        {
            string _siteFolder = NewSiteFolder();
            File.WriteAllBytes(Path.Combine(_siteFolder, "templates", "sub", "preview.png"), new byte[] { 1, 2, 3 });
            File.WriteAllBytes(Path.Combine(_siteFolder, "templates", "outside.png"), new byte[] { 4 });
            string _destFolder = ServiceProvider.Settings.PreviewFolder;
            using (TemplateSite _site = new TemplateSite(_siteFolder))
            {
                // The relative path keeps its sub folder, which must appear under PreviewFolder
                // with the downloaded bytes.
                Assert.True(NetServiceProvider.DownloadFileFromURLAndCopy(_site.Url + "/templates/", "sub/preview.png", _destFolder));
                Assert.Equal(new byte[] { 1, 2, 3 }, File.ReadAllBytes(Path.Combine(_destFolder, "sub", "preview.png")));

                // A relative path that climbs above the base URL folder must make the call return
                // false and write nothing beside the destination folder.
                Assert.False(NetServiceProvider.DownloadFileFromURLAndCopy(_site.Url + "/templates/sub/", "../outside.png", _destFolder));
                Assert.False(File.Exists(Path.Combine(_destFolder, "..", "outside.png")));
            }
        }
    }
}
