// Calsatra.Driver.AD2CP.DataModel/Recorder/WaveProcessing.cs
using System;

namespace Calsatra.Driver.AD2CP.DataModel
{
	/// <summary>
	/// The wave processing to apply on BT data
	/// </summary>
	public enum WaveProcessingMode
	{
		/// <summary>
		/// Single Velocity Profile with Uniform Current Profile
		/// </summary>
		SUV = 0x00,
		/// <summary>
		/// Multi-Layer Mod of SUV
		/// </summary>
		MLMST = 0x01
	}
}
