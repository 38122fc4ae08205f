/*
 * Names the data block types of this format. Every entry has main type BaseData, a subtype id and
 * 0 as its third argument, so blocks are told apart by subtype alone. ReadPdConfig, for example,
 * compares incoming subtypes with UserConfig, HeadConfig and HardwareConfig.
 */
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.Pd.Models
{
	public static class DataBlockTypes
	{
		/// <summary>
		/// 0xFFFF is wider than one byte, so it cannot come out of SensorSerializer, which takes
		/// the subtype from a single byte of the record.
		/// </summary>
		public static DataBlockType FullConfig = new DataBlockType(MainType.BaseData, 0xFFFF, 0);

		/// <summary>
		/// UserConfig, HeadConfig and HardwareConfig are the three parts that ReadPdConfig collects
		/// before it builds a PdConfig.
		/// </summary>
		public static DataBlockType UserConfig = new DataBlockType(MainType.BaseData, 0x0, 0);

		public static DataBlockType HeadConfig = new DataBlockType(MainType.BaseData, 0x4, 0);

		public static DataBlockType HardwareConfig = new DataBlockType(MainType.BaseData, 0x5, 0);

		public static DataBlockType AWACProfile = new DataBlockType(MainType.BaseData, 0x20, 0);

		/// <summary>
		/// The profiler variants for 3, 2 and 1 beams take the consecutive subtypes 0x21 to 0x23.
		/// </summary>
		public static DataBlockType AqpProfiler3Beams = new DataBlockType(MainType.BaseData, 0x21, 0);

		public static DataBlockType AqpProfiler2Beams = new DataBlockType(MainType.BaseData, 0x22, 0);

		public static DataBlockType AqpProfiler1Beams = new DataBlockType(MainType.BaseData, 0x23, 0);

		public static DataBlockType Continental3Beams = new DataBlockType(MainType.BaseData, 0x24, 0);

		public static DataBlockType WaveHeader = new DataBlockType(MainType.BaseData, 0x31, 0);

		public static DataBlockType WaveSample = new DataBlockType(MainType.BaseData, 0x30, 0);

		public static DataBlockType WaveSampleSUV = new DataBlockType(MainType.BaseData, 0x36, 0);

		/// <summary>
		/// Diagnostics shares subtype 0x42 with StageCheck, so a subtype comparison matches both.
		/// </summary>
		public static DataBlockType Diagnostics = new DataBlockType(MainType.BaseData, 0x42, 0);

		public static DataBlockType WaveEstimates = new DataBlockType(MainType.BaseData, 0x60, 0);

		public static DataBlockType WaveBandEstimates = new DataBlockType(MainType.BaseData, 0x61, 0);

		public static DataBlockType WaveSpectrum = new DataBlockType(MainType.BaseData, 0x62, 0);

		public static DataBlockType WaveFourierCoef = new DataBlockType(MainType.BaseData, 0x63, 0);

		public static DataBlockType CalsatraVariant = new DataBlockType(MainType.BaseData, 0x76, 0);

		public static DataBlockType AqdVelocity = new DataBlockType(MainType.BaseData, 0x01, 0);

		public static DataBlockType AqpDiagnosticsHeader = new DataBlockType(MainType.BaseData, 0x06, 0);

		public static DataBlockType VctVelocityHeader = new DataBlockType(MainType.BaseData, 0x12, 0);

		public static DataBlockType VctVelocity = new DataBlockType(MainType.BaseData, 0x10, 0);

		public static DataBlockType VctSystem = new DataBlockType(MainType.BaseData, 0x11, 0);

		public static DataBlockType VctrVlocityHeader = new DataBlockType(MainType.BaseData, 0x50, 0);

		public static DataBlockType VctrVelocity = new DataBlockType(MainType.BaseData, 0x51, 0);

		public static DataBlockType VctrDistance = new DataBlockType(MainType.BaseData, 0x2, 0);

		public static DataBlockType PdProbe = new DataBlockType(MainType.BaseData, 0x07, 0);

		public static DataBlockType StageCheck = new DataBlockType(MainType.BaseData, 0x42, 0);

		/// <summary>
		/// Diagnostic (0x80) is a separate subtype from Diagnostics (0x42), despite the similar
		/// name.
		/// </summary>
		public static DataBlockType Diagnostic = new DataBlockType(MainType.BaseData, 0x80, 0);

		public static DataBlockType HrProfile = new DataBlockType(MainType.BaseData, 0x2A, 0);
	}
}
