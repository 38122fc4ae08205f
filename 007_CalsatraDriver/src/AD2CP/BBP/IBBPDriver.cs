// Calsatra.Driver.AD2CP.BBP/IBBPDriver.cs

using System;
using System.Collections.Generic;
using Common.Logging;
using Calsatra.Driver.Link;
using System.Threading.Tasks;
using System.Threading;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Parser.Command;


namespace Calsatra.Driver.AD2CP.BBP
{
	/// <summary>
	/// Values for IBBPDriver.SyntaxType.
	/// </summary>
	public enum SyntaxType
	{
		Normal,
		Nmea,
		NmeaChecksum

	}


	/// <summary>
	/// Driver contract over ILink. It covers reading and writing deployment and DVL configs,
	/// starting and stopping measurements, switching to command mode and downloading files. It
	/// extends IDisposable, so the owner must dispose it. GetAllConfiguration is marked obsolete;
	/// its own doc points to GetDeployConfig. IncreaseFileCount defaults to an increment of 1.
	/// DownloadAsync takes a cancellation token and reports FileProgress, so callers can abort or
	/// track long transfers. Cmd exposes the lower-level IBBPCommandDriver.
	/// </summary>
	public interface IBBPDriver : IDisposable
	{
		/// <summary>
		/// Reference to the Link
		/// </summary>
		ILink Link { get; }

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
		/// Gets or sets the type of the sntax.
		/// </summary>
		/// <value>The type of the sntax.</value>
		SyntaxType SyntaxType { get; set; }



		/// <summary>
		/// Sets the protocol.
		/// </summary>
		/// <param name="prot">Prot.</param>
		void SetProtocol(BBPProtocol prot);

		/// <summary>
		/// Gets the hardware info.
		/// </summary>
		/// <returns>The hardware info.</returns>
		BBPInfo GetHardwareInfo();

		/// <summary>
		/// Gets the deployment config.
		/// </summary>
		DeploymentConfig GetDeployConfig(List<LicenseItem> licenseItems);

		/// <summary>
		/// Gets the default deploy config.
		/// </summary>
		DeploymentConfig GetDefaultDeployConfig(List<LicenseItem> licenseItems);

		/// <summary>
		/// Gets the DVL deploy config.
		/// </summary>
		BBPDvlConfig GetDvlConfig();

		/// <summary>
		/// Gets the default DVL deploy config.
		/// </summary>
		BBPDvlConfig GetDefaultDvlConfig();

		/// <summary>
		/// Gets the config limits.
		/// </summary>
		/// <param name="licenseItems">List of licence items</param>
		BBPConfigLimits GetConfigLimits(List<LicenseItem> licenseItems);

		/// <summary>
		/// Gets the DVL deploy config.
		/// </summary>		
		BBPDvlConfigLimits GetDvlConfigLimits();

		/// <summary>
		/// Increase current filecount by parameter.
		/// </summary>
		/// <param name="i">The increment.</param>
		void IncreaseFileCount(int i = 1);

		/// <summary>
		/// Configure deployment.
		/// </summary>
		/// <param name="config">Deploy config.</param>
		void SetDeployConfig(DeploymentConfig config);

		/// <summary>
		///  Configure deployment by string deployment commands.
		/// </summary>
		/// <param name="extDeploymentConfig">deployment commands list.</param>
		void SetDeployConfig(string[] extDeploymentConfig);

		/// <summary>
		/// Configure the dvl config.
		/// </summary>
		/// <param name="config">Config.</param>
		void SetDvlConfig(BBPDvlConfig config);

		/// <summary>
		/// Starts the measurement with Sensor service.
		/// </summary>
		void StartMeasureSensor();

		/// <summary>
		/// Starts the measurement with AdCont service.
		/// </summary>
		void StartMeasureAdCont();

		/// <summary>
		/// Starts the measurement with Sensor service.
		/// </summary>
		/// <param name="internalAveraging">Compass averaging samples interval.</param>
		/// <param name="fileName">file name to write compass samples on the BBP.</param>
		/// <param name="imu">If <c>true</c> use internal imu</param>
		void StartMeasureCompass(int internalAveraging, string fileName, bool imu = false);

		/// <summary>
		/// Starts the deployment.
		/// </summary>
		void StartDeployment();

		/// <summary>
		/// Stops the measurement.
		/// </summary>
		void StopMeasurement();

		/// <summary>
		/// Switch to Command Mode.
		/// </summary>
		bool SwitchToCommandMode();

		/// <summary>
		/// Downloads the specified data file.
		/// </summary>
		/// <param name="remoteFile">Remote file.</param>
		/// <param name="localFile">Local file.</param>
		/// <param name="cancellationToken">Cancellation token.</param>
		/// <param name="progress">Progress.</param>
		Task<Boolean> DownloadAsync(string remoteFile, string localFile, CancellationToken cancellationToken, IProgress<FileProgress> progress);

		/// <summary>
		/// Gets a value indicating whether this instance is measuring.
		/// </summary>
		/// <value><c>true</c> if this instance is measuring; otherwise, <c>false</c>.</value>
		bool IsMeasuring { get; }

		/// <summary>
		/// Instrument configuration. Please use GetDeployConfig
		/// </summary>
		/// <param name="licenseItems">List of licence items</param>
		[Obsolete()]
		BBPAllConfiguration GetAllConfiguration(List<LicenseItem> licenseItems);

		/// <summary>
		/// BLDC to get a simple state status of the BBP
		/// </summary>        
		BBPState InquireState();

		/// <summary>
		/// Gets the cmd.
		/// </summary>
		/// <value>The cmd.</value>
		IBBPCommandDriver Cmd { get; }

	}
}
