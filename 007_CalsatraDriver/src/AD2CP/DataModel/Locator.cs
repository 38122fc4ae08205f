// Calsatra.Driver.AD2CP.DataModel/BBP/Locator.cs

using System.ComponentModel;


namespace Calsatra.Driver.AD2CP.DataModel
{
	/// <summary>
	/// Instrument led lights.
	/// </summary>
	public enum LEDStatus
	{
		/// <summary>
		/// LEDs are on until switched off by command.
		/// </summary>
		[Description("On")]
		ON = 0x0000,

		/// <summary>
		/// LEDs are off.
		/// </summary>
		[Description("Off")]
		OFF = 0x0001,

		/// <summary>
		/// LEDs are on for continously 24 hours.
		/// </summary>
		[Description("On for 24 hours")]
		ON24H = 0x0002


	}
}
