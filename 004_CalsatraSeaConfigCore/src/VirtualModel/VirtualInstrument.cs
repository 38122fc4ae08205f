/*
 * Simulates an instrument in memory behind the IInstrument interface, answering from a
 * VirtualInstrumentConfig instead of a device. Identity, hardware, licence and limit queries read
 * that config object. A few setters write back into it, so their changes show through
 * Configuration and through any token that wraps the instance. Connection, deployment and clock
 * are plain fields and offsets, and the deployed flag feeds BbpStateEx. Only StartDeploymentTest
 * with a config produces data: a timer publishes generated AvgData and a raw byte block on the
 * Retlang channels until Stop disposes it.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using System.Timers;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.FTP;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.Driver.AD2CP.SEC;
using Calsatra.Driver.Driver.Instrument;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using Retlang.Channels;
using System.Text;
using System.IO;
using Calsatra.Driver.AD2CP.Common;
using Timer = System.Threading.Timer;
using InstrumentStatus = Calsatra.Driver.AD2CP.Instrument.InstrumentStatus;

namespace Calsatra.SeaConfig.Core.VirtualModel
{
    public class VirtualInstrument : IInstrument
    {
        private bool deployed;
        private InstrumentStatus status;
        private VirtualInstrumentConfig config;
        private string configStr = "";
        private bool connected;
        /// <summary>
        /// In-memory log store keyed by log type. The constructor seeds Deployment and Instrument
        /// with one line each, WriteLog appends, and DownloadLog writes one type's list to disk.
        /// </summary>
        private Dictionary<LogType, List<string>> logs = new Dictionary<LogType, List<string>>();
        /// <summary>
        /// Created by StartDeploymentTest and disposed by Stop. It stays null until a test
        /// deployment with a config has started, which is why Stop uses a null-conditional call.
        /// </summary>
        private Timer dataGeneratorTimer;
        /// <summary>
        /// Each channel is created once per instance and exposed through a getter-only property, so
        /// subscribers attached before a deployment keep receiving what is published later.
        /// </summary>
        private IChannel<LineDataEventArgs> lineDataChannel = new Channel<LineDataEventArgs>();
        private IChannel<CompassDataEventArgs> compassDataChannel = new Channel<CompassDataEventArgs>();
        private IChannel<SensorDataEventArgs> sensorDataChannel = new Channel<SensorDataEventArgs>();
        private IChannel<AdContDataEventArgs> adContDataChannel = new Channel<AdContDataEventArgs>();
        private IChannel<byte[]> rawDataChannel = new Channel<byte[]>();
        private IChannel<AvgData> avgDataChannel = new Channel<AvgData>();
        private IChannel<BurstData> burstDataChannel = new Channel<BurstData>();
        private IChannel<BottomTrackData> bottomTrackDataChannel = new Channel<BottomTrackData>();
        private IChannel<StatusEventArgs> statusChannel = new Channel<StatusEventArgs>();
        private readonly IPAddress ipAddress;

        /// <summary>
        /// The config is stored by reference, so later writes such as SetNickName, AddLicense or
        /// SetDefaultDeployConfiguration also change the caller's object.
        /// </summary>
        public VirtualInstrument(IPAddress ipAddress,VirtualInstrumentConfig config)
        {
            this.ipAddress = ipAddress;
            try
            {
                this.config = config;
                logs.Add(LogType.Deployment, new List<string> { "Tested deployment" });
                logs.Add(LogType.Instrument, new List<string> { "Tested initialization" });
            }
            catch (Exception)
            {
                throw;
            }
        }

        /// <summary>
        /// A new AD2CPConfiguration is built from the current config fields on every read, so it
        /// reflects changes made through SetNickName or AddLicense.
        /// </summary>
        public AD2CPConfiguration Configuration => new AD2CPConfiguration() { BBPInfo = config.HardwareInfo,BoardInfo =  config.BoardInfo,RecorderState = config.RecorderState,SECConfiguration = config.SECConfiguration,Licenses = config.Licenses};

        public BBPConfigLimits DeploymentLimits => config.BBPConfigLimits;

        public BBPDvlConfigLimits DvlLimits => config.BBPDvlConfigLimits;

        /// <summary>
        /// The values are kept in Username and Password; no other member of this class reads them.
        /// </summary>
        public void SetCredentials(string username, string password)
        {
            Username = username;
            Password = password;
        }

        public string Username { get; set; }

        public string Password { get; set; }

        public SyntaxType SyntaxType { get; set; }

        /// <summary>
        /// Writes into config.SECConfiguration.HostName, which GetNickName and Configuration read
        /// back; the token's NickName is a separate value.
        /// </summary>
        public void SetNickName(string name)
        {
            config.SECConfiguration.HostName = name;
        }

        public void Tag(string comment, int clk)
        {
            throw new NotImplementedException();
        }

        public string GetNickName()
        {
            return config.SECConfiguration.HostName;
        }

        public void SetConfiguration(DeploymentConfig instrumentConfig)
        {
            throw new NotImplementedException();
        }

        
        public void Start()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always reports zero drift, because GetTime is derived from the wall clock.
        /// </summary>
        public TimeSpan GetClockDrift()
        {
            return new TimeSpan(0);
        }

        /// <summary>
        /// Creates the list for a log type on first use, so any LogType can be written. Entries are
        /// kept in call order with no limit.
        /// </summary>
        public void WriteLog(LogType logType, string text)
        {
            if (!logs.ContainsKey(logType))
                logs.Add(logType, new List<string>());
            logs[logType].Add(text);
        }

        public int DeploymentCount { get => 0; }

        public IChannel<LineDataEventArgs> LineDataChannel
        {
            get { return lineDataChannel; }
        }
        public IChannel<CompassDataEventArgs> CompassDataChannel
        {
            get { return compassDataChannel; }
        }
        public IChannel<SensorDataEventArgs> SensorDataChannel
        {
            get { return sensorDataChannel; }
        }
        public IChannel<AdContDataEventArgs> AdContDataChannel
        {
            get { return adContDataChannel; }
        }
        public IChannel<byte[]> RawDataChannel
        {
            get { return rawDataChannel; }
        }
        public IChannel<AvgData> AvgDataChannel
        {
            get { return avgDataChannel; }
        }
        public IChannel<BurstData> BurstDataChannel
        {
            get { return burstDataChannel; }
        }
        public IChannel<BottomTrackData> BottomTrackDataChannel
        {
            get { return bottomTrackDataChannel; }
        }
        public IChannel<StatusEventArgs> StatusChannel
        {
            get { return statusChannel; }
        }

        /// <summary>
        /// SetTime stores the requested clock value and the wall time at which it was set, and
        /// GetTime adds the elapsed wall time to it. Both fields start at construction time, so
        /// before any SetTime call the clock follows DateTime.Now.
        /// </summary>
        DateTime internalStartTime = DateTime.Now;
        DateTime timeToSetInternalStartTime = DateTime.Now;

        public T GetBaseDriver<T>() where T : class
        {
            throw new NotImplementedException();
        }

        public bool IsHighPowerStack()
        {
            return true;
        }

        public bool IsAhrsInstalled()
        {
            return true;
        }

        /// <summary>
        /// Firmware versions 4000 to 4999 inclusive count as DVL. For example, FWVersion 4123 gives
        /// true and 5000 gives false.
        /// </summary>
        public bool IsDvl()
        {
            return config.HardwareInfo.Hardware.FWVersion >= 4000 && config.HardwareInfo.Hardware.FWVersion <= 4999;
        }

        /// <summary>
        /// Applies the same inclusive range test to 1000 to 1999, so IsDvl and IsNLRDvl can never
        /// both be true for one version.
        /// </summary>
        public bool IsNLRDvl()
        {
            return config.HardwareInfo.Hardware.FWVersion >= 1000 && config.HardwareInfo.Hardware.FWVersion <= 1999;
        }

        public bool IsAnyDvl()
        {
            return IsDvl() || IsNLRDvl();
        }

        public bool IsSignature()
        {
            return true;
        }

        public bool HasIceFirmware()
        {
            return true;
        }

        public bool HasInternalTestFirmware()
        {
            return true;
        }

        public DeploymentConfig InstrumentConfig { get; }

        /// <summary>
        /// Only sets the flag. The arguments are ignored and nothing is published on StatusChannel,
        /// unlike Disconnect.
        /// </summary>
        public void Connect(bool setdefault = false, bool loadConfiguration = true)
        {
            connected = true;
        }

        public void Disconnect()
        {
            // Publishing Disconnected on StatusChannel lets subscribers react to the change.
            connected = false;
            status = InstrumentStatus.Disconnected;
            StatusChannel.Publish(new StatusEventArgs(this, status));
        }

        public void WakeUp(bool wait = true)
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Stored in the shared config object; GetDefaultConfig hands it out through
        /// ObjectCopier.Clone.
        /// </summary>
        public void SetDefaultDeployConfiguration(DeploymentConfig deploymentConfig)
        {
            config.DefaultConfig = deploymentConfig;
        }

        public List<RemoteFile> GetFiles()
        {
            // Returns a fixed pair of 100-byte entries named from the serial number, each stamped
            // with the current time. For serial 1234 these are S1234A001_unset.ad2cp and
            // S1234A001_unset.cfg.
            return new List<RemoteFile>() { new RemoteFile($"S{Configuration.BBPInfo.Id.SerialNumber}A001_unset.ad2cp", 100, DateTime.Now), new RemoteFile($"S{Configuration.BBPInfo.Id.SerialNumber}A001_unset.cfg", 100, DateTime.Now) };
        }

        public BBPInfo BBPInfo
        {
            get { return config.HardwareInfo; }
        }

        public List<LicenseItem> Licenses
        {
            get { return config.Licenses; }
        }

        public IPAddress IP
        {
            get { return ipAddress; }
        }

        public string SerialPort { get; }

        public int BaudRate { get; }

        public AD ADState { get; } = new AD();

        public BBPStateEx BbpStateEx
        {
            // Built fresh on each read. Mode follows the deployed flag, CurrentTime comes from
            // GetTime so it includes any SetTime offset, and the wake-up reason is always PowerOn.
            get { return new BBPStateEx() { Mode = deployed ? BBPMode.DeploymentMode : BBPMode.CommandMode, CurrentTime = GetTime(), Wakeup = BBPWakeupReason.PowerOn }; }
        }

        public SECConfiguration SECConfiguration { 
            get { return config.SECConfiguration; } 
        }

        public bool Connected
        {
            get { return connected; }
        }

        public bool Deployed
        {
            get { return deployed; }
        }

        /// <summary>
        /// SerialPort is getter-only and the constructor never assigns it, so it stays null and
        /// this returns false.
        /// </summary>
        public bool IsSerialPort => !string.IsNullOrEmpty(SerialPort);

        public TimeSpan StartDeployment(DateTime time, DeploymentConfig deploymentConfig, string[] extDeploymentConfig)
        {
            // Marks the instance deployed and returns the delay from now until the requested
            // start; both configs are ignored. A start time in the past gives a negative TimeSpan,
            // for example about -30 s for a time 30 s ago.
            deployed = true;

            return time - DateTime.Now;
        }

        public void Stop(bool reloadConfig = false)
        {
            // Disposing the timer stops further AvgData publishing. The null-conditional covers
            // the case where no test deployment with a config has run, and disposing an already
            // disposed timer is harmless.
            dataGeneratorTimer?.Dispose();
            deployed = false;
        }

        public void StopMeasurement()
        {
            throw new NotImplementedException();
        }

        public InstrumentState GetInstrumentState()
        {
            throw new NotImplementedException();
        }

        public void StopFtpSession() { }

        public bool DownloadFile(string localFile, string remoteFile)
        {
            if (remoteFile.Contains(remoteFile))
            {
                // FileMode.Create creates the local file or truncates it, so each download
                // replaces the earlier contents with the fixed text below.
                using (FileStream fileStream = new FileStream(localFile, FileMode.Create, FileAccess.Write))
                {
                    // Fixed ASCII command-response text is written in place of real remote
                    // content; it doesn't depend on the value of remoteFile.
                    string instStr = "GETCLOCKSTR,TIME=\"2013-11-29 12:31:15\"\r\n" +
                                     "ID,STR=\"999999\",SN=999999 \r\n" +
                                     "GETHW,FW=2132,FPGA=117,DIGITAL=\"H-0\",INTERFACE=\"D-1\",ANALOG=\"C-3\",SENSOR=\"D-0\"\r\n" +
                                     "BOARDSENSGET,AV=23,NB=3,HF=75\r\n" +
                                     "GETPLAN,MIAVG=600,AVG=1,DIAVG=0,VD=0,MV=10,SA=35.0,BURST=0,MIBURST=120,DIBURST=0,SV=1500.00,FN=\"S999999A084_unset.ad2cp\",SO=0,FREQ=75\r\n" +
                                     "GETAVG,NC=60,CS=5.00,BD=1.00,CY=\"BEAM\",PL=-9.0,AI=60,VP=0.000,VR=2.50,DF=3,NPING=20,NB=0,CH=0,MUX=0,BW=\"BROAD\",BT=0\r\n" +
                                     "GETUSER,POFF=0.00,DECL=0.00,HX=0,HY=0,HZ=0\r\n" +
                                     "GETINST,BR=9600,RS=232,LED=1,ORIENT=\"XUP\"";
                    var info = Encoding.ASCII.GetBytes(instStr);
                    fileStream.Write(info, 0, info.Length);
                }
                // Returns true once the text is written and the using block has closed the stream.
                return true;
            }
            return false;
        }

        public Task DownloadAsync(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress)
        {
            // Completes without writing anything to localFile and never reports progress.
            return Task.Run(() => { });
        }

        public Task DownloadAsyncSerial(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress)
        {
            return Task.Run(() => { });
        }

        public void DownloadLog(LogType log, string localFilePath)
        {           
            // Opens or creates the target file even when the log type has no entries, in which
            // case nothing is written. Each entry is followed by Environment.NewLine.
            using (FileStream fileStream = new FileStream(localFilePath, FileMode.OpenOrCreate, FileAccess.Write))
            {
                if (logs.ContainsKey(log))
                {

                    foreach (string str in logs[log])
                    {
                        var bytes = Encoding.ASCII.GetBytes(str + Environment.NewLine);
                        fileStream.Write(bytes, 0, bytes.Length);
                    }
                }
            }
        }

        /// <summary>
        /// Returns an empty string and writes no file.
        /// </summary>
        public string GetSupportFile(string localFilePath)
        {
            return "";
        }

        public DeploymentConfig GetDefaultConfig()
        {
            // Returns the result of ObjectCopier.Clone on the stored default instead of the
            // config's own object.
            return ObjectCopier.Clone<DeploymentConfig>(config.DefaultConfig);
        }

        public BBPDvlConfig GetDefaultDvlConfig()
        {
            return ObjectCopier.Clone<BBPDvlConfig>(config.DefaultDvlConfig);
        }

        public Task<bool> UpgradeFirmwareAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress, bool setdefault = true, bool loadConfiguration = false)
        {
            // Reports success without doing any work; the file name, token and progress reporter
            // are not used.
            return Task.Run(() =>
            {
                return true;
            });
        }

        public Task<bool> UploadFileAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress)
        {
            return Task.Run(() =>
            {
                return true;
            });
        }

        /// <summary>
        /// Starts generated test data: a timer publishes one 12-byte raw block and one AvgData per
        /// tick. Beam count, cell count, velocity range and interval all come from the first
        /// ProfileConfig entry, so that list needs at least one entry or indexing throws.
        /// </summary>
        public void StartDeploymentTest(DeploymentConfig deploymentConfig, string[] extDeploymentConfig)
        {
            // The velocity range is scaled by 10 so Random can work in integers; for example,
            // VelocityRange 2.5 gives 25.
            int velrange = (int)(deploymentConfig.ProfileConfig[0].VelocityRange * 10);
            // A due time of zero makes the first tick fire at once, and later ticks repeat every
            // AverageInterval seconds. The callback captures deploymentConfig and reads
            // ProfileConfig[0] on every tick, so later changes to that object affect later ticks.
            dataGeneratorTimer = new Timer(new TimerCallback((object state) => {
                ProfileData profileData = new ProfileData((int)deploymentConfig.ProfileConfig[0].NBeams, (int)deploymentConfig.ProfileConfig[0].NCells);
                profileData.Timestamp = DateTime.Now;
                // The arrays are indexed flat over NBeams times NCells; for example, 4 beams by 30
                // cells fills indexes 0 to 119.
                for (int i = 0; i < profileData.NBeams * profileData.NCells; i++)
                {
                    // With velrange 25, Next(-25, 25) yields -25 to 24, which scales to -2.5 to
                    // 2.4. Velocity, amplitude and correlation each use a new Random built from
                    // the same seed expression, so a cell's three values come from equally seeded
                    // generators.
                    profileData.Velocity[i] = (float)(new Random(i + DateTime.Now.Millisecond * i * i).Next(-velrange, velrange) * 0.1f);
                    // Upper bounds of Next are exclusive, so amplitude runs from 0 to 254 and
                    // correlation from 0 to 99.
                    profileData.Amplitude[i] = (byte)new Random(i + DateTime.Now.Millisecond * i * i).Next(0, 255);
                    profileData.Correlation[i] = (byte)new Random(i + DateTime.Now.Millisecond * i * i).Next(0, 100);

                }

                // Sensor values are whole numbers from fresh unseeded Random instances with
                // exclusive upper bounds, so Battery is always 11. Acceleration and magnetic flux
                // are fixed vectors.
                SensorData sensorData = new SensorData()
                {
                    Timestamp = DateTime.Now,
                    Pitch = new Random().Next(0, 20),
                    Roll = new Random().Next(10, 20),
                    Heading = new Random().Next(10, 20),
                    Battery = new Random().Next(11, 12),
                    Temperature = new Random().Next(5, 23),
                    Pressure = new Random().Next(10, 20),
                    Acceleration = new DataVector<float>(new float[] { 100, 200, 300 }),
                    MagneticFlux = new DataVector<float>(new float[] { 100, 200, 300 }),
                };

                rawDataChannel.Publish(new byte[12]);
                // On each tick the raw block is published first, then the AvgData pairing these
                // sensor and profile values.
                avgDataChannel.Publish(new AvgData() { SensorData = sensorData, ProfileData = profileData });
            }), null, TimeSpan.Zero, TimeSpan.FromSeconds(deploymentConfig.ProfileConfig[0].AverageInterval));

            deployed = true;
        }

        /// <summary>
        /// This overload and the other start methods below only set the deployed flag and publish
        /// nothing.
        /// </summary>
        public void StartDeploymentTest()
        {
            deployed = true;
        }

        public void StartDvl(BBPDvlConfig dvlConfig)
        {
            deployed = true;
        }

        public void StartMeasureSensor()
        {
            deployed = true;
        }

        public void StartMeasureCompass(int internalAveraging = 1, string fileName = "", bool hasAhrs = false)
        {
            deployed = true;
        }

        public void StartMeasureAdCont()
        {
            deployed = true;
        }

        public BoardInfo SecDetails { get { return config.BoardInfo; } }

        public void SaveDefaults() { }

        public void EraseRecorder() { }

        public void FormatRecorder(bool setdefault = true) { }

        public void PartitionRecorder(int size = 512) { }

        public void SetPressureOffset(double pressureOffset) { }

        public double GetPressureOffset()
        {
            return 0;
        }

        public void SetAlignmentOffset(double alignmentOffset) { }

        public double GetAlignmentOffset()
        {
            return 0;
        }

        public void SetCompassOffset(double[] compassOffset) { }

        public double[] GetCompassOffset()
        {
            return new double[3];
        }

        public void UpdateAdState()
        { }

        /// <summary>
        /// Example: calling SetTime(10:00) at wall time 09:00 makes GetTime at 09:05 return 10:05,
        /// before the local-time conversion.
        /// </summary>
        public void SetTime(DateTime dateTime)
        {
            internalStartTime = dateTime;
            timeToSetInternalStartTime = DateTime.Now;
        }

        public DateTime GetTime()
        {
            TimeSpan timeSpan = DateTime.Now - timeToSetInternalStartTime;
            // ToLocalTime converts according to the value's DateTimeKind; a value whose kind is
            // already Local is returned unchanged.
            return (internalStartTime + timeSpan).ToLocalTime();
        }

        public void AddLicense(string license)
        {
            // Appends to config.Licenses, the same list that Licenses and Configuration expose,
            // with fixed 0 and description values. A null list would throw here.
            Licenses.Add(new LicenseItem(license, 0, "New feature"));
        }

        public void UpdateLicenses() { }

        public IInstrumentToken GetToken()
        {
            // Wraps this instance instead of creating a new one, so the token's Connect and
            // GetInstrument return this same object.
            return new VirualInstrumentToken(this);
        }

        /// <summary>
        /// Always reports UpgradingFirmware, whatever the connection or deployment state.
        /// </summary>
        public InstrumentStatus Status { get { return InstrumentStatus.UpgradingFirmware; } }

        private DeploymentConfig deploymentConfig;

        /// <summary>
        /// Only stores the config; nothing else in this class reads the field.
        /// </summary>
        public void SetDeployConfig(DeploymentConfig deploymentConfig)
        {
            this.deploymentConfig = deploymentConfig;
        }

        public BBPConfigLimits GetDeployConfigLimits(DeploymentConfig deploymentConfig)
        {
            // Always returns null, whatever config is passed.
            return null;
        }

        public bool IsTelemetryEnabled(DeploymentConfig deploymentConfig)
        {
            // A null TmAvgConfig and an empty list both give false. Otherwise the result is true
            // as soon as one entry is enabled.
            if (deploymentConfig.TmAvgConfig != null)
            {
                return deploymentConfig.TmAvgConfig.Any(tmavgConfig => tmavgConfig.Enable);
            }
            return false;
        }

        public string ConfigStr
        {
            get { return configStr; }
        }

        public IList<InstrumentConfigLimit> InstrumentConfigLimits
        {
            get
            {
                return config.InstrumentConfigLimits;
            }
        }

        /// <summary>
        /// The explicit interface member returns the same list as InstrumentConfigLimits.
        /// </summary>
        IList<InstrumentConfigLimit> IInstrument.GetInstrumentConfigLimit()
        {
            return config.InstrumentConfigLimits;
        }

        public InstrumentConfigLimit GetInstrumentConfigLimit(DeployConfigLimitKey key)
        {
            // First throws InvalidOperationException when no limit has the key, and returns the
            // earliest entry when a key appears more than once.
            return config.InstrumentConfigLimits.First(x => x.Key == key);
        }

        public IList<DeployConfigLimitKey> GetDeployConfigLimitKey()
        {
            // Returns the keys in list order with duplicates kept, as a new list on each call.
            return config.InstrumentConfigLimits.Select(x => x.Key).ToList();
        }

        public void Dispose()
        {
            throw new NotImplementedException();
        }

        /// <summary>
        /// Always reports that no formatting is needed.
        /// </summary>
        public bool FormatRequired()
        {
            return false;
        }

        public void SetZeroPressure()
        {
            throw new NotImplementedException();
        }

        public void StartDeploymentOnline(DeploymentConfig deploymentConfig, string[] extDeploymentConfig)
        {
            throw new NotImplementedException();
        }

        public void StartDeploymentOnline(string[] commands)
        {
            throw new NotImplementedException();
        }

        public void SetDeployConfig(string[] commands)
        {
            throw new NotImplementedException();
        }

        public bool IsAwac()
        {
            throw new NotImplementedException();
        }

        public bool IsWaveTelemetryEnabled(DeploymentConfig deploymentConfig)
        {
            throw new NotImplementedException();
        }
    }
}
