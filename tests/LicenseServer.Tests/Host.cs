/*
 * Test helpers that drive the service in-process. They write main.lic through LicenseManager, seed
 * the PostgreSQL PMS database, swap settings.xml for one action, call LicenseService's non-public
 * OnStart and OnStop by reflection, and send raw requests. Everything lives in the shared assembly
 * folder, so tests that change main.lic, settings.xml or log.txt affect one another.
 */
using System;
using System.IO;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using LicenseServer.Hardware;
using Npgsql;

namespace LicenseServer.Tests
{
    // Runs LicenseService as its host does, and writes main.lic as the README's example does.
    static class Host
    {
        public const string PmsConnectionString = "Host=127.0.0.1;Port=55432;Database=pms;Username=postgres";
        public static readonly string Folder = DiskUtils.GetCurrentDirectory();

        public static void WriteMainLic(string pmsType = "OPERA")
        {
            Directory.CreateDirectory(Folder + "/license");
            var settings = new global::LicenseManager.LicenseSettings { licenseName = "Hotel EU", dbConnectionString = PmsConnectionString, pmsType = pmsType, resort = "EU" };
            new HTTPServer.LicenseManager().SetLicenseNameToFile(settings.ToString());
        }

        // Resort EU in the PMS database, with 120 rooms.
        public static void AddResortEU()
        {
            // Deleting first keeps a rerun from adding a second EU row.
            Pms("delete from Installed_app_licenses where resort = @p0", "EU");
            Pms("insert into Installed_app_licenses values (@p0, @p1, @p2, 'Y', 'OPERA PMS')", "EU", "Hotel EU PMS", 120);
        }

        public static void Pms(string sql, params object[] values)
        {
            using (var connection = new NpgsqlConnection(PmsConnectionString))
            using (var command = new NpgsqlCommand(sql, connection))
            {
                for (int i = 0; i < values.Length; i++)
                {
                    // Values bind to @p0, @p1 and so on, in the order of the arguments.
                    command.Parameters.AddWithValue("p" + i, values[i]);
                }
                connection.Open();
                command.ExecuteNonQuery();
            }
        }

        public static void WithSettings(string attributes, Action action)
        {
            // The shipped file is put back in the finally block, even when the action throws, so
            // later tests see the original settings.
            string file = Folder + "/settings.xml", shipped = File.ReadAllText(file);
            File.WriteAllText(file, "<?xml version=\"1.0\"?>\n<settings " + attributes + " />");
            try
            {
                action();
            }
            finally
            {
                File.WriteAllText(file, shipped);
            }
        }

        public static LicenseService Start()
        {
            var service = new LicenseService();
            // OnStart gets an empty argument array, as a service started with no arguments would.
            Call(service, "OnStart", new object[] { new string[0] });
            return service;
        }

        public static void Stop(LicenseService service)
        {
            Call(service, "OnStop", null);
        }

        static void Call(LicenseService service, string name, object[] args)
        {
            typeof(LicenseService).GetMethod(name, BindingFlags.NonPublic | BindingFlags.Instance).Invoke(service, args);
        }

        public static string Request(string requestLine, int port = 5555)
        {
            using (var client = new TcpClient("127.0.0.1", port))
            {
                var stream = client.GetStream();
                // Only the request line is supplied; the helper adds the protocol, a Connection:
                // Close header and the blank line, then reads until the server closes the socket.
                var request = Encoding.ASCII.GetBytes(requestLine + " HTTP/1.1\r\nConnection: Close\r\n\r\n");
                stream.Write(request, 0, request.Length);
                return new StreamReader(stream).ReadToEnd();
            }
        }
    }
}
