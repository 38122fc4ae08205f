/*
 * Extension methods that turn AD2CP averaged-profile data blocks into AvgData and back. The V3, V5
 * and V7 readers keep the raw block and hand that same block separately to the Sensor and Profile
 * deserializers. SerializeV3 goes the other way: it builds a fixed binary header from sensor and
 * profile values, then appends the present sections in a fixed order: velocity, amplitude,
 * correlation, echo, altimeter, AST, IMU, then spectrum. The enabledData bits in the header are
 * set from the same null checks that decide which sections follow, so the two must change
 * together.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.AD2CP.Models;
using Calsatra.Core.Common;
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class Average
    {
       
        /// <summary>
        /// Reuses the given instance or creates one when it is null. Sensor and profile parsing
        /// both read the whole block, so their order here does not matter.
        /// </summary>
        public static AvgData DeSerializeV3(this AvgData avgData, DataBlock block)
        {
            if (avgData == null)
                avgData = new AvgData();
            avgData.RawData = block;
            avgData.SensorData = Sensor.DeSerializeV3(new SensorData(), block);
            avgData.ProfileData = Profile.DeSerializeV3(new ProfileData(), block);
            return avgData;
        }

        /// <summary>
        /// Builds the V3 header as bytes. With the default velocityScaling of -3, scale is 10^-3 =
        /// 0.001.
        /// </summary>
        private static byte[] CreateProfileStructV3Struct(this AvgData avgData, int velocityScaling = -3)
        {
            float scale = (float)Math.Pow(10, velocityScaling);             // b2s
            
            SensorData sensorData = avgData.SensorData;
            ProfileData profileData = avgData.ProfileData;

            // A profile with no cells is rejected before any header field is built.
            if (profileData.NCells == 0)
            {
                throw new DataFormatException("NCells is 0");
            }


            // Packs the cell count and other counts into one 16-bit word. Its layout depends on
            // the profile kind: for echo sounder the whole word is the cell count; for spectrum,
            // cells use bits 0-12 and beams 13-15; for velocity, cells use 0-9, the coordinate
            // system 10-11 and beams 12-15.
            ushort beams_cy_cells = 0;
            bool echoSounderPrf = profileData.Echo != null;
            if (echoSounderPrf)
            {
                beams_cy_cells = (ushort)profileData.NCells;
            }
            else
            {
                if (profileData.SpectrumFrequencyStart.HasValue) //spectrum
                {
                    beams_cy_cells = Helper.SetBitRange(beams_cy_cells, 0, 12, profileData.NCells);
                    beams_cy_cells = Helper.SetBitRange(beams_cy_cells, 13, 15, profileData.NBeams);
                }
                else //velocity profile
                {
                    beams_cy_cells = Helper.SetBitRange(beams_cy_cells, 0, 9, profileData.NCells);
                    beams_cy_cells = Helper.SetBitRange(beams_cy_cells, 10, 11, profileData.OriginalCoordinateSystem);
                    beams_cy_cells = Helper.SetBitRange(beams_cy_cells, 12, 15, profileData.NBeams);
                }
            }

            // Puts each beam's channel index plus one into its own 4-bit nibble, with beam i at
            // bits 4i to 4i+3. For example, the mapping {0,1,2} gives 1 + 0x20 + 0x300 = 0x321.
            // The later cast to ushort keeps only the first four nibbles.
            int _dataSetDefinition = 0;
            for (int i = 0; i < avgData.ProfileData.BeamToChannelMapping.Length; i++)
            {
                _dataSetDefinition |= (avgData.ProfileData.BeamToChannelMapping[i] + 1) << 4 * (i);
            }

            // Physical values are stored as scaled integers. Battery and sound speed are
            // multiplied by 10; pitch, roll, heading and temperature by 100; pressure and cell
            // size by 1000. Blanking is multiplied by 1000 for echo sounder and by 100 otherwise,
            // and acceleration by 16384. A missing nullable value becomes 0. The year is stored as
            // years since 1900 and the month is zero-based. Sub-second time is in 100 µs units:
            // 0.5 s is 5,000,000 ticks, and 5,000,000 / 1000 = 5000. Ambiguity velocity is divided
            // by scale, so 1.5 becomes 1500.
            var averageStruct = new ProfileStructV3()
            {
                version = 3,
                offsetOfData = (byte)Marshal.SizeOf<ProfileStructV3>(),
                serialNumber = 666,
                status = sensorData.Status.UnderlyingStatus,
                transmitEnergy = (ushort)(sensorData.TransmitEnergy ?? 0),
                powerLevel = (sbyte)(sensorData.PowerLevel ?? 0),
                ensembleCounter = profileData.EnsembleCounter,
                nominalCorrelation = profileData.NominalCorrelation,
                battery = (ushort)((sensorData.Battery.HasValue) ? sensorData.Battery * 10 : 0),
                blanking = (ushort)(echoSounderPrf ? profileData.BlankingDistance * 1000 : profileData.BlankingDistance * 100),
                cellSize = (ushort)(profileData.CellSize * 1000),
                enabledData = (ushort)(
                    (profileData.AltimeterDistanceLE.HasValue ? (ushort)EnabledDataTypes.Altimeter : (ushort)0) |
                    (sensorData.Heading.HasValue ? (ushort)EnabledDataTypes.Magnetometer : (ushort)0) |
                    ((profileData.Amplitude != null) ? (ushort)EnabledDataTypes.Amplitude : (ushort)0) |
                    ((profileData.Velocity != null) ? (ushort)EnabledDataTypes.Velocity : (ushort)0) |
                    ((profileData.Correlation != null) ? (ushort)EnabledDataTypes.Correlation : (ushort)0) |
                    ((profileData.Echo != null) ? (ushort)EnabledDataTypes.Echo : (ushort)0) |
                    ((sensorData.Acceleration != null) ? (ushort)EnabledDataTypes.Accelerometer : (ushort)0) |
                    (sensorData.Pressure.HasValue ? (ushort)EnabledDataTypes.Pressure : (ushort)0) |
                    (sensorData.Temperature.HasValue ? (ushort)EnabledDataTypes.Temperature : (ushort)0) |
                    (profileData.AltimeterDistanceAST.HasValue ? (ushort)EnabledDataTypes.Ast : (ushort)0) |
                    (sensorData.AhrsRotMatrix != null ? (ushort)EnabledDataTypes.Imu : (ushort)0) |
                    ((profileData.SpectrumFrequencyStart.HasValue) ? (ushort)EnabledDataTypes.Spectrum : (ushort)0)
                    ),
                soundSpeed = (ushort)((sensorData.SoundSpeed * 10) ?? 0),
                beams_cy_cells = beams_cy_cells,
                dataSetDefinition = (ushort)_dataSetDefinition,
                pitch = (short)((sensorData.Pitch * 100) ?? 0),
                roll = (short)((sensorData.Roll * 100) ?? 0),
                heading = (ushort)((sensorData.Heading * 100) ?? 0),
                magnHxHyHz = (sensorData.MagneticFlux == null) ? new short[3] : new short[] { (short)sensorData.MagneticFlux[0], (short)sensorData.MagneticFlux[1], (short)sensorData.MagneticFlux[2] },
                accl3D = (sensorData.Acceleration == null) ? new short[3] : new short[] { (short)(sensorData.Acceleration[0] * 16384), (short)(sensorData.Acceleration[1] * 16384), (short)(sensorData.Acceleration[2] * 16384) },
                temperature = (short)((sensorData.Temperature * 100) ?? 0),
                pressure = (uint)((sensorData.Pressure * 1000) ?? 0),
                error = (uint)sensorData.Error.Error,
                //year, month...
                year = (byte)(profileData.Timestamp.Year - 1900),
                month = (byte)(profileData.Timestamp.Month - 1),
                day = (byte)profileData.Timestamp.Day,
                hour = (byte)profileData.Timestamp.Hour,
                minute = (byte)profileData.Timestamp.Minute,
                seconds = (byte)profileData.Timestamp.Second,
                microSeconds100 = (ushort)(profileData.Timestamp.Ticks % TimeSpan.TicksPerSecond / 1000),
                velocityScaling = (sbyte)velocityScaling,
                ambVelocity_echoSounder = (ushort)(echoSounderPrf ? profileData.EchoSounderFrequency * 10 : profileData.AmbiguityVelocity / scale)
            };

            return averageStruct.StructureToByteArray();
        }

        
        /// <summary>
        /// Leading-edge altimeter section; missing values become 0, and the quality value loses its
        /// fractional part in the ushort cast.
        /// </summary>
        private static byte[] CreateAltimeterStruc(this AvgData avgData)
        {
           var alti = new AltimeterStruct()
            {
                distanceLE = avgData.ProfileData.AltimeterDistanceLE ?? default(float),
                qualityLE = (ushort)(avgData.ProfileData.AltimeterQualityLE ?? default(float)),
                status = (ushort)(avgData.ProfileData.AltimeterStatus ?? default(uint))
            };
            return alti.StructureToByteArray();
        }

        /// <summary>
        /// The AST time offset in seconds is multiplied by 10000 to give 100 µs units, so 0.0025 s
        /// becomes 25. Pressure is multiplied by 1000.
        /// </summary>
        private static byte[] CreateAltimeterASTStruc(this AvgData avgData)
        {
            var ast = new AltimeterASTStruct()
            {
                distanceAST = avgData.ProfileData.AltimeterDistanceAST ?? default(float),
                qualityAST = avgData.ProfileData.AltimeterQualityAST ?? default(ushort),
                offsetAST_100us = (short)((avgData.ProfileData.AltimeterTimeOffsetAST * (float)10000) ?? default(short)),
                altiPressure = (avgData.ProfileData.AltimeterPressure * 1000) ?? default(float),
            };
            return ast.StructureToByteArray();
        }
        /// <summary>
        /// Holds only the start and step frequency; SerializeV3 writes the raw samples right after
        /// it.
        /// </summary>
        private static byte[] CreateSpectrumStruct(this AvgData avgData)
        {
            var spectrum = new SpectrumStructV3
            {
                startFrequency = avgData.ProfileData.SpectrumFrequencyStart ?? default(float),
                stepFrequency = avgData.ProfileData.SpectrumFrequencyStep ?? default(float),
            };
            return spectrum.StructureToByteArray();
        }

        /// <summary>
        /// Writes the header and then each present section, in the same order the header flags
        /// describe.
        /// </summary>
        public static DataBlock SerializeV3(this AvgData avgData, int velocityScaling = -3, InstrumentFamily family = InstrumentFamily.AD2CP)
        {
            float scale = (float)Math.Pow(10, velocityScaling);             // b2s
            MemoryStream ms = new MemoryStream();
            using (BinaryWriter writer = new BinaryWriter(ms))
            {

                writer.Write(avgData.CreateProfileStructV3Struct(velocityScaling));
                var velocity = avgData.ProfileData.Velocity;
                // Each velocity is divided by scale and rounded to Int16. With scale 0.001, 1.234
                // becomes 1234. Convert.ToInt16 throws OverflowException for results outside the
                // Int16 range, so with this scale any value above about 32.767 in magnitude fails.
                if (velocity != null)
                    foreach (var x in velocity)
                        writer.Write(BitConverter.GetBytes(Convert.ToInt16(x / scale)));
                // Amplitude and correlation are written as they are, with no scaling.
                if (avgData.ProfileData.Amplitude != null)
                    writer.Write(avgData.ProfileData.Amplitude);
                if (avgData.ProfileData.Correlation != null)
                    writer.Write(avgData.ProfileData.Correlation);
                // Echo values are multiplied by 100 before rounding to Int16, so 45.67 becomes
                // 4567.
                if (avgData.ProfileData.Echo != null)
                    foreach (var x in avgData.ProfileData.Echo)
                        writer.Write(BitConverter.GetBytes(Convert.ToInt16(x * 100)));
                if (avgData.ProfileData.AltimeterDistanceLE != null)
                    writer.Write(avgData.CreateAltimeterStruc());
                if (avgData.ProfileData.AltimeterDistanceAST != null)
                    writer.Write(avgData.CreateAltimeterASTStruc());
                // Copies the first nine rotation-matrix entries, so the array must hold at least
                // nine values; missing quaternion and gyro values become 0.
                if (avgData.SensorData.AhrsRotMatrix != null)
                {
                    var imu = new ImuStruct
                    {
                        rotMatrix = new float[] { avgData.SensorData.AhrsRotMatrix[0], avgData.SensorData.AhrsRotMatrix[1], avgData.SensorData.AhrsRotMatrix[2],
                                                  avgData.SensorData.AhrsRotMatrix[3], avgData.SensorData.AhrsRotMatrix[4], avgData.SensorData.AhrsRotMatrix[5],
                                                  avgData.SensorData.AhrsRotMatrix[6], avgData.SensorData.AhrsRotMatrix[7], avgData.SensorData.AhrsRotMatrix[8]},
                        quaternionW = avgData.SensorData.AhrsQuaternionW ?? default(float),
                        quaternionX = avgData.SensorData.AhrsQuaternionX ?? default(float),
                        quaternionY = avgData.SensorData.AhrsQuaternionY ?? default(float),
                        quaternionZ = avgData.SensorData.AhrsQuaternionZ ?? default(float),
                        gyroX = avgData.SensorData.AhrsGyroX ?? default(float),
                        gyroY = avgData.SensorData.AhrsGyroY ?? default(float),
                        gyroZ = avgData.SensorData.AhrsGyroZ ?? default(float)
                    };
                    writer.Write(imu.StructureToByteArray());
                }
                // Spectrum samples are scaled by 100, like echo values, and follow the spectrum
                // header.
                if (avgData.ProfileData.SpectrumFrequencyStart != null)
                {
                    writer.Write(avgData.CreateSpectrumStruct());
                    foreach (var x in avgData.ProfileData.SpectrumRawSamples)
                        writer.Write(BitConverter.GetBytes(Convert.ToInt16(x * 100)));
                }
                // The block type is chosen in precedence order: echo sounder first, then spectrum,
                // otherwise plain average V3.
                if (avgData.ProfileData.Echo != null)
                    return AD2CPDataPacket.ToDataBlock(DataBlockTypes.Ad2cpEchoSounderV3, ms.ToArray(), family);
                if (avgData.ProfileData.SpectrumFrequencyStart != null)
                    return AD2CPDataPacket.ToDataBlock(DataBlockTypes.Ad2cpSpectrum, ms.ToArray(), family);
                return AD2CPDataPacket.ToDataBlock(DataBlockTypes.Ad2cpAverageV3, ms.ToArray(), family);
            }
        }
        /// <summary>
        /// Follows the same pattern as DeSerializeV3, using the V5 sensor and profile parsers.
        /// </summary>
        public static AvgData DeSerializeV5(this AvgData avgData, DataBlock block)
        {
            if (avgData == null)
                avgData = new AvgData();
            avgData.RawData = block;
            avgData.SensorData = Sensor.DeSerializeV5(new SensorData(), block);
            avgData.ProfileData = Profile.DeSerializeV5(new ProfileData(), block);
            return avgData;
        }

        /// <summary>
        /// Follows the same pattern as DeSerializeV3, using the V7 parsers.
        /// </summary>
        public static AvgData DeSerializeV7(this AvgData avgData, DataBlock block)
        {
            if (avgData == null)
                avgData = new AvgData();
            avgData.RawData = block;
            avgData.SensorData = Sensor.DeSerializeV7(new SensorData(), block);
            avgData.ProfileData = Profile.DeSerializeV7(new ProfileData(), block);

            return avgData;
        }

    }

}
