/*
 * Runs as a Quartz job over the *.lic files in the license folder. For each file it downloads a
 * fresh copy by name, keyed by the MD5 of the main.lic license name, and overwrites the file only
 * when a non-empty answer arrives. Each file fails on its own: the error is logged and the loop
 * goes on, so one refusal still lets the others update.
 */
using System;
using System.IO;
using System.Net;
using System.Threading.Tasks;
using LicenseServer.Hardware;
using LicenseServer.HTTPServer;
using Quartz;

namespace LicenseServer
{
    // Asks the vendor's licence site for a fresh copy of each licence file but main.lic.
    public class RetreiveLicenseJob : IJob
    {
        public Task Execute(IJobExecutionContext context)
        {
            ProxySettings proxySettings = HTTPServer.LicenseManager.GetProxySettings();
            string key = HTTPServer.LicenseManager.GetLicenseNameMd5();
            foreach (string fileName in Directory.GetFiles(DiskUtils.GetCurrentDirectory() + @"\license", "*.lic"))
            {
                string name = Path.GetFileNameWithoutExtension(fileName);
                if (name == "main")
                {
                    continue;
                }
                try
                {
                    using (WebClient client = new WebClient())
                    {
                        // An empty or null proxy IP means a direct connection. The credentials are
                        // set only together with a proxy.
                        if (!string.IsNullOrEmpty(proxySettings.IP))
                        {
                            client.Proxy = new WebProxy(proxySettings.IP) { Credentials = new NetworkCredential(proxySettings.Username, proxySettings.Password) };
                        }
                        string license = client.DownloadString("http://licensing.example:80/licenses/license.php?license=" + key + "&name=" + name);
                        // An empty answer is treated as a failure so that it never overwrites a
                        // working license file.
                        if (license == "")
                        {
                            throw new WebException("empty answer");
                        }
                        File.WriteAllText(fileName, license);
                    }
                }
                catch (Exception ex)
                {
                    GALVOTOConfigurator.Class_Log.Instance.Debug("RetreiveLicenseJob->" + name + "->error->" + ex.Message);
                }
            }
            // All the work is done synchronously, and the job returns a task that has already
            // finished.
            return Task.FromResult(0);
        }
    }
}
