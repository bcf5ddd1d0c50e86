// Stand-in for System.Management (WMI), which Mono does not implement: it answers "SELECT * FROM Win32_DiskDrive" with this machine's disks, read from /sys/block.
using System.Collections.Generic;
using System.IO;

namespace System.Management
{
    public class ManagementObject
    {
        internal string serialNumber;

        // Win32_DiskDrive's SerialNumber, the one property the code reads.
        public object this[string propertyName]
        {
            // In this stub any property name gives the serial number, unlike WMI, where each name
            // returns its own property.
            get { return serialNumber; }
        }
    }

    public class ManagementObjectSearcher
    {
        private readonly string query;

        public ManagementObjectSearcher(string scope, string query)
        {
            this.query = query;
        }

        public List<ManagementObject> Get()
        {
            if (query != "SELECT * FROM Win32_DiskDrive")
            {
                throw new ManagementException("Invalid query");
            }
            List<ManagementObject> disks = new List<ManagementObject>();
            string[] blocks = Directory.GetDirectories("/sys/block");
            Array.Sort(blocks);
            foreach (string block in blocks)
            {
                if (Directory.Exists(block + "/device"))
                {
                    string serial = File.Exists(block + "/serial") ? block + "/serial" : block + "/device/serial";
                    disks.Add(new ManagementObject { serialNumber = File.Exists(serial) ? File.ReadAllText(serial).Trim() : "" });
                }
            }
            return disks;
        }
    }

    public class ManagementException : Exception
    {
        public ManagementException(string message) : base(message)
        {
        }
    }
}
