using System;
using System.Collections.Generic;
using System.IO;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading.Tasks;
using Xunit;

namespace RetrievePackages.Tests
{
    public class ProxyTests : IDisposable
    {
        private readonly StandIns standIns = new StandIns();
        /// <summary>
        /// Port 0 lets the system pick a free port, which the test reads back from LocalEndpoint
        /// after Start.
        /// </summary>
        private readonly TcpListener proxy = new TcpListener(IPAddress.Loopback, 0);
        /// <summary>
        /// Filled by the proxy task and read by the test once Run returns. Each entry holds one
        /// request's header lines.
        /// </summary>
        private readonly List<string> requests = new List<string>();

        public void Dispose()
        {
            proxy.Stop();
            standIns.Dispose();
        }

        /// <summary>
        /// A proxy on this machine that asks for Basic credentials, then answers the request itself
        /// with the stand-in MSI. Mono sends no request for a loopback address through a proxy, so
        /// the FOTA server is named by a host that nothing resolves.
        /// </summary>
        [Fact]
        public void DownloadsThroughTheNamedProxyWithItsCredentials()
        {
            proxy.Start();
            Task.Run(() => ServeProxy(Encoding.ASCII.GetBytes(StandIns.StandInMsi("SensorView.msi"))));
            // Set before Run, because Start hands FotaServerUrl to the program as FOTA_SERVER_URL.
            standIns.FotaServerUrl = "http://fota.invalid";

            Assert.Equal(0, standIns.Run("--proxy-host", "127.0.0.1", "--proxy-port", ((IPEndPoint)proxy.LocalEndpoint).Port.ToString(),
                "--proxy-username", "installer", "--proxy-password", "secret", "--quiet-mode"));

            string authorization = "Proxy-Authorization: Basic " + Convert.ToBase64String(Encoding.ASCII.GetBytes("installer:secret"));
            // A request sent through a proxy carries the absolute URL. The first request goes out
            // without credentials and draws the 407, and the last, retried request carries them.
            Assert.StartsWith("GET http://fota.invalid" + StandIns.SensorViewStable + " ", requests[0]);
            Assert.DoesNotContain(authorization, requests[0]);
            Assert.Contains(authorization, requests[requests.Count - 1]);
            Assert.Contains(StandIns.SensorViewProductCode, standIns.InstalledProducts);
        }

        private void ServeProxy(byte[] package)
        {
            try
            {
                while (true)
                {
                    using (TcpClient client = proxy.AcceptTcpClient())
                    using (NetworkStream stream = client.GetStream())
                    {
                        var reader = new StreamReader(stream, Encoding.ASCII);
                        var request = new StringBuilder();
                        // Reads header lines up to the blank line that ends them. A GET has no
                        // body, so nothing more is read.
                        for (string line = reader.ReadLine(); !string.IsNullOrEmpty(line); line = reader.ReadLine())
                        {
                            request.AppendLine(line);
                        }
                        requests.Add(request.ToString());
                        // Any request naming Basic credentials gets the package, whatever they
                        // are. The test checks the credentials afterwards.
                        string head = request.ToString().Contains("Proxy-Authorization: Basic ")
                            ? "HTTP/1.1 200 OK\r\nContent-Length: " + package.Length + "\r\n"
                            : "HTTP/1.1 407 Proxy Authentication Required\r\nProxy-Authenticate: Basic realm=\"proxy\"\r\nContent-Length: 0\r\n";
                        // Connection: close, together with the using blocks, ends each connection
                        // after one answer, so a retry comes in as a newly accepted client.
                        stream.Write(Encoding.ASCII.GetBytes(head + "Connection: close\r\n\r\n"));
                        if (head.StartsWith("HTTP/1.1 200"))
                        {
                            stream.Write(package);
                        }
                    }
                }
            }
            catch (SocketException)
            {
                // The listener was stopped.
            }
            catch (ObjectDisposedException)
            {
            }
        }
    }
}
