/*
 * Packs sensor readings and a velocity/amplitude profile into one binary chunk. The chunk holds
 * tag 0xA5, the chunk type, a size in 16-bit words, the encoded clock, the sensor struct and a
 * spare block. Velocities and amplitudes follow, then an optional pad byte, then a checksum over
 * all preceding bytes. SerilizeAsAWAC is the AWAC-typed shortcut that uses a zeroed spare block.
 */
using System;
using System.IO;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class PdSerializer
    {
        public static int MinSize = 120;


        public static int SpareSize = 88;

        public static byte[] SerilizeAsAWAC(SensorData sensorData, ProfileData profileData)
        {
            return SerializeAsPdStruct(PdDataTypes.AWACProfile, sensorData, profileData, null);
        }

        public static byte[] SerializeAsPdStruct(PdDataTypes pdDataType, SensorData sensorData, ProfileData profileData, byte[] spareOrNullIfDefault)
        {
            // A null spare becomes SpareSize zero bytes, and any other length throws.
            spareOrNullIfDefault = spareOrNullIfDefault ?? new byte[SpareSize];

            if (spareOrNullIfDefault.Length != SpareSize) { throw new ArgumentOutOfRangeException("Spare length does not fit"); }

            var dataToConvert = new SensorDataStruct();

            dataToConvert.hError = (UInt16)sensorData.Error.GetValueOrDefault();
            dataToConvert.hAnaIn1 = sensorData.Analog[0].GetValueOrDefault();
            // Readings are stored as scaled integers: battery, sound speed, heading, pitch and
            // roll in tenths, and temperature in hundredths. The casts truncate toward zero, so a
            // heading of 123.47 becomes 1234.
            dataToConvert.hBattery = (UInt16)(sensorData.Battery * 10);
            dataToConvert.hSoundSpeed = (UInt16)(sensorData.SoundSpeed * 10);
            dataToConvert.hHeading = (Int16)(sensorData.Heading * 10);
            dataToConvert.hPitch = (Int16)(sensorData.Pitch * 10);
            dataToConvert.hRoll = (Int16)(sensorData.Roll * 10);
            dataToConvert.cStatus = (Byte)(int)(sensorData.Status.Value);

            // Pressure in thousandths is split into a high byte (bits 16–23) and a low 16-bit
            // word. For example, 70.5 gives 70500 = 0x011364, so cMSB is 0x01 and hLSW is 0x1364.
            var pressure = (int)(sensorData.Pressure * 1000);
            dataToConvert.cMSB = (Byte)((pressure & 0xFF0000) >> 16);
            dataToConvert.hLSW = (UInt16)(pressure & 0xFFFF);
            dataToConvert.hTemperature = (Int16)(sensorData.Temperature * 100);

            byte[] dataSensor = BinaryStructHelper.StructureToByteArray(dataToConvert);

            //! need an extra padding byte if length of data is not an even number of bytes
            var nBins = profileData.NCells * profileData.NBeams;
            var shouldPad = false;
            // For example, 10 cells by 3 beams give 30 bins and 120 + 90 = 210 bytes, stored as
            // 105 words. With 11 cells the total is 219, which is rounded to 220 with one pad byte
            // and stored as 110.
            var chunkSize = (UInt16)(PdSerializer.MinSize + nBins * 3); //(3 bytes per data)
            if (chunkSize % 2 != 0)
            {
                chunkSize++;
                shouldPad = true;
            }

            chunkSize /= 2; //chunkSize is in 16-bit words

            using (var ms = new MemoryStream())
            using (var bw = new BinaryWriter(ms))
            {
                bw.Write((byte)0xA5);
                bw.Write((byte)pdDataType);
                bw.Write(chunkSize);
                bw.Write(PdTools.DateTimeToClock(sensorData.Timestamp));
                bw.Write(dataSensor);
                bw.Write(spareOrNullIfDefault);

                //! format profile
                for (int i = 0; i < nBins; i++)
                {
                    // Each velocity is scaled by 1000 and rounded by Convert.ToInt16, which throws
                    // OverflowException outside the Int16 range. Velocity must hold at least
                    // NCells * NBeams values.
                    bw.Write(BitConverter.GetBytes(System.Convert.ToInt16(profileData.Velocity[i] * 1000))); //velocity
                }
                bw.Write(profileData.Amplitude);

                if (shouldPad)
                {
                    bw.Write((byte)0);
                }

                // The checksum covers every byte written so far, including the header and any pad
                // byte, and is then appended after them.
                var checksum = CalsatraChecksum.CalculateCalsatraChecksum(ms.ToArray());
                if (null == checksum)
                    throw new FormatException("Unable to calculate checksum for AWAC.");

                //! add checksum at end
                bw.Write(checksum.GetValueOrDefault());

                //! resize buffer
                return ms.ToArray();
            }
        }
    }
}
