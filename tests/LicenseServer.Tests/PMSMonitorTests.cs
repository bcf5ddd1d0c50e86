/*
 * Checks PMSMonitor against the PostgreSQL PMS database. The monitor program is run under mono and
 * must report the resort's rooms to the vendor. DatabaseProvider must read a name and a room count
 * per PMS type. A failed connection must give an empty result and a log line. GetDBLicenseName
 * must choose its source by the PMS type in main.lic.
 */
using System.Diagnostics;
using System.IO;
using PMSMonitor;
using Xunit;

namespace LicenseServer.Tests
{
    public class PMSMonitorTests
    {
        [Fact]
        public void ReportsTheRoomsOverTheUnlicensedCountToTheVendor()
        {
            Host.AddResortEU();
            Host.WriteMainLic();
            // With license.lic deleted, the expected report has roomsexpected=0 next to the 120
            // rooms that AddResortEU seeds.
            File.Delete(Host.Folder + "/license.lic");
            var start = new ProcessStartInfo("mono", "PMSMonitor.exe") { WorkingDirectory = Host.Folder, UseShellExecute = false, RedirectStandardOutput = true };
            using (var process = Process.Start(start))
            {
                // The monitor must exit within 60 seconds, and its output is read only after it
                // exits.
                Assert.True(process.WaitForExit(60000));
                Assert.Contains("refused: /licenses/license.php?licenseerror=" + Cryptography.MD5.MD5Encode("Unknown") + "&rooms=120&roomsexpected=0&resort=EU", process.StandardOutput.ReadToEnd());
            }
        }

        [Fact]
        public void GetLicenseNameReadsThePmsDatabase()
        {
            Host.AddResortEU();
            Host.Pms("delete from wuss");
            Host.Pms("insert into wuss values ('Hotelid', @p0), ('v8maxroom', @p1)", "Hotel V8", "80");
            var opera = DatabaseProvider.GetLicenseName(Host.PmsConnectionString, "opera", "EU");
            var other = DatabaseProvider.GetLicenseName(Host.PmsConnectionString, "V8", "EU");
            var none = DatabaseProvider.GetLicenseName(Host.PmsConnectionString, "OPERA", "NO ROW");
            // The type match ignores case ("opera"). V8 reads Hotelid and v8maxroom from wuss,
            // with the count parsed from the text "80". A resort with no row gives null and 0.
            Assert.Equal(new object[] { "Hotel EU PMS", 120, "Hotel V8", 80, null, 0 }, new object[] { opera.licenseName, opera.numberRooms, other.licenseName, other.numberRooms, none.licenseName, none.numberRooms });
        }

        [Fact]
        public void AFailedConnectionGivesAnEmptyLicenceAndIsLogged()
        {
            File.Delete(Host.Folder + "/log.txt");
            var failed = DatabaseProvider.GetLicenseName("Host=127.0.0.1;Port=1;Database=pms;Username=postgres", "OPERA", "EU");
            Assert.Equal(new object[] { null, 0 }, new object[] { failed.licenseName, failed.numberRooms });
            // Port 1 refuses the connection, and the log is deleted beforehand so the match can
            // only come from this call.
            Assert.Contains("SelectSql->error->", File.ReadAllText(Host.Folder + "/log.txt"));
        }

        [Fact]
        public void GetDBLicenseNameTakesMicrosNamesFromMainLicAndOthersFromThePms()
        {
            Host.AddResortEU();
            Host.WriteMainLic("MICROS");
            Assert.Equal("Hotel EU", DatabaseProvider.GetDBLicenseName());
            Host.WriteMainLic();
            Assert.Equal("Hotel EU PMS", DatabaseProvider.GetDBLicenseName());
            Assert.Equal(Host.PmsConnectionString, DatabaseProvider.GetDBConnectionString());
        }
    }
}
