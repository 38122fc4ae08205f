/*
 * Drives an AD2CP instrument over an ILink through a BBPCommandDriver (Cmd) and a BBPProtocol. It
 * reads and writes deployment, DVL and limit configurations, downloads files in chunks, and moves
 * the instrument between measurement, command and data-retrieval modes. Each public operation
 * except StartDeployment and DownloadAsync opens a session with Link.Connect() inside a using
 * block. When the link connects, the OnConnected handler answers the instrument's username and
 * password prompts before any command is sent. GetHardwareInfo sets the static
 * Helper.FirmwareVersion, which GetDeployConfig and GetConfigLimits later read to decide whether
 * bottom-track settings are fetched, so hardware info is expected to be read first.
 */
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;
using Common.Logging;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.Driver.Link;
using System.Linq;
using Calsatra.Driver.AD2CP.Instrument;
using System.Collections.Generic;

namespace Calsatra.Driver.AD2CP.BBP
{

    /// <summary>
    /// Implements IBBPDriver and takes over the link it is given: Dispose unhooks the connect
    /// handler and disposes the link.
    /// </summary>
    public class BBPDriver : IBBPDriver, IDisposable
    {

        /// <summary>
        /// Shared by all instances and used only for debug-level traces of login, download and mode
        /// switching.
        /// </summary>
        private static readonly ILog log = LogManager.GetLogger(typeof(BBPDriver));
        
        /// <summary>
        /// Set by the StartMeasure methods and cleared by StopMeasurement, or by
        /// SwitchToCommandMode and SwitchToDataRetrievalMode on their confirmed path. It records
        /// what this driver sent and is never queried from the instrument.
        /// </summary>
        bool isMeasuring;

        /// <summary>
        /// Protocol for this class's own writes and breaks (StartMeasure methods, mode switches,
        /// InquireState), created with NMEA checksum syntax. The constructors that take a
        /// BBPProtocol give that protocol to Cmd but keep this field, so the two can differ until
        /// SetProtocol replaces this one.
        /// </summary>
        BBPProtocol protocol = new BBPProtocol(SyntaxType.NmeaChecksum);
        readonly ILink link;
        /// <summary>
        /// Builds the command driver on the same link and protocol, and subscribes to the link's
        /// connect event so the login prompts are answered on connection. The timeout becomes the
        /// protocol's read timeout; the default 10 gives a 10-second TimeSpan.
        /// </summary>
        public BBPDriver(ILink link, int timeoutInSeconds = 10)
        {
            protocol.ReadTimeout = TimeSpan.FromSeconds(timeoutInSeconds);
            Cmd = new BBPCommandDriver(link, protocol);
            this.link = link;
            link.OnConnected += link_OnConnected;
            Username = "calsatra";
            Password = "";
        }

        /// <summary>
        /// Same as the first constructor but with caller-supplied credentials, which
        /// link_OnConnected sends when the instrument prompts for them.
        /// </summary>
        public BBPDriver(ILink link, string username, string password, int timeoutInSeconds = 10)
        {
            protocol.ReadTimeout = TimeSpan.FromSeconds(timeoutInSeconds);
            Cmd = new BBPCommandDriver(link, protocol);
            this.link = link;
            link.OnConnected += link_OnConnected;
            Username = username;
            Password = password;
        }
        
        /// <summary>
        /// Cmd uses the given protocol; the timeout is written to both that protocol and the
        /// internal protocol field, so both wait the same time for replies.
        /// </summary>
        public BBPDriver(ILink link, BBPProtocol bbpProtocol, int timeoutInSeconds = 10)
        {
            protocol.ReadTimeout = bbpProtocol.ReadTimeout = TimeSpan.FromSeconds(timeoutInSeconds);
            Cmd = new BBPCommandDriver(link, bbpProtocol);
            this.link = link;
            link.OnConnected += link_OnConnected;
            Username = "calsatra";
            Password = "";
        }

        /// <summary>
        /// Chains to the protocol constructor, then overwrites the credentials it set with the
        /// given ones.
        /// </summary>
        public BBPDriver(ILink link, BBPProtocol bbpProtocol, string username, string password, int timeoutInSeconds = 10) :
            this(link, bbpProtocol, timeoutInSeconds)
        {
            Username = username;
            Password = password;
        }

        /// <summary>
        /// Sent as is, followed by CommandBuilder.NEW_LINE, in reply to the instrument's login
        /// prompts.
        /// </summary>
        public string Username { get; set; }
        public string Password { get; set; }

        /// <summary>
        /// Reads and writes only the internal protocol field, not the protocol a constructor handed
        /// to Cmd.
        /// </summary>
        public SyntaxType SyntaxType
        {
            get { return protocol.SyntaxType; }
            set { protocol.SyntaxType = value; }
        }

        /// <summary>
        /// Logs in by polling the new session's protocol in three nested stages, each allowing up
        /// to 50 polls 100 ms apart (about 5 s): wait for the username prompt and send Username,
        /// wait for the password prompt and send Password, then wait for the command interface
        /// banner. If an inner stage runs out of polls, control returns to the enclosing loop,
        /// which keeps polling with its remaining iterations. Only when every loop is exhausted
        /// does it fall through to the final throw.
        /// </summary>
        void link_OnConnected(object sender, LinkStateChangeEventArgs e)
        {
            //Only perform authentication on first connect
            if(Link.GetSessionCount > 1)
                return;
			
			//Series 4 Barkhauzen is not password protected
            //There is a problem with getting username prompt -> no messages returned from SerialPort.Read() by some reason, exception thrown
            if (this.Link is SerialPortLink)
                return;

            // Text accumulates across reads because a prompt may arrive split over several
            // buffers.
            var inString = "";
            for (int i = 0; i < 50; i++)
            {
                Thread.Sleep(100);
                // A null return means nothing was available on this poll; the loop waits another
                // 100 ms.
                var inBuffer = e.LinkProtocol.ReadAvailable();
                if (inBuffer == null)
                    continue;
               
                inString += System.Text.Encoding.ASCII.GetString(inBuffer);

                // Checked case-insensitively against all accumulated text, so the message is
                // caught even when it arrives in pieces.
                if (inString.ToLower().Contains("already in use"))
                    throw new IOException("Instrument communication channel already in use.");
                
                if (!inString.Contains("Username:"))
                    continue;
				
                // The username is sent as one line, ended by CommandBuilder.NEW_LINE.
                var bytesToSend = System.Text.Encoding.ASCII.GetBytes(Username + CommandBuilder.NEW_LINE);

                e.LinkProtocol.Write(bytesToSend);

                // Cleared so the next stage only matches text that arrives after the username was
                // written.
                inString = "";

                for (int j = 0; j < 50; j++)
                {
                    Thread.Sleep(100);

                    var inBuffer2 = e.LinkProtocol.ReadAvailable();
                    if (inBuffer2 == null)
                        continue;

                    inString += System.Text.Encoding.ASCII.GetString(inBuffer2);

                    // Matched without a trailing colon, unlike the username prompt.
                    if (!inString.Contains("Password"))
                        continue;

                    bytesToSend = System.Text.Encoding.ASCII.GetBytes(Password + CommandBuilder.NEW_LINE);

                    e.LinkProtocol.Write(bytesToSend);

                    // Cleared again so only the reply to the password is checked for failure or
                    // the banner.
                    inString = "";
                    for (int x = 0; x < 50; x++)
                    {
                        Thread.Sleep(100);

                        var inBuffer3 = e.LinkProtocol.ReadAvailable();
                        if (inBuffer3 == null)
                            continue;

                        inString += System.Text.Encoding.ASCII.GetString(inBuffer3);

                        // Checked before the banner, so a rejected login throws
                        // InvalidCredentialException at once instead of waiting out the polls.
                        if (inString.Contains("Login failed"))
                            throw new System.Security.Authentication.InvalidCredentialException("Invalid username or password.");

                        if (inString.ToLower().Contains("already in use"))
                            throw new IOException("Instrument communication channel already in use.");

                        // The banner must be followed by a carriage return, so a partly received
                        // line does not end the login early.
                        if (!inString.Contains("Command Interface\r"))
                            continue;

                        // The times are worked out from loop counters, not measured: each poll
                        // sleeps 100 ms, so a prompt found on iteration 3 is logged as 100 + 3*100
                        // = 400 ms.
                        log.DebugFormat("User authentication succeeded... (Username: {0}ms, Password: {1}ms, Interface Prompt: {2}ms)", (100 + (i * 100)), (100 + (j * 100)), (100+ (x * 100)));
                        Thread.Sleep(100);//Needed because of the communication is not ready immediately
                        return;
                    }
                }
            }

            // Reached only when a stage runs out of polls; the dump holds whatever text
            // accumulated since the last write.
            log.Debug("User authentication failed due to communication error.");
            log.DebugFormat("User authentication: Received message dump: [{0}]", inString);
            throw new Exception(string.Format("User authentication failed due to communication error!\r\rInstrument message: {0}", inString));
        }

        /// <summary>
        /// Downloads a remote file on a thread-pool task in 1024-byte CRC-verified chunks, written
        /// to localFile in order. The total size comes from the extended file list, matched by name
        /// with Equals, so the remote name must match a listed entry exactly.
        /// </summary>
        public Task<bool> DownloadAsync(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress)
        {
            log.DebugFormat("Starting download async request : {0} >> {1}", remoteFile, localFile);

            return Task.Run(() =>
            {
                // The registration only logs the abort. Cancellation takes effect at the
                // ThrowIfCancellationRequested check before each chunk, so a chunk already
                // requested is finished first.
                cancellationToken.Register(() =>
                {
                    log.DebugFormat("BBP download Abort()");
                });

                // FileMode.Create truncates any existing local file; FileShare.Read lets other
                // readers open it while it is being written.
                using (var fileStream = new FileStream(localFile, FileMode.Create, FileAccess.Write, FileShare.Read))
                {
                    // Position in the remote file of the next chunk, advanced by the bytes
                    // actually received, so a short chunk is followed by a request at the right
                    // place.
                    int offset = 0;
                    long totalSize = 0;

                    try
                    {
                        totalSize = Cmd.ListFilesExt().Find(x => x.Name.Equals(remoteFile)).Size;

                        // Example: if each request returns 1024 bytes except the last, a 2500-byte
                        // file is read at offsets 0, 1024 and 2048; the last returns 452 bytes and
                        // the loop ends at offset 2500.
                        while (offset < totalSize)
                        {
                            // Reported before each chunk, so the last report carries the offset of
                            // the final chunk, not the full size.
                            if (progress != null)
                                progress.Report(new FileProgress(offset, totalSize));

                            cancellationToken.ThrowIfCancellationRequested();

                            byte[] buffer = Cmd.DownloadData(remoteFile, offset, 1024, VerificationType.CRC);

                            // A null chunk ends the loop early and the method still returns true,
                            // with the local file holding only the bytes received up to then.
                            if (buffer == null)
                                break;
                            
                            fileStream.Write(buffer, 0, buffer.Length);
                            offset += buffer.Length;
                        }

                        log.Debug("Download complete.");
                        return true;
                    }
                    catch (Exception e)
                    {
                        log.DebugFormat("BBP Exception : {0} {1}", e, e.Message);
                        // If cancellation was requested, this throws OperationCanceledException in
                        // place of the caught error; otherwise the original exception is rethrown
                        // with its stack.
                        cancellationToken.ThrowIfCancellationRequested();
                        throw;
                    }
                }
            }, cancellationToken);
        }

        /// <summary>
        /// Gathers hardware, sensor, id, instrument setup and beam configurations in one session,
        /// and sets the static Helper.FirmwareVersion that later configuration reads depend on.
        /// </summary>
        public BBPInfo GetHardwareInfo()
        {
            BBPInfo config = new BBPInfo();

            using (Link.Connect())
            {
                // Both parsing flags are reset so a fallback left by an earlier call does not
                // affect this read.
                Helper.SkipFwMinor = false;
                Helper.SkipAnalog2 = false;

                try
                {
                    // The fallback depends on the exception type: a BBPException retries with the
                    // analog2 parameter skipped, and any other exception retries with the firmware
                    // minor field skipped. Each flag is reset only if its retry succeeds; an
                    // exception from the retry propagates.
                    config.Hardware = Cmd.GetHW(); 
                }
                catch (BBPException)
                {
                    // some firmwares doesn't support the ANALOG2 parameter
                    Helper.SkipAnalog2 = true;
                    config.Hardware = Cmd.GetHW();
                    Helper.SkipAnalog2 = false;
                }
                catch (Exception)
                {
                    // some firmwares return false values,for example Quad(FW Ver: 2012031320) does not have minor field so value is 340
                    Helper.SkipFwMinor = true;
                    config.Hardware = Cmd.GetHW();
                    Helper.SkipFwMinor = false;
                }

                // Stored statically so GetDeployConfig and GetConfigLimits can check bottom-track
                // support; they see the version of the most recently read instrument.
                Helper.FirmwareVersion = new Version(config.Hardware.FWVersion, config.Hardware.FWVersionMinor);

                config.Sensors = Cmd.BoardSensGet();
                config.Id = Cmd.Id();
                config.Instrument = Cmd.GetInstrumentSetup();

                config.BeamConfigurations = Cmd.ListBeamConfigurations().ToArray();
            }

            return config;
        }

        /// <summary>
        /// Reads both configuration slots (index 0 and 1) of each setting group in one session.
        /// Arrays for licensed features are created only when the license allows it (for bottom
        /// track, also the firmware version), and the per-slot reads use the same checks. An
        /// unlicensed group is either left null or keeps null entries, for example BurstHrConfig
        /// without the high-resolution license.
        /// </summary>
        public DeploymentConfig GetDeployConfig(List<LicenseItem> licenseItems)
        {
            var ret = new DeploymentConfig();

            using (Link.Connect())
            {
                // Read first because the season setting is fetched only for some frequencies.
                var frequency = Cmd.BoardSensGet().Frequency;
                // Number of configuration slots per setting group; indexes 0 and 1 are passed to
                // each Get call.
                var numConfigs = 2;

                ret.PlanConfig = new PlanConfig[numConfigs];
                ret.ProfileConfig = new ProfileConfig[numConfigs];
                ret.BurstConfig = new BurstConfig[numConfigs];
                ret.BurstHrConfig = new BurstHrConfig[numConfigs];
                ret.EchoSounderConfig = new EchoSounderConfig[numConfigs];
                ret.TmAvgConfig = new TmAvgConfig[numConfigs];
                ret.SpectrumConfig = new SpectrumConfig[numConfigs];

                if (LicenseChecker.Include(licenseItems, License.BottomTrack))
                {
                    // The firmware check uses Helper.FirmwareVersion, which GetHardwareInfo sets.
                    if (Helper.IsBottomtrackFirmwareVersion(Helper.FirmwareVersion))
                    {
                        ret.BTConfig = new BTConfig[numConfigs];
                        ret.TmBottomTrackConfig = new TmBottomTrackConfig[numConfigs];
                    }
                }

                if (LicenseChecker.Include(licenseItems, License.WaveProcessing))
                {
                    ret.WaveProcessingConfig = new WaveProcessingConfig[numConfigs];
                    ret.TmWaveConfig = new TmWaveConfig[numConfigs];
                }

                // Each pass reads every group for one slot, so all slot-0 reads come before the
                // slot-1 reads.
                for (int i = 0; i < numConfigs; i++)
                {
                    ret.PlanConfig[i] = Cmd.GetPlan(i);
                    ret.ProfileConfig[i] = Cmd.GetCp(i);
                    ret.BurstConfig[i] = Cmd.GetBurst(i);

                    if (LicenseChecker.Include(licenseItems, License.HighResolution))
                    {
                        ret.BurstHrConfig[i] = Cmd.GetBurstHr(i);
                    }

                    if (LicenseChecker.Include(licenseItems, License.EchoSounder))
                    {
                        ret.EchoSounderConfig[i] = Cmd.GetEchoSounder(i);
                    }

                    ret.TmAvgConfig[i] = Cmd.GetTmAvg(i);

                    if (LicenseChecker.Include(licenseItems, License.BottomTrack))
                    {
                        // Same two checks as where the arrays were created, so slots are written
                        // only into arrays that were allocated.
                        if (Helper.IsBottomtrackFirmwareVersion(Helper.FirmwareVersion))
                        {
                            ret.BTConfig[i] = Cmd.GetBT(i);
                            ret.TmBottomTrackConfig[i] = Cmd.GetTmBottomTrack(i);
                        }
                    }

                    if (LicenseChecker.Include(licenseItems, License.WaveProcessing))
                    {
                        ret.WaveProcessingConfig[i] = Cmd.GetWaveProcessing(i);
                        ret.TmWaveConfig[i] = Cmd.GetTmWave(i);
                    }

                    ret.SpectrumConfig[i] = Cmd.GetSpectrum(i);
                }

                // Alternate, LADCP, online-format, season and IMM settings are single values, not
                // per slot.
                ret.AlternateConfig = Cmd.GetAlternateConfig();

                if (LicenseChecker.Include(licenseItems, License.BottomTrack))
                {
                    if (Helper.IsBottomtrackFirmwareVersion(Helper.FirmwareVersion))
                        ret.LadcpConfig = Cmd.GetLadcpConfig();
                }

                if (LicenseChecker.Include(licenseItems, License.SpecialC))
                {
                    if (Helper.IsBottomtrackFirmwareVersion(Helper.FirmwareVersion))
                        ret.AdditionalOnlineDataFormats = Cmd.GetAdditionalOnlineDataFormats();
                }

                // Example: a board reporting frequency 55 or 75 gets SeasonConfig; any other
                // frequency leaves it null, and SetDeployConfig then skips it.
                if (frequency == 55 || frequency == 75)
                {
                    ret.SeasonConfig = Cmd.GetSeason();
                }

                ret.ImmConfig = Cmd.GetImm();
            }

            return ret;
        }

        /// <summary>
        /// Writes every non-null group slot by slot in one session, so a config read by
        /// GetDeployConfig can be written back with its unlicensed groups skipped. The order is
        /// fixed: plans, profiles, bursts and the groups that depend on them, bottom track,
        /// averaging, waves, spectrum, then the single settings.
        /// </summary>
        public void SetDeployConfig(DeploymentConfig config)
        {
            using (Link.Connect())
            {
                #region PLAN,AVG,BURST,GATED,SPECTRUM,BT

                if (config.PlanConfig != null)
                    for (int i = 0; i < config.PlanConfig.Length; i++)
                    {
                        Cmd.SetPlan(config.PlanConfig[i], i);
                    }

                if (config.ProfileConfig != null)
                    for (int i = 0; i < config.ProfileConfig.Length; i++)
                    {
                        Cmd.SetCp(config.ProfileConfig[i], i);
                    }

                if (config.BurstConfig != null)
                    for (int i = 0; i < config.BurstConfig.Length; i++)
                    {
                        Cmd.SetBurst(config.BurstConfig[i], i);
                    }

                // High-resolution burst slots are written only when the matching burst slot sets
                // either high-resolution flag, so BurstConfig needs at least as many entries as
                // BurstHrConfig.
                if (config.BurstHrConfig != null)
                    for (int i = 0; i < config.BurstHrConfig.Length; i++)
                    {
                        if (config.BurstConfig != null)
                        {
                            if (config.BurstConfig[i].HighResolution || config.BurstConfig[i].HighResolution5)
                            {
                                Cmd.SetBurstHr(config.BurstHrConfig[i], i);
                            }
                        }
                    }

                if (config.EchoSounderConfig != null)
                    for (int i = 0; i < config.EchoSounderConfig.Length; i++)
                    {
                        // Echo sounder slots depend on the matching burst slot's EchoSounder flag
                        // in the same way.
                        if (config.BurstConfig != null && config.BurstConfig[i].EchoSounder)
                        {
                            Cmd.SetEchoSounder(config.EchoSounderConfig[i], i);
                        }
                    }

                if (config.BTConfig != null)
                    for (int i = 0; i < config.BTConfig.Length; i++)
                    {
                        Cmd.SetBT(config.BTConfig[i], i);
                    }

                if (config.TmAvgConfig != null)
                    for (int i = 0; i < config.TmAvgConfig.Length; i++)
                    {
                        Cmd.SetTmAvg(config.TmAvgConfig[i], i);
                    }
                
                if (config.TmBottomTrackConfig != null)
                    for (int i = 0; i < config.TmBottomTrackConfig.Length; i++)
                    {
                        Cmd.SetTmBottomTrack(config.TmBottomTrackConfig[i], i);
                    }

                if (config.WaveProcessingConfig != null)
                    for (int i = 0; i < config.WaveProcessingConfig.Length; i++)
                    {
                        Cmd.SetWaveProcessing(config.WaveProcessingConfig[i], i);
                    }

                if (config.TmWaveConfig != null)
                    for (int i = 0; i < config.TmWaveConfig.Length; i++)
                    {
                        Cmd.SetTmWave(config.TmWaveConfig[i], i);
                    }
                
                if (config.SpectrumConfig != null)
                    for (int i = 0; i < config.SpectrumConfig.Length; i++)
                    {
                        Cmd.SetSpectrum(config.SpectrumConfig[i], i);
                    }

                #endregion

                #region SEASON

                if (config.SeasonConfig != null)
                {
                    Cmd.SetSeason(config.SeasonConfig);
                }

                #endregion

                #region ALTERNATE

                // Alternate and LADCP settings are sent only when enabled; a disabled one is
                // skipped, not written as disabled.
                if (config.AlternateConfig != null && config.AlternateConfig.Enable)
                {
                    Cmd.SetAlternate(config.AlternateConfig);
                }

                #endregion

                #region LADCP

                if (config.LadcpConfig != null && config.LadcpConfig.Enable)
                {
                    Cmd.SetLadcp(config.LadcpConfig);
                }

                #endregion

                #region ADDITIONAL ONLINE DATA FORMAT

                if (config.AdditionalOnlineDataFormats != null)
                {
                    Cmd.SetAdditionalOnlineDataFormats(config.AdditionalOnlineDataFormats);
                }

                #endregion

                #region IMM

                if (config.ImmConfig != null )
                {
                    Cmd.SetImm(config.ImmConfig);
                }
                #endregion
            }
        }

        /// <summary>
        /// Sends raw command strings one by one, in array order, within one session; a null array
        /// sends nothing.
        /// </summary>
        public void SetDeployConfig(string[] config)
        {
            using (Link.Connect())
            {
                if (config != null)
                    foreach (var cmd in config)
                    {
                        Cmd.Execute(new Parser.Command.Command(cmd, false));
                    }
            }
        }

        /// <summary>
        /// Reads the DVL, DVL profile, bottom-track slot 0 and bottom-track hardware settings; the
        /// objects created first are replaced by the read results.
        /// </summary>
        public BBPDvlConfig GetDvlConfig()
        {
            var ret = new BBPDvlConfig();

            using (Link.Connect())
            {
                ret.DvlConfig = new DvlConfig();
                ret.DvlProfileConfig = new DvlProfileConfig();
                ret.BTConfig = new BTConfig();
                ret.BTHWConfig = new BTHWConfig();

                ret.DvlConfig = Cmd.GetDvl(); 
                ret.DvlProfileConfig = Cmd.GetDvlProfile(); 
                ret.BTConfig = Cmd.GetBT(0); 
                ret.BTHWConfig = Cmd.GetBTHW(); 
            }

            return ret;
        }

        /// <summary>
        /// Writes only the parts that are not null; bottom track always uses slot 0, as in
        /// GetDvlConfig.
        /// </summary>
        public void SetDvlConfig(BBPDvlConfig config)
        {
            using (Link.Connect())
            {
                if (config.DvlConfig != null)
                    Cmd.SetDvl(config.DvlConfig); 
                
                if (config.DvlProfileConfig != null)
                    Cmd.SetDvlProfile(config.DvlProfileConfig); 
                
                if (config.BTConfig != null)
                    Cmd.SetBT(config.BTConfig, 0); 
                
                if (config.BTHWConfig != null)
                    Cmd.SetBTHW(config.BTHWConfig); 
            }
        }

        /// <summary>
        /// Command driver built in the constructor on the same link; all configuration reads and
        /// writes go through it.
        /// </summary>
        public IBBPCommandDriver Cmd { get; private set; }

        public string GetErrorMessage()
        {
            return Cmd.GetErrorStr();
        }

        /// <summary>
        /// Unlike the other commands here, this opens no session before calling Start.
        /// </summary>
        public void StartDeployment()
        {
            Cmd.Start();
        }

        /// <summary>
        /// Sends the continuous sensor command through the driver's own protocol and marks the
        /// driver as measuring until a mode switch clears it.
        /// </summary>
        public void StartMeasureSensor()
        {
            using (var session = Link.Connect())
            {
                var cmd = CommandBuilder.Cmd("SENSORCONT");
                protocol.Write(session, cmd);
                isMeasuring = true;
            }
        }
        
        public void StartMeasureCompass(int internalAveraging = 1, string fileName = "" , bool imu = false)
        {
            using (var session = Link.Connect())
            {
                // Pending input is flushed first so stale bytes are not taken as a reply to this
                // command.
                session.FlushInbuffer();

                var cmdName = imu ? "IMUCONT" : "COMPASSCONT";
                // Example: averaging 4, an empty file name and imu false give
                // COMPASSCONT,NAVG=4,TS=1; a file name f appends ,FN="f".
                var command = string.Format("{0},NAVG={1},TS=1{2}", cmdName, internalAveraging, fileName == string.Empty ? "" : ",FN=\"" + fileName + "\"");

                var cmd = CommandBuilder.Cmd(command);

                protocol.Write(session, cmd);
                isMeasuring = true;
            }
        }

        public void StartMeasureAdCont()
        {
            using (var session = Link.Connect())
            {
                // Continuous measurement here is started through a power-hardware setting rather
                // than its own command.
                var cmd = CommandBuilder.Cmd("SETPWRHW,STARTADCONT=1");
                protocol.Write(session, cmd);
                isMeasuring = true;
            }
        }

        /// <summary>
        /// Throws instead of returning false when the switch fails, leaving IsMeasuring unchanged
        /// in that case.
        /// </summary>
        public void StopMeasurement()
        {
            if (!SwitchToCommandMode())
                throw new BBPException("Unable to switch to CommandMode.");

            isMeasuring = false;
        }

        /// <summary>
        /// Sends a break and reads the result. Ok returns true at once. Confirm is answered with
        /// MC, which must also give Ok. Any other result, or any exception, returns false. Serial
        /// links use the serial-port break; others use the textual break. Only the confirmed path
        /// clears isMeasuring here; StopMeasurement clears it after any successful switch.
        /// </summary>
        public bool SwitchToCommandMode()
        {
            using (var session = Link.Connect())
            {
                Thread.Sleep(100);
                try
                {
              
                CommandResult result;

                if (Link is SerialPortLink)
                {
                    result = protocol.TrySerialPortBreak(session, CommandBuilder.SerialPortBreak());
                }
                else
                {
                   // Called with arguments 2 and 100, where the other TryBreak calls in this class
                   // use 1 and 100.
                   result = protocol.TryBreak(session, CommandBuilder.Break(),2,100); 
                }

                if (result == CommandResult.Ok)
                {
                    return true;
                }
                  
                if (result != CommandResult.Confirm)
                    {
                        return false;
                    }

                result = protocol.TryBreak(session, CommandBuilder.Cmd("MC"),1,100);
                if (result != CommandResult.Ok)
                {
                    return false;
                }

                isMeasuring = false;
                return true;
                }
                catch (Exception e)
                {
                    log.DebugFormat("SwitchToCommandMode Exception : {0}", e, e.Message);
                    return false;
                }
            }
        }


        /// <summary>
        /// Sends a break and reports whether the reply is the bootloader result; any other result,
        /// Ok included, gives false.
        /// </summary>
        public bool IsInBootloaderMode()
        {
            using (var session = Link.Connect())
            {
                Thread.Sleep(100);
                
                CommandResult result;

                if (Link is SerialPortLink)
                {
                    result = protocol.TrySerialPortBreak(session, CommandBuilder.SerialPortBreak());
                }
                else
                {
                    result = protocol.TryBreak(session, CommandBuilder.Break(), 1, 100);
                }

                return result == CommandResult.BootLoader;
            }
        }

        public bool IsMeasuring
        {
            get { return isMeasuring; }
        }

        public ILink Link
        {
            get { return link; }
        }

        /// <summary>
        /// Breaks out of any running mode first and ignores that result, then sends the INQ query,
        /// whose callback casts the integer reply to BBPState. If no reply sets it, Unknown is
        /// returned.
        /// </summary>
        public BBPState InquireState()
        {
            BBPState state = BBPState.Unknown;
            using (var session = Link.Connect())
            {
                var breakCmd = Link is SerialPortLink ? CommandBuilder.SerialPortBreak() : CommandBuilder.Break();
                protocol.TryBreak(session, breakCmd, 1, 100);
              
                var cmd = CommandBuilder.Imperative("INQ")
                    .Result<int>(x => state = (BBPState)x);

                protocol.Write(session, cmd);
            }
            return state;
        }

        /// <summary>
        /// Unsubscribes before disposing the link so the handler is not left attached to it.
        /// </summary>
        public void Dispose()
        {
            link.OnConnected -= link_OnConnected;
            Link.Dispose();
        }

        /// <summary>
        /// Replaces only the protocol used by this class's own writes and breaks; Cmd keeps the
        /// protocol it was built with.
        /// </summary>
        public void SetProtocol(BBPProtocol prot)
        {
            protocol = prot;
        }

        /// <summary>
        /// Same break-then-confirm sequence as SwitchToCommandMode, but answers Confirm with RM and
        /// always uses the textual break, serial link or not.
        /// </summary>
        public bool SwitchToDataRetrievalMode()
        {
            using (var session = Link.Connect())
            {
                var result = protocol.TryBreak(session, CommandBuilder.Break(),1,100);
                if (result == CommandResult.Ok)
                    return true;

                if (result != CommandResult.Confirm)
                {
                    return false;
                }

                result = protocol.TryBreak(session, CommandBuilder.Cmd("RM"),1,100);
                if (result != CommandResult.Ok)
                {
                    return false;
                }

                isMeasuring = false;
                return true;
            }
        }

        /// <summary>
        /// Reads the limits for both slots of each group in one session. Arrays are allocated first
        /// under the same license and firmware checks used for the reads, so unlicensed groups stay
        /// null. High-resolution burst limits are read only when the misc limits report a
        /// BurstHrProfilingRange, which is why misc limits are read first.
        /// </summary>
        public BBPConfigLimits GetConfigLimits(List<LicenseItem> licenseItems)
        {
            var ret = new BBPConfigLimits();

            #region INIT

            var numConfigs = 2;

            ret.PlanLimits = new PlanConfigLimits[numConfigs];
            ret.ProfileLimits = new ProfileConfigLimits[numConfigs];
            ret.BurstConfigLimits = new BurstConfigLimits[numConfigs];
            ret.BurstHrConfigLimits = new BurstHrConfigLimits[numConfigs];
            ret.EchoSounderConfigLimits = new EchoSounderConfigLimits[numConfigs];
            ret.TmAvgLimits = new TmAvgConfigLimits[numConfigs];

            if (LicenseChecker.Include(licenseItems, License.BottomTrack))
            {
                if (Helper.IsBottomtrackFirmwareVersion(Helper.FirmwareVersion))
                {
                    ret.BTConfigLimits = new BTConfigLimits[numConfigs];
                    ret.TmBottomTrackLimits = new TmBottomTrackConfigLimits[numConfigs];
                }
            }

            if (LicenseChecker.Include(licenseItems, License.WaveProcessing))
            {
                ret.WaveProcessingConfigLimits = new WaveProcessingConfigLimits[numConfigs];
                ret.TmWaveConfigLimits = new TmWaveConfigLimits[numConfigs];
            }
            
            // Placeholders that the reads below replace.
            ret.AlternateLimits = new AlternateConfigLimits();

            ret.MiscLimits = new MiscConfigLimits();

            #endregion

            using (Link.Connect())
            {
                ret.MiscLimits = Cmd.GetMiscLim(); 

                ret.PlanLimits[0] = Cmd.GetPlanLim(0); 
                ret.PlanLimits[1] = Cmd.GetPlanLim(1);

                ret.ProfileLimits[0] = Cmd.GetCpLim(0); 
                ret.ProfileLimits[1] = Cmd.GetCpLim(1);

                ret.BurstConfigLimits[0] = Cmd.GetBurstLim(0);
                ret.BurstConfigLimits[1] = Cmd.GetBurstLim(1);

                if (ret.MiscLimits.BurstHrProfilingRange != null)
                {
                    ret.BurstHrConfigLimits[0] = Cmd.GetBurstHrLim(0); 
                    ret.BurstHrConfigLimits[1] = Cmd.GetBurstHrLim(1);
                }

                if (LicenseChecker.Include(licenseItems, License.EchoSounder))
                {
                    ret.EchoSounderConfigLimits[0] = Cmd.GetEchoSounderLim(0); 
                    ret.EchoSounderConfigLimits[1] = Cmd.GetEchoSounderLim(1);
                }
                
                ret.TmAvgLimits[0] = Cmd.GetTmAvgLim(0);
                ret.TmAvgLimits[1] = Cmd.GetTmAvgLim(1);
                
                ret.AlternateLimits = Cmd.GetAlternateLim();

                if (LicenseChecker.Include(licenseItems, License.BottomTrack))
                {
                    if (Helper.IsBottomtrackFirmwareVersion(Helper.FirmwareVersion))
                    {
                        ret.BTConfigLimits[0] = Cmd.GetBTLim(0); 
                        ret.BTConfigLimits[1] = Cmd.GetBTLim(1);

                        ret.TmBottomTrackLimits[0] = Cmd.GetTmBottomTrackLim(0); 
                        ret.TmBottomTrackLimits[1] = Cmd.GetTmBottomTrackLim(1);

                        // LADCP limits share the bottom-track license and firmware checks.
                        ret.LadcpLimits = Cmd.GetLadcpLim();
                    }
                }

                if (LicenseChecker.Include(licenseItems, License.WaveProcessing))
                {
                    ret.WaveProcessingConfigLimits[0] = Cmd.GetWaveProcessingLim(0); 
                    ret.WaveProcessingConfigLimits[1] = Cmd.GetWaveProcessingLim(1);

                    ret.TmWaveConfigLimits[0] = Cmd.GetTmWaveLim(0); 
                    ret.TmWaveConfigLimits[1] = Cmd.GetTmWaveLim(1);
                }

                ret.ImmLimits = Cmd.GetImmLim();
            }

            return ret;
        }

        /// <summary>
        /// Like GetDvlConfig, reads bottom-track limits for slot 0 only.
        /// </summary>
        public BBPDvlConfigLimits GetDvlConfigLimits()
        {
            var ret = new BBPDvlConfigLimits();

            #region INIT

            ret.DvlLimits = new DvlConfigLimits();
            ret.DvlProfileLimits = new DvlProfileConfigLimits();
            ret.BTConfigLimits = new BTConfigLimits();

            #endregion

            using (Link.Connect())
            {

                ret.DvlLimits = Cmd.GetDvlLim(); 
                ret.DvlProfileLimits = Cmd.GetDvlProfileLim(); 
                ret.BTConfigLimits = Cmd.GetBTLim(0); 
            }

            return ret;
        }

        /// <summary>
        /// Resets all settings to defaults and saves them on the instrument, overwriting its stored
        /// configuration, then reads the result back. GetDeployConfig opens its own session while
        /// this one is open. The result of the closing SwitchToCommandMode is ignored.
        /// </summary>
        public DeploymentConfig GetDefaultDeployConfig(List<LicenseItem> licenseItems = null)
        {
            using (Link.Connect())
            {
                Cmd.SetDefault(SettingType.ALL); 
                Cmd.Save(SettingType.ALL); 

                // A null license list is passed on as is to each LicenseChecker.Include call.
                var cfg = GetDeployConfig(licenseItems);

                SwitchToCommandMode();

                return cfg;
            }
        }

        /// <summary>
        /// Same reset, save and read-back sequence as GetDefaultDeployConfig, but for the DVL
        /// settings.
        /// </summary>
        public BBPDvlConfig GetDefaultDvlConfig()
        {
            using (Link.Connect())
            {
                Cmd.SetDefault(SettingType.ALL); 
                Cmd.Save(SettingType.ALL); 

                var cfg = GetDvlConfig();

                SwitchToCommandMode();

                return cfg;
            }
        }


        /// <summary>
        /// Resets and saves all settings, then reads them in one GetAll call. With a season setting
        /// both plan and profile slots are kept; without one only slot 0 is kept and an empty
        /// SeasonConfig is added. Limits come from GetConfigLimits.
        /// </summary>
        [Obsolete]
        public BBPAllConfiguration GetAllConfiguration(List<LicenseItem> licenseItems = null)
        {
            using (link.Connect())
            {
                Cmd.SetDefault(SettingType.ALL); 
                Cmd.Save(SettingType.ALL); 

                var cfg = Cmd.GetAll();

                //Some ADCP firmwares does not set default values for the AVG1 and AVG2 settings... 
                if (cfg.AVG != null)
                {
                    // A value within float.Epsilon of zero is treated as unset: 0 becomes 0.01,
                    // while 0.02 is kept.
                    if (Math.Abs(cfg.AVG.VelocityPrecision - 0) < float.Epsilon)
                        cfg.AVG.VelocityPrecision = 0.01f;
                }
                if (cfg.AVG1 != null)
                {
                    if (Math.Abs(cfg.AVG1.VelocityPrecision - 0) < float.Epsilon)
                        cfg.AVG1.VelocityPrecision = 0.01f;
                }

                var fullConfig = new BBPAllConfiguration();
                fullConfig.BBPInfo = new BBPInfo
                {
                    Hardware = cfg.HW,
                    Id = cfg.ID,
                    Instrument = cfg.INST,
                    Sensors = cfg.BOARDSENSGET,
                    UserSetup = cfg.USER,
                    BeamConfigurations = cfg.BeamConfigurations
                }; 

                if (cfg.SEASON != null)
                {
                    var depConfig = new DeploymentConfig();
                    depConfig.SeasonConfig = cfg.SEASON;
                    depConfig.PlanConfig = new PlanConfig[2];
                    depConfig.ProfileConfig = new ProfileConfig[2];
                    depConfig.PlanConfig[0] = cfg.PLAN;
                    depConfig.PlanConfig[1] = cfg.PLAN1;
                    depConfig.ProfileConfig[0] = cfg.AVG;
                    depConfig.ProfileConfig[1] = cfg.AVG1;

                    fullConfig.DeploymentConfig = depConfig;
                }
                else
                {
                    var depConfig = new DeploymentConfig();
                    depConfig.PlanConfig = new PlanConfig[1];
                    depConfig.ProfileConfig = new ProfileConfig[1];
                    depConfig.PlanConfig[0] = cfg.PLAN;
                    depConfig.ProfileConfig[0] = cfg.AVG;
                    depConfig.SeasonConfig = new SeasonConfig();
                    fullConfig.DeploymentConfig = depConfig;
                }

                // Limits are read after the reset in a nested session; bottom-track limits also
                // need Helper.FirmwareVersion from an earlier GetHardwareInfo.
                fullConfig.BBPConfigLimits = GetConfigLimits(licenseItems);

                return fullConfig;
            }
        }

        /// <summary>
        /// Reads the stored counter with LOADNVOL and writes it back raised by i, both in one
        /// session; a stored 5 with the default i = 1 becomes 6.
        /// </summary>
        public void IncreaseFileCount(int i = 1)
        {
            using (Link.Connect())
            {
                var cur = Cmd.LOADNVOL();
                Cmd.STORENVOL(cur + i);
            }
        }
    }
}
