namespace Calsatra.Driver.AD2CP.DataModel
{
	/// <summary>
	/// Battery status.
	/// </summary>
	public enum BatteryStatusType
	{
		/// <summary>
		/// There are no explicit values, so the codes follow declaration order from 0. Inserting a
		/// member shifts every later code.
		/// </summary>
		NotInCharger,
		InCharger,
		InChargerAndFullyCharged
	}
}
