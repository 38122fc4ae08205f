// Calsatra.Driver.AD2CP.DataModel/Recorder/Other.cs

using System;
using System.ComponentModel;

namespace Calsatra.Driver.AD2CP.DataModel
{



	/// <summary>
	/// Instrument orientation.
	/// </summary>
	public enum Orientation
	{
		/// <summary>
		/// Auto X up/down.
		/// </summary>
		[Description("Auto X up/down")]
		AUTOXUPDOWN = 0x0,
		/// <summary>
		/// Auto Y up/down.
		/// </summary>
		[Description("Auto Y up/down")]
		AUTOYUPDOWN = 0x1,
		/// <summary>
		/// Auto Z up/down.
		/// </summary>
		[Description("Auto Z up/down")]
		AUTOZUPDOWN = 0x2,
		/// <summary>
		/// Fixed Z up.
		/// </summary>
		[Description("Z up")]
		ZUP = 0x3,
		/// <summary>
		/// Fixed Z down.
		/// </summary>
		[Description("Z down")]
		ZDOWN = 0x4,
		/// <summary>
		/// Fixed X up.
		/// </summary>
		[Description("X up")]
		XUP = 0x5,
		/// <summary>
		/// Fixed X down.
		/// </summary>
		[Description("X down")]
		XDOWN = 0x6,
		/// <summary>
		/// Fixed Y up.
		/// </summary>
		[Description("Y up")]
		YUP = 0x7,
		/// <summary>
		/// Fixed Y down.
		/// </summary>
		[Description("Y down")]
		YDOWN = 0x8,
		/// <summary>
		/// Auto 3D.
		/// Reserved.
		/// Uses IMU if equipped from 3rd. generation firmware, 
		/// otherwise compass and Z clinometer is used. 
		/// </summary>
		[Description("Auto 3D")]
		AUTO3D = 0x9,
		/// <summary>
		/// AHRS 3D.
		/// Used on CP, Burst, Average if installed from 3rd generation firmware. Record used if not available.
		/// </summary>
		[Description("AHRS 3D")]
		AHRS3D = 0xA

	}




	/// <summary>
	/// Type of Measurement
	/// </summary>
	public enum MeasurementType
	{
		/// <summary>
		/// ProfilePing agregates over one measurment over a period of time, result is taken.
		/// </summary>
		Profile,
		/// <summary>
		/// BurstPing takes different sample over a measurement at a higher rate.
		/// </summary>
		Burst
	}
}
