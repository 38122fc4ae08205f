/*
 * Converts burst and echo-sounder records between BurstData objects and binary data blocks.
 * Reading (V3 and V5) fills one BurstData by handing the same block to both the sensor parser and
 * the profile parser. Writing V3 first builds a fixed header struct from the sensor and profile
 * data. It then appends each section that is present, in a fixed order, and wraps the bytes in a
 * block whose type depends on whether echo data exists. The header's enabled-data flags come from
 * the same null and HasValue checks that decide which sections are appended, so the two must be
 * changed together.
 */
using System;
using System.IO;
using Calsatra.Core.Common;
using Calsatra.Core.Data.AD2CP.Models;
using Calsatra.Core.Data.Models;
using CoordinateSystem = Calsatra.Core.Data.Models.CoordinateSystem;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public static class Burst
    {
        #region ProfileReading

        /// <summary>
        /// Fills the given BurstData, or a new one when null, and returns that same instance. The
        /// raw block is kept alongside the parsed sensor and profile data.
        /// </summary>
        public static BurstData DeSerializeV3(this BurstData burst, DataBlock block)
        {
            if (burst == null)
                burst = new BurstData();
            burst.RawData = block;
            burst.SensorData = Sensor.DeSerializeV3(new SensorData(), block);
            burst.ProfileData = Profile.DeSerializeV3(new ProfileData(), block);
            return burst;
        }

        /// <summary>
        /// Builds the header bytes. velocityScaling is a power of ten: the default -3 gives a scale
        /// of 0.001, so an ambiguity velocity of 2.5 is stored as 2500. Throws DataFormatException
        /// when there are no cells, which also stops SerializeV3 before anything is written.
        /// </summary>
        private static byte[] CreateProfileStructV3Struct(this BurstData burstdata, int velocityScaling = -3)
        {
			float scale = (float)Math.Pow(10, velocityScaling);
			SensorData sd = burstdata.SensorData;
			ProfileData pd = burstdata.ProfileData;
			if (pd.NCells == 0) throw new DataFormatException("NCells is 0");
			ushort beamsCyCells = 0;
			// With echo data the cell count fills the whole field. Without echo data, bits 0-9
			// hold the cell count, bits 10-11 the original coordinate system and bits 12-15 the
			// beam count.
			if (pd.Echo != null)
			{
				beamsCyCells = (ushort)pd.NCells;
			}
			else
			{
				beamsCyCells = beamsCyCells.SetBitRange(0, 9, pd.NCells);
				beamsCyCells = beamsCyCells.SetBitRange(10, 11, pd.OriginalCoordinateSystem);
				beamsCyCells = beamsCyCells.SetBitRange(12, 15, pd.NBeams);
			}

            // offsetOfData is the marshalled header size, so the payload starts right after the
            // header. Missing nullable sensor values are written as 0. Blanking is scaled by 1000
            // with echo data and by 100 without. When echo data is present, the ambiguity field
            // holds the echo-sounder frequency times 10 instead of the scaled ambiguity velocity.
            // The timestamp is split into years since 1900, a zero-based month, and the sub-second
            // part in 100 µs units (ticks / 1000, since a tick is 100 ns).
            var dataStruct = new ProfileStructV3()
			{
				version = 3,
				offsetOfData = (byte)System.Runtime.InteropServices.Marshal.SizeOf<ProfileStructV3>(),
				serialNumber = 666,
				status = sd.Status.UnderlyingStatus,
				transmitEnergy = (ushort)(sd.TransmitEnergy ?? 0),
				powerLevel = (sbyte)(sd.PowerLevel ?? 0),
				ensembleCounter = pd.EnsembleCounter,
				nominalCorrelation = pd.NominalCorrelation,
				battery = (ushort)((sd.Battery * 10) ?? 0),
				blanking = (ushort)(pd.Echo != null ? pd.BlankingDistance * 1000.0f : pd.BlankingDistance * 100.0f),
				cellSize = (ushort)(pd.CellSize * 1000.0f),
				enabledData = (ushort)((pd.AltimeterDistanceLE.HasValue ? (ushort)EnabledDataTypes.Altimeter : 0)
					| (sd.Heading.HasValue ? (ushort)EnabledDataTypes.Magnetometer : 0)
					| (pd.Amplitude != null ? (ushort)EnabledDataTypes.Amplitude : 0)
					| (pd.Velocity != null ? (ushort)EnabledDataTypes.Velocity : 0)
					| (pd.Correlation != null ? (ushort)EnabledDataTypes.Correlation : 0)
					| (pd.Echo != null ? (ushort)EnabledDataTypes.Echo : 0)
					| (sd.Acceleration != null ? (ushort)EnabledDataTypes.Accelerometer : 0)
					| (sd.Pressure.HasValue ? (ushort)EnabledDataTypes.Pressure : 0)
					| (sd.Temperature.HasValue ? (ushort)EnabledDataTypes.Temperature : 0)
					| (pd.AltimeterDistanceAST.HasValue ? (ushort)EnabledDataTypes.Ast : 0)
					| (sd.AhrsRotMatrix != null ? (ushort)EnabledDataTypes.Imu : 0)),
				soundSpeed = (ushort)((sd.SoundSpeed * 10) ?? 0),
				beams_cy_cells = beamsCyCells,
				dataSetDefinition = 17185,
				pitch = (short)((sd.Pitch * 100f) ?? 0),
				roll = (short)((sd.Roll * 100f) ?? 0),
				heading = (ushort)((sd.Heading * 100f) ?? 0),
				magnHxHyHz = sd.MagneticFlux == null ? new short[3] : new short[] { (short)sd.MagneticFlux[0], (short)sd.MagneticFlux[1], (short)sd.MagneticFlux[2] },
				accl3D = sd.Acceleration == null ? new short[3] : new short[] { (short)(sd.Acceleration[0] * 16384.0f), (short)(sd.Acceleration[1] * 16384.0f), (short)(sd.Acceleration[2] * 16384.0f) },
				temperature = (short)((sd.Temperature * 100f) ?? 0),
				pressure = (uint)((sd.Pressure * 1000f) ?? 0),
				error = (uint)sd.Error.Error,
				year = (byte)(pd.Timestamp.Year - 1900),
				month = (byte)(pd.Timestamp.Month - 1),
				day = (byte)(pd.Timestamp.Day),
				hour = (byte)(pd.Timestamp.Hour),
				minute = (byte)(pd.Timestamp.Minute),
				seconds = (byte)(pd.Timestamp.Second),
				microSeconds100 = (ushort)((pd.Timestamp.Ticks % TimeSpan.TicksPerSecond) / 1000L),
				velocityScaling = (sbyte)velocityScaling,
				ambVelocity_echoSounder = (ushort)(pd.Echo != null ? (pd.EchoSounderFrequency * 10f) : (pd.AmbiguityVelocity / scale))
			};

            return BinaryStructHelper.StructureToByteArray(dataStruct);
		}

        /// <summary>
        /// Missing altimeter values are written as their type's default.
        /// </summary>
        private static byte[] CreateAltimeterStruc(this BurstData burstdata)
        {
            var alti = new AltimeterStruct
            {
                distanceLE = burstdata.ProfileData.AltimeterDistanceLE.GetValueOrDefault(),
                qualityLE = burstdata.ProfileData.AltimeterQualityLE.GetValueOrDefault(),
                status = burstdata.ProfileData.AltimeterStatus.GetValueOrDefault()
            };

            return BinaryStructHelper.StructureToByteArray(alti);
        }

        private static byte[] CreateAltimeterASTStruc(this BurstData burstdata)
        {
            var ast = new AltimeterASTStruct();
            ast.distanceAST = burstdata.ProfileData.AltimeterDistanceAST.GetValueOrDefault();
            ast.qualityAST = burstdata.ProfileData.AltimeterQualityAST.GetValueOrDefault();

            // Time offset in seconds times 10000 gives 100 µs units; for example, 0.0123 s becomes
            // 123.
            ast.offsetAST_100us = (short)(burstdata.ProfileData.AltimeterTimeOffsetAST.HasValue
                ? burstdata.ProfileData.AltimeterTimeOffsetAST * 10000f
                : 0f);

            ast.altiPressure = (float)(burstdata.ProfileData.AltimeterPressure.HasValue
                ? burstdata.ProfileData.AltimeterPressure * 1000f
                : 0f);

            return BinaryStructHelper.StructureToByteArray(ast);
        }

        /// <summary>
        /// The order of the writes below defines the layout that readers expect: header,
        /// velocities, amplitudes, correlations, echo values, altimeter, AST altimeter, then IMU.
        /// </summary>
        public static DataBlock SerializeV3(this BurstData burstdata, int velocityScaling = -3, InstrumentFamily family = InstrumentFamily.AD2CP)
        {
            var scale = (float)Math.Pow(10, velocityScaling);
            using (var ms = new MemoryStream())
            using (var writer = new BinaryWriter(ms))
            {
                writer.Write(CreateProfileStructV3Struct(burstdata, velocityScaling));
                // Each velocity is divided by the scale and written as a 16-bit integer.
                // Convert.ToInt16 rounds, and it throws OverflowException outside the Int16 range;
                // for example, 40.0 at scale 0.001 gives 40000.
                if (burstdata.ProfileData.Velocity != null)
                    foreach (var item in burstdata.ProfileData.Velocity)
                        writer.Write(BitConverter.GetBytes(Convert.ToInt16(item / scale)));
                if (burstdata.ProfileData.Amplitude != null)
                    writer.Write(burstdata.ProfileData.Amplitude);
                if (burstdata.ProfileData.Correlation != null)
                    writer.Write(burstdata.ProfileData.Correlation);
                // Echo values are stored times 100 as 16-bit integers, under the same rounding and
                // overflow rules as velocities.
                if (burstdata.ProfileData.Echo != null)
                    foreach (var item in burstdata.ProfileData.Echo)
                        writer.Write(BitConverter.GetBytes(Convert.ToInt16(item * 100f)));
                if (burstdata.ProfileData.AltimeterDistanceLE.HasValue)
                    writer.Write(CreateAltimeterStruc(burstdata));
                if (burstdata.ProfileData.AltimeterDistanceAST.HasValue)
                    writer.Write(CreateAltimeterASTStruc(burstdata));
                // The rotation matrix must have at least nine elements, and only the first nine
                // are copied. Missing quaternion and gyro values become 0.
                if (burstdata.SensorData.AhrsRotMatrix != null)
                {
                    var imu = new ImuStruct()
                    {
                        rotMatrix = new float[] { burstdata.SensorData.AhrsRotMatrix[0], burstdata.SensorData.AhrsRotMatrix[1], burstdata.SensorData.AhrsRotMatrix[2], burstdata.SensorData.AhrsRotMatrix[3], burstdata.SensorData.AhrsRotMatrix[4], burstdata.SensorData.AhrsRotMatrix[5], burstdata.SensorData.AhrsRotMatrix[6], burstdata.SensorData.AhrsRotMatrix[7], burstdata.SensorData.AhrsRotMatrix[8] },
                        quaternionW = burstdata.SensorData.AhrsQuaternionW.GetValueOrDefault(),
                        quaternionX = burstdata.SensorData.AhrsQuaternionX.GetValueOrDefault(),
                        quaternionY = burstdata.SensorData.AhrsQuaternionY.GetValueOrDefault(),
                        quaternionZ = burstdata.SensorData.AhrsQuaternionZ.GetValueOrDefault(),
                        gyroX = burstdata.SensorData.AhrsGyroX.GetValueOrDefault(),
                        gyroY = burstdata.SensorData.AhrsGyroY.GetValueOrDefault(),
                        gyroZ = burstdata.SensorData.AhrsGyroZ.GetValueOrDefault()
                    };
                    writer.Write(BinaryStructHelper.StructureToByteArray(imu));
                }
                // The block type follows echo presence, matching the header's choice for the
                // cell-count and ambiguity fields.
                return AD2CPDataPacket.ToDataBlock(burstdata.ProfileData.Echo != null? DataBlockTypes.Ad2cpEchoSounderV3 : DataBlockTypes.Ad2cpBurstV3, ms.ToArray(), family);
            }
        }
        #endregion
        #region ProfileReadingV5

        /// <summary>
        /// Works like DeSerializeV3 but uses the V5 sensor and profile parsers.
        /// </summary>
        public static BurstData DeSerializeV5(this BurstData burst, DataBlock block)
        {
            if (burst == null)
                burst = new BurstData();
            burst.RawData = block;
            burst.SensorData = Sensor.DeSerializeV5(new SensorData(), block);
            burst.ProfileData = Profile.DeSerializeV5(new ProfileData(), block);
            return burst;
        }

        #endregion
    }
}
