/*
 * Checks the ZalbeVo license client. With no cached answer, loading settings.xml leaves the date
 * check and every feature flag false. With the service running, asking for pm returns the
 * service's error 106 as an ErrorClass.
 */
using System;
using System.IO;
using System.Reflection;
using Xunit;

namespace LicenseServer.Tests
{
    public class ZalbeVoTests
    {
        // ZalbeVo caches the service's last answer beside the entry program.
        readonly string cache = Path.GetDirectoryName(Assembly.GetEntryAssembly().Location) + "/license.lic";

        [Fact]
        public void StaysUnlicensedAndGetsTheServicesRefusal()
        {
            var license = ZalbeVo.License.License.Instance;
            // Deleting the cache first keeps an earlier answer from licensing features before the
            // asserts.
            File.Delete(cache);
            license.LoadLicense(Host.Folder + "/settings.xml");
            Assert.False(license.LicenceCheckDate());
            Assert.All(new Func<bool>[] { license.LicenseExportToElpost, license.LicenseExportToTerritory, license.LicenseExportToVega, license.LicenseExportToCabs,
                license.LicenseExportToSphera, license.LicenseImportFromLotte, license.LicenseDriverRegula, license.LicenseDriverAbbyy, license.LicenseDriverScanify,
                license.LicenseImageAttachments, license.LicensePrintReports, license.LicensePrintImages }, feature => Assert.False(feature()));

            Host.WriteMainLic();
            var service = Host.Start();
            try
            {
                // pm.lic is absent, so the service answers with the file-not-found code, and the
                // client hands that back as an ErrorClass.
                Assert.Contains("{\"errorCode\":106,", Assert.IsType<ErrorClass>(license.GetLicense("pm")).ToJson());
            }
            finally
            {
                Host.Stop(service);
                File.Delete(cache);
            }
        }
    }
}
