/*
 * Appends timestamped lines to log.txt beside the assembly through one shared instance, whose lock
 * stops two calls through it from writing at once.
 */
using System;
using System.IO;
using LicenseServer.Hardware;

namespace GALVOTOConfigurator
{
    public class Class_Log
    {
        public static readonly Class_Log Instance = new Class_Log();

        public void Debug(string message)
        {
            lock (this)
            {
                File.AppendAllText(DiskUtils.GetCurrentDirectory() + @"\log.txt", DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss.fff ") + message + Environment.NewLine);
            }
        }
    }
}
