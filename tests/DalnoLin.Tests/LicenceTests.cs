/*
 * Checks that a refused licence request leaves no licence.xml and no changed state. It also checks
 * that ControlRegistrationProcess accepts an unset or future expiry date and rejects a past one.
 */
using DalnoLin.Core;
using DalnoLin.Core.Classes;
using DalnoLin.Core.Classes.Providers;
using DalnoLin.Servers;
using System;
using System.IO;
using Xunit;

namespace DalnoLin.Tests
{
    /// <summary>
    /// Licence face au remplaçant du serveur de licences, qui refuse toute demande.
    /// </summary>
    public class LicenceTests
    {
        [Fact]
        public void RefusingServer_GivesNoLicence_AndKeepsTheProperties()
        {
            string _folder = TestSetup.NewDataFolder();
            using (LicenceServer _server = new LicenceServer())
            {
                // UrlAPI is set on the type before LoadLicenseManager, so the loaded manager
                // already sends its requests to the local server.
                Settings.UrlAPI = _server.Url + "/";
                LicenseManager _licenseManager = LicenseManager.LoadLicenseManager();

                Assert.False(_licenseManager.GetRegistrationInfos(Settings.AppName));
                Assert.False(File.Exists(Path.Combine(_folder, "licence.xml")));

                SoftwareProperties _properties = new SoftwareProperties() { UniqueID = "[ID]", Name = "Studio", LicenseType = RegistrationType.Commercial };
                _licenseManager.SoftwareManager.SoftwareProperties = _properties;
                Assert.False(_licenseManager.SoftwareManager.UpdateSoftwareProperties());
                // A failed update must neither replace nor clear the object already assigned: the
                // same instance is still in place afterwards.
                Assert.Same(_properties, _licenseManager.SoftwareManager.SoftwareProperties);
                Assert.Equal(ReturnSynchro.Error, _licenseManager.CheckSynchro());
            }
        }

        [Theory]
        [InlineData(0, true)]
        [InlineData(30, true)]
        [InlineData(-1, false)]
        public void ControlRegistrationProcess_FollowsTheExpiryDate(int _daysFromNow, bool _expected)
        {
            LicenseManager _licenseManager = new LicenseManager() { SoftwareManager = new SoftwareManager(Settings.AppName) };
            // Zero maps to DateTime.MinValue, an unset date, which must still pass. A date 30 days
            // ahead passes, and one a day ago fails.
            _licenseManager.SoftwareManager.SoftwareProperties = new SoftwareProperties() { ExpiredDate = _daysFromNow == 0 ? DateTime.MinValue : DateTime.Now.AddDays(_daysFromNow) };

            Assert.Equal(_expected, _licenseManager.ControlRegistrationProcess());
        }
    }
}
