/*
 * Runs the job against the vendor URL and checks that a 403 answer leaves pm.lic untouched and is
 * logged under its name. The file is removed afterwards.
 */
using System.IO;
using System.Threading.Tasks;
using Xunit;

namespace LicenseServer.Tests
{
    public class RetreiveLicenseJobTests
    {
        [Fact]
        public async Task TheVendorsRefusalLeavesTheLicenceFileAsItWas()
        {
            string pmLic = Host.Folder + "/license/pm.lic", log = Host.Folder + "/log.txt";
            Host.WriteMainLic();
            File.WriteAllText(pmLic, "junk licence text");
            File.Delete(log);
            try
            {
                // Execute never reads its context, so null is enough.
                await new RetreiveLicenseJob().Execute(null);
                Assert.Equal("junk licence text", File.ReadAllText(pmLic));
                Assert.Contains("RetreiveLicenseJob->pm->error->The remote server returned an error: (403) Forbidden.", File.ReadAllText(log));
            }
            finally
            {
                File.Delete(pmLic);
            }
        }
    }
}
