/*
 * Finds the folder of this assembly, under which the log and license files are kept, and reads a
 * disk serial number through WMI.
 */
using System.IO;
using System.Management;

namespace LicenseServer.Hardware
{
    public class DiskUtils
    {
        public static string GetCurrentDirectory()
        {
            return Path.GetDirectoryName(typeof(DiskUtils).Assembly.Location);
        }

        // Read as ZalbeVo's License.driveser() reads it; ZalbeVo builds on this assembly, so it cannot be called from here.
        public static string GetDiskSerialNumber()
        {
            string serialNumber = "";
            try
            {
                ManagementObjectSearcher searcher = new ManagementObjectSearcher("root\\CIMV2", "SELECT * FROM Win32_DiskDrive");
                foreach (ManagementObject disk in searcher.Get())
                {
                    // The first Win32_DiskDrive with a non-empty serial wins. If no drive has one,
                    // or WMI throws ManagementException, the result is "".
                    if (!string.IsNullOrEmpty(disk["SerialNumber"].ToString()))
                    {
                        serialNumber = disk["SerialNumber"].ToString();
                        break;
                    }
                }
            }
            catch (ManagementException)
            {
            }
            return serialNumber;
        }
    }
}
