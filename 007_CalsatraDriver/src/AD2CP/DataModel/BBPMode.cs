// Calsatra.Driver.AD2CP.DataModel/BBP/BBPMode.cs

using System.ComponentModel;

namespace Calsatra.Driver.AD2CP.DataModel
{
	/// <summary>
	/// BBP Mode.
	/// </summary>
	public enum BBPMode
	{
		/// <summary>
		/// Unknown.
		/// </summary>
		[Description("Unknown")]
		Unknown = -1,
		/// <summary>
		/// Firmware Upgrade.
		/// </summary>
		[Description("Firmware Upgrade")]
		FirmwareUpgradeMode = 0,
		/// <summary>
		/// Measurement.
		/// </summary>
		[Description("Measurement")]
		MeasurementMode = 1,
		/// <summary>
		/// Command.
		/// </summary>
		[Description("Command")]
		CommandMode = 2,
		/// <summary>
		/// Deployment.
		/// </summary>
		[Description("Deployment")]
		DeploymentMode = 3,
		/// <summary>
		/// Data Retrieva.
		/// </summary>
		[Description("Data Retrieval")]
		DataRetrievalMode = 4,
		/// <summary>
		/// Confirmation.
		/// </summary>
		[Description("Confirmation")]
		ConfirmationMode = 5,
		/// <summary>
		/// Network FTP.
		/// </summary>
		[Description("Network Ftp")]
		NetworkFtpMode = 6,
		/// <summary>
		/// Pre-deployment.
		/// </summary>
		[Description("Pre-deployment")]
		PreDeploymentMode = 8,
		/// <summary>
		/// Measurement in confirmation mode.
		/// </summary>
		[Description("Measurement (confim)")]
		ConfirmationMeasurementMode = 9,
		/// <summary>
		/// Deployment in confirmation mode.
		/// </summary>
		[Description("Deployment (confirm)")]
		ConfirmationDeploymentMode = 10,
		/// <summary>
		/// Pre-deployment in confirmation mode.
		/// </summary>
		[Description("Pre-deployment (confirm)")]
		ConfirmationPreDeploymentMode = 11
	}

	/// <summary>
	/// BBP wakeup reason.
	/// </summary>
	public enum BBPWakeupReason
	{
		/// <summary>
		/// Unknown.
		/// </summary>
		[Description("Unknown")]
		Unknown = -1,
		/// <summary>
		/// Bad power.
		/// </summary>
		[Description("Bad Power")]
		BadPower = 0,
		/// <summary>
		/// Power on.
		/// </summary>
		[Description("Power On")]
		PowerOn = 1,
		/// <summary>
		/// Break.
		/// </summary>
		[Description("Break")]
		Break = 2,
		/// <summary>
		/// Real time clock (deployment)
		/// </summary>
		[Description("Real-time Clock")]
		RealTimeClock = 4
	}

}
