/*
 * Starts LicenseService with main.lic written and sends it raw requests. It checks the port taken
 * from settings.xml, the codes for a missing file, an escaped path, an unknown path and a non-GET
 * method, and a file that does not decrypt. Dispose stops any running server and removes pm.lic.
 */
using System;
using System.IO;
using Xunit;

namespace LicenseServer.Tests
{
    public class ServiceTests : IDisposable
    {
        readonly string pmLic = Host.Folder + "/license/pm.lic";
        LicenseService service;

        public ServiceTests()
        {
            Host.WriteMainLic();
        }

        public void Dispose()
        {
            // A test that failed before Start leaves service null, so the stop is skipped.
            if (service?.httpserver != null)
            {
                Host.Stop(service);
            }
            File.Delete(pmLic);
        }

        [Fact]
        public void ListensOnTheSettingsPortUntilStopped()
        {
            // Only Start runs inside WithSettings, so the port has to be read at start, since
            // settings.xml is restored before the request.
            Host.WithSettings("port=\"5556\"", () => service = Host.Start());
            var server = service.httpserver;
            Assert.Contains("\"errorCode\":", Host.Request("GET /licenses/pm", 5556));
            Host.Stop(service);
            Assert.True(server.Stopped);
        }

        [Theory]
        [InlineData("GET /licenses/pm", 106)]
        [InlineData("GET /licenses/..%5Cmain", 106)]
        [InlineData("GET /foo", 101)]
        [InlineData("POST /licenses/pm", 100)]
        public void AnswersWithTheErrorCode(string requestLine, int errorCode)
        {
            service = Host.Start();
            Assert.Contains("{\"errorCode\":" + errorCode + ",", Host.Request(requestLine));
        }

        [Fact]
        public void RefusesALicenceFileThatDoesNotDecrypt()
        {
            File.WriteAllText(pmLic, "junk licence text");
            service = Host.Start();
            Assert.Contains("{\"errorCode\":107,", Host.Request("GET /licenses/pm"));
        }
    }
}
