// Calsatra.Driver.AD2CP.FTP/impl/FTPDriver.cs

using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using FluentFTP;
using Calsatra.Driver.AD2CP.Common;

namespace Calsatra.Driver.AD2CP.FTP.impl
{
    /// <summary>
    /// FTP access to the instrument's recorder (port 21), over FluentFTP.
    /// Each Session() is a client connection of its own; the driver's own members open one per call.
    /// </summary>
    public class FTPDriver : IFTPDriver
    {
        /// <summary>
        /// Held only to pass to each session Session() opens; unlike Host, Port and Username it has
        /// no getter.
        /// </summary>
        private readonly string password;

        public FTPDriver(IPAddress ipAddress, int port, string username, string password)
        {
            Host = ipAddress.ToString();
            Port = port;
            Username = username;
            this.password = password;
        }

        public string Host { get; private set; }

        public int Port { get; private set; }

        public string Username { get; private set; }

        public IFTPDriverProtocol Session()
        {
            // Each call makes a new connection, and the FTPDriverSession constructor connects
            // before returning, so this blocks until the login completes or throws; the caller
            // owns the session and must dispose it.
            return new FTPDriverSession(Host, Port, Username, password);
        }

        public IEnumerable<RemoteFile> GetList()
        {
            using (var session = Session())
            {
                // ToList reads the whole listing inside the using block, before the session and
                // its connection are disposed.
                return session.GetList().ToList();
            }
        }

        public Task<bool> DownloadAsync(string remoteFile, string localFile)
        {
            return DownloadAsync(remoteFile, localFile, CancellationToken.None, null);
        }

        public Task<bool> DownloadAsync(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress)
        {
            // The session is not in a using block because the download outlives this method; the
            // continuation disposes it when the task ends, whether it succeeded, faulted or was
            // cancelled, and t.Result then rethrows any failure wrapped in an AggregateException.
            var session = Session();
            return session.DownloadAsync(remoteFile, localFile, cancellationToken, progress)
                .ContinueWith(t =>
                {
                    session.Dispose();
                    return t.Result;
                });
        }

        public void Delete(string file)
        {
            using (var session = Session())
            {
                session.Delete(file);
            }
        }

        /// <summary>
        /// Nothing to release here: the driver keeps no connection, since every member opens and
        /// disposes its own session.
        /// </summary>
        public void Dispose()
        {
        }
    }

    /// <summary>
    /// One FTP client connection, opened by FTPDriver.Session().
    /// </summary>
    internal class FTPDriverSession : IFTPDriverProtocol
    {
        private readonly ILog log = LogManager.GetLogger(typeof(FTPDriverSession));

        private readonly AsyncFtpClient client;

        public FTPDriverSession(string host, int port, string username, string password)
        {
            // A null username or password is passed to the client as an empty string.
            client = new AsyncFtpClient(host, username ?? string.Empty, password ?? string.Empty, port);
            // Calls run on the thread pool: the callers block on them from the GUI thread.
            Task.Run(() => client.Connect()).GetAwaiter().GetResult();
        }

        public IEnumerable<RemoteFile> GetList()
        {
            // An empty path lists the server's working directory; only entries of type File are
            // kept, so directories and links are dropped, and their Modified time becomes the
            // RemoteFile timestamp.
            var items = Task.Run(() => client.GetListing(string.Empty, FtpListOption.Auto)).GetAwaiter().GetResult();
            return items.Where(x => x.Type == FtpObjectType.File)
                        .Select(x => new RemoteFile(x.Name, x.Size, x.Modified))
                        .ToList();
        }

        public Task<bool> DownloadAsync(string remoteFile, string localFile)
        {
            return DownloadAsync(remoteFile, localFile, CancellationToken.None, null);
        }

        public Task<bool> DownloadAsync(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress)
        {
            log.DebugFormat("Starting FTP download : {0} >> {1}", remoteFile, localFile);
            // The token is also given to Task.Run, so a token that is already cancelled cancels
            // the task before the body runs.
            return Task.Run(async () =>
            {
                IProgress<FtpProgress> ftpProgress = null;
                // The size is queried only when progress is wanted, which costs one more request;
                // the -1 is what GetFileSize returns when the size can't be read, and it then
                // reaches FileProgress as the total.
                if (progress != null)
                {
                    var total = await client.GetFileSize(remoteFile, -1, cancellationToken);
                    ftpProgress = new FileProgressAdapter(progress, total);
                }

                // An existing local file is overwritten and the download is not verified; any
                // status other than Success gives false, while exceptions fault the task.
                var status = await client.DownloadFile(localFile, remoteFile, FtpLocalExists.Overwrite, FtpVerify.None, ftpProgress, cancellationToken);
                return status == FtpStatus.Success;
            }, cancellationToken);
        }

        public void Delete(string file)
        {
            // Blocks until the server has deleted the file; GetResult rethrows a failure as its
            // own exception, not wrapped.
            Task.Run(() => client.DeleteFile(file)).GetAwaiter().GetResult();
        }

        /// <summary>
        /// Passes FluentFTP's progress on as FileProgress, on the downloading thread.
        /// </summary>
        private class FileProgressAdapter : IProgress<FtpProgress>
        {
            private readonly IProgress<FileProgress> progress;
            private readonly long total;

            public FileProgressAdapter(IProgress<FileProgress> progress, long total)
            {
                this.progress = progress;
                this.total = total;
            }

            public void Report(FtpProgress value)
            {
                // The total is fixed when the adapter is made; e.g. 512 bytes received of a
                // 2048-byte file reports (512, 2048).
                progress.Report(new FileProgress(value.TransferredBytes, total));
            }
        }

        public void Dispose()
        {
            client.Dispose();
        }
    }
}
