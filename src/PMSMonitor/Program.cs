/*
 * Checks a hotel's room count against its license. It loads the license from the local license
 * server, reads the database settings, asks the PMS database for its room count and sends an error
 * report when the count breaks the license. LoadLicense must run first, because numberRooms and
 * companyName come from it.
 */
using System;
using System.Windows.Forms;
using Oracle.ManagedDataAccess.Client;
using LicenseServer;
using LicenseServer.Hardware;
using LicenseManager;

namespace PMSMonitor
{
    class Program
    {
        static void Main(string[] args)
        {
            ZalbeVo.License.License.Instance.LoadLicense(DiskUtils.GetCurrentDirectory()+"\\settings.xml");
        
            LicenseSettings ls = LicenseServer.HTTPServer.LicenseManager.GetLicenseSettings();

           var pmsLicense =  DatabaseProvider.GetLicenseName(ls.dbConnectionString, ls.pmsType, ls.resort);
         
            // With 100 licensed rooms and 120 reported, 120 > 100 sends a report. A count of 0,
            // which is what a failed or empty query gives, also sends one.
            if (pmsLicense.numberRooms > ZalbeVo.License.License.Instance.numberRooms || pmsLicense.numberRooms == 0)
            {
                Console.WriteLine(ZalbeVo.License.License.Instance.GetErrorLicense(
                    LicenseServer.Cryptography.MD5.MD5Encode(ZalbeVo.License.License.Instance.companyName),
                    pmsLicense.numberRooms, ZalbeVo.License.License.Instance.numberRooms, "EU"));
            }
        }
    }
}
