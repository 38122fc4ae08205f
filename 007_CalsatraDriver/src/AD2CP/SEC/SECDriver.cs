/*
 * Drives a SEC unit over an ILink by sending numbered commands and reading one response block for
 * each. Every request goes through SendCommand, which opens a session from the link, has the
 * shared SecProtocol write a checksummed header and payload, and waits up to a timeout for a
 * reply. It then turns that reply into a parsed result, a TimeoutException or a
 * SECDriverException. Bulk operations repeat commands. Log download fetches chunks until a fetch
 * fails; firmware upgrade sends start, block and end packets and then polls status; file upload
 * sends the file name, the blocks and an end marker. Disposing the driver disposes the link.
 */
namespace Calsatra.Driver.AD2CP.SEC
{
    using System;
    using System.IO;
    using System.Text;
    using System.Linq;
    using System.Threading;
    using System.Threading.Tasks;

    using global::Common.Logging;

    using Calsatra.Core.Common;
    using Calsatra.Core.Common.Chunk;

    using AD2CP.Common;

    using Calsatra.Driver.Link;


    public class SECDriver : ISECDriver, IDisposable
    {
        private readonly ILog log = LogManager.GetLogger(typeof(SECDriver));

        /// <summary>
        /// Default wait for a response block. It is set once from the constructor's seconds value,
        /// and SendCommand lets a single call override it.
        /// </summary>
        public TimeSpan Timeout { get; private set; }

        public ILink Link { get; private set; }

        /// <summary>
        /// One protocol instance, and so one block reader buffer, serves every command this driver
        /// sends.
        /// </summary>
        SecProtocol protocol = new SecProtocol();

        /// <summary>
        /// Firmware images go out in 8192-byte blocks and uploaded files in 4096-byte blocks; the
        /// last block of each is usually shorter.
        /// </summary>
        private const int FirmwareChunkSize = 8192;
        private const int FileChunkSize = 4096;

        /// <summary>
        /// timeOut is in seconds, so the default of 10 gives a 10-second response wait. The driver
        /// keeps the link and disposes it in Dispose.
        /// </summary>
        public SECDriver(ILink link, int timeOut = 10)
        {
            this.Timeout = TimeSpan.FromSeconds(timeOut);

            this.Link = link;
        }

        public byte[] GetAllConfig()
        {
            // The identity parser returns the reply payload unchanged, with no decoding.
            return this.SendCommand(Commands.CommandGetAllcfg, x => x);
        }

        /// <summary>
        /// Each typed getter sends a command with an empty payload and deserializes the Success
        /// payload into a new object; an Error reply surfaces as SECDriverException.
        /// </summary>
        public BoardInfo GetBoardInfo()
        {
            return this.SendCommand(
                Commands.CommandGetBoardinfo,
                x =>
                    {
                        var retval = new BoardInfo();
                        retval.Deserialize(x);
                        return retval;
                    });
        }

        public SECConfiguration GetNetworkConfig()
        {
            return this.SendCommand(
                Commands.CommandGetNetworkcfg,
                x =>
                    {
                        var retval = new SECConfiguration();
                        retval.Deserialize(x);
                        return retval;
                    }); 
        }

        public PTPStatus GetPTPStatus()
        {
            return this.SendCommand(
                Commands.CommandGetPtpstatus,
                x =>
                    {
                        var retval = new PTPStatus();
                        retval.Deserialize(x);
                        return retval;
                    });
        }

        public Task DownloadLogAsync(string fileName)
        {
            return this.DownloadLogAsync(fileName, CancellationToken.None, null);
        }

        /// <summary>
        /// The file is created or truncated before the task starts, so a failure to open it throws
        /// here, synchronously, rather than faulting the task.
        /// </summary>
        public Task DownloadLogAsync(string fileName, CancellationToken cancellationToken, IProgress<int> progress)
        {
            var fs = new FileStream(fileName, FileMode.Create, FileAccess.Write, FileShare.Read);
            // ContinueWith hands back the antecedent task and Unwrap flattens it. The file is
            // therefore closed after success, fault or cancellation, while the returned task keeps
            // the original outcome.
            return this.DownloadLogAsync(fs, cancellationToken, progress).ContinueWith(e => { fs.Dispose(); return e; }).Unwrap();
        }

        public Task DownloadLogAsync(Stream stream)
        {
            return this.DownloadLogAsync(stream, CancellationToken.None, null);
        }

        /// <summary>
        /// The loop has no exit condition of its own: it stops only when GetLog throws, and that
        /// exception is logged as a warning and swallowed, so the task completes normally. Before
        /// each fetch, progress receives the number of chunks written so far. For example, two good
        /// chunks followed by a failing fetch report 0, 1 and 2. Cancellation is checked once per
        /// chunk.
        /// </summary>
        public Task DownloadLogAsync(Stream stream, CancellationToken cancellationToken, IProgress<int> progress)
        {
            return Task.Run(
                () =>
                    {
                        var startPosition = StartPosition.Beginning;
                        var nCount = 0;
                        while (true)
                        {
                            if (progress != null)
                            {
                                progress.Report(nCount);
                            }

                            cancellationToken.ThrowIfCancellationRequested();
                            byte[] data = null;
                            try
                            {
                                data = this.GetLog(startPosition);
                            }
                            catch (Exception ex)
                            {
                                this.log.Warn(ex.Message, ex);
                                break;
                            }
                            stream.Write(data, 0, data.Length);
                            // Only the first request asks from the beginning; every later request
                            // asks to continue from the last partial log.
                            startPosition = StartPosition.LastPartialLog;
                            nCount++;
                        }
                    },
                cancellationToken);
        }

        /// <summary>
        /// The parameter is one start-position byte followed by the ASCII path bytes, with no
        /// length prefix or terminator. The reply payload is returned raw.
        /// </summary>
        private byte[] GetLog(StartPosition startPosition = StartPosition.Beginning)
        {
            byte[] logParam;
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, Encoding.ASCII))
                {
                    bw.Write((byte)startPosition);
                    bw.Write(Encoding.ASCII.GetBytes("/var/log/messages"));
                    logParam = ms.ToArray();
                }
            }

            return this.SendCommand(Commands.CommandGetFile, x => x, logParam);
        }

        public void SetNetworkConfig(SECConfiguration config)
        {
            // The serialized configuration is the whole payload, and nothing is returned on
            // success.
            this.SendCommand(Commands.CommandSetNetworkcfg, config.Serialize());
        }

        /// <summary>
        /// Sends the reset on its own session and returns without reading any response, so neither
        /// a timeout nor an error reply is observed.
        /// </summary>
        public void Reboot()
        {
            using (var session = this.Link.Connect())
            {
                this.protocol.ExecuteCommand(session, Commands.CommandReset, new byte[] {});
            }
        }

        /// <summary>
        /// Reads the BBP progress field from a status query and logs the full status object at
        /// debug level.
        /// </summary>
        public int GetFirmwareUpgradeProgressInPercent()
        {
            var status = this.CmdFirmwareStatus();
            this.log.Debug(status);
            return status.BbpStatus.Progress;
        }

        /// <summary>
        /// The status request carries only the two-byte UpgradeMetaStatus code.
        /// </summary>
        private BundeFwUpgradeStatus CmdFirmwareStatus()
        {
            // Firmware upgrades (sometimes) take a very long time (probably due to
            // excessive amounts of configuration files written to builtin flash
            // partition.  Usually it takes about 20-30 seconds to respond, so use
            // a longer timeout than normal here.
            return this.SendCommand(
                Commands.CommandUpgrade,
                x =>
                    {
                        var retval = new BundeFwUpgradeStatus();
                        retval.Deserialize(x);
                        return retval;
                    },
                this.MakeUpgradeCommandParam(UpgradeCommands.UpgradeMetaStatus, 0, null, 0, 0),
                TimeSpan.FromSeconds(60));
        }

        public Task<bool> UpgradeFirmwareAsync(string fileName)
        {
            return this.UpgradeFirmwareAsync(fileName, CancellationToken.None, null);
        }

        /// <summary>
        /// Any exception from the run is logged and rethrown, so the returned task faults. A token
        /// that is already cancelled can cancel the task before it starts.
        /// </summary>
        public Task<bool> UpgradeFirmwareAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress)
        {
            this.log.DebugFormat("Starting firmware upgrade of file : {0}", fileName);
            return Task.Run(
                () =>
                    {
                        try
                        {
                            return this.UpgradeFirmwareRun(fileName, cancellationToken, progress);
                        }
                        catch (Exception ex)
                        {
                            this.log.ErrorFormat("Exception during firmware upgrade : {0}", ex, ex.Message);
                            throw;
                        }
                    },
                cancellationToken);
        }

        /// <summary>
        /// Holds one session open for the whole upgrade, while each command inside still opens its
        /// own session through SendCommand. Returns true once the unit reports completion and false
        /// if polling gives up; errors and cancellation surface as exceptions.
        /// </summary>
        private bool UpgradeFirmwareRun(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress)
        {
            using (var session = this.Link.Connect())
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var buffer = new byte[FirmwareChunkSize];
                    var packetNo = (ushort)0;
                    var nTotal = 0;

                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();
                        var nRead = fs.Read(buffer, 0, buffer.Length);
                        if (nRead <= 0)
                        {
                            break;
                        }

                        // The first block goes out as UpgradeMetaStart and still carries image
                        // bytes; each later block is UpgradeMetaBuff with its packet number.
                        if (packetNo == 0)
                        {
                            this.CmdFirmwareStart(packetNo, buffer, nRead);
                        }
                        else
                        {
                            this.CmdFirmwareBlock(packetNo, buffer, nRead);
                        }

                        packetNo++;
                        nTotal += nRead;
                        // Upload progress is a truncated percentage of the bytes sent. For a
                        // 20000-byte image, 8192, 16384 and 20000 bytes give 40, 81 and 100.
                        if (progress != null)
                        {
                            progress.Report(
                                new UpgradeProgress(
                                    UpgradeStateType.Uploading, (int)((double)100 * nTotal / fs.Length)));
                        }
                    }
                }

                // The end packet is sent only after the whole image has gone out, and it gets the
                // 60-second timeout.
                this.CmdFirmwareEnd();

                var nCounter = 0;
                while (true)
                {
                    cancellationToken.ThrowIfCancellationRequested();
                    // Each poll waits at least one second before the status command, which can
                    // itself take up to 60 seconds.
                    Task.Delay(1000, cancellationToken).Wait(cancellationToken);
                    var prog = this.GetFirmwareUpgradeProgressInPercent();
                    // A progress of 100 alone does not end the wait. A second status query must
                    // also contain the expected text in its BBP message; otherwise polling
                    // continues.
                    if (prog != 100)
                    {
                        if (progress != null)
                        {
                            progress.Report(new UpgradeProgress(UpgradeStateType.Upgrading, prog));
                        }
                    }
                    else
                    {
                        this.log.Debug("Upgrading from SECDriver. prog == 100.");
                        var bbpupgradestatus = this.CmdFirmwareStatus();
                        this.log.Debug("Upgrading from SECDriver. BBP Firmware Status = " + bbpupgradestatus.BbpStatus.Message);
                        // M04 Status shows CALSATRA with trailing padded spaces.
                        if (bbpupgradestatus.BbpStatus.Message.Contains("CALSATRA AS"))
                        {
                            if (progress != null)
                            {
                                progress.Report(new UpgradeProgress(UpgradeStateType.Upgrading, prog));
                            }

                            break;
                        }
                    }

                    // nCounter is checked before it is incremented, so false comes back after 1501
                    // polls, which is at least about 25 minutes of delays.
                    if (nCounter == 1500)
                    {
                        return false;
                    }

                    nCounter++;
                }
            }

            return true;
        }

        private void CmdFirmwareEnd()
        {
            this.SendCommand(
                Commands.CommandUpgrade, 
                this.MakeUpgradeCommandParam(UpgradeCommands.UpgradeMetaEnd, 0, null, 0, 0),
                TimeSpan.FromSeconds(60));
        }

        private void CmdFirmwareBlock(ushort packetNo, byte[] buffer, int nRead)
        {
            this.SendCommand(Commands.CommandUpgrade, this.MakeUpgradeCommandParam(UpgradeCommands.UpgradeMetaBuff, packetNo, buffer, 0, nRead));
        }

        private void CmdFirmwareStart(ushort packetNo, byte[] buffer, int nRead)
        {
            this.SendCommand(Commands.CommandUpgrade, this.MakeUpgradeCommandParam(UpgradeCommands.UpgradeMetaStart, packetNo, buffer, 0, nRead));
        }

        /// <summary>
        /// Layout is little-endian. Start and Buff write the command code, the packet number and
        /// then the data bytes; End writes the code and a zero word; Status writes the code alone.
        /// Any other command yields an empty array. For example, a Buff packet with 8192 data bytes
        /// comes to 8196 bytes.
        /// </summary>
        private byte[] MakeUpgradeCommandParam(UpgradeCommands command, ushort packetNo, byte[] data, int offset, int nBytes)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, Encoding.ASCII))
                {

                    if (command == UpgradeCommands.UpgradeMetaStart
                        || command == UpgradeCommands.UpgradeMetaBuff)
                    {
                        bw.Write((ushort)command);
                        bw.Write(packetNo);
                        bw.Write(data, offset, nBytes);
                    }

                    if (command == UpgradeCommands.UpgradeMetaEnd)
                    {
                        bw.Write((ushort)command);
                        bw.Write((ushort)0);
                    }

                    if (command == UpgradeCommands.UpgradeMetaStatus)
                    {
                        bw.Write((ushort)command);
                    }

                    return ms.ToArray();
                }
            }
        }

        public Task<bool> UploadFileAsync(string fileName)
        {
            return this.UploadFileAsync(fileName, CancellationToken.None, null);
        }

        public Task<bool> UploadFileAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress)
        {
            this.log.DebugFormat("Starting file upload : {0}", fileName);
            return Task.Run(
                () =>
                    {
                        try
                        {
                            return this.UploadFileRun(fileName, cancellationToken, progress);
                        }
                        catch (Exception ex)
                        {
                            this.log.ErrorFormat("Exception during file upload : {0}", ex, ex.Message);
                            throw;
                        }
                    },
                cancellationToken);
        }

        /// <summary>
        /// Sends the file name first, then the contents, then an end marker, all as LoadDisk
        /// commands. Returns true unless an exception is thrown.
        /// </summary>
        private bool UploadFileRun(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress)
        {
            using (var session = this.Link.Connect())
            {
                using (var fs = new FileStream(fileName, FileMode.Open, FileAccess.Read, FileShare.Read))
                {
                    var buffer = new byte[FileChunkSize];
                    var nTotal = 0;
                    var sFileName = Path.GetFileName(fileName);
                    // The name is sent as ASCII and cut to at most 4096 bytes, so it fits in one
                    // chunk.
                    var nRead = Math.Min(sFileName.Length, FileChunkSize);

                    while (true)
                    {
                        cancellationToken.ThrowIfCancellationRequested();

                        // This branch sends the name. Once nTotal is non-zero, later passes read
                        // file contents instead; the name's byte count is also counted in nTotal
                        // and in the progress figure.
                        if (nTotal == 0)
                        {
                            Array.Copy(Encoding.ASCII.GetBytes(sFileName), buffer, nRead);
                            this.CmdFileStart(buffer, nRead);
                        }
                        else
                        {
                            nRead = fs.Read(buffer, 0, buffer.Length);
                            // A read of zero bytes ends the loop before any further block is sent.
                            if (nRead <= 0)
                            {
                                break;
                            }

                            this.CmdFileBlock(buffer, nRead);
                        }

                        nTotal += nRead;
                        if (progress != null)
                        {
                            progress.Report(
                                new UpgradeProgress(
                                    UpgradeStateType.Uploading,
                                    (int)((double)100 * nTotal / fs.Length)));
                        }
                    }
                }

                this.CmdFileEnd();
            }

            return true;
        }

        private void CmdFileEnd()
        {
            var buffer = new byte[0];
            // The end marker carries no data, so its payload is the single command byte.
            this.SendCommand(Commands.CommandLoadDisk, this.MakeUploadCommandParam(UploadCommands.UploadMetaEnd, buffer, 0, 0));
        }

        private void CmdFileBlock(byte[] buffer, int nRead)
        {
            this.SendCommand(Commands.CommandLoadDisk, this.MakeUploadCommandParam(UploadCommands.UploadMetaBuff, buffer, 0, nRead));
        }

        private void CmdFileStart(byte[] buffer, int nRead)
        {
            this.SendCommand(Commands.CommandLoadDisk, this.MakeUploadCommandParam(UploadCommands.UploadMetaStart, buffer, 0, nRead));
        }

        /// <summary>
        /// An upload payload is one command byte followed by the data bytes, and the end marker is
        /// built the same way. Any other command gives an empty array.
        /// </summary>
        private byte[] MakeUploadCommandParam(UploadCommands command, byte[] data, int offset, int nBytes)
        {
            using (var ms = new MemoryStream())
            {
                using (var bw = new BinaryWriter(ms, Encoding.ASCII))
                {
                    if (command == UploadCommands.UploadMetaStart
                        || command == UploadCommands.UploadMetaBuff)
                    {
                        bw.Write((byte)command);
                        bw.Write(data, offset, nBytes);
                    }
                    else if (command == UploadCommands.UploadMetaEnd)
                    {
                        bw.Write((byte)command);
                        bw.Write(data, offset, nBytes);
                    }

                    return ms.ToArray();
                }
            }
        }

        public void MountDisk()
        {
            // Always throws; mounting is not offered by this driver.
            throw new NotSupportedException();
        }

        /// <summary>
        /// Every driver request goes through here. The optional timeout overrides Timeout, and a
        /// null data sends an empty payload. A null response means nothing arrived in time and
        /// becomes TimeoutException. Success passes the payload to parser, Error turns the ASCII
        /// payload into SECDriverException, and any other code raises NotSupportedException.
        /// </summary>
        private T SendCommand<T>(ushort command, Func<byte[], T> parser, byte[] data = null, TimeSpan? timeout = null)
        {
            using (var session = this.Link.Connect())
            {
                this.log.DebugFormat(
                    "SEC command : 0x{0} ({1}):0x{2}",
                    command.ToString("x2"),
                    data == null ? 0 : data.Length,
                    data.ToHexString(20));
                this.protocol.ExecuteCommand(session, command, data ?? new byte[0]);

                byte[] retval;
                var response = this.protocol.ReadResponseBlock(session, out retval, (timeout.HasValue) ? timeout.Value : this.Timeout);
                if (response == null) { throw new TimeoutException(); }

                switch (response)
                {
                    case Response.Success: return parser(retval);
                    case Response.Error:
                        this.log.ErrorFormat("SEC error : {0}", Encoding.ASCII.GetString(retval));
                        throw new SECDriverException(Encoding.ASCII.GetString(retval));
                }

                throw new NotSupportedException("Unknown response");
            }
        }

        /// <summary>
        /// Same exchange as the generic overload, but a Success payload is discarded and nothing is
        /// logged before sending.
        /// </summary>
        private void SendCommand(ushort command, byte[] data = null, TimeSpan? timeout = null)
        {
            using (var session = this.Link.Connect())
            {
                this.protocol.ExecuteCommand(session, command, data ?? new byte[0]);

                byte[] retval;
                var response = this.protocol.ReadResponseBlock(session, out retval, (timeout.HasValue) ? timeout.Value : this.Timeout);
                if (response == null) { throw new TimeoutException(); }

                switch (response)
                {
                    case Response.Success:
                        return;
                    case Response.Error:
                        this.log.ErrorFormat("SEC error : {0}", Encoding.ASCII.GetString(retval));
                        throw new SECDriverException(Encoding.ASCII.GetString(retval));
                }

                throw new NotSupportedException("Unknown response");
            }
        }

        #region IDispose Implementation

        /// <summary>
        /// The driver owns the link: disposing the driver disposes Link when one is set.
        /// </summary>
        public void Dispose()
        {
            if (this.Link != null)
                this.Link.Dispose();
        }
        #endregion IDispose Implementation
    }
}
