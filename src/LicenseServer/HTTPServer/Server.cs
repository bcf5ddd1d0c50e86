/*
 * Serves license requests over plain TCP with a minimal HTTP/1.1 reply. Proccess accepts
 * connections in a loop and queues each on the thread pool. There Answer reads the request line,
 * skips the headers and writes back the JSON that GetResponse builds. Only GET /licenses/<name>
 * can return a license. Every other request, and every failure, gets an ErrorClass body, still
 * with status 200.
 */
using System;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;
using LicenseServer.License;

namespace LicenseServer.HTTPServer
{
    public class Server
    {
        public TcpListener Listener;
        public volatile bool Stopped = false;
        private volatile bool stopRequested = false;

        public Server(int port, LicenseService service)
        {
            // The server listens on every local interface and starts at once, so a port that is
            // already taken throws from the constructor.
            Listener = new TcpListener(IPAddress.Any, port);
            Listener.Start();
        }

        public void RequestStop()
        {
            stopRequested = true;
        }

        public void Proccess()
        {
            try
            {
                // The flag is checked only between accepts, so a stop request made while
                // AcceptTcpClient blocks takes effect after the next connection arrives or the
                // accept throws.
                while (!stopRequested)
                {
                    ThreadPool.QueueUserWorkItem(Answer, Listener.AcceptTcpClient());
                }
            }
            catch (Exception ex)
            {
                // Listener.Stop() ends the wait for a connection.
                GALVOTOConfigurator.Class_Log.Instance.Debug("Server.Proccess->end->" + ex.Message);
            }
            Stopped = true;
        }

        // Answers one request, then closes the connection.
        private void Answer(object state)
        {
            try
            {
                using (TcpClient client = (TcpClient)state)
                {
                    NetworkStream stream = client.GetStream();
                    StreamReader reader = new StreamReader(stream, Encoding.ASCII);
                    string requestLine = reader.ReadLine() ?? "";
                    // Header lines are read and dropped up to the blank line that ends them. A
                    // request body, if one is sent, is never read.
                    while (!string.IsNullOrEmpty(reader.ReadLine()))
                    {
                    }
                    // Content-Length counts the UTF-8 bytes of the body, not its characters, so a
                    // non-ASCII name still gets the right length.
                    byte[] body = Encoding.UTF8.GetBytes(GetResponse(requestLine));
                    byte[] header = Encoding.ASCII.GetBytes("HTTP/1.1 200 OK\r\nContent-Type: application/json\r\nContent-Length: " + body.Length + "\r\nConnection: close\r\n\r\n");
                    stream.Write(header, 0, header.Length);
                    stream.Write(body, 0, body.Length);
                }
            }
            catch (Exception ex)
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("Server.Answer->error->" + ex.Message);
            }
        }

        private string GetResponse(string requestLine)
        {
            string[] request = requestLine.Split(' ');
            // Split always returns at least one element, so an empty line gives [""] and is
            // refused as not GET before request[1] is needed.
            if (request[0] != "GET" || request.Length < 2)
            {
                return Error(ErrorClass.ERROR_INCORRECT_REQUEST, "Incorrect request");
            }
            // The path is unescaped before it is split. "/licenses/pm" gives ["", "licenses",
            // "pm"]. A trailing slash, a deeper path or an escaped %2F gives more parts and is
            // refused.
            string[] path = Uri.UnescapeDataString(request[1]).Split('/');
            if (path.Length != 3 || path[1] != "licenses")
            {
                return Error(ErrorClass.ERROR_UNKNOWN_PATH, "Unknown path");
            }
            string name = path[2];
            try
            {
                // A missing file becomes FileNotFoundException, which shares the catch below with
                // a GetLicenseFileFullName that throws the same type for names leaving the folder.
                // Both cases give code 106 in the tests.
                if (!File.Exists(LicenseManager.GetLicenseFileFullName(name)))
                {
                    throw new FileNotFoundException("License file not found", name);
                }
                LicenseManager manager = new LicenseManager();
                VirtualLicenseClass licenseClass = manager.GetLicense(name, name);
                if (licenseClass == null)
                {
                    // A null license is split by whether the key checked out: a correct key means
                    // the name is unknown, otherwise the file did not decrypt (107 for junk text
                    // in the tests).
                    return manager.LicenseKeyCorrect
                        ? Error(ErrorClass.ERROR_UNKNOWN_LICENSE_NAME, "Unknown license name")
                        : Error(ErrorClass.ERROR_DECRYPT_ERROR, "License file does not decrypt");
                }
                VirtualShortLicenseClass shortLicense = LicenseManager.GetShortLicense(licenseClass, name);
                // The licence file's key, which the client decrypts from the signature.
                string key = LicenseManager.GetLicenseNameMd5();
                // For the data, the name joined with the key is passed where the signature passes
                // the name alone, so the signature has to be read first.
                return new LicenseResponse
                {
                    name = name,
                    signature = manager.EncryptJson(name, key),
                    data = manager.EncryptJson(name + key, shortLicense.ToJson())
                }.ToJson();
            }
            catch (FileNotFoundException)
            {
                return Error(ErrorClass.ERROR_FILE_NOT_FOUND, "License file not found");
            }
            catch (Exception ex)
            {
                GALVOTOConfigurator.Class_Log.Instance.Debug("Server.GetResponse->" + name + "->error->" + ex.Message);
                return Error(ErrorClass.ERROR_PROCESS_LICENSE_REQUEST, "Error processing the license request");
            }
        }

        private static string Error(int errorCode, string errorDescription)
        {
            return new ErrorClass { errorCode = errorCode, errorDescription = errorDescription }.ToJson();
        }
    }
}
