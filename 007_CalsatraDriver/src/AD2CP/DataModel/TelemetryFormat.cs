// Calsatra.Driver.AD2CP.DataModel/Recorder/TelemetryFormat.cs


namespace Calsatra.Driver.AD2CP.DataModel
{
	/// <summary>
	/// Define available telemetry packet format on data recorder.
	/// </summary>
	public enum TelemetryFormatType : ushort
	{
		/// <summary>
		/// PND Like, AD2CP packet format
		/// </summary>
		DF3_BINARY = 0X3,
		/// <summary>
		/// Available for backwards compatibility with the Aquadopp Profiler.
		/// </summary>
		DF100_NMEA = 0X064,
		/// <summary>
		/// Speed,Direction, and Depth (3 cells).
		/// </summary>
		DF101_NMEA = 0X065,
		/// <summary>
		/// Speed,Direction, and Depth (SxD profiles).
		/// </summary>
		DF103_NMEA = 0X067,
		/// <summary>
		/// Speed,Direction, and Depth (Multi-cell)
		/// </summary>
		DF104_NMEA = 0X068,
		/// <summary>
		/// Replaces DF100.
		/// </summary>
		DF102_NMEA = 0X066,
		/// <summary>
		/// DATA. Full telemetry – telegram with wave data - no distance, ship or setup configuration in AD2CP_PRO telegram.
		/// </summary>
		DF150_PD0 = 0X096,

	}


	/// <summary>
	/// Define available telemetry packet format on data recorder for BT data.
	/// </summary>
	public enum TelemetryFormatBTType : ushort
	{
		/// <summary>
		/// PND Like, AD2CP packet format
		/// </summary>
		DF20_BINARY = 0X014,
		/// <summary>
		/// Nmea decimal format
		/// </summary>
		DF300_NMEA = 0X12C,
		/// <summary>
		/// Nmea binary format
		/// </summary>
		DF301_NMEA = 0X12D,
		/// <summary>
		/// Nmea sigature1000 ul format
		/// </summary>
		DF352_NMEA = 0X12E,
		/// <summary>
		/// Nmea clamps format
		/// </summary>
		DF303_NMEA = 0X12F,
		/// <summary>
		/// Nmea LADCP1000 format
		/// </summary>
		DF304_NMEA = 0X130,
		/// <summary>
		/// Nmea long range with velocity + distances.
		/// </summary>
		DF305_NMEA = 0X131,

	}


	/// <summary>
	/// Define available wave telemetry format on data recorder.
	/// </summary>
	public enum TelemetryFormatWaveType : ushort
	{
		/// <summary>
		/// DF500_AD2CP wave telemetry format.
		/// (wave packets)
		/// </summary>
		DF500_AD2CP = 0X1F4,
		/// <summary>
		/// DF501_NMEA wave telemetry format.
		/// </summary>
		DF501_NMEA = 0X1F5,
		/// <summary>
		/// DF502_PROLOG wave telemetry format.
		/// </summary>        
		DF502_PROLOG = 0X1F6
	}
}
