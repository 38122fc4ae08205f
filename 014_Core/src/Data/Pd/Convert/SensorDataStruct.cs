/*
 * Packed sequential layout with no padding, so the fields occupy exactly 20 bytes in declaration
 * order.
 */
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.Pd.Convert
{
	[StructLayout(LayoutKind.Sequential, Pack = 1)]
	public struct SensorDataStruct
	{
		public ushort hError;
		public ushort hAnaIn1;
		public ushort hBattery;
		public ushort hSoundSpeed;
		public short hHeading;
		public short hPitch;
		public short hRoll;
		public byte cMSB;
		public byte cStatus;
		public ushort hLSW;
		public short hTemperature;
	}
}
