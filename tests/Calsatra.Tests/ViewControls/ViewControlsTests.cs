/*
 * Serves a fixed update list from an HttpListener on a port found free beforehand and points
 * UpdateChecker at it, then checks the answers for a newer software entry, a firmware entry that
 * is current, a firmware entry whose link is not http, and a URL lookup by product name. A second
 * checker, aimed at a port where nothing is started, shows the two failure modes: the software
 * check throws, while the firmware check and the URL lookup return null.
 */
namespace Calsatra.Tests.ViewControls
{
    using System;
    using System.Net;
    using System.Net.Http;
    using System.Net.Sockets;
    using System.Text;
    using System.Threading.Tasks;
    using Calsatra.Windows.Common;
    using Xunit;

    // The update check of the SeaConfig windows (served here by a listener on 127.0.0.1).
    public class ViewControlsTests
    {
        [Fact]
        public void UpdateCheckerReportsNewerSoftwareAndFirmware_UnreachableFailsOnlyTheSoftwareCheck()
        {
            int port = FreePort();
            // Semicolon-separated product, family, version and URL after a header line; one
            // product has two families with different versions.
            string file = "# product;family;version;url\n"
                + "Deployment;;4.8.0;http://127.0.0.1/SignatureDeployment-4.8.0.exe\n"
                + "Signature500;2;2210.3;http://127.0.0.1/Signature500_2210_3.ad2\n"
                + "Signature500;7;7016.0;mailto:support@vendor.example?subject=Ice%20firmware\n"
                + "MIDAS;;1.0;http://127.0.0.1/midas.exe\n";
            using (var listener = new HttpListener())
            {
                listener.Prefixes.Add("http://127.0.0.1:" + port + "/");
                listener.Start();
                // Serve runs on a pool thread until the listener stops, and answers every request
                // with the same body whatever the path.
                Task.Run(() => Serve(listener, file));
                var checker = new UpdateChecker("http://127.0.0.1:" + port + "/update-file");

                Assert.Contains("4.8.0", checker.CheckForUpdates("4.7.45.1", "Deployment", "Signature Deployment"));
                Assert.Equal("http://127.0.0.1/SignatureDeployment-4.8.0.exe", checker.GetUrl());

                // Firmware 2210 build 3 equals the listed 2210.3, so the answer says up to date
                // and no URL is kept.
                Assert.Contains("up to date", checker.CheckForUpdates("Signature500", "1.0.0", "2210", "3"));
                Assert.Null(checker.GetUrl());

                // Firmware 7.0 matches the family 7 entry, whose non-http link GetUrl returns
                // unchanged.
                checker.CheckForUpdates("Signature500", "0.0.0", "7.0", "0");
                Assert.StartsWith("mailto:", checker.GetUrl());

                Assert.Equal("http://127.0.0.1/midas.exe", checker.GetUrl("MIDAS"));
            }

            // FreePort is called again, but no listener is started on the new port.
            var unreachable = new UpdateChecker("http://127.0.0.1:" + FreePort() + "/update-file");
            // Help > check for updates shows the error its caller catches; the firmware check during Connect has no try
            Assert.Throws<HttpRequestException>(() => unreachable.CheckForUpdates("4.7.45.1", "Deployment", "Signature Deployment"));
            Assert.Null(unreachable.CheckForUpdates("Signature500", "0.0.0", "2.0", "0"));
            Assert.Null(unreachable.GetUrl("MIDAS"));
        }

        /// <summary>
        /// Loops on GetContext until stopping or disposing the listener makes it throw; both
        /// exceptions end the loop quietly, so the background task does not fault.
        /// </summary>
        private static void Serve(HttpListener listener, string text)
        {
            try
            {
                while (listener.IsListening)
                {
                    var context = listener.GetContext();
                    byte[] body = Encoding.ASCII.GetBytes(text);
                    context.Response.OutputStream.Write(body, 0, body.Length);
                    context.Response.Close();
                }
            }
            catch (HttpListenerException)
            {
            }
            catch (ObjectDisposedException)
            {
            }
        }

        /// <summary>
        /// Binding to port 0 lets the operating system choose a free port; the probe is stopped at
        /// once so that the HttpListener can take that port.
        /// </summary>
        private static int FreePort()
        {
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            int port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            return port;
        }
    }
}
