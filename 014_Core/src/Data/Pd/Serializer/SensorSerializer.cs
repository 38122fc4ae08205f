/*
 * Parses one binary sensor record into a SensorData, filling the instance passed in or a new one.
 * After checking the sync byte, the size word and the clock, it moves an offset n through fixed
 * fields whose layout depends on the record type. HR profile records put both analogs at the end.
 * The HR and AD2CP average types also carry an extra milliseconds field.
 */
using System;
using System.Text;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Models;
using SensorData = Calsatra.Core.Data.Models.SensorData;

namespace Calsatra.Core.Data.Pd.Serializer
{
	public static class SensorSerializer
	{
		public const int DataMinSize = 32;

		public static SensorData Deserialize(this SensorData s, byte[] data, Analogs analogs, float salinity)
		{
			s = s ?? new SensorData();

			// RawData is set before the length check and reads data[1], so data shorter than two
			// bytes throws an index error instead of the FormatException below.
			s.RawData = new DataBlock(new DataBlockType(MainType.BaseData, data[1], 0), data);

			if (data.Length < DataMinSize)
			{
				throw new FormatException("Data structure for SensorData is to short (" + DataMinSize +
				                          " byte minimum), unable to deserialize.");
			}

			var n = 0;

			if (data[n] != Helper.BlockSyncId)
			{
				throw new FormatException("Invalid SensorData structure, id tag is not " + Helper.BlockSyncId.ToString("X2") +
				                          " : 0x" + data[n].ToString("X2") + "('" +
				                          Encoding.ASCII.GetString(new[] {data[n]}) + "').");
			}

			n++;

			var type = (PdDataTypes) Enum.ToObject(typeof(PdDataTypes), data[n]);

			n++;

			// The size field counts 16-bit words: a stored 16 means 32 bytes, and the record must
			// be exactly that long.
			var size = (ushort) (BitConverter.ToUInt16(data, n) * 2);

			n += 2;

			if (size != data.Length)
			{
				throw new FormatException("Invalid size for SensorData structure : " + data.Length + " (" + size + ").");
			}

			var ts = PdTools.ClockToDateTime(data, n);

			n += 6;

			if (ts == null)
			{
				throw new FormatException("Invalid timestamp for SensorData structure.");
			}

			s.Timestamp = ts.Value;

			if (type == PdDataTypes.HRProfileData || type == PdDataTypes.Ad2cpAvg_4Beams || type == PdDataTypes.Ad2cpAvg_DF7)
			{
				var milliSeconds = BitConverter.ToUInt16(data, n);
				n += 2;

				s.Timestamp = s.Timestamp + TimeSpan.FromMilliseconds(milliSeconds);
			}

			s.Analog = new ushort?[2];
			s.Error = ConvertHelper.ToInstrumentError((PdErrors) Enum.ToObject(typeof(PdErrors), BitConverter.ToUInt16(data, n)));

			n += 2;

			if (type != PdDataTypes.HRProfileData)
			{
				if ((analogs & Analogs.Analog1) != 0)
				{
					s.Analog[0] = BitConverter.ToUInt16(data, n);
				}
				else
				{
					s.Analog[0] = null;
				}

				n += 2;
			}

			s.Battery = 0.1f * BitConverter.ToUInt16(data, n);
			n += 2;

			// In non-HR records this slot holds Analog2 when it is enabled and sound speed in
			// tenths otherwise; in HR records it always holds sound speed.
			if (type != PdDataTypes.HRProfileData)
			{
				if ((analogs & Analogs.Analog2) != 0)
				{
					s.Analog[1] = BitConverter.ToUInt16(data, n);
				}
				else
				{
					s.Analog[1] = null;
					s.SoundSpeed = 0.1f * BitConverter.ToUInt16(data, n);
				}
			}
			else
			{
				s.SoundSpeed = 0.1f * BitConverter.ToUInt16(data, n);
			}

			n += 2;

			// A raw heading of 1234 gives 12.34 for the AD2CP average types and 123.4 for all
			// others; pitch and roll are read as signed values.
			var attitudeUnit = (type == PdDataTypes.Ad2cpAvg_4Beams || type == PdDataTypes.Ad2cpAvg_DF7) ? 0.01f : 0.1f;

			s.Heading = attitudeUnit * BitConverter.ToUInt16(data, n);
			n += 2;

			s.Pitch = attitudeUnit * BitConverter.ToInt16(data, n);
			n += 2;

			s.Roll = attitudeUnit * BitConverter.ToInt16(data, n);
			n += 2;

			// Of the next four bytes, byte n is the high part of pressure, byte n+1 holds the
			// status bits, and bytes n+2 and n+3 hold the low 16 bits; a high part of 1 and a low
			// part of 0 give 65536 × 0.0001 = 6.5536.
			s.Status = ConvertHelper.ToInstrumentStatus((PdStatusBits) Enum.ToObject(typeof(PdStatusBits), data[n + 1]));

			s.Pressure = 0.001f * (BitConverter.ToUInt16(data, n + 2) + (data[n] << 16)) * 0.1f;
			n += 4;

			s.Temperature = 0.01f * BitConverter.ToInt16(data, n);

			n += 2;

			// When Analog2 took the sound speed slot, sound speed is computed from salinity,
			// temperature and pressure instead.
			if (type != PdDataTypes.HRProfileData && (analogs & Analogs.Analog2) != 0)
			{
				s.SoundSpeed = PdTools.CalculateSoundspeed(salinity, s.Temperature.GetValueOrDefault(),
					s.Pressure.GetValueOrDefault());
			}

			// Disabled channels stay null, which is the default of the new array, but their two
			// bytes are still skipped.
			if (type == PdDataTypes.HRProfileData)
			{
				//analog1, analog 2
				if ((analogs & Analogs.Analog1) != 0)
				{
					s.Analog[0] = BitConverter.ToUInt16(data, n);
				}

				n += 2;

				if ((analogs & Analogs.Analog2) != 0)
				{
					s.Analog[1] = BitConverter.ToUInt16(data, n);
				}
				n += 2;
			}

			return s;
		}
	}
}
