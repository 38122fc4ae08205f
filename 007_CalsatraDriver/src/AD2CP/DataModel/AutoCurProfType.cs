// Calsatra.Driver.AD2CP.DataModel/BBP/AlternateConfig.cs



namespace Calsatra.Driver.AD2CP.DataModel
{
	/// <summary>
	/// Alternating mutliple configurations
	/// </summary>
	public enum AutoCurProfType
	{
		/// <summary>
		/// Explicit values fix the numeric codes, so 0 is OFF and 1 is ON whatever the declaration
		/// order.
		/// </summary>
		OFF = 0,
		ON = 1

	}
}
