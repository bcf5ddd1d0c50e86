/*
 * Logging entry points for LicenseService: CreateLog returns false, and WriteToEventLog takes the
 * service, log name, source and text.
 */
using System.ServiceProcess;

namespace LicenseServer
{
    class LogClass
    {
        public static bool CreateLog(string strLogName)
        {
            return false;

        }

        public static void WriteToEventLog(LicenseService licenseService, string strLogName, string strSource, string strErrDetail)
        {
        }
    }
}
