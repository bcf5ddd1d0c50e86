/*
 * Checks LicenseManager's static readers against a main.lic written by Host. Also checks the
 * license name round trip through the registry, proxy settings taken from a swapped settings.xml,
 * and refusal of a name that climbs out of the license folder.
 */
using System.IO;
using LicenseServer.HTTPServer;
using Xunit;

namespace LicenseServer.Tests
{
    public class LicenseManagerTests
    {
        [Fact]
        public void MainLicGivesBackTheSettingsAndTheName()
        {
            Host.WriteMainLic();
            var settings = HTTPServer.LicenseManager.GetLicenseSettings();
            Assert.Equal(new[] { "Hotel EU", Host.PmsConnectionString, "OPERA", "EU" }, new[] { settings.licenseName, settings.dbConnectionString, settings.pmsType, settings.resort });
            Assert.Equal("Hotel EU", HTTPServer.LicenseManager.GetLicenseNameFromFile());
            Assert.Equal(Cryptography.MD5.MD5Encode("Hotel EU"), HTTPServer.LicenseManager.GetLicenseNameMd5());
        }

        [Fact]
        public void LicenseNameGoesThroughTheRegistry()
        {
            new HTTPServer.LicenseManager().SetLicenseName("Hotel Registry");
            Assert.Equal("Hotel Registry", HTTPServer.LicenseManager.GetLicenseName());
        }

        [Fact]
        public void ProxySettingsComeFromSettingsXml()
        {
            ProxySettings proxy = null;
            Host.WithSettings("port=\"5555\" proxy=\"proxy.example:3128\" proxy_username=\"user\" proxy_password=\"secret\"", () => proxy = HTTPServer.LicenseManager.GetProxySettings());
            Assert.Equal(new[] { "proxy.example:3128", "user", "secret" }, new[] { proxy.IP, proxy.Username, proxy.Password });
            Host.WithSettings("port=\"5555\"", () => proxy = HTTPServer.LicenseManager.GetProxySettings());
            // With no proxy attributes all three fields come back null, which RetreiveLicenseJob
            // reads as a direct connection.
            Assert.Equal(new string[3], new[] { proxy.IP, proxy.Username, proxy.Password });
        }

        [Fact]
        public void RefusesALicenceNameThatLeavesTheLicenseFolder()
        {
            // The backslash form matches how the server joins its paths; ServiceTests sends the
            // same name over HTTP as %5C.
            Assert.Throws<FileNotFoundException>(() => HTTPServer.LicenseManager.GetLicenseFileFullName(@"..\main"));
        }
    }
}
