/*
 * Tests the FTP driver against a local pyftpdlib server that serves a temporary recorder folder:
 * listing, download with progress reports, delete, and refusal of a wrong password. StartFtpServer
 * picks a free port, starts the server process and waits until it accepts connections. The test's
 * finally block kills the server and deletes the folder tree.
 */
namespace Calsatra.Tests.Sec
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Linq;
    using System.Net;
    using System.Net.Sockets;
    using System.Threading;
    using Calsatra.Driver.AD2CP.Common;
    using Calsatra.Driver.AD2CP.FTP.impl;
    using Xunit;

    public class FtpDriverTests
    {
        /// <summary>
        /// Collects progress reports under a lock, so the list stays consistent if reports arrive
        /// on more than one thread.
        /// </summary>
        private class SyncProgress : IProgress<FileProgress>
        {
            public readonly List<FileProgress> Reports = new List<FileProgress>();
            public void Report(FileProgress value) { lock (Reports) Reports.Add(value); }
        }

        // The recorder's FTP server: Debian's python3-pyftpdlib on 127.0.0.1 (installed by .ci/run).
        private static Process StartFtpServer(string folder, out int port)
        {
            // Binding to port 0 lets the system choose a free port; the probe is stopped at once
            // so the server can bind that port.
            var probe = new TcpListener(IPAddress.Loopback, 0);
            probe.Start();
            port = ((IPEndPoint)probe.LocalEndpoint).Port;
            probe.Stop();
            var python = File.Exists("/usr/bin/python3") ? "/usr/bin/python3" : "python3";
            var server = Process.Start(new ProcessStartInfo(python,
                $"-m pyftpdlib -i 127.0.0.1 -p {port} -d \"{folder}\" -w -u calsatra -P secret")
                { UseShellExecute = false, RedirectStandardError = true, RedirectStandardOutput = true });
            // An empty handler together with BeginErrorReadLine keeps draining the server's
            // redirected error output.
            server.ErrorDataReceived += (s, e) => { };
            server.BeginErrorReadLine();
            // Polls up to 100 times at 100 ms intervals, about ten seconds in all, and fails at
            // once if the process has exited.
            for (var i = 0; i < 100; i++)
            {
                try { using (new TcpClient("127.0.0.1", port)) return server; }
                catch (SocketException) { Assert.False(server.HasExited, "pyftpdlib did not start"); Thread.Sleep(100); }
            }
            throw new TimeoutException("pyftpdlib did not listen");
        }

        [Fact]
        public void ListsDownloadsWithProgressAndDeletesRecorderFiles()
        {
            var root = Path.Combine(Path.GetTempPath(), "calsatra-ftp-" + Guid.NewGuid().ToString("N"));
            var recorder = Directory.CreateDirectory(Path.Combine(root, "recorder")).FullName;
            // 300000 bytes of a repeating pattern, each i times 7 cut to one byte: byte 1 is 7,
            // and byte 37 is 3, because 259 mod 256 is 3.
            var content = Enumerable.Range(0, 300000).Select(i => (byte)(i * 7)).ToArray();
            File.WriteAllBytes(Path.Combine(recorder, "S100A001.ad2cp"), content);
            File.WriteAllText(Path.Combine(recorder, "S100A001.cfg"), "GETHW,FW=2213\r\n");
            // A subfolder on the server; the listing checked below holds only the two files.
            Directory.CreateDirectory(Path.Combine(recorder, "logs"));

            var server = StartFtpServer(recorder, out var port);
            try
            {
                var driver = new FTPDriver(IPAddress.Loopback, port, "calsatra", "secret");
                using (var session = driver.Session())
                {
                    var files = session.GetList().OrderBy(x => x.Name).ToList();
                    Assert.Equal(new[] { "S100A001.ad2cp", "S100A001.cfg" }, files.Select(x => x.Name));
                    Assert.Equal(content.Length, files[0].Size);

                    var local = Path.Combine(root, "copy.ad2cp");
                    var progress = new SyncProgress();
                    Assert.True(session.DownloadAsync("S100A001.ad2cp", local, CancellationToken.None, progress).Result);
                    Assert.Equal(content, File.ReadAllBytes(local));
                    Assert.NotEmpty(progress.Reports);
                    // Every report carries the full size as Total, and the largest Current reaches
                    // that size, so the end of the download was reported.
                    Assert.All(progress.Reports, p => Assert.Equal(content.Length, p.Total));
                    Assert.Equal(content.Length, progress.Reports.Max(p => p.Current));

                    session.Delete("S100A001.cfg");
                }
                // A new listing made after the session is disposed confirms that the delete
                // reached the server.
                Assert.Equal(new[] { "S100A001.ad2cp" }, driver.GetList().Select(x => x.Name));
                // With a wrong password, even a plain listing throws.
                Assert.ThrowsAny<Exception>(() => new FTPDriver(IPAddress.Loopback, port, "calsatra", "wrong").GetList());
            }
            finally
            {
                server.Kill();
                server.WaitForExit(5000);
                Directory.Delete(root, true);
            }
        }
    }
}
