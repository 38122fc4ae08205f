// Calsatra.Driver.AD2CP/Common/Common.cs

namespace Calsatra.Driver.AD2CP.Common
{
	/// <summary>
	/// Upgrade state change, see OnUpgradeProgress event.
	/// </summary>
	public enum UpgradeStateType
	{
		/// <summary>
		/// File is uploading.
		/// </summary>
		Uploading = 0x00,
		/// <summary>
		/// Firmware is upgrading.
		/// </summary>
		Upgrading = 0x01,
		/// <summary>
		/// Restarting the instrument
		/// </summary>
		Restarting = 0x02,
		/// <summary>
		/// Formatting the instrument
		/// </summary>
		Formatting = 0x03,

	}
}
