/*
 * Builds one profile record as bytes. The record is a header with the 0xA5 byte, the data type,
 * the length in words and the clock, then the packed sensor values, the spare block, one scaled
 * velocity per cell and beam, the amplitudes, optional padding and a checksum over all prior
 * bytes. SensorDataStruct fixes the order and width of the sensor values.
 */
using System;
using System.Linq;
using System.Text;
using System.Runtime.InteropServices;
using Calsatra.DataModels.Pd;
using Calsatra.Convert.Pd;
using Calsatra.Common;
using Calsatra.Core.Common;

namespace Calsatra.Convert.Pd
{
    /// <summary>
    /// Convert between SensorData object and b2b wire format
    /// </summary>
    public static class PdSerializer
    {
        /// <summary>
        /// Size of the spare field
        /// </summary>
        public static int SpareSize = 88;

        public static byte[] SerilizeAsAWAC(SensorData sensorData, ProfileData profileData)
        {            
            return SerializeAsPdStruct(PdDataTypes.EnhancedProfileStandard, sensorData, profileData, null);
        }

        /// <summary>
        /// Fixed byte count outside the per-cell data; the word count adds three bytes per cell and
        /// beam to it.
        /// </summary>
        public static int MinSize = 120;

        public static byte[] SerializeAsPdStruct(PdDataTypes pdDataType, SensorData sensorData, ProfileData profileData, byte[] spareOrNullIfDefault)
        {
            // A null spare becomes SpareSize zero bytes; any other length is rejected.
            if (spareOrNullIfDefault == null)
                spareOrNullIfDefault = new byte[SpareSize];

            if (spareOrNullIfDefault.Length != SpareSize)
                throw new ArgumentOutOfRangeException("Spare length does not fit");

            SensorDataStruct sensor = new SensorDataStruct();
            sensor.hError = (ushort)(sensorData.Error ?? 0);
            sensor.hAnaIn1 = sensorData.Analog[0] ?? 0;
            // Values are scaled to fixed-point integers, and a null counts as zero: e.g. Battery
            // 12.3 gives 123 and Temperature 21.5 gives 2150.
            sensor.hBattery = (ushort)((sensorData.Battery ?? 0) * 10);
            sensor.hSoundSpeed = (ushort)((sensorData.SoundSpeed ?? 0) * 10);
            sensor.hHeading = (short)((sensorData.Heading ?? 0) * 10);
            sensor.hPitch = (short)((sensorData.Pitch ?? 0) * 10);
            sensor.hRoll = (short)((sensorData.Roll ?? 0) * 10);
            sensor.cStatus = (byte)(sensorData.Status ?? 0);
            // Pressure in thousandths is split across 24 bits, e.g. 100.5 gives 100500 = 0x018894,
            // so cMSB is 0x01 and hLSW is 0x8894.
            int pres = (int)((sensorData.Pressure ?? 0) * 1000);
            sensor.cMSB = (byte)((pres & 0xFF0000) >> 16);
            sensor.hLSW = (ushort)((pres & 0x00FFFF) >> 0);
            sensor.hTemperature = (short)((sensorData.Temperature ?? 0) * 100);

            byte[] sensorDataBytes = BinaryStructHelper.StructureToByteArray(sensor);

            int sizeAmp = profileData.NCells * profileData.NBeams;

            bool lengthIsOdd = false;

            // The byte length is rounded up to even, then halved into words: e.g. 2 cells by 3
            // beams is 6 values, so 120 + 18 = 138 bytes and 69 words, while 5 values give 135
            // bytes, padded to 136, for 68 words.
            ushort numUnits = (ushort)(PdSerializer.MinSize + sizeAmp * 3);
            if (numUnits % 2 != 0)
            {
                numUnits++;
                lengthIsOdd = true;
            }
            numUnits /= 2;

            using (System.IO.MemoryStream ms = new System.IO.MemoryStream())
            {
                System.IO.BinaryWriter bw = new System.IO.BinaryWriter(ms);

                // Header
                bw.Write((byte)0xA5);
                bw.Write((byte)pdDataType);
                bw.Write(numUnits);   // numunits
                bw.Write(PdTools.DateTimeToClock(sensorData.Timestamp));

                bw.Write(sensorDataBytes);

                // Write spare
                bw.Write(spareOrNullIfDefault);

                // write vl[] (profile data)
                for (int i = 0; i < sizeAmp; i++)
                    bw.Write(BitConverter.GetBytes(System.Convert.ToInt16(profileData.Velocity[i] * 1000)));

                bw.Write(profileData.Amplitude);

                if (lengthIsOdd)
                    bw.Write((byte)0);

                // The checksum covers every byte written so far, including any padding byte.
                ushort? chk = CalsatraChecksum.CalculateCalsatraChecksum(ms.ToArray());

                if (chk == null)
                    throw new FormatException("Unable to calculate checksum for AWAC.");

                bw.Write(chk ?? (ushort)0);

                return ms.ToArray();
            }
        }
    }

    /// <summary>
    /// Pack = 1 keeps the 20 bytes of fields back to back in declaration order, which is the order
    /// they are copied to the output.
    /// </summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SensorDataStruct
    {

        public UInt16 hError;
        public UInt16 hAnaIn1;
        public UInt16 hBattery;
        public UInt16 hSoundSpeed;
        public Int16 hHeading;
        public Int16 hPitch;
        public Int16 hRoll;
        public byte cMSB;
        public byte cStatus;
        public UInt16 hLSW;
        public Int16 hTemperature;
    }



}
