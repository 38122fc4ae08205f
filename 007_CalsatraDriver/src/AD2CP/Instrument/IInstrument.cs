// Calsatra.Driver.AD2CP/Instrument/IInstrument.cs

using Calsatra.Core.Data.Models;
using Calsatra.Driver.AD2CP.BBP;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.FTP;
using Calsatra.Driver.AD2CP.SEC;
using Calsatra.Driver.Driver.Instrument;
using Retlang.Channels;
using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Calsatra.Driver.AD2CP.Instrument
{
	/// <summary>
	/// Intrument status.
	/// </summary>
	[Flags]
	public enum InstrumentStatus
	{
		/// <summary>
		/// Instrument not connected.
		/// </summary>
		Reset = 0,
		/// <summary>
		/// Disconnected from instrument.
		/// </summary>
		Disconnected = 1 << 0,
		/// <summary>
		/// Disconnect caused by server by busy Bbp.
		/// </summary>
		DisconnectedByServer = 1 << 2,
		/// <summary>
		/// Bbp is connected.
		/// </summary>
		BBPConnected = 1 << 3,
		/// <summary>
		/// Sec is connected.
		/// </summary>
		SECConnected = 1 << 4,
		/// <summary>
		/// Ftp is connected.
		/// </summary>
		FTPConnected = 1 << 5,
		/// <summary>
		/// Instrument is measuring.
		/// </summary>
		Measuring = 1 << 6,
		/// <summary>
		/// Firmware is being upgraded (SeaConfig's virtual instrument reports it).
		/// </summary>
		UpgradingFirmware = 1 << 7
	}

	/// <summary>
	/// Licences
	/// </summary>
	public enum License
	{
		/// <summary>
		/// Members have no explicit values and are numbered by position from 0: Production is 0,
		/// SpecialC 21, MultiFrequency 22. Inserting, removing or reordering a member renumbers
		/// every member after it.
		/// </summary>
		Production,
		AverageMode,
		BurstMode,
		BottomTrack,
		HighResolution,
		Altimeter,
		WaveMode,
		/// <summary>
		/// DualLowFreq is 7 and DualHighFreq 9, with Calibration (8) between them.
		/// </summary>
		DualLowFreq,
		Calibration,
		DualHighFreq,
		/// <summary>
		/// The recorder members are not in size order: Recorder64Gb is 10, Recorder16Gb 11,
		/// Recorder128Gb 14 and Recorder256Gb 15. Keep this order rather than sorting it.
		/// </summary>
		Recorder64Gb,
		Recorder16Gb,
		VerticalVelocity,
		IceMeasurement,
		Recorder128Gb,
		Recorder256Gb,
		EchoSounder,
		Burst5Beams,
		WaveProcessing,
		/// <summary>
		/// SpecialA, SpecialB and SpecialC are 19, 20 and 21.
		/// </summary>
		SpecialA,
		SpecialB,
		SpecialC,
		/// <summary>
		/// Multi-frequency echo sounder (SeaConfig asks for it; its feature number is not in the tree, taken as the next one).
		/// </summary>
		MultiFrequency,

	}

	/// <summary>
	/// Log.
	/// </summary>
	public enum LogType
	{
		/// <summary>
		/// Instrument log.
		/// </summary>
		[StringValue("INST4321")]
		Instrument,
		/// <summary>
		/// Deployment log.
		/// </summary>
		[StringValue("DEPLOYMENT")]
		Deployment,
		/// <summary>
		/// System log.
		/// </summary>
		[StringValue("SYS")]
		System,
		/// <summary>
		/// SEC log.
		/// </summary>
		Sec,
	}

	/// <summary>
	/// Instrument inteface.
	/// </summary>
	public interface IInstrument : IInstrumentDriver<DeploymentConfig>, IDisposable
	{
		/// <summary>
		/// Gets the Licences
		/// </summary>
		/// <value>The licences.</value>
		List<LicenseItem> Licenses { get; }

		/// <summary>
		/// Gets the state of the AD
		/// </summary>
		/// <value>The AD state.</value>
		AD ADState { get; }

		/// <summary>
		/// Gets the configuration.
		/// </summary>
		/// <value>The configuration.</value>
		AD2CPConfiguration Configuration { get; }

		/// <summary>
		/// Gets the deployment limits.
		/// </summary>
		/// <value>The limits.</value>
		BBPConfigLimits DeploymentLimits { get; }

		/// <summary>
		/// Gets the DVL limits.
		/// </summary>
		/// <value>The limits.</value>
		BBPDvlConfigLimits DvlLimits { get; }

		/// <summary>
		/// Gets or sets the type of the sntax.
		/// </summary>
		/// <value>The type of the snytax.</value>
		SyntaxType SyntaxType { get; set; }

		/// <summary>
		/// Gets or sets the username.
		/// </summary>
		/// <value>The username.</value>
		string Username { get; set; }

		/// <summary>
		/// Gets or sets the password.
		/// </summary>
		/// <value>The password.</value>
		string Password { get; set; }

		/// <summary>
		/// Gets the status.
		/// </summary>
		/// <value>The status.</value>
		InstrumentStatus Status { get; }

		/// <summary>
		/// Gets the state BBP.
		/// </summary>
		BBPStateEx BbpStateEx {
			get;
		}

		/// <summary>
		/// Gets the config string.
		/// </summary>
		string ConfigStr { get; }

		/// <summary>
		/// Gets the burst Channel.
		/// </summary>
		IChannel<BurstData> BurstDataChannel { get; }

		/// <summary>
		/// Gets the bottom track Channel.
		/// </summary>
		/// <value>The bottom track data channel.</value>
		IChannel<BottomTrackData> BottomTrackDataChannel { get; }
		/// <summary>
		/// Gets the line Channel.
		/// </summary>
		IChannel<LineDataEventArgs> LineDataChannel { get; }

		/// <summary>
		/// Gets the compass Channel.
		/// </summary>
		IChannel<CompassDataEventArgs> CompassDataChannel { get; }

		/// <summary>
		/// Gets the sensor Channel.
		/// </summary>
		IChannel<SensorDataEventArgs> SensorDataChannel { get; }

		/// <summary>
		/// Gets the adcont Channel.
		/// </summary>
		IChannel<AdContDataEventArgs> AdContDataChannel { get; }

		/// <summary>
		/// Gets the status channel.
		/// </summary>		
		IChannel<StatusEventArgs> StatusChannel { get; }



		/// <summary>
		/// Gets the deployment count.
		/// </summary>
		int DeploymentCount { get; }


		/// <summary>
		/// Gets the instrument base driver of specified typename.
		/// </summary>
		/// <typeparam name="T">Base driver interface type.</typeparam>
		T GetBaseDriver<T>() where T : class;

		/// <summary>
		/// Returns a copy of the instrument state
		/// </summary>
		/// <returns>The token.</returns>
		IInstrumentToken GetToken();

		/// <summary>
		/// Sets the name of the nick.
		/// </summary>
		/// <param name="name">Name.</param>
		void SetNickName(string name);

		/// <summary>
		/// Sets the credentials.
		/// </summary>
		/// <param name="username">Username.</param>
		/// <param name="password">Password.</param>
		void SetCredentials(string username, string password);

		/// <summary>
		/// IsHighPowerStack  returns true if AD2CP uses high power 14V stack.
		/// MAX_DEPTH license becomes obsolete on high power stack.
		/// </summary>
		bool IsHighPowerStack();

		/// <summary>
		/// IsAHRSInstalled  returns true if AD2CP with AHRS.
		/// </summary>
		bool IsAhrsInstalled();
		/// <summary>
		/// IsDVL returns true if DVL firmware is installed.
		/// </summary>
		bool IsDvl();
		/// <summary>
		/// IsNLRDvl returns true if NLR DVL firmware is installed.
		/// </summary>
		bool IsNLRDvl();
		/// <summary>
		/// IsAnyDvl returns true if DVL or NLR Dvl firmware is installed.
		/// </summary>
		bool IsAnyDvl();
		/// <summary>
		/// IsSignature returns true if Signature firmware is installed.
		/// </summary>
		bool IsSignature();
		/// <summary>
		/// IsAwac returns true AWAC firmware is installed.
		/// </summary>
		bool IsAwac();
		/// <summary>
		/// IsIce returns true if Ice firmware is installed.
		/// </summary>
		bool HasIceFirmware();
		/// <summary>
		/// IsInternalTest returns true if Internal Test firmware is installed.
		/// </summary>
		bool HasInternalTestFirmware();




		/// <summary>
		/// Adds the license.
		/// </summary>
		/// <param name="license">License.</param>
		void AddLicense(string license);

		/// <summary>
		/// Updates the licenses.
		/// </summary>
		void UpdateLicenses();

		/// <summary>
		/// Writes the log.
		/// </summary>
		/// <param name="logType">Log type.</param>
		/// <param name="text">Text.</param>
		void WriteLog(LogType logType, string text);

		/// <summary>
		/// Starts the deployment test.
		/// </summary>
		/// <param name="deploymentConfig">Deployment config.</param>
		/// <param name="extDeploymentConfig">Ext deployment config.</param>
		void StartDeploymentTest(DeploymentConfig deploymentConfig, string[] extDeploymentConfig);

		/// <summary>
		/// Starts the deployment test.
		/// </summary>
		void StartDeploymentTest();

		/// <summary>
		/// Starts the deployment online.
		/// </summary>
		/// <param name="deploymentConfig">Deployment config.</param>
		/// <param name="extDeploymentConfig">Ext deployment config.</param>
		void StartDeploymentOnline(DeploymentConfig deploymentConfig, string[] extDeploymentConfig);

		/// <summary>
		/// Starts the deployment online using raw BBP commands.
		/// </summary>
		/// <param name="commands">Raw BBP commands.</param>
		void StartDeploymentOnline(string[] commands);

		/// <summary>
		/// Starts the dvl.
		/// </summary>
		/// <param name="dvlConfig">DVL config.</param>
		void StartDvl(BBPDvlConfig dvlConfig);

		/// <summary>
		/// Sets the config.
		/// </summary>
		/// <param name="deploymentConfig">Deployment config.</param>
		void SetDeployConfig(DeploymentConfig deploymentConfig);

		/// <summary>
		/// Sets the config, useful if we want to use specific commands.
		/// </summary>
		/// <param name="commands">Deployment commands.</param>
		void SetDeployConfig(string[] commands);

		/// <summary>
		/// Gets the config limit.
		/// </summary>
		/// <returns>The config limit.</returns>
		BBPConfigLimits GetDeployConfigLimits(DeploymentConfig deploymentConfig);

		/// <summary>
		/// Determines if is telemetry enabled is the specified config.
		/// </summary>
		/// <returns><c>true</c> if is telemetry enable is the specified config; otherwise, <c>false</c>.</returns>
		/// <param name="deploymentConfig">Deployment config.</param>
		bool IsTelemetryEnabled(DeploymentConfig deploymentConfig);

		/// <summary>
		/// Determines if is wave telemetry enabled is the specified config.
		/// </summary>
		/// <returns><c>true</c> if is wave telemetry enable is the specified config; otherwise, <c>false</c>.</returns>
		/// <param name="deploymentConfig">Deployment config.</param>
		bool IsWaveTelemetryEnabled(DeploymentConfig deploymentConfig);

		/// <summary>
		/// Starts the deployment with the specified configuration
		/// </summary>
		/// <param name="time">The deployment time (timespan between time of call and start of measurement</param>
		/// <param name="deploymentConfig">The deployment configuration</param>
		/// <param name="extDeploymentConfig">Additional raw bbp deployment commands</param>
		TimeSpan StartDeployment(DateTime time, DeploymentConfig deploymentConfig, string[] extDeploymentConfig);


		/// <summary>
		/// Stops the FTP session.
		/// </summary>
		void StopFtpSession();

		/// <summary>
		/// Downloads the data file.
		/// </summary>
		/// <returns><c>true</c>, if data file was downloaded, <c>false</c> otherwise.</returns>
		/// <param name="localFile">Local file.</param>
		/// <param name="remoteFile">Remote file.</param>
		bool DownloadFile(string localFile, string remoteFile);

		/// <summary>
		/// Downloads the data file asynchronously.
		/// </summary>
		/// <returns>A task.</returns>
		/// <param name="remoteFile">Remote file.</param>
		/// <param name="localFile">Local file.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <param name="progress">Progress.</param>
		Task DownloadAsync(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress);

		/// <summary>
		/// Downloads the data file asynchronously.
		/// </summary>
		/// <returns>A task.</returns>
		/// <param name="remoteFile">Remote file.</param>
		/// <param name="localFile">Local file.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <param name="progress">Progress.</param>
		Task DownloadAsyncSerial(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress);


		/// <summary>
		/// Downloads the log.
		/// </summary>
		/// <param name="log">Log.</param>
		/// <param name="localFilePath">Local file path.</param>
		void DownloadLog(LogType log, string localFilePath);

		/// <summary>
		/// Gets the support file.
		/// </summary>
		/// <returns>The support file.</returns>
		/// <param name="localFilePath">Local file path.</param>
		string GetSupportFile(string localFilePath);

		/// <summary>
		/// Sets the alignment offset.
		/// </summary>
		/// <param name="alignmentOffset">Angle (in degree).</param>
		void SetAlignmentOffset(double alignmentOffset);

		/// <summary>
		/// Gets the alignment offset.
		/// </summary>
		/// <returns>The alignment offset.</returns>
		double GetAlignmentOffset();

		/// <summary>
		/// Sets the compass offset.
		/// </summary>
		/// <param name="compassOffset">Compass offset.</param>
		void SetCompassOffset(double[] compassOffset);

		/// <summary>
		/// Gets the compass offset.
		/// </summary>
		/// <returns>The compass offset.</returns>
		double[] GetCompassOffset();


		/// <summary>
		/// Starts the measure sensor.
		/// </summary>
		void StartMeasureSensor();

		/// <summary>
		/// Starts the measure AD cont.
		/// </summary>
		void StartMeasureAdCont();

		/// <summary>
		/// Starts the measure compass.
		/// </summary>
		/// <param name="internalAveraging">Internal averaging.</param>
		/// <param name="fileName">File name.</param>
		/// <param name="hasAhrs">If set to <c>true</c> has ahrs.</param>
		void StartMeasureCompass(int internalAveraging = 1, string fileName = "", bool hasAhrs = false);

		/// <summary>
		/// Gets the state.
		/// </summary>
		void UpdateAdState();


		/// <summary>
		/// Gets the files.
		/// </summary>
		/// <returns>The file list.</returns>
		List<RemoteFile> GetFiles();

		/// <summary>
		/// Gets the default config.
		/// </summary>
		/// <returns>The default configuration.</returns>
		DeploymentConfig GetDefaultConfig();

		/// <summary>
		/// Gets the DVL default config.
		/// </summary>
		/// <returns>The default configuration.</returns>
		BBPDvlConfig GetDefaultDvlConfig();

		/// <summary>
		/// Gets the instrument config limit key.
		/// </summary>
		/// <returns>The instrument config limit key.</returns>
		IList<InstrumentConfigLimit> GetInstrumentConfigLimit();

		/// <summary>
		/// Gets the instrument config limit for the specific key.
		/// </summary>
		/// <returns>The instrument config limit.</returns>
		/// <param name="key">Key.</param>
		InstrumentConfigLimit GetInstrumentConfigLimit(DeployConfigLimitKey key);

		/// <summary>
		/// Gets the deployment config limit key.
		/// </summary>
		/// <returns>The deployment config limit key.</returns>
		IList<DeployConfigLimitKey> GetDeployConfigLimitKey();


		/// <summary>
		/// Upgrades the firmware async.
		/// </summary>
		/// <returns>A task.</returns>
		/// <param name="fileName">File name.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <param name="progress">Progress.</param>
		/// <param name="setdefault">If set to <c>true</c> set default configuration.</param>
		/// <param name="loadConfiguration">If set to <c>true</c> load configuration.</param>
		Task<Boolean> UpgradeFirmwareAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress, Boolean setdefault = true, Boolean loadConfiguration = false);

		/// <summary>
		/// Uploads the file async.
		/// </summary>
		/// <returns>A task.</returns>
		/// <param name="fileName">File name.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <param name="progress">Progress.</param>
		Task<Boolean> UploadFileAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress);


		/// <summary>
		/// Gets the clock drift.
		/// </summary>
		/// <returns>The clock drift.</returns>
		TimeSpan GetClockDrift();

		/// <summary>
		/// Returns true if a Format of the bbp is required to prepare the file system. 
		/// This happens if the file system is from older firmware revision and need upgrade.
		/// </summary>
		/// <returns>The required.</returns>
		bool FormatRequired();

		/// <summary>
		/// Zero the pressure measurement.
		/// </summary>
		void SetZeroPressure();



	}
}
