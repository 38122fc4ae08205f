/*
 * Drives one instrument over either a serial port or several TCP connections (command, data and
 * SEC) plus FTP, and republishes what it reports on Retlang channels. Connect builds the BBP
 * driver (and on TCP the SEC and FTP drivers), breaks the instrument into command mode and, unless
 * it is already deploying or measuring, reloads the cached AD2CP configuration that most query
 * helpers read. Deployment methods write a configuration, save it, start measuring and subscribe
 * this object to the data link, so OnNext routes averaged, burst and bottom-track records to their
 * channels. Sensor, compass and AdCont measurements instead run a LinkServer on the command link
 * and feed a shared line buffer on a pool fiber, whose handlers parse lines and publish them. A
 * 10-second timer polls the TCP command socket and resets everything when the peer closes it, and
 * status flags build up in one field that is published on StatusChannel at each transition.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Authentication;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Common.Logging;
using Calsatra.Core.Common;
using Calsatra.Core.Nmea;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.FTP;
using Calsatra.Driver.AD2CP.FTP.impl;
using Calsatra.Driver.AD2CP.Parser.Command;
using Calsatra.Driver.AD2CP.SEC;
using Calsatra.Driver.Data;
using Calsatra.Driver.Driver.Instrument;
using Calsatra.Driver.Link;
using Retlang.Channels;
using Retlang.Fibers;

namespace Calsatra.Driver.AD2CP.Instrument.impl
{
    /// <summary>
    /// Besides driving the instrument, this class is the observer for the online data stream, so
    /// its OnNext and OnRaw receive records once a deployment subscribes it.
    /// </summary>
    public class Instrument : IInstrument, IInstrumentDriver<DeploymentConfig>, IDisposable, IDataObserver<Core.Data.Models.BaseData>, IObserver<Core.Data.Models.BaseData>
    {
        readonly ILog log = LogManager.GetLogger(typeof (Instrument));


        /// <summary>
        /// Subscription of this object to the data link's observable; the deployment and start
        /// methods create it and Stop disposes it.
        /// </summary>
        private IDisposable onlineDataSubscriber;

        /// <summary>
        /// Per-command read timeout passed to the protocol and to each BBPDriver; Initialize
        /// overwrites it with the constructor value.
        /// </summary>
        private int timeoutInSeconds = 10;
        private IPAddress ipaddress;
        /// <summary>
        /// A non-empty serialPort selects the serial path everywhere (see IsSerialPort); ipaddress
        /// is used otherwise.
        /// </summary>
        private string serialPort;
        private int baudRate;

        private List<LicenseItem> licenses;
        private DeploymentConfig defaultDeploymentConfig;
        private BBPDvlConfig defaultDvlConfig;
        private BBPConfigLimits bbpConfigLimits;
        private BBPDvlConfigLimits bbpDvlConfigLimits;
        AD2CPConfiguration configuration;
        /// <summary>
        /// Recorder file count from LOADNVOL, cached only by ReloadAllConfiguration on non-DVL
        /// firmware; while null, DeploymentCount queries the instrument on every read.
        /// </summary>
        private int? deploymentCount;
        private AD adState;

        /// <summary>
        /// Shared command protocol; BBPDriver uses it for commands, and the measurement handlers
        /// read its SyntaxType when parsing lines.
        /// </summary>
        private BBPProtocol protocol = new BBPProtocol(SyntaxType.NmeaChecksum);
        /// <summary>
        /// Created by each StartMeasure* method on the command link; Stop stops it while it is
        /// running.
        /// </summary>
        private LinkServer measureServer;

        /// <summary>
        /// Runs the measurement handlers one at a time, which keeps their use of lineBuffer
        /// serialized; started in Initialize and stopped in Dispose.
        /// </summary>
        readonly PoolFiber fiber = new PoolFiber();
        /// <summary>
        /// Accumulates raw measurement bytes and yields complete lines split on CR LF, so a line
        /// that arrives across two reads is parsed only once it is whole.
        /// </summary>
        readonly LineReaderBuffer lineBuffer = new LineReaderBuffer("\r\n", false);
        /// <summary>
        /// Subscription of the active measurement handler to measureServer's input; disposed by
        /// Stop.
        /// </summary>
        private IDisposable inDataSubscriber;

        /// <summary>
        /// Set once the links are open in Connect and cleared only by ResetConnection;
        /// GetConfiguration and SetConfiguration do nothing while it is false.
        /// </summary>
        protected bool connected;
        /// <summary>
        /// True during a firmware upgrade, so a dropped command socket is published as Disconnected
        /// rather than DisconnectedByServer.
        /// </summary>
        private bool upgrading;
        /// <summary>
        /// True while a deployment, online measurement or sensor/compass/AdCont measurement runs;
        /// the Start* methods refuse to run while it is set, and Stop does nothing while it is
        /// clear.
        /// </summary>
        private bool deployed;
        /// <summary>
        /// Bit flags combined through AddState and RemoveState; each published StatusEventArgs
        /// carries the whole set.
        /// </summary>
        private InstrumentStatus status;
        private BBPStateEx bbpStateEx;
        protected IBBPDriver bbpDriver;
        protected ISECDriver secDriver;
        protected IFTPDriver ftpDriver;
        private TcpLink bbpLink;
        private ILinkSession bbpSession;
        private TcpLink secLink;
        private ILinkSession secSession;
        private TcpLink bbpDataLink;
        private ILinkSession bbpDataSession;
        private SerialPortLink bbpSerialLink;
        /// <summary>
        /// Snapshot of the instrument's full settings text taken when measuring starts;
        /// StartDeployment fills it only while it is still empty.
        /// </summary>
        private string configStr = "";

        /// <summary>
        /// Output channels for line text, parsed records, raw bytes and status. Publishing happens
        /// on the fiber thread, the watchdog timer thread or the caller's thread, depending on the
        /// source.
        /// </summary>
        IChannel<LineDataEventArgs> lineDataChannel = new Channel<LineDataEventArgs>();

        public IChannel<LineDataEventArgs> LineDataChannel
        {
            get { return lineDataChannel; }
        }

        IChannel<CompassDataEventArgs> compassDataChannel = new Channel<CompassDataEventArgs>();

        public IChannel<CompassDataEventArgs> CompassDataChannel
        {
            get { return compassDataChannel; }
        }

        IChannel<SensorDataEventArgs> sensorDataChannel = new Channel<SensorDataEventArgs>();

        public IChannel<SensorDataEventArgs> SensorDataChannel
        {
            get { return sensorDataChannel; }
        }

        IChannel<AdContDataEventArgs> adContDataChannel = new Channel<AdContDataEventArgs>();
        /// <summary>
        /// Connection watchdog; created in Initialize, started only by TCP connects, and disabled
        /// by ResetConnection.
        /// </summary>
        private System.Timers.Timer statusRequestTimer;

        public IChannel<AdContDataEventArgs> AdContDataChannel
        {
            get { return adContDataChannel; }
        }

        IChannel<byte[]> rawDataChannel = new Channel<byte[]>();

        public IChannel<byte[]> RawDataChannel
        {
            get { return rawDataChannel; }
        }

        IChannel<Core.Data.Models.AvgData> avgDataChannel = new Channel<Core.Data.Models.AvgData>();

        public IChannel<Core.Data.Models.AvgData> AvgDataChannel
        {
            get { return avgDataChannel; }
        }

        IChannel<Core.Data.Models.BurstData> burstDataChannel = new Channel<Core.Data.Models.BurstData>();

        public IChannel<Core.Data.Models.BurstData> BurstDataChannel
        {
            get { return burstDataChannel; }
        }

        IChannel<Core.Data.Models.BottomTrackData> bottomTrackDataChannel = new Channel<Core.Data.Models.BottomTrackData>();

        public IChannel<Core.Data.Models.BottomTrackData> BottomTrackDataChannel
        {
            get { return bottomTrackDataChannel; }
        }

        IChannel<StatusEventArgs> statusChannel = new Channel<StatusEventArgs>();

        public IChannel<StatusEventArgs> StatusChannel
        {
            get { return statusChannel; }
        }

        /// <summary>
        /// Returns the cached default configuration itself, not a clone, and is null until
        /// GetDefaultConfig or a reload with setdefault has run.
        /// </summary>
        public DeploymentConfig InstrumentConfig
        {
            get { return defaultDeploymentConfig; }
        }

        /// <summary>
        /// Reloads the cached configuration without replacing the stored defaults, and only while
        /// connected.
        /// </summary>
        private void GetConfiguration()
        {
            if (!connected)
                return;

            ReloadAllConfiguration(false);
        }

        /// <summary>
        /// Does nothing while disconnected or when given null; otherwise writes the configuration
        /// and saves all settings through SetDeployConfig.
        /// </summary>
        public void SetConfiguration(DeploymentConfig deploymentConfig)
        {
            if (!connected)
                return;

            if (deploymentConfig != null)
                SetDeployConfig(deploymentConfig);
        }

        /// <summary>
        /// Same as the other overload, but the configuration arrives as command strings that
        /// SetDeployConfig parses first.
        /// </summary>
        public void SetConfiguration(string[] deploymentConfig)
        {
            if (!connected)
                return;

            if (deploymentConfig != null)
                SetDeployConfig(deploymentConfig);
        }

        /// <summary>
        /// Asks the instrument for its current mode and maps it one-to-one onto InstrumentState;
        /// any unmapped mode becomes Unknown. Needs a live bbpDriver.
        /// </summary>
        public InstrumentState GetInstrumentState()
        {
            var mode = bbpDriver.InquireState();

            switch (mode)
            {
                case BBPState.CommandMode:
                    return InstrumentState.CommandMode;
                case BBPState.DataRetrievalMode:
                    return InstrumentState.DataRetrievalMode;
                case BBPState.FirmwareUpgradeMode:
                    return InstrumentState.FirmwareUpgradeMode;
                case BBPState.MeasurementMode:
                    return InstrumentState.MeasurementMode;
                case BBPState.ConfirmationMode:
                    return InstrumentState.ConfirmationMode;
                case BBPState.Unknown:
                    return InstrumentState.Unknown;
                default:
                    return InstrumentState.Unknown;
            }
        }

        /// <summary>
        /// Timer callback, run on a thread-pool thread every 10 seconds while the watchdog is
        /// enabled.
        /// </summary>
        public void ThreadRun_CheckConnection(Object sender, ElapsedEventArgs e)
        {
            // Elapsed can still fire after ResetConnection has disabled the timer, so a late tick
            // returns here.
            if(!statusRequestTimer.Enabled)
                return;

            // A SelectRead poll that returns true while no bytes are Available means the peer has
            // closed the socket; a socket that reports not Connected is treated the same way.
            if (bbpLink.Client != null)
            {
                if ((bbpLink.Client.Client.Poll(1000, SelectMode.SelectRead) && (bbpLink.Client.Client.Available == 0)) || !bbpLink.Client.Client.Connected)
                {
                    log.InfoFormat("Server has closed connection : {0}", Thread.CurrentThread.Name);
                    log.Info("Connection is closed, terminating.");
                    // Drivers are torn down before publishing, so listeners already see Connected
                    // as false.
                    ResetConnection();
                    // During a firmware upgrade the instrument reboots, so the drop is reported as
                    // an ordinary Disconnected.
                    if (!upgrading)
                        StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.DisconnectedByServer)));
                    else
                        StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.Disconnected)));                        
                }
            }
        }

        /// <summary>
        /// Returns the BBP, SEC or FTP driver that matches T. Only the matching case sets bd, so it
        /// stays null when T is none of the three interfaces or that driver does not exist (SEC and
        /// FTP drivers exist only on TCP connections), and then the exception is thrown.
        /// </summary>
        public T GetBaseDriver<T>() where T: class 
        {
            T bd = default(T); 
            Core.Common.TypeSwitch.Do<T>(
            Core.Common.TypeSwitch.Case<IBBPDriver>(x => bd = bbpDriver as T),
            Core.Common.TypeSwitch.Case<ISECDriver>(x => bd = secDriver as T),
            Core.Common.TypeSwitch.Case<IFTPDriver>(x => bd = ftpDriver as T));
            if (bd == null)
                throw new NullReferenceException("Base driver " + typeof(T).Name + " is not initialized. Be sure to run Connect() method before using base driver.");
            return bd;
        }

        /// <summary>
        /// These hardware checks read the cached configuration, so they need a prior
        /// ReloadAllConfiguration; board revisions are matched case-insensitively by upper-casing
        /// them.
        /// </summary>
        public bool IsHighPowerStack()
        {
            return configuration.BBPInfo.Hardware.InterfaceBoardRev.ToUpper().Contains("HIGH");
        }
        public bool IsAhrsInstalled()
        {
            return configuration.BBPInfo.Hardware.SensorBoardRev.ToUpper().Contains("AHRS");
        }
        /// <summary>
        /// Firmware families are told apart by the range of the major firmware version: 4000-4999
        /// here, 1000-1999 for IsNLRDvl, 2000-2999 for IsSignature, 3000-3999 for bottom track,
        /// 7000-7999 for ice and 9000-9099 for IsAwac.
        /// </summary>
        public bool IsDvl()
        {
            return configuration.BBPInfo.Hardware.FWVersion >= 4000 && configuration.BBPInfo.Hardware.FWVersion <= 4999;
        }
        public bool IsNLRDvl()
        {
            return configuration.BBPInfo.Hardware.FWVersion >= 1000 && configuration.BBPInfo.Hardware.FWVersion <= 1999;
        }
        public bool IsAnyDvl()
        {
            return IsDvl() || IsNLRDvl();
        }
        public bool IsSignature()
        {
            return configuration.BBPInfo.Hardware.FWVersion >= 2000 && configuration.BBPInfo.Hardware.FWVersion <= 2999;
        }
        public bool IsAwac()
        {
            return configuration.BBPInfo.Hardware.FWVersion >= 9000 && configuration.BBPInfo.Hardware.FWVersion < 9100;
        }
        public bool HasIceFirmware()
        {
            return configuration.BBPInfo.Hardware.FWVersion >= 7000 && configuration.BBPInfo.Hardware.FWVersion <= 7999;
        }
        public bool HasBottomTrackFirmware()
        {
            return configuration.BBPInfo.Hardware.FWVersion >= 3000 && configuration.BBPInfo.Hardware.FWVersion <= 3999;
        }
        /// <summary>
        /// Builds major.minor from the firmware fields and compares it against a threshold for each
        /// family. For example, major 2210 with minor 0 gives 2210.0, which is below 2210.1 and so
        /// false, while minor 1 gives true. IsNLRDvl firmware always counts as new, and families
        /// not listed return false.
        /// </summary>
        public bool HasNewFileSystem()
        {
            Version fwVersion = new Version(configuration.BBPInfo.Hardware.FWVersion, configuration.BBPInfo.Hardware.FWVersionMinor);

            if (IsSignature() && fwVersion >= new Version("2210.1"))
                return true;
            if (IsDvl() && fwVersion >= new Version("4045.2"))
                return true;
            if (HasBottomTrackFirmware() && fwVersion >= new Version("3051.0"))
                return true;
            if (HasIceFirmware() && fwVersion >= new Version("7021.0"))
                return true;
            if(IsNLRDvl())
                return true;

            return false;
        }
        public bool HasInternalTestFirmware()
        {
            // A minor version above 99 marks internal test firmware: 2210.100 counts, 2210.99 does
            // not.
            return configuration.BBPInfo.Hardware.FWVersionMinor > 99;
        }

        public InstrumentStatus Status
        {
            get { return status; }
        }

        public BBPStateEx BbpStateEx
        {
            get { return bbpStateEx; }
        }
        
        public IPAddress IP
        {
            get { return ipaddress; }
        }

        public string SerialPort
        {
            get { return serialPort; }
        }

        public int BaudRate
        {
            get { return baudRate; }
        }

        public AD ADState
        {
            get { return adState; }
        }

        /// <summary>
        /// The setter keeps the protocol used for parsing and the driver used for commands on the
        /// same syntax; it needs bbpDriver to exist.
        /// </summary>
        public SyntaxType SyntaxType
        {
            get { return protocol.SyntaxType; }
            set
            {
                protocol.SyntaxType = value;
                bbpDriver.SyntaxType = value;                
            }
        }

        /// <summary>
        /// Fetched from the instrument on first read and then cached; AddLicense, RemoveLicense and
        /// UpdateLicenses refresh it.
        /// </summary>
        public List<LicenseItem> Licenses
        {
            get
            {
                return licenses ?? (licenses = bbpDriver.Cmd.ListLicenses());
            }
        }

        public AD2CPConfiguration Configuration
        {
            get
            { 
                return configuration;
            }
        }

        public string ConfigStr
        {
            get
            {
                return configStr;
            }
        }
        /// <summary>
        /// Uses the value cached by ReloadAllConfiguration; when that is null (DVL firmware, or no
        /// reload yet) it asks the instrument on every read without caching the answer.
        /// </summary>
        public int DeploymentCount
        {
            get
            {
                return deploymentCount ?? bbpDriver.Cmd.LOADNVOL();
            }
        }

        /// <summary>
        /// Computed from the current licenses on first read and then cached; ReloadAllConfiguration
        /// overwrites the cache for non-DVL firmware.
        /// </summary>
        public BBPConfigLimits DeploymentLimits
        {
            get
            {
                return bbpConfigLimits ?? (bbpConfigLimits = bbpDriver.GetConfigLimits(Licenses));
            }
        }

        public BBPDvlConfigLimits DvlLimits
        {
            get
            {
                return bbpDvlConfigLimits ?? (bbpDvlConfigLimits = bbpDriver.GetDvlConfigLimits());
            }
        }

        public bool Deployed
        {
            get { return deployed; }
        }

        /// <summary>
        /// The serial path wins whenever a port name was given, even if an IP address is also set.
        /// </summary>
        public bool IsSerialPort
        {
            get { return !string.IsNullOrEmpty(serialPort); }
        }

        public bool Connected
        {
            get { return connected; }
        }

        /// <summary>
        /// Serial instruments default to a 2-second command timeout, TCP ones to 10 seconds.
        /// </summary>
        public Instrument(string serialPort, int baudRate, int timeoutInSeconds = 2)
        {
            this.serialPort = serialPort;
            this.baudRate = baudRate;
            Initialize(timeoutInSeconds);
        }

        public Instrument(IPAddress ipAddress, int timeoutInSeconds = 10)
        {
            this.ipaddress = ipAddress;
            Initialize(timeoutInSeconds);
        }
        /// <summary>
        /// Only the port settings or the IP address are taken from the link; the link object is not
        /// kept, and Connect() later opens new links. Any other link type throws.
        /// </summary>
        public Instrument(ILink link, int timeoutInSeconds = 10)
        {
            if (link is SerialPortLink)
            {
                this.serialPort = ((SerialPortLink)link).PortName;
                this.baudRate = ((SerialPortLink)link).BaudRate;
            }
            else if (link is TcpLink)
            {
                this.ipaddress = ((TcpLink) link).EndPoint.Address;
            }
            else
                throw new Exception( $"Link type {link} is not valid!");
            
            Initialize(timeoutInSeconds);
        }

        /// <summary>
        /// Sets default credentials, creates the 10-second watchdog timer without starting it,
        /// applies the read timeout and starts the fiber. Every constructor runs this exactly once.
        /// </summary>
        void Initialize(int timeoutInSeconds)
        {
            SetCredentials("calsatra", "");
            this.timeoutInSeconds = timeoutInSeconds;
            statusRequestTimer = new System.Timers.Timer(TimeSpan.FromSeconds(10).TotalMilliseconds);
            statusRequestTimer.Elapsed += ThreadRun_CheckConnection;
            protocol.ReadTimeout = TimeSpan.FromSeconds(timeoutInSeconds);
            fiber.Start();
        }

        /// <summary>
        /// Disconnects first, then stops and disposes the fiber that runs the measurement handlers.
        /// </summary>
        public void Dispose()
        {
            Disconnect();
            fiber.Stop();
            fiber.Dispose();
        }

        /// <summary>
        /// Opens the links, breaks the instrument into command mode and, when it is idle,
        /// optionally saves defaults and reloads the configuration. Returns at once if already
        /// connected. Any failure other than bad credentials is rethrown as
        /// InvalidOperationException, with the instrument's own error text appended where
        /// available.
        /// </summary>
        public virtual void Connect(bool setdefault = false, bool loadConfiguration = true)
        {
            if (connected)
                return;
    
            try
            {
                // Each connect starts from a fresh status set, which the AddState calls below
                // build up.
                status = InstrumentStatus.Reset;
                var breakResult = CommandResult.Unknown;

                if (IsSerialPort)
                {
                    // Serial path: one link carries both commands and data, and no SEC or FTP
                    // driver is created, so GetBaseDriver for those types throws.
                    this.bbpSerialLink = new SerialPortLink(this.serialPort, baudRate, SessionManagementType.CrossThreadNested);
                    this.bbpDriver = new BBPDriver(this.bbpSerialLink, this.protocol, Username, Password, timeoutInSeconds);
                    this.bbpSession = this.bbpSerialLink.Connect();

                    StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.BBPConnected)));

                    // A serial instrument is woken with a serial-line break. breakResult stays
                    // Unknown here, so only the TCP path can hit the ERROR check below.
                    protocol.TrySerialPortBreak(bbpSession, Calsatra.Driver.AD2CP.Parser.Command.CommandBuilder.SerialPortBreak());
                }
                else
                {
                    // The TCP path opens the command link on port 9000, the data link on 9002 that
                    // online deployments read from, the SEC link on 9003, and an FTP driver on
                    // port 21.
                    this.bbpLink = new TcpLink(new IPEndPoint(this.ipaddress, 9000), SessionManagementType.CrossThreadNested);
                    this.bbpDriver = new BBPDriver(this.bbpLink, this.protocol, Username, Password, timeoutInSeconds);
                    
                    this.bbpSession = this.bbpLink.Connect();
                    // Keep-alive probes start after 5 s idle and repeat every 1 s, so the socket
                    // layer also detects a dead peer, not only the watchdog.
                    SetSocketKeepAliveValues(this.bbpLink.Client, 5000, 1000); 
                    StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.BBPConnected)));

                    this.bbpDataLink = new TcpLink(new IPEndPoint(this.ipaddress, 9002), SessionManagementType.CrossThreadNested);
                    this.bbpDataSession = this.bbpDataLink.Connect();
                    SetSocketKeepAliveValues(this.bbpDataLink.Client, 5000, 1000); 

                    this.secLink = new TcpLink(new IPEndPoint(this.ipaddress, 9003), SessionManagementType.CrossThreadNested);
                    this.secDriver = new SECDriver(this.secLink, timeOut: 10);
                    this.secSession = this.secLink.Connect();

                    StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.SECConnected)));

                    this.ftpDriver = new FTPDriver(this.ipaddress, 21, Username, Password);
                
                    // The instrument is woken and broken into command mode before any query; a
                    // false return from Break aborts the connect.
                    this.bbpDriver.Cmd.WakeUp();

                    if (!this.bbpDriver.Cmd.Break(out breakResult))
                        throw new Exception("Break failed.");
                }
                // Marked connected before the ERROR check, so that the catch block's Disconnect
                // publishes Disconnected and resets the watchdog state.
                connected = true;

                if (breakResult == CommandResult.Error)
                    throw new Exception("Break returned ERROR.");

                // The mode read here decides whether the configuration may be loaded; a deploying
                // or measuring instrument is left untouched.
                this.bbpStateEx = this.bbpDriver.Cmd.GetState();
                
                // In any of these six deployment or measurement modes the object takes over the
                // running deployment, so Stop can end it; the configuration is not reloaded.
                if (this.bbpStateEx.Mode == Calsatra.Driver.AD2CP.DataModel.BBPMode.ConfirmationDeploymentMode ||
                    this.bbpStateEx.Mode == Calsatra.Driver.AD2CP.DataModel.BBPMode.ConfirmationPreDeploymentMode ||
                    this.bbpStateEx.Mode == Calsatra.Driver.AD2CP.DataModel.BBPMode.DeploymentMode ||
                    this.bbpStateEx.Mode == Calsatra.Driver.AD2CP.DataModel.BBPMode.PreDeploymentMode ||
                    this.bbpStateEx.Mode == Calsatra.Driver.AD2CP.DataModel.BBPMode.ConfirmationMeasurementMode ||
                    this.bbpStateEx.Mode == Calsatra.Driver.AD2CP.DataModel.BBPMode.MeasurementMode)
                {
                    deployed = true;
                }
                else if (this.bbpStateEx.Mode == Calsatra.Driver.AD2CP.DataModel.BBPMode.NetworkFtpMode)
                {
                    // In FTP mode no configuration is loaded; StopFtpSession later switches to
                    // command mode and reloads.
                    deployed = false;
                }
                else
                {
                    deployed = false;
                    // Defaults are saved before the reload, so that ReloadAllConfiguration(true)
                    // caches defaults read from an instrument that has just been reset.
                    if (setdefault)
                        SaveDefaults();

                    if (loadConfiguration)
                        ReloadAllConfiguration(setdefault);                    
                }
                // The watchdog polls bbpLink, which exists only on TCP.
                if (!IsSerialPort)
                    statusRequestTimer.Start();
            }
            catch (InvalidCredentialException ex)
            {
                // Credential errors close everything and propagate unchanged, so callers can tell
                // them apart from other failures.
                log.Error(ex);
                Disconnect();
                throw;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                var msg = ex.Message;

                // The instrument's error text is appended unless the message reports the port as
                // already in use, or no driver was created.
                if (!msg.ToLower().Contains("already in use") && bbpDriver != null)
                    msg += "\r\n" + bbpDriver.Cmd.GetError();

                // When the recorder needs formatting the connection stays open and the state is
                // refreshed, so the caller can still format after catching the exception.
                if (msg.ToLower().Contains("format required"))
                {
                    this.bbpStateEx = this.bbpDriver.Cmd.GetState();
                }
                else
                {
                    Disconnect();
                }

                throw new InvalidOperationException("Error: " + msg);
            }
        }
        
        /// <summary>
        /// Connects through a link the caller created, and TCP links must use port 9000. Unlike
        /// Connect(bool, bool), it sends no wake-up or break, reads no state, loads no
        /// configuration and starts no watchdog; the SEC driver is built, but its link is not
        /// connected here.
        /// </summary>
        public virtual void Connect(ILink link, bool setdefault = false, bool loadConfiguration = true)
        {
            if (connected)
                return;
            try
            {
                status = InstrumentStatus.Reset;

                if (link is SerialPortLink)
                {
                    serialPort = ((SerialPortLink)link).PortName;
                    baudRate = ((SerialPortLink)link).BaudRate;

                    bbpSerialLink = (SerialPortLink) link;
                    this.bbpDriver = new BBPDriver(this.bbpSerialLink, this.protocol, Username, Password, timeoutInSeconds);
                    this.bbpSession = this.bbpSerialLink.Connect();
                }
                else if (link is TcpLink)
                {
                    ipaddress = ((TcpLink)link).EndPoint.Address;
                    var port = ((TcpLink) link).EndPoint.Port;
                    // The supplied link must be the command link; the data, SEC and FTP endpoints
                    // are derived from its address.
                    if (port != 9000)
                        throw new Exception( $"BBPLink port {port} is not valid! Use port 9000 instead!");

                    this.bbpLink = (TcpLink)link;
                    this.bbpDriver = new BBPDriver(this.bbpLink, this.protocol, Username, Password, timeoutInSeconds);
                    this.bbpSession = this.bbpLink.Connect();
                    SetSocketKeepAliveValues(this.bbpLink.Client, 5000, 1000); 

                    StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.BBPConnected)));

                    this.secLink = new TcpLink(new IPEndPoint(this.ipaddress, 9003), SessionManagementType.CrossThreadNested);
                    this.secDriver = new SECDriver(this.secLink, timeOut: 10);

                    this.bbpDataLink = new TcpLink(new IPEndPoint(this.ipaddress, 9002), SessionManagementType.CrossThreadNested);
                    this.bbpDataSession = this.bbpDataLink.Connect();
                    SetSocketKeepAliveValues(this.bbpDataLink.Client, 5000, 1000); 

                    this.ftpDriver = new FTPDriver(this.ipaddress, 21, Username, Password);
                }
                else
                    throw new Exception(string.Format("Link type {0} is not valid!", link));
                connected = true;
            }
            catch (Exception ex)
            {
                log.Error(ex);
                var msg = ex.Message;

                // Any failure here closes the connection, including a recorder that needs
                // formatting, which the other overload keeps open.
                if (bbpDriver != null)
                    msg += "\r\n" + bbpDriver.Cmd.GetError();

                Disconnect();
                throw new InvalidOperationException("Error: " + msg);
            }
        }

        /// <summary>
        /// Adds a flag to the shared status and returns the new set, ready for publishing;
        /// RemoveState does the reverse.
        /// </summary>
        InstrumentStatus AddState(InstrumentStatus st)
        {
            status = status.AddFlag(st);
            return status;
        }

        InstrumentStatus RemoveState(InstrumentStatus st)
        {
            status = status.RemoveFlag(st);
            return status;
        }

        /// <summary>
        /// Rebuilds the cached configuration from scratch: SEC board info and network config (or
        /// placeholders on serial), BBP hardware info, recorder state and licenses, then the limits
        /// for DVL or for other firmware. With setdefault, the cached defaults are replaced as
        /// well. Needs a connected bbpSession.
        /// </summary>
        void ReloadAllConfiguration(bool setdefault = true)
        {
            configuration = new AD2CPConfiguration();

            if (secDriver != null)
            {
                configuration.BoardInfo = secDriver.GetBoardInfo();
                
                
                string fwVer = configuration.BoardInfo.FwRepoVersion;
                // System.Version needs at least major.minor, so a bare repository version such as
                // "5" becomes "5.0" before parsing.
                if (!fwVer.Contains('.'))
                    fwVer += ".0";

                // Helper.SecVersion is a static member, so it holds the version of whichever
                // instrument was reloaded last.
                Helper.SecVersion = new Version(fwVer);
            }
            else
                configuration.BoardInfo = new BoardInfo() { FwVersion = "0.0.0" };

            // Unread bytes on the command session are discarded, so that stale data is not taken
            // as a reply to the queries below.
            bbpSession.FlushInbuffer();    

            configuration.BBPInfo = bbpDriver.GetHardwareInfo();
            configuration.RecorderState = bbpDriver.Cmd.GetRecorderState();
            if (secDriver != null)            
                configuration.SECConfiguration = secDriver.GetNetworkConfig();
            else
                configuration.SECConfiguration = new SEC.SECConfiguration();

            // Licenses are refreshed before the limits because GetConfigLimits takes them as
            // input.
            UpdateLicenses();
            configuration.Licenses = this.Licenses;

            // DVL firmware has its own limits and default config; deployment limits, defaults and
            // the file count are read only for other firmware.
            if(IsAnyDvl())
            {
                bbpDvlConfigLimits = bbpDriver.GetDvlConfigLimits();
                if (setdefault)
                {
                    defaultDvlConfig = GetDefaultDvlConfig();
                }
            }
            else
            {

                bbpConfigLimits = bbpDriver.GetConfigLimits(this.Licenses);
                if (setdefault)
                {
                    defaultDeploymentConfig = GetDefaultConfig();
                }
                deploymentCount = bbpDriver.Cmd.LOADNVOL();
            }
        }

        /// <summary>
        /// Disposes the data link and all three drivers and nulls them, so a later call on this
        /// object needs a new Connect; a repeated call finds these fields already null. connected
        /// and the timer are touched only while still connected.
        /// </summary>
        void ResetConnection()
        {
            bbpDataLink?.Dispose();
            bbpDataLink = null;
            
            bbpDriver?.Dispose();
            bbpDriver = null;

            secDriver?.Dispose();
            secDriver = null;

            ftpDriver?.Dispose();
            ftpDriver = null;
            if (connected)
            {
                statusRequestTimer.Enabled = false;
                connected = false;
            }
        }
        /// <summary>
        /// Publishes a plain Disconnected status, replacing any other flags, only when a connection
        /// was up, then tears everything down.
        /// </summary>
        public void Disconnect()
        {
            if(connected)
            {
                status = InstrumentStatus.Disconnected;
                StatusChannel.Publish(new StatusEventArgs(this, status));
            }
            ResetConnection();
        }

        /// <summary>
        /// Acts only while deployed: it stops the measurement server and both subscriptions, tells
        /// the instrument to stop, clears the Measuring flag and optionally reloads the
        /// configuration (with its setdefault defaulting to true).
        /// </summary>
        public void Stop(bool reloadConfig = false)
        {
            if (Deployed)
            {
                if (measureServer != null && measureServer.IsRunning)
                {
                    measureServer.Stop();
                }
                if (inDataSubscriber != null)
                    inDataSubscriber.Dispose();

                if (onlineDataSubscriber != null)
                    onlineDataSubscriber.Dispose();

                if (bbpDriver != null)
                {
                    bbpDriver.StopMeasurement();
                }

                StatusChannel.Publish(new StatusEventArgs(this, RemoveState(InstrumentStatus.Measuring)));
                deployed = false;
                if (reloadConfig)
                    ReloadAllConfiguration();
            }
        }

        /// <summary>
        /// Positive when the local clock is ahead of the instrument: local 12:00:05 against
        /// instrument 12:00:00 gives +5 s. Local time is used, and the command round trip is part
        /// of the difference.
        /// </summary>
        public TimeSpan GetClockDrift()
        {
            var ourTime = DateTime.Now;
            var instrumentTime = GetTime();

            return ourTime - instrumentTime;
        }

        /// <summary>
        /// Throws if the BBP driver is missing; after switching to command mode, both configuration
        /// and defaults are reloaded.
        /// </summary>
        public void StopFtpSession()
        {
            GetBaseDriver<IBBPDriver>().SwitchToCommandMode();
            ReloadAllConfiguration();
        }

        /// <summary>
        /// Blocks the caller until the FTP download finishes; FTPConnected is published when the
        /// session opens and cleared after it closes.
        /// </summary>
        public bool DownloadFile(string localFile, string remoteFile)
        {
            bool result;
            using (var session = ftpDriver.Session())
            {
                StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.FTPConnected)));
                result = session.DownloadAsync(remoteFile, localFile).Result;
            }
            StatusChannel.Publish(new StatusEventArgs(this, RemoveState(InstrumentStatus.FTPConnected)));

            return result;
        }

        public virtual List<RemoteFile> GetFiles()
        {
            List<RemoteFile> files;
            using (var session = ftpDriver.Session())
            {
                StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.FTPConnected)));
                files = session.GetList().ToList();
            }
            StatusChannel.Publish(new StatusEventArgs(this, RemoveState(InstrumentStatus.FTPConnected)));
            return files;
        }

        /// <summary>
        /// Serial counterpart of GetFiles: lists files through BBP commands instead of FTP.
        /// </summary>
        public virtual List<RemoteFile> GetFilesSerial()
        {
            return bbpDriver.Cmd.ListFilesExt().Select(f => new RemoteFile(f.Name, f.Size, f.Time)).ToList();
        }

        /// <summary>
        /// The FTP session stays open until the download task ends. The continuation then disposes
        /// it, clears FTPConnected and rethrows any failure, so the returned task faults with that
        /// AggregateException.
        /// </summary>
        public Task DownloadAsync(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress)
        {
            var session = ftpDriver.Session();
            StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.FTPConnected)));
            
            return session.DownloadAsync(remoteFile, localFile, cancellationToken ,progress)
                .ContinueWith(t =>
                {
                    session.Dispose();
                    StatusChannel.Publish(new StatusEventArgs(this, RemoveState(InstrumentStatus.FTPConnected)));
                    if(t.IsFaulted && t.Exception != null)
                        throw t.Exception;
                });
        }

        /// <summary>
        /// Serial download through the BBP driver; the continuation only rethrows failures, so they
        /// surface on the returned task.
        /// </summary>
        public Task DownloadAsyncSerial(string remoteFile, string localFile, CancellationToken cancellationToken,
            IProgress<FileProgress> progress)
        {
            return bbpDriver.DownloadAsync(remoteFile, localFile, cancellationToken, progress)
                .ContinueWith(t =>
                    {
                        if (t.IsFaulted && t.Exception != null)
                            throw t.Exception;
                    });
        }

        /// <summary>
        /// Only instruments that report frequency 55 or 75 get season defaults.
        /// </summary>
        bool HasSeasonalSamplingFeature()
        {
            if (Configuration.BBPInfo.Sensors.Frequency == 55 ||
                Configuration.BBPInfo.Sensors.Frequency == 75)
                return true;
            return false;
        }

        /// <summary>
        /// Reads and caches the instrument's default config on first use. On every call it then
        /// forces velocity precision 0 on the first profile and burst and at least one burst ping,
        /// and returns a clone, so callers can edit the result without touching the cache.
        /// </summary>
        public DeploymentConfig GetDefaultConfig()
        {
            log.Debug(MethodBase.GetCurrentMethod().Name);

            if (defaultDeploymentConfig == null)
            {
                log.Debug("defaultDeploymentConfig is NULL");
                defaultDeploymentConfig = bbpDriver.GetDefaultDeployConfig(Licenses);

                if (HasSeasonalSamplingFeature())
                {
                    // Seasons are parked on January 1 of the current UTC year Y, Y+1 and Y+2, each
                    // with its start equal to its end.
                    var defaultDate = new DateTime(DateTime.UtcNow.Year, 1, 1, 0,0,0);
                    defaultDeploymentConfig.SeasonConfig.Start1 = defaultDate;
                    defaultDeploymentConfig.SeasonConfig.End1 = defaultDate;

                    defaultDeploymentConfig.SeasonConfig.Start2 = defaultDate.AddYears(1);
                    defaultDeploymentConfig.SeasonConfig.End2 = defaultDate.AddYears(1);

                    defaultDeploymentConfig.SeasonConfig.Start3 = defaultDate.AddYears(2);
                    defaultDeploymentConfig.SeasonConfig.End3 = defaultDate.AddYears(2);
                }
            }
            
            defaultDeploymentConfig.ProfileConfig[0].VelocityPrecision = 0;
            defaultDeploymentConfig.BurstConfig[0].VelocityPrecision = 0;
            // A default burst with NPings 0 is raised to 1; any other value is left as it is.
            if (defaultDeploymentConfig.BurstConfig != null && defaultDeploymentConfig.BurstConfig[0].NPings == 0)
                defaultDeploymentConfig.BurstConfig[0].NPings = 1;

            return defaultDeploymentConfig.Clone();
        }

        public BBPDvlConfig GetDefaultDvlConfig()
        {
            log.Debug(MethodBase.GetCurrentMethod().Name);

            if (defaultDvlConfig == null)
            {
                log.Debug("defaultDvlConfig is NULL");
                defaultDvlConfig = bbpDriver.GetDefaultDvlConfig();
            }
            return defaultDvlConfig.Clone();

        }

        /// <summary>
        /// Writes and saves the given config on the instrument, then asks for limits. The limits
        /// therefore reflect that config, and the instrument keeps it afterwards.
        /// </summary>
        public BBPConfigLimits GetDeployConfigLimits(DeploymentConfig deploymentConfig)
        {
            log.Debug(MethodBase.GetCurrentMethod().Name);
            SetDeployConfig(deploymentConfig);
            return bbpDriver.GetConfigLimits(Licenses);
        }

        /// <summary>
        /// True when any enabled averaging-telemetry entry also has serial output; a null array
        /// gives false. IsWaveTelemetryEnabled applies the same rule to wave telemetry.
        /// </summary>
        public bool IsTelemetryEnabled(DeploymentConfig deploymentConfig)
        {
            if (deploymentConfig.TmAvgConfig != null)
                return deploymentConfig.TmAvgConfig.Any(tmavgConfig => tmavgConfig.Enable && tmavgConfig.SerialOutputEnabled);

            return false;
        }

        public bool IsWaveTelemetryEnabled(DeploymentConfig deploymentConfig)
        {
            if (deploymentConfig.TmWaveConfig != null)
                return deploymentConfig.TmWaveConfig.Any(tmwaveConfig => tmwaveConfig.Enable && tmwaveConfig.SerialOutput);

            return false;
        }

        /// <summary>
        /// Resets the instrument to defaults, increases the file count, writes and saves the
        /// configuration (plus any raw command lines), then deploys at the given time. Returns the
        /// delay the instrument reports, in seconds, as a TimeSpan. Throws if already deployed.
        /// </summary>
        public TimeSpan StartDeployment(DateTime time, DeploymentConfig deploymentConfig, string[] extDeploymentConfig = null)
        {
            if (deployed)
                throw new InvalidOperationException("Already deployed.");

            TimeSpan delay = new TimeSpan();

            try
            {
                bbpDriver.Cmd.SetDefault(SettingType.ALL);

                bbpDriver.IncreaseFileCount(1);

                bbpDriver.SetDeployConfig(deploymentConfig);

                // Extra command lines are applied after the structured config, so they can
                // override it before the save.
                if(extDeploymentConfig != null)
                    bbpDriver.SetDeployConfig(extDeploymentConfig);

                bbpDriver.Cmd.Save(SettingType.ALL);
                
                // configStr is captured only once, so later deployments keep the first snapshot.
                if(IsTelemetryEnabled(deploymentConfig) && configStr=="" )
                    configStr = bbpDriver.Cmd.GetAllStr();

                delay = TimeSpan.FromSeconds(bbpDriver.Cmd.Deploy(time));

                if (deploymentConfig.PlanConfig[0].SerialOutputEnabled)
                {
                    // Online data is subscribed only when plan 0 has serial output, and it is read
                    // from the driver's command link, not from the data link.
                    this.onlineDataSubscriber = DataSourceBuilder.DataObservableFrom(this.bbpDriver.Link).Subscribe(this);
                }
                deployed = true;

            }
            catch (Exception)
            {
                // Asks the instrument for its last error. A "No error" reply means the failure did
                // not come from the instrument, so the original exception propagates; otherwise
                // the instrument's message is thrown. The command wrappers below follow the same
                // pattern.
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException("Error: " + msg);
            }

            return delay;
        }
        /// <summary>
        /// Changes the caller's config in place: every plan streams out and writes no file, and
        /// averaging telemetry stops its serial output and is disabled entirely if it has no file
        /// output either. TmAvgConfig is indexed by plan index, so it needs at least as many
        /// entries as PlanConfig.
        /// </summary>
        public void StartDeploymentTest(DeploymentConfig deploymentConfig, string[] extDeploymentConfig = null)
        {
            if (deployed)
                throw new InvalidOperationException("Already deployed.");

            try
            {
                // Defaults are restored first, so no setting from an earlier run survives into the
                // new config.
                SaveDefaults();

                for (int i = 0; i < deploymentConfig.PlanConfig.Length; i++)
                {
                    deploymentConfig.PlanConfig[i].Filename = "";
                    deploymentConfig.PlanConfig[i].SerialOutputEnabled = true;
                    if (deploymentConfig.TmAvgConfig != null && deploymentConfig.TmAvgConfig[i].Enable)
                    {
                        deploymentConfig.TmAvgConfig[i].SerialOutputEnabled = false;
                        if (!deploymentConfig.TmAvgConfig[i].FileOutputEnabled)
                        {
                            deploymentConfig.TmAvgConfig[i].Enable = false;
                        }
                    }
                }

                bbpDriver.SetDeployConfig(deploymentConfig);

                if (extDeploymentConfig != null)
                    bbpDriver.SetDeployConfig(extDeploymentConfig);

                bbpDriver.Cmd.Save(SettingType.ALL);
                // The snapshot is always refreshed here, unlike in StartDeployment.
                configStr = bbpDriver.Cmd.GetAllStr();

                bbpDriver.Cmd.Start();

                // Online data comes from the TCP data link, or from the single serial link on
                // serial connections.
                onlineDataSubscriber = DataSourceBuilder.DataObservableFrom(!IsSerialPort ? (ILink) this.bbpDataLink : this.bbpSerialLink).Subscribe(this);
                deployed = true;
                StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.Measuring)));
            }
            catch (Exception)
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg);
            }
        }

        /// <summary>
        /// Parses command strings into a config and starts an online run; no extra command lines
        /// are passed.
        /// </summary>
        public void StartDeploymentOnline(string[] commands)
        {
            StartDeploymentOnline(Parser.DeploymentConfigParser.ConvertFromCommands(commands, false));
        }
        
        /// <summary>
        /// Same as StartDeploymentTest(config), except that plan file names are kept, so data is
        /// recorded as well as streamed.
        /// </summary>
        public void StartDeploymentOnline(DeploymentConfig deploymentConfig, string[] extDeploymentConfig = null)
        {
            if (deployed)
                throw new InvalidOperationException("Already deployed.");

            try
            {
                SaveDefaults();
                for (int i = 0; i < deploymentConfig.PlanConfig.Length; i++)
                {
                    deploymentConfig.PlanConfig[i].SerialOutputEnabled = true;
                    if (deploymentConfig.TmAvgConfig != null && deploymentConfig.TmAvgConfig[i].Enable)
                    {
                        deploymentConfig.TmAvgConfig[i].SerialOutputEnabled = false;
                        if (!deploymentConfig.TmAvgConfig[i].FileOutputEnabled)
                        {
                            deploymentConfig.TmAvgConfig[i].Enable = false;
                        }
                    }
                }

                bbpDriver.SetDeployConfig(deploymentConfig);

                if (extDeploymentConfig != null)
                    bbpDriver.SetDeployConfig(extDeploymentConfig);

                bbpDriver.Cmd.Save(SettingType.ALL);
                configStr = bbpDriver.Cmd.GetAllStr();

                bbpDriver.Cmd.Start();

                onlineDataSubscriber = DataSourceBuilder.DataObservableFrom(!IsSerialPort ? (ILink)this.bbpDataLink : this.bbpSerialLink).Subscribe(this);
                deployed = true;
                StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.Measuring)));
            }
            catch (Exception)
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg);
            }
        }
        /// <summary>
        /// Starts measuring with whatever settings the instrument already holds, without resetting
        /// or writing any.
        /// </summary>
        public void StartDeploymentTest()
        {
            if (deployed)
                throw new InvalidOperationException("Already deployed");

            try
            {
                configStr = bbpDriver.Cmd.GetAllStr();

                bbpDriver.Cmd.Start();

                onlineDataSubscriber = DataSourceBuilder.DataObservableFrom(!IsSerialPort ? (ILink) this.bbpDataLink : this.bbpSerialLink).Subscribe(this);
                deployed = true;
                StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.Measuring)));
            }
            catch (Exception)
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg );
            }
        }

        /// <summary>
        /// DVL counterpart: restores defaults, writes and saves the DVL config, then starts and
        /// subscribes as the online modes do.
        /// </summary>
        public void StartDvl(BBPDvlConfig dvlConfig)
        {
            if (deployed)
                throw new InvalidOperationException("Already deployed");
            try
            {
                SaveDefaults();
                bbpDriver.SetDvlConfig(dvlConfig);
                bbpDriver.Cmd.Save(SettingType.ALL);

                configStr = bbpDriver.Cmd.GetAllStr();
                bbpDriver.Cmd.Start();

                onlineDataSubscriber = DataSourceBuilder.DataObservableFrom(!IsSerialPort ? (ILink)this.bbpDataLink : this.bbpSerialLink).Subscribe(this);
                deployed = true;
                StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.Measuring)));
            }
            catch (Exception)
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg);
            }
        }

        public void SetDeployConfig(string[] commands)
        {
            SetDeployConfig(Parser.DeploymentConfigParser.ConvertFromCommands(commands, false));
        }

        /// <summary>
        /// Writes and saves without starting. An error reported by the instrument surfaces as
        /// InstrumentArgumentException, carrying the message and the original exception.
        /// </summary>
        public void SetDeployConfig(DeploymentConfig deploymentConfig)
        {
            log.Debug(MethodBase.GetCurrentMethod().Name);
            try
            {
                bbpDriver.SetDeployConfig(deploymentConfig);
                bbpDriver.Cmd.Save(SettingType.ALL);
            }
            catch (Exception ex)
            {
                var err = bbpDriver.Cmd.GetError();
                if (err.Contains("No error"))
                    throw;
                else
                {
                    log.Debug(err);
                    throw new InstrumentArgumentException(err, ex);
                }
            }
        }

        /// <summary>
        /// Prepares an online run without starting it, and StartSubscribed starts it. Unlike the
        /// Start* methods it does not check deployed, keeps file names, and only turns off
        /// telemetry serial output, leaving Enable as given.
        /// </summary>
        public void Deploy(DeploymentConfig deploymentConfig, string[] extDeploymentConfig = null)
        {
            try
            {
                SaveDefaults();
                for (int i = 0; i < deploymentConfig.PlanConfig.Length; i++)
                {
                    deploymentConfig.PlanConfig[i].SerialOutputEnabled = true;
                    if (deploymentConfig.TmAvgConfig != null && deploymentConfig.TmAvgConfig[i].Enable)
                    {
                        deploymentConfig.TmAvgConfig[i].SerialOutputEnabled = false;
                    }
                }

                bbpDriver.SetDeployConfig(deploymentConfig);

                if (extDeploymentConfig != null)
                    bbpDriver.SetDeployConfig(extDeploymentConfig);

                bbpDriver.Cmd.Save(SettingType.ALL);
                configStr = bbpDriver.Cmd.GetAllStr();
            }
            catch (Exception ex)
            {
                var err = bbpDriver.Cmd.GetError();
                if (err.Contains("No error"))
                    throw;
                else
                {
                    log.Debug(err);
                    throw new InstrumentArgumentException(err, ex);
                }
            }
        }

        /// <summary>
        /// Starts the instrument, subscribes to the data stream and marks the object deployed;
        /// pairs with Deploy.
        /// </summary>
        public void StartSubscribed()
        {
            try
            {
                bbpDriver.Cmd.Start();
                onlineDataSubscriber = DataSourceBuilder.DataObservableFrom(!IsSerialPort ? (ILink)this.bbpDataLink : this.bbpSerialLink).Subscribe(this);

                deployed = true;
                StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.Measuring)));
            }
            catch (Exception ex)
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                {
                    log.Debug(msg);
                    throw new InstrumentArgumentException(msg, ex);
                }
            }
        }


        /// <summary>
        /// Sensor, compass and AdCont measurements follow one pattern: a LinkServer on the command
        /// link, a cleared line buffer so no partial line from an earlier run is joined on, a fiber
        /// subscription made before the instrument starts sending, then the start command and the
        /// server. Only one such measurement can run at a time, because they share measureServer,
        /// inDataSubscriber and lineBuffer.
        /// </summary>
        public void StartMeasureSensor()
        {
            if (IsSerialPort)
                measureServer = new LinkServer(bbpSerialLink);
            else
                measureServer = new LinkServer(bbpLink);

            lineBuffer.Clear();
            inDataSubscriber = measureServer.InDataChannel.Subscribe(fiber, HandleSensorData);
            bbpDriver.StartMeasureSensor();
            measureServer.Start();
            deployed = true;
            StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.Measuring)));
        }
        /// <summary>
        /// internalAveraging, fileName and hasAhrs are passed straight to the driver's compass
        /// command.
        /// </summary>
        public void StartMeasureCompass(int internalAveraging = 1, string fileName = "", bool hasAhrs = false)
        {
            if (IsSerialPort)
                measureServer = new LinkServer(bbpSerialLink);
            else
                measureServer = new LinkServer(bbpLink);

            lineBuffer.Clear();
            inDataSubscriber = measureServer.InDataChannel.Subscribe(fiber, HandleCompassData);
            bbpDriver.StartMeasureCompass(internalAveraging, fileName, hasAhrs);
            measureServer.Start();
            deployed = true;
            StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.Measuring)));
        }

        public void StartMeasureAdCont()
        {
            if (IsSerialPort)
                measureServer = new LinkServer(bbpSerialLink);
            else
                measureServer = new LinkServer(bbpLink);

            lineBuffer.Clear();
            inDataSubscriber = measureServer.InDataChannel.Subscribe(fiber, HandleAdContData);
            bbpDriver.StartMeasureAdCont();
            measureServer.Start();
            deployed = true;
            StatusChannel.Publish(new StatusEventArgs(this, AddState(InstrumentStatus.Measuring)));
        }

        /// <summary>
        /// Runs on the fiber. Every complete line is published as text; lines that are empty or
        /// contain '%' or 'OK' are not parsed, and parse failures are logged and skipped, so one
        /// bad line does not stop the stream.
        /// </summary>
        void HandleCompassData(RawDataEventArgs raw)
        {
            lineBuffer.Append(raw.Data);

            string line;
            while ((line = lineBuffer.NextLine()) != null)
            {
                LineDataChannel.Publish(new LineDataEventArgs { LineData = line });

                if (!line.Contains("%") && !line.Contains("OK") && line.Length > 0)
                {
                    try
                    {
                        // The second argument is true whenever the syntax is anything other than
                        // NmeaChecksum.
                        var compass = Parser.DataModelSerializer.DeserializeCompass(protocol.Str2Cmd(line), protocol.SyntaxType != SyntaxType.NmeaChecksum);

                        compassDataChannel.Publish(new CompassDataEventArgs { CompassData = compass });
                    }
                    catch (Exception ex)
                    {
                        log.WarnFormatEx(ex, "Unable to parse Compass data  ({0}) ", line);
                    }
                }
            }
        }

        void HandleSensorData(RawDataEventArgs raw)
        {
            lineBuffer.Append(raw.Data);

            string line;
            while ((line = lineBuffer.NextLine()) != null)
            {
                LineDataChannel.Publish(new LineDataEventArgs { LineData = line });

                // Unlike the compass handler, empty lines are not filtered out and reach the
                // parser, where a failure is only logged.
                if (!line.Contains("%") && !line.Contains("OK"))
                {
                    try
                    {
                        var sensor = Parser.DataModelSerializer.DeserializeSensor(protocol.Str2Cmd(line), protocol.SyntaxType != SyntaxType.NmeaChecksum);

                        sensorDataChannel.Publish(new SensorDataEventArgs { SensorData = sensor });
                    }
                    catch (Exception ex)
                    {
                        log.WarnFormatEx(ex, "Unable to parse Sensor data  ({0}) ", line);
                    }
                }
            }
        }

        /// <summary>
        /// Lines are not echoed to LineDataChannel here. The inner NMEA content of each remaining
        /// line is split into key=value parameters and mapped onto AdCont.
        /// </summary>
        void HandleAdContData( RawDataEventArgs raw)
        {
            lineBuffer.Append(raw.Data);

            string line;
            while ((line = lineBuffer.NextLine()) != null)
            {
                if (!line.Contains("%") && !line.Contains("OK"))
                {
                    try
                    {
                        var pnor = Helper.Parse<AdCont>(CommandLine.Parse(line.GetInnerNmeaContent(BBPDefines.NmeaId), CommandLine.ParamSyntaxType.KeyValue, true));
                        AdContDataChannel.Publish(new AdContDataEventArgs { AdContData = pnor });
                    }
                    catch (Exception ex)
                    {
                        log.WarnFormatEx(ex, "Unable to parse AdCont data  ({0}) ", line);
                    }
                }
            }
        }

        #region IObserver<BaseData> Members
        /// <summary>
        /// Completion and errors of the stream are ignored; the subscription lasts until Stop
        /// disposes it.
        /// </summary>
        public void OnCompleted()
        {
            
        }

        public void OnError(Exception error)
        {
           
        }

        /// <summary>
        /// Routes each record by its runtime type to the matching channel; records of any other
        /// type are dropped.
        /// </summary>
        public void OnNext(Core.Data.Models.BaseData value)
        {
            Core.Common.TypeSwitch.Do(value, 
              Core.Common.TypeSwitch.Case<Core.Data.Models.AvgData>(x => AvgDataChannel.Publish(x)),
              Core.Common.TypeSwitch.Case<Core.Data.Models.BurstData>(x => BurstDataChannel.Publish(x)),
              Core.Common.TypeSwitch.Case<Core.Data.Models.BottomTrackData>(x => BottomTrackDataChannel.Publish(x)));
        }
        #endregion  

        #region IObserver<BaseData, byte[]> Members

        /// <summary>
        /// Raw bytes of the online stream are republished unchanged.
        /// </summary>
        public void OnRaw(byte[] raw)
        {
            RawDataChannel.Publish(raw);
        }
        #endregion  

        /// <summary>
        /// Inside this method the parameter named log hides the logger field. SEC logs over TCP
        /// come straight from the SEC driver. Every other log is first saved on the instrument as
        /// &lt;name&gt;.log and then fetched over FTP, so that path needs a TCP connection.
        /// </summary>
        public void DownloadLog(LogType log, string localFilePath)
        {
            if (log == LogType.Sec && !IsSerialPort)
            {
                secDriver.DownloadLogAsync(localFilePath).Wait();
                return;
            }

            string remotePath = log.GetStringValue() + ".log";

            try
            {
                bbpDriver.Cmd.SaveLog(log.GetStringValue(), remotePath);
            }
            catch (TimeoutException ex)
            {
                // A timeout while saving the log is rethrown with a hint to close any open FTP
                // session.
                throw new TimeoutException("Unable to download dump Log. Make sure FTP session is closed.", ex);
            }

            DownloadFile(localFilePath, remotePath);
        }

        /// <summary>
        /// Downloads a support archive over HTTP from the instrument's address into localFilePath
        /// and returns its file name, which is built from the nickname and a local timestamp. The
        /// folder and name are joined with a backslash.
        /// </summary>
        public string GetSupportFile(string localFilePath)
        {
            var supporturl = "http://" + IP +  "/cgi-bin/cgi_getSupport";
            string filename = "CalsatraSupport_" + this.GetNickName() + "_" + DateTime.Now.ToString("yyyy-MM-dd-HH-mm-ss") + ".tar.gz";
            string localfile = localFilePath + "\\" + filename;
            var client = new WebClient();
            client.DownloadFile(supporturl, localfile);

            return filename;
        }

        /// <summary>
        /// Uploads firmware through the SEC driver. On success the continuation reboots the
        /// instrument, finds it again, reconnects and formats the recorder. Returns false when the
        /// SEC upgrade reports failure, and true after the reconnect attempt otherwise.
        /// </summary>
        public Task<bool> UpgradeFirmwareAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress, bool setdefault = true, bool loadConfiguration = false)
        {
            // Token and address are taken before the upgrade, because ResetConnection and the
            // reconnect replace them; building the token needs the cached configuration.
            var myToken = GetToken();
            var myIP = IP;
            Func<Task<bool>, bool> continuation = t =>
                {
                    if (t.Result)
                    {
                        this.secDriver.Reboot();
                        Thread.Sleep(1000);
                        ResetConnection();

                        // Progress shows 10 once the reboot is under way; discovery then reports
                        // 50 to 99.
                        progress.Report(new UpgradeProgress(UpgradeStateType.Restarting, 10));
                        
                        Thread.Sleep(5000);
                        
                        IInstrumentToken token = null;
                        // Discovery counts from 50: up to 50 attempts about a second apart (i =
                        // 50..99), each reported as its percentage. It matches on MAC address and
                        // serial number, so the instrument is found even if it comes back at
                        // another address.
                        int i = 50;
                        do
                        {
                            progress.Report(new UpgradeProgress(UpgradeStateType.Restarting, i));
                            List<IInstrumentToken> tokenList = new InstrumentDiscovery().Discover(e => e.MacAddress.SequenceEqual(myToken.MacAddress) && e.SN == myToken.SN);
                            if (tokenList.Count > 0)
                            {
                                progress.Report(new UpgradeProgress(UpgradeStateType.Restarting, 100));
                                token = tokenList.First();
                                ipaddress = token.IpAddress;
                                Connect(setdefault, loadConfiguration);
                                break;
                            }
                            Thread.Sleep(1000);
                            i++;
                        } while (i<100);

                        progress.Report(new UpgradeProgress(UpgradeStateType.Restarting, 100));

                        // If discovery found nothing, the previous address is tried once.
                        if (!connected)
                        {
                            ipaddress = myIP;
                            Connect(setdefault, loadConfiguration);
                        }
                        
                        if (connected)
                        {
                            var done = false;
                            var formatProgress = 0;
                            // Progress ticker while formatting: +10 each second, wrapping through
                            // % 100 (90, then 0, then 10). It stops once done is set after
                            // FormatRecorder returns.
                            Task.Run(() => {
                                while (!done)
                                {
                                    Thread.Sleep(1000);
                                    formatProgress += 10;
                                    progress.Report(new UpgradeProgress(UpgradeStateType.Formatting, formatProgress % 100));
                                }
                                progress.Report(new UpgradeProgress(UpgradeStateType.Formatting, 100));
                            }, cancellationToken);
                            
                            // DVL firmware is switched to command mode before formatting.
                            if (IsAnyDvl())
                            {
                                GetBaseDriver<IBBPDriver>().SwitchToCommandMode();
                            }

                            FormatRecorder(true);
                            done = true;
                            if (setdefault)
                            {
                                SaveDefaults();
                                ReloadAllConfiguration();
                            }
                            progress.Report(new UpgradeProgress(UpgradeStateType.Formatting, 100));
                        }
                        upgrading = false;
                        return true;
                    }
                    return false;
                };
            // Set before the SEC upgrade starts, so the watchdog reports the reboot as
            // Disconnected.
            upgrading = true;
            return secDriver.UpgradeFirmwareAsync(fileName, cancellationToken, progress).ContinueWith(continuation);
        }

        public Task<bool> UploadFileAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress) {
            return secDriver.UploadFileAsync(fileName, cancellationToken, progress);
        }

        /// <summary>
        /// Resets all settings on the instrument to its defaults and saves them, so the reset
        /// persists.
        /// </summary>
        public void SaveDefaults()
        {
            try
            { 
                bbpDriver.Cmd.SetDefault(SettingType.ALL);
                bbpDriver.Cmd.Save(SettingType.ALL);
            }
            catch
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg);
            }
        }
        /// <summary>
        /// Erases recorded data, then reloads the configuration and defaults, since the recorder
        /// state and file count are part of what is cached.
        /// </summary>
        public void EraseRecorder()
        {
            try 
            {
                bbpDriver.Cmd.Erase();

                ReloadAllConfiguration();
            } 
            catch 
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg );
            }
        }

        /// <summary>
        /// Formats the recorder and reloads; setdefault decides whether the cached defaults are
        /// replaced.
        /// </summary>
        public void FormatRecorder(bool setdefault = true)
        {
            try 
            {
                bbpDriver.Cmd.Format();
                ReloadAllConfiguration(setdefault);
            } 
            catch 
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg );
            }
        }

        /// <summary>
        /// size goes to whichever partition command matches the firmware's file system, as decided
        /// by HasNewFileSystem.
        /// </summary>
        public void PartitionRecorder(int size = 512)
        {
            try 
            {
                if (HasNewFileSystem())
                {
                    bbpDriver.Cmd.SecPartition2edge(size);            
                }
                else
                {
                    bbpDriver.Cmd.SecPartition2(size);            
                }
            } 
            catch 
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg );
            }

        }

        #region Hardware configuration
        /// <summary>
        /// Read-modify-write of the user setup, so only the pressure offset changes; only the USER
        /// settings are saved.
        /// </summary>
        public void SetPressureOffset(double pressureOffset)
        {
            try
            {
                var mycfg = bbpDriver.Cmd.GetUserSetup();
                mycfg.PressureOffset = pressureOffset;
                bbpDriver.Cmd.SetUserSetup(mycfg);
                bbpDriver.Cmd.Save(SettingType.USER);
            }
            catch
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg );
            }
        }

        public double GetPressureOffset()
        {
            try
            {
                var mycfg = bbpDriver.Cmd.GetUserSetup();
                return mycfg.PressureOffset;
            }
            catch
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg);
            }
        }

        /// <summary>
        /// Uses the current absolute pressure reading as the offset. Readings from 9.0 to 11.0
        /// inclusive are accepted: 10.1 is stored, while 8.9 throws before anything is written.
        /// </summary>
        public void SetZeroPressure()
        {
            double abs;
            try
            {
                 abs = bbpDriver.Cmd.ReadAbsPressure();
            }
            catch
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg);
            }

            if (abs < 9.0 || abs > 11.0)
                throw new InvalidOperationException("Invalid setting. Valid range is 9 to 11");
            SetPressureOffset(abs);
        }

        /// <summary>
        /// DVL user-config counterpart of SetPressureOffset, also saving only the USER settings.
        /// </summary>
        public void SetAlignmentOffset(double alignmentOffset)
        {
            try
            {
                var mycfg = bbpDriver.Cmd.GetDvlUserConfig();
                mycfg.AlignmentOffset = alignmentOffset;
                bbpDriver.Cmd.SetDvlUserConfig(mycfg, false);
                bbpDriver.Cmd.Save(SettingType.USER);
            }
            catch
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg );
            }
        }

        public double GetAlignmentOffset()
        {
            try
            {
                var mycfg = bbpDriver.Cmd.GetDvlUserConfig();
                return mycfg.AlignmentOffset;
            }
            catch
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg );
            }
        }

        /// <summary>
        /// Needs at least three values. Each is truncated toward zero by the int cast, so 12.7
        /// becomes 12 and -3.9 becomes -3. The user setup is written and saved twice.
        /// </summary>
        public void SetCompassOffset(double[] compassOffset)
        {
            try
            {
                BBPUserConfig mycfg = bbpDriver.Cmd.GetUserSetup();
                mycfg.Hx = (int)compassOffset[0];
                mycfg.Hy = (int)compassOffset[1];
                mycfg.Hz = (int)compassOffset[2];
                bbpDriver.Cmd.SetUserSetup(mycfg);
                bbpDriver.Cmd.Save(SettingType.USER);
                bbpDriver.Cmd.SetUserSetup(mycfg);
                bbpDriver.Cmd.Save(SettingType.USER);

            }
            catch
            {
                var msg = bbpDriver.Cmd.GetError();
                if (msg.Contains("No error"))
                    throw;
                else
                    throw new InvalidOperationException(msg );
            }
        }

        /// <summary>
        /// Returns the stored offsets as doubles; they are whole numbers because SetCompassOffset
        /// stores ints.
        /// </summary>
        public double[] GetCompassOffset()
        {
            var mycfg = bbpDriver.Cmd.GetUserSetup();
            return new[] { (double)mycfg.Hx, (double)mycfg.Hy, (double)mycfg.Hz };
        }

        #endregion

        /// <summary>
        /// Refreshes the cached AD reading exposed by ADState.
        /// </summary>
        public void UpdateAdState()
        {
            adState = bbpDriver.Cmd.GetAd();
        }

        public void SetTime(DateTime dateTime)
        {
            bbpDriver.Cmd.SetTime(dateTime);
        }
        
        public string GetAllStr()
        {
            return bbpDriver.Cmd.GetAllStr();
        }

        public void Tag(string comment, int clk)
        {
            bbpDriver.Cmd.Tag(comment, clk);
        }

        public void WakeUp(bool wait)
        {
            bbpDriver.Cmd.WakeUp(wait);
        }

        public DateTime GetTime()
        {
            return bbpDriver.Cmd.GetTime();
        }

        /// <summary>
        /// The cached license list is read again after each change so Licenses stays current;
        /// DeploymentLimits keeps its earlier cache.
        /// </summary>
        public void AddLicense(string license)
        {
            bbpDriver.Cmd.AddLicense(license);
            licenses = bbpDriver.Cmd.ListLicenses();
        }

        public void RemoveLicense(string license)
        {
            bbpDriver.Cmd.DeleteLicense(license);
            licenses = bbpDriver.Cmd.ListLicenses();
        }

        public void UpdateLicenses()
        {
            licenses = bbpDriver.Cmd.ListLicenses();
        }

        /// <summary>
        /// Builds a discovery-style token from the cached configuration, so it needs a prior
        /// reload; the serial number is formatted with the invariant culture.
        /// </summary>
        public IInstrumentToken GetToken()
        {
            return  new InstrumentToken
            {
                IpAddress = IP,
                MacAddress = Configuration.BoardInfo.MacAddr,
                Name = Configuration.BBPInfo.Id.InstrumentName,
                NickName = Configuration.SECConfiguration.HostName,
                Netmask = new IPAddress(Configuration.SECConfiguration.IPv4Netmask),
                SN = Configuration.BBPInfo.Id.SerialNumber.ToString(CultureInfo.InvariantCulture),
                Frequency = Configuration.BBPInfo.Sensors.Frequency,
                FirmwareVersion =
                    new Version(Configuration.BBPInfo.Hardware.FWVersion,
                                Configuration.BBPInfo.Hardware.FWVersionMinor),
                PasswordProtected = false
            };
        }

        /// <summary>
        /// Changes the cached hostname and pushes the whole network config through the SEC driver,
        /// so it needs a TCP connection.
        /// </summary>
        public void SetNickName(string name)
        {
            Configuration.SECConfiguration.HostName = name;
            secDriver.SetNetworkConfig(Configuration.SECConfiguration);
        }

        /// <summary>
        /// Reads the cached hostname, trimmed of surrounding whitespace.
        /// </summary>
        public string GetNickName()
        {
            return Configuration.SECConfiguration.HostName.Trim();
        }

        public string Username { get; set; }

        public string Password { get; set; }

        public void SetCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }
        /// <summary>
        /// Appends text to the instrument log named by logType's string value.
        /// </summary>
        public void WriteLog(LogType logType, string text)
        {
            bbpDriver.Cmd.AddLog(logType.GetStringValue(), text);
        }
        //============================================================
		/// <summary>
		/// Allow to configure the TCP KeepAlive values for a Socket (connection).
		/// </summary>
		/// <param name="keepAliveTime">
		/// The keep-alive time, in milliseconds, of no activity until the first keep-alive packet is sent.
		/// </param>
		/// <param name="keepAliveInterval">
		/// The interval, in milliseconds, between when successive keep-alive packets are sent if no acknowledgment is received.
		/// </param>
        private void SetSocketKeepAliveValues( TcpClient client, int keepAliveTime, int keepAliveInterval )
		{
			// Packs the Windows keep-alive structure as three uints: the on flag, the idle time
			// and the interval, both in milliseconds.
			uint dummy = 0; // length = 4
			byte[] inOptionValues = new byte[System.Runtime.InteropServices.Marshal.SizeOf( dummy ) * 3]; // size of (uint 0,uint keepalivetime, uint keepaliveinterval)
			
			BitConverter.GetBytes( (uint)( 1 ) ).CopyTo( inOptionValues, 0 );
			BitConverter.GetBytes( (uint)keepAliveTime ).CopyTo( inOptionValues, Marshal.SizeOf( dummy ) );
			BitConverter.GetBytes( (uint)keepAliveInterval ).CopyTo( inOptionValues, Marshal.SizeOf( dummy ) * 2 );
			// IOControl(KeepAliveValues) is Windows-only; the socket options below set the same on every platform (in seconds)
			client.Client.SetSocketOption(SocketOptionLevel.Socket, SocketOptionName.KeepAlive, true);
			// These socket options take whole seconds, so milliseconds are divided and floored at
			// 1: 5000 gives 5, 1000 gives 1 and 500 gives 1.
			client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveTime, Math.Max(1, keepAliveTime / 1000));
			client.Client.SetSocketOption(SocketOptionLevel.Tcp, SocketOptionName.TcpKeepAliveInterval, Math.Max(1, keepAliveInterval / 1000));
		}

        //============================================================

        #region Deployment Configuration Limits

        public IList<DeployConfigLimitKey> GetDeployConfigLimitKey()
        {
            // Limit strings have the form (a;b;c); parentheses and quotes are stripped and the
            // parts parsed. The keys are every combination of frequency, bandwidth and multiplexor
            // flag, so 2 frequencies, 2 bandwidths and "(0;1)" give 8 keys.
            List<DeployConfigLimitKey> deployConfigLimitKeys = new List<DeployConfigLimitKey>();
            int[] frequencyLimits = DeploymentLimits.PlanLimits[0].Frequency.Trim(new[] { '(',')'}).Split(new[]{';'}, StringSplitOptions.RemoveEmptyEntries).Select(x => int.Parse(x)).ToArray();

            Bandwidth[] bandwidthSelectionLimits = DeploymentLimits.ProfileLimits[0].BandwidthSelection.Trim(new[] { '(', ')' }).Replace("\"", "")
                .Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => (Bandwidth)Enum.Parse(typeof(Bandwidth), x)).ToArray();

            // Each multiplexor entry is parsed as an integer, and any nonzero value means true.
            bool[] multiplexorSelectionLimits = DeploymentLimits.ProfileLimits[0].MultiplexorSelection.Trim(new[] {'(', ')'}).Split(new[] { ';' }, StringSplitOptions.RemoveEmptyEntries)
                .Select(x => Convert.ToBoolean(Convert.ToInt16(x))).ToArray();

            foreach (int frequencyLimit in frequencyLimits)
            {
                foreach (Bandwidth bandwidthSelectionLimit in bandwidthSelectionLimits)
                {
                    foreach (bool multiplexorSelectionLimit in multiplexorSelectionLimits)
                    {
                        deployConfigLimitKeys.Add(new DeployConfigLimitKey() { Frequency = frequencyLimit, Bandwidth = bandwidthSelectionLimit, Multiplexor = multiplexorSelectionLimit});
                    }
                }                
            }
            return deployConfigLimitKeys;
        }

        /// <summary>
        /// Builds a default config for one key, with power level -20 and NPings halved for
        /// frequency 250, and asks the instrument for the resulting limits. Each call writes and
        /// saves that config on the instrument.
        /// </summary>
        public InstrumentConfigLimit GetInstrumentConfigLimit(DeployConfigLimitKey deployConfigLimitKey)
        {
            var deployConfig = GetDefaultConfig();
            
            deployConfig.ProfileConfig[0].PowerLevel = -20;

            deployConfig.PlanConfig[0].Frequency = deployConfigLimitKey.Frequency;
            deployConfig.ProfileConfig[0].BandwidthSelection = deployConfigLimitKey.Bandwidth;
            deployConfig.ProfileConfig[0].MultiplexorSelection = deployConfigLimitKey.Multiplexor;
            
            if (deployConfigLimitKey.Frequency == 250)
            {
                // Halving keeps at least one ping: 5 becomes 2 by integer division, and 1 becomes
                // 0, which is raised back to 1.
                deployConfig.ProfileConfig[0].NPings = (ushort)Math.Max(deployConfig.ProfileConfig[0].NPings / 2, 1);
            }

            // With two plans, the second plan and profile get the same settings.
            if (deployConfig.PlanConfig.Count() == 2)
            {
                // dual mode addition
                deployConfig.ProfileConfig[1].PowerLevel = -20;

                deployConfig.PlanConfig[1].Frequency = deployConfigLimitKey.Frequency;
                deployConfig.ProfileConfig[1].BandwidthSelection = deployConfigLimitKey.Bandwidth;
                deployConfig.ProfileConfig[1].MultiplexorSelection = deployConfigLimitKey.Multiplexor;

                if (deployConfigLimitKey.Frequency == 250)
                {
                    deployConfig.ProfileConfig[1].NPings = (ushort)Math.Max(deployConfig.ProfileConfig[1].NPings / 2, 1);
                }
            }

            var bbpConfigLimits = GetDeployConfigLimits(deployConfig);
            return new InstrumentConfigLimit
                       {
                           Key = deployConfigLimitKey, 
                           PlanConfigLimits = bbpConfigLimits.PlanLimits, 
                           ProfileConfigLimits = bbpConfigLimits.ProfileLimits, 
                           BurstConfigLimits = bbpConfigLimits.BurstConfigLimits, 
                           BurstHrConfigLimits = bbpConfigLimits.BurstHrConfigLimits,
                           EchoSounderConfigLimits = bbpConfigLimits.EchoSounderConfigLimits,
                           BTConfigLimits = bbpConfigLimits.BTConfigLimits,
                           TmAvgConfigLimits = bbpConfigLimits.TmAvgLimits,
                           TmBottomTrackConfigLimits = bbpConfigLimits.TmBottomTrackLimits,
                           WaveProcessingConfigLimits = bbpConfigLimits.WaveProcessingConfigLimits,
                           TmWaveConfigLimits = bbpConfigLimits.TmWaveConfigLimits,
                           AlternateConfigLimits = bbpConfigLimits.AlternateLimits,
                           LadcpConfigLimits = bbpConfigLimits.LadcpLimits,
                           MiscConfigLimits = bbpConfigLimits.MiscLimits
            };
        }

        /// <summary>
        /// Issues one config write and limit query per key, leaving the last key's config saved on
        /// the instrument.
        /// </summary>
        public IList<InstrumentConfigLimit> GetInstrumentConfigLimit()
        {
            List<InstrumentConfigLimit> instrumentConfigLimits = new List<InstrumentConfigLimit>();
            var lKeys = GetDeployConfigLimitKey();
            foreach (var lKey in lKeys)
            {
                instrumentConfigLimits.Add(GetInstrumentConfigLimit(lKey));
            }
            return instrumentConfigLimits;
        }

        #endregion

        public void StopMeasurement()
        {
            bbpDriver.StopMeasurement();
        }

        /// <summary>
        /// Starts measuring with the current settings, without subscribing to data or setting
        /// deployed.
        /// </summary>
        public void Start()
        {
            log.Debug(MethodBase.GetCurrentMethod().Name);
            try
            {
                bbpDriver.Cmd.Start();
            }
            catch (Exception ex)
            {
                var err = bbpDriver.Cmd.GetError();
                if (err.Contains("No error"))
                    throw;
                else
                {
                    log.Debug(err);
                    throw new InstrumentArgumentException(err, ex);
                }
            }
        }

        /// <summary>
        /// True when the SEC reports that the recorder needs formatting.
        /// </summary>
        public bool FormatRequired()
        {
            return bbpDriver.Cmd.GetSecMisc().RecorderFormat;
        }


    }
}
