/*
 * Converts bottom-track data blocks into BottomTrackData objects and back. There are three
 * readers: version 1, version 9 and the DVL layout. Each reader pins the block and overlays a
 * fixed header structure on it. It then uses the header's enabled-data flags and beam count to
 * work out where each variable-length per-beam array starts. SerializeV1 is the inverse of the
 * version 1 reader: it writes the header and then the velocity, distance, figure-of-merit and AHRS
 * sections in the same order the reader expects.
 */
using System;
using Calsatra.Core.Common;
using Calsatra.Core.Data.AD2CP.Models;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    /// <summary>
    /// Serializer for Bottom Track data
    /// </summary>
    public static class BottomTrack
    {
        /// <summary>
        /// Wraps the raw bytes in a DataBlock tagged as a version 1 bottom-track block and hands
        /// them to the DataBlock overload.
        /// </summary>
        [Obsolete("This Method is Deprecated use DeSerializeV1(DataBlock block)")]
        public static BottomTrackData DeSerializeV1(this BottomTrackData btrack, byte[] data)
        {
            return DeSerializeV1(btrack, new DataBlock(DataBlockTypes.Ad2cpBottomTrackV1, data));
        }

        /// <summary>
        /// Method to convert BottomTrackData Version 1 datablock to objects
        /// </summary>
        /// <param name="btrack">an object where the data is to be placed, if null a new is created</param>
        /// <param name="block">the data</param>
        /// <returns></returns>
        public static BottomTrackData DeSerializeV1(this BottomTrackData btrack, DataBlock block)
        {
            // A caller may pass an existing object to reuse it. Properties whose enabled-data flag
            // is off are never assigned below, so they keep whatever value that object already
            // held.
            if (btrack == null)
                btrack = new BottomTrackData();

            // Keeps a reference to the source block on the result, so the decoded object can be
            // traced back to its raw bytes.
            btrack.RawData = block;

            // Every structure overlay and offset read happens inside this using scope, and the
            // wrapper is disposed when the scope ends.
            using (PinnedBlockExtension.PinnedObjectWrapper blockStruct = block.PinBlock())
            {


                var data = block.Data;
                var hdr = blockStruct.As<BottomTrackStructV1>();

                // Rejects any block whose header version field is not 1 before any property of
                // btrack beyond RawData is touched.
                if (hdr.version != 1)
                    throw new InvalidVersionException();

                // The enabled-data bits decide both which properties are filled and which optional
                // sections are present in the payload.
                var dataTypes = (EnabledBottomTrackDataTypes)hdr.enabledData;
                // Calc velocity scaling factor
                var scaleFactor = (float)Math.Pow(10, hdr.velocityScaling);

                // Offsets are cumulative: a section only takes space when its flag is set. For
                // example, with header size H, 4 beams and all flags on, velocity starts at H,
                // distance at H+16, FOM at H+32 and AHRS at H+40.
                int startVel = hdr.offsetOfData;
                var beams = ConvertHelper.GetBeams(hdr);
                int startDist = startVel +
                               (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Velocity) ? beams * 4 : 0);
                int startFom = startDist +
                               (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Distance) ? beams * 4 : 0);
                int startAHRS = startFom +
                               (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Fom) ? beams * 2 : 0);


                // Header values are stored as scaled integers and converted here to engineering
                // values. For example, a temperature of 2150 becomes 21.5 and a sound speed of
                // 15000 becomes 1500.
                btrack.Timestamp = hdr.GetDateTime(DateTimeKind.Unspecified);
                btrack.OriginalCoordinateSystem = hdr.GetCoordinateSystem();

                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Temperature))
                    btrack.Temperature = hdr.temperature * 0.01f;

                btrack.SoundSpeed = ((float)hdr.soundSpeed * 0.1f);
                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Pressure))
                    btrack.Pressure = (hdr.pressure * 0.001f);

                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Compass))
                    btrack.Heading = (hdr.heading * 0.01f);

                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Tilt))
                {
                    btrack.Pitch = (hdr.pitch * 0.01f);
                    btrack.Roll = (hdr.roll * 0.01f);
                }

                // These header fields are copied whether or not any flag is set, unlike the
                // temperature, pressure, compass and tilt values above.
                btrack.MagnetometerTemperature = (hdr.magnetometerTemperature * 0.001f);
                btrack.RTCTemperature = (hdr.realTimeClockTemperature * 0.01f);
                btrack.Battery = ((float)hdr.battery * 0.1f);
                btrack.TransmitEnergy = hdr.transmitEnergy;
                btrack.Error = hdr.GetErrorTypes();
                btrack.Status = hdr.GetStatus();
                btrack.VelocityRange = (hdr.velocityRange * 0.001f);
                // The ambiguity velocity uses the same power-of-ten scale as the beam velocities.
                // With velocityScaling -5, a raw value of 50000 gives 0.5.
                btrack.AmbiguityVelocity = hdr.ambVelocity * scaleFactor;
                btrack.BeamToChannelMapping = hdr.DataSetBeamMap();
                btrack.EnsembleCounter = hdr.ensembleCounter;

                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Compass))
                    btrack.MagneticFlux = new DataVector<float>(hdr.magnHxHyHz[0], hdr.magnHxHyHz[1], hdr.magnHxHyHz[2]);

                // Raw accelerometer counts are divided by 16384, so a raw value of 16384 becomes
                // 1.0 and -8192 becomes -0.5.
                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Tilt))
                    btrack.Acceleration = new DataVector<float>(hdr.accl3D[0] / 16384f,
                                                                hdr.accl3D[1] / 16384f,
                                                                hdr.accl3D[2] / 16384f);

                // Version 1 blocks carry a single bottom-track estimate per beam, so the cell
                // count is fixed at 1.
                btrack.NBeams = (beams);
                btrack.NCells = 1;
                // NBeams must be set before InitBeams, which allocates only the per-beam arrays
                // whose flags are passed as true. The loop below writes only to those arrays.
                btrack.InitBeams(
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Velocity),
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Distance),
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Fom));

                // Each beam reads little-endian values at section start plus beam index times
                // element size: 4 bytes for velocity and distance, 2 for FOM. Distance is in
                // millimetres, so 12345 becomes 12.345.
                for (var b = 0; b < beams; b++)
                {
                    if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Velocity))
                        btrack.Velocity[b] = (BitConverter.ToInt32(data, startVel + b * 4) * scaleFactor);

                    if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Distance))
                        btrack.DistBeam[b] = (BitConverter.ToInt32(data, startDist + b * 4) * 0.001f);

                    if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Fom))
                        btrack.FomBeam[b] = BitConverter.ToUInt16(data, startFom + b * 2);

                }

                // The AHRS structure sits right after the last enabled per-beam section, at the
                // startAHRS offset computed above.
                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Ahrs))
                {
                    var ahrs = blockStruct.As<ImuStruct>(startAHRS);

                    btrack.AhrsRotMatrix = new DataVector<float>(ahrs.rotMatrix);
                    btrack.AhrsQuaternionW = ahrs.quaternionW;
                    btrack.AhrsQuaternionX = ahrs.quaternionX;
                    btrack.AhrsQuaternionY = ahrs.quaternionY;
                    btrack.AhrsQuaternionZ = ahrs.quaternionZ;
                    btrack.AhrsGyroX = ahrs.gyroX;
                    btrack.AhrsGyroY = ahrs.gyroY;
                    btrack.AhrsGyroZ = ahrs.gyroZ;
                }
            }
            return btrack;
        }

        /// <summary>
        /// Builds a version 1 block from the object. A section is enabled exactly when its source
        /// property is non-null. Null nullable values are written as 0, because lifted arithmetic
        /// yields null and the ?? supplies the default.
        /// </summary>
        public static DataBlock SerializeV1(this BottomTrackData bt,
            int velocityScaling = -5,
            InstrumentFamily family = InstrumentFamily.AD2CP)
        {
            // A cell count of 0 cannot be packed into the header, so it is refused before anything
            // is written.
            if (bt.NCells == 0)
                throw new DataFormatException("NCells is 0");

            // Cell count, coordinate system and beam count share one 16-bit field in the bit
            // ranges 0–9, 10–11 and 12–15.
            ushort beamNumCells = 0;
            beamNumCells = beamNumCells.SetBitRange(0, 9, bt.NCells);
            beamNumCells = beamNumCells.SetBitRange(10, 11, bt.OriginalCoordinateSystem);
            beamNumCells = beamNumCells.SetBitRange(12, 15, bt.NBeams);

            // Velocities are written as integers in units of 10^velocityScaling. With the default
            // -5, a velocity of 0.5 is stored as 50000, which the reader multiplies back by 1e-5.
            var scaleFactor = (float)Math.Pow(10, velocityScaling);

            var ms = new System.IO.MemoryStream();

            using (var bw = new System.IO.BinaryWriter(ms))
            {
                // offsetOfData is set to the marshalled header size, so the reader finds the first
                // payload section directly after the header. Tilt is flagged if either pitch or
                // roll is present. The year is stored as an offset from 1900 and the month as
                // zero-based. Sub-second time is counted in 100-microsecond units: 0.25 s is
                // 2,500,000 ticks, which divided by 1000 gives 2500.
                var hdr = new BottomTrackStructV1
                {
                    version = 1,
                    offsetOfData = (byte)System.Runtime.InteropServices.Marshal.SizeOf<BottomTrackStructV1>(),
                    serialNumber = 666,
                    status = bt.Status.UnderlyingStatus,
                    battery = (ushort)(bt.Battery / 0.1f ?? 0),
                    transmitEnergy = (ushort)(bt.TransmitEnergy ?? 0),
                    powerLevel = 20,
                    ensembleCounter = bt.EnsembleCounter,
                    blanking = 0,
                    cellSize = 0,
                    enabledData = (ushort)(
                                    (bt.Velocity != null ? (ushort)EnabledBottomTrackDataTypes.Velocity : (ushort)0) |
                                        (bt.DistBeam != null ? (ushort)EnabledBottomTrackDataTypes.Distance : (ushort)0) |
                                        (bt.FomBeam != null ? (ushort)EnabledBottomTrackDataTypes.Fom : (ushort)0) |
                                        (bt.Pressure != null ? (ushort)EnabledBottomTrackDataTypes.Pressure : (ushort)0) |
                                        (bt.Temperature != null ? (ushort)EnabledBottomTrackDataTypes.Temperature : (ushort)0) |
                                        (bt.Pitch != null || bt.Roll != null ? (ushort)EnabledBottomTrackDataTypes.Tilt : (ushort)0) |
                                        (bt.Heading != null ? (ushort)EnabledBottomTrackDataTypes.Compass : (ushort)0) |
                                        (bt.AhrsRotMatrix != null ? (ushort)EnabledBottomTrackDataTypes.Ahrs : (ushort)0)),
                    soundSpeed = (ushort)(bt.SoundSpeed * 10 ?? 0),
                    pressure = (uint)(bt.Pressure * 1000 ?? 0),
                    beams_cy_cells = beamNumCells,
                    error = (uint)bt.Error.Error,
                    year = (byte)(bt.Timestamp.Year - 1900),
                    month = (byte)(bt.Timestamp.Month - 1),
                    day = (byte)(bt.Timestamp.Day),
                    hour = (byte)(bt.Timestamp.Hour),
                    minute = (byte)(bt.Timestamp.Minute),
                    seconds = (byte)(bt.Timestamp.Second),
                    microSeconds100 = (ushort)(bt.Timestamp.Ticks % TimeSpan.TicksPerSecond / 1000),
                    pitch = (short)(bt.Pitch * 100.0f ?? 0),
                    roll = (short)(bt.Roll * 100.0f ?? 0),
                    accl3D = bt.Acceleration != null ? new short[] { (short)(bt.Acceleration[0] * 16384), (short)(bt.Acceleration[1] * 16384), (short)(bt.Acceleration[2] * 16384) } : new short[3],
                    heading = (ushort)(bt.Heading * 100.0f ?? 0),
                    temperature = (short)(bt.Temperature * 100.0f ?? 0),
                    velocityRange = (ushort)(bt.VelocityRange * 1000 ?? 0),
                    ambVelocity = (uint)(bt.AmbiguityVelocity / scaleFactor),
                    velocityScaling = (sbyte)velocityScaling,
                    dataSetDefinition = 0x4321,
                };


                // The header bytes come first. Then each present array follows in the same order
                // the reader's offset chain expects: velocity, distance, FOM, AHRS.
                bw.Write(hdr.StructureToByteArray());

                // Each array element is written for every entry it holds, with nulls encoded as 0.
                // The element count written is taken from the array length rather than from
                // NBeams.
                if (bt.Velocity != null)
                    foreach (var vel in bt.Velocity)
                        bw.Write(BitConverter.GetBytes(Convert.ToInt32(vel / scaleFactor ?? 0)));
                if (bt.DistBeam != null)
                    foreach (var dist in bt.DistBeam)
                        bw.Write(BitConverter.GetBytes(Convert.ToInt32(dist * 1000 ?? 0)));
                if (bt.FomBeam != null)
                    foreach (var fom in bt.FomBeam)
                        bw.Write(BitConverter.GetBytes(Convert.ToUInt16(fom ?? 0)));

                // The nine rotation-matrix entries are copied in index order, and missing
                // quaternion or gyro values become 0.
                if (bt.AhrsRotMatrix != null)
                {
                    var ahrs = new ImuStruct
                    {
                        rotMatrix = new[]{
                            bt.AhrsRotMatrix[0],bt.AhrsRotMatrix[1],bt.AhrsRotMatrix[2],
                            bt.AhrsRotMatrix[3],bt.AhrsRotMatrix[4],bt.AhrsRotMatrix[5],
                            bt.AhrsRotMatrix[6],bt.AhrsRotMatrix[7],bt.AhrsRotMatrix[8]
                        },
                        quaternionW = bt.AhrsQuaternionW ?? 0,
                        quaternionX = bt.AhrsQuaternionX ?? 0,
                        quaternionY = bt.AhrsQuaternionY ?? 0,
                        quaternionZ = bt.AhrsQuaternionZ ?? 0,
                        gyroX = bt.AhrsGyroX ?? 0,
                        gyroY = bt.AhrsGyroY ?? 0,
                        gyroZ = bt.AhrsGyroZ ?? 0,
                    };
                    bw.Write(ahrs.StructureToByteArray());
                }
                // The assembled payload is passed to AD2CPDataPacket.ToDataBlock together with the
                // instrument family.
                return AD2CPDataPacket.ToDataBlock(DataBlockTypes.Ad2cpBottomTrackV1, ms.ToArray(), family);
            }

        }

        /// <summary>
        /// Wraps the raw bytes in a DataBlock tagged as a version 9 bottom-track block and
        /// delegates to the DataBlock overload.
        /// </summary>
        [Obsolete("This Method is Deprecated use DeSerializeV9(DataBlock block)")]
        public static BottomTrackData DeSerializeV9(this BottomTrackData btrack, byte[] data)
        {
            return DeSerializeV9(btrack, new DataBlock(DataBlockTypes.Ad2cpBottomTrackV9, data));
        }


        /// <summary>
        /// Method to convert BottomTrackData Version 9 datablock to objects
        /// </summary>
        /// <param name="btrack">an object where the data is to be placed, if null a new is created</param>
        /// <param name="block">the data</param>
        /// <returns></returns>
        public static BottomTrackData DeSerializeV9(this BottomTrackData btrack, DataBlock block)
        {
            // As with version 1, a reused object keeps any previous values for sections whose
            // flags are off in this block.
            if (btrack == null)
                btrack = new BottomTrackData();

            btrack.RawData = block;
            var data = block.Data;
            using (PinnedBlockExtension.PinnedObjectWrapper blockStruct = block.PinBlock())
            {
                var hdr = blockStruct.As<BottomTrackStructV9>();

                // Only header version 9 is accepted. Any other value throws before any property of
                // btrack beyond RawData is touched.
                if (hdr.version != 9)
                    throw new InvalidVersionException();

                var dataTypes = (EnabledBottomTrackDataTypes)hdr.enabledData;
                // Calc velocity scaling factor
                var scaleFactor = (float)Math.Pow(10, hdr.velocityScaling);
                // Each beam's window record takes a fixed 24 bytes in the window section.
                var windowsSize = 24;
                int startBlanking = hdr.offsetOfData;
                var beams = ConvertHelper.GetBeams(hdr);
                // The blanking section is always present, two bytes per beam, and every later
                // offset builds on it. Example with header size H, 4 beams, 10 cells and all flags
                // on: velocity at H+8, distance H+24, windows H+40, amplitude H+136, correlation
                // H+176, FOM H+216, aux H+224.
                int startVel = startBlanking + beams * 2;
                int startDist = startVel + (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Velocity) ? beams * 4 : 0);
                int startWindows = startDist + (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Distance) ? beams * 4 : 0);
                int startAmp = startWindows + (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Window) ? beams * windowsSize : 0);
                // Amplitude and correlation hold one byte per cell per beam, so each of those
                // sections takes beams times cells bytes.
                int startCorr = startAmp + (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Amplitude) ? beams * hdr.cells : 0);
                int startFom = startCorr + (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Correlation) ? beams * hdr.cells : 0);
                int startAux = startFom + (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Fom) ? beams * 2 : 0);

                btrack.Timestamp = hdr.GetDateTime(DateTimeKind.Unspecified);
                btrack.OriginalCoordinateSystem = hdr.GetCoordinateSystem();

                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Temperature))
                    btrack.Temperature = hdr.temperature * 0.01f;

                btrack.SoundSpeed = ((float)hdr.soundSpeed * 0.1f);
                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Pressure))
                    btrack.Pressure = (hdr.pressure * 0.001f);

                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Compass))
                    btrack.Heading = (hdr.heading * 0.01f);

                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Tilt))
                {
                    btrack.Pitch = (hdr.pitch * 0.01f);
                    btrack.Roll = (hdr.roll * 0.01f);
                }

                btrack.PressureSensorTemperature = (hdr.pressureSensorTemperature);
                btrack.MagnetometerTemperature = (hdr.magnetometerTemperature * 0.001f);
                btrack.RTCTemperature = (hdr.realTimeClockTemperature * 0.01f);
                btrack.Battery = ((float)hdr.battery * 0.1f);
                btrack.TransmitEnergy =  hdr.transmitEnergy;
                btrack.Error = hdr.GetErrorTypes();
                btrack.Status = hdr.GetStatus();
                // Unlike version 1, the cell count comes from the header. It also sizes the
                // amplitude and correlation sections and their index arithmetic below.
                btrack.NCells = (hdr.cells);
                btrack.AmbiguityVelocity = hdr.ambVelocity * scaleFactor;
                btrack.BeamToChannelMapping = hdr.DataSetBeamMap();
                btrack.EnsembleCounter = hdr.ensembleCounter;

                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Compass))
                    btrack.MagneticFlux =  new DataVector<float>(hdr.magnHxHyHz[0], hdr.magnHxHyHz[1], hdr.magnHxHyHz[2]) ;

                if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Tilt)) 
                    btrack.Acceleration =  new DataVector<float>(hdr.accl3D[0] / 16384f,
                                                                hdr.accl3D[1] / 16384f,
                                                                hdr.accl3D[2] / 16384f);

                btrack.NBeams = (beams);
                // The two literal false arguments leave two of the allocations that InitBeams can
                // make switched off. The remaining flags mirror the sections present in the block.
                btrack.InitBeams(
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Velocity),
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Distance),
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Fom),
                    false, false,
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Window),
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Amplitude),
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Correlation),
                    dataTypes.HasFlag(EnabledBottomTrackDataTypes.Aux));

                for (var beam = 0; beam < beams; beam++)
                {
                    
                        // Blanking is read for every beam regardless of flags, in hundredths of a
                        // metre, so 150 becomes 1.5.
                        btrack.Blanking[beam] = (BitConverter.ToUInt16(data, startBlanking + beam * 2) * 0.01f);

                    if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Velocity)) btrack.Velocity[beam] =  (BitConverter.ToInt32(data, startVel + beam * 4) * scaleFactor);

                    if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Distance)) btrack.DistBeam[beam] =  (BitConverter.ToInt32(data, startDist + beam * 4) * 0.001f);

                    if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Window))
                    {
                        // Each window record is overlaid at the window section start plus 24 bytes
                        // per beam. The transmit-pulse distance is stored in centimetres and
                        // converted here to metres.
                        var win = blockStruct.As<BtWindowStruct>(startWindows + beam * windowsSize);

                        btrack.WindowStart[beam] =  (win.start);
                        btrack.WindowEnd[beam] =  (win.end);
                        btrack.WindowCandidates[beam] = win.nWindowCandidates;

                        btrack.WindowXmitPulse[beam] =  (win.dXmit_cm * 0.01f);
                        btrack.WindowLengthScore[beam] =  (win.fLengthScore);
                        btrack.WindowDistanceScore[beam] =  (win.fDistanceScore);
                        btrack.WindowCorrelationScore[beam] =  (win.fCorrelationScore);
                        btrack.WindowTotalScore[beam] =  (win.fTotalScore);
                    }

                    for (var cell = 0; cell < hdr.cells; cell++)
                    {
                        // Cell data is stored beam-major. With 10 cells, beam 2 cell 3 is at index
                        // 23, both in the byte section and in the flat Amplitude and Correlation
                        // arrays.
                        var i = hdr.cells * beam + cell;
                        if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Amplitude)) btrack.Amplitude[i] = (data[startAmp + i]);

                        if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Correlation)) btrack.Correlation[i] = (data[startCorr + i]);
                    }

                    if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Fom)) btrack.FomBeam[beam] =  (BitConverter.ToUInt16(data, startFom + beam * 2));

                    if (dataTypes.HasFlag(EnabledBottomTrackDataTypes.Aux))
                    {
                        // A single aux structure holds per-beam arrays, so it is overlaid at the
                        // same offset on every beam iteration and indexed by the beam number.
                        var aux = blockStruct.As<BtAuxStruct>(startAux);


                        btrack.NoiseFloor[beam] =  (aux.noiseFloor[beam]);
                        btrack.FilteredDepth[beam] =  (aux.filterDepth[beam]);
                        // Filtered and water-track velocities are in millimetres per second and
                        // converted to metres per second, so 250 becomes 0.25.
                        btrack.FilteredVelocity[beam] =  (aux.filterVelocity[beam] * 0.001f);
                        btrack.DetectionBits[beam] =  (aux.noDetectHistBits[beam]);
                        btrack.WaterTrackVelocity[beam] =  (aux.watertrackVelocity[beam] * 0.001f);

                        // The absorption coefficient and PTP offset are block-wide values, so each
                        // beam iteration assigns the same value again.
                        btrack.AbsorptionCoefficient =   (aux.absCoeffAlpha);
                        btrack.TransducerDiameter[beam] =  (aux.diaTransM[beam]);
                        btrack.CorrectionFactor[beam] =  (aux.corrFactor[beam]);
                        btrack.PTPoffsetFromMaster =   (aux.PTPoffsetFromMaster);

                        btrack.ConfidenceValue[beam] =  (aux.Conf0[beam]);
                        btrack.D0[beam] =  (aux.D0[beam]);
                        btrack.PredictionError[beam] =  (aux.PredErr[beam]);
                        btrack.Ssm[beam] =  (aux.Ssm[beam]);
                    }
                }
            }
            return btrack;
        }
        /// <summary>
        /// Wraps the raw bytes in a DataBlock tagged as a DVL bottom-track block and delegates to
        /// the DataBlock overload.
        /// </summary>
        [Obsolete("This Method is Deprecated use DeSerializeDVL(DataBlock block)")]
        public static BottomTrackData DeSerializeDVL(this BottomTrackData btrack, byte[] data)
        {
            return DeSerializeDVL(btrack, new DataBlock(DataBlockTypes.Ad2cpDvlBottomTrackV1, data));
        }

        /// <summary>
        /// Convert an DVL BottomTrack Data block to an object
        /// </summary>
        /// <param name="btrack">an object where the data is to be placed, if null a new is created </param>
        /// <param name="block">the data block to convert</param>
        /// <returns></returns>
        public static BottomTrackData DeSerializeDVL(this BottomTrackData btrack, DataBlock block)
        {
            // DVL blocks use a single fixed structure with no enabled-data flags. Every supported
            // field is read from the header overlay, and no offset chain is needed.
            if (btrack == null)
                btrack = new BottomTrackData();

            btrack.RawData = block;

            using (PinnedBlockExtension.PinnedObjectWrapper blockStruct = block.PinBlock())
            {
                var hdr = blockStruct.As<DvlStructV21>();

                // The DVL structure is accepted only when its version field is 1.
                if (hdr.version != 1)
                    throw new InvalidVersionException();

                btrack.Timestamp = hdr.GetDateTime(DateTimeKind.Unspecified);
                btrack.Error = hdr.GetErrorTypes();
                btrack.DvlStatus = hdr.GetDvlStatus();

                // The coordinate system is always reported as beam coordinates, because the header
                // is not consulted for it.
                btrack.OriginalCoordinateSystem = CoordinateSystem.BEAM;
                btrack.NBeams = (hdr.nBeams);
                // The first four arrays are allocated here, and the loop below also fills the
                // time-velocity-estimate and XYZ arrays, so InitBeams must provide all of those
                // for the loop to succeed.
                btrack.InitBeams(true, true, true, true, false, false, false, false, false);

                btrack.Temperature = (hdr.temperature);
                btrack.SoundSpeed = (hdr.soundSpeed);
                btrack.Pressure = (hdr.pressure);

                // Values are copied directly from the structure without scaling. The loop runs
                // over the header's beam count, which is also used to index the XYZ arrays.
                for (var beam = 0; beam < btrack.NBeams; beam++)
                {
                        btrack.Velocity[beam] = (hdr.velBeam[beam]);
                        btrack.DistBeam[beam] = (hdr.distBeam[beam]);
                        btrack.FomBeam[beam] = (hdr.fomBeam[beam]);
                        btrack.TimeDiff1Beam[beam] = (hdr.timeDiff1Beam[beam]);
                        btrack.TimeDiff2Beam[beam] = (hdr.timeDiff2Beam[beam]);
                        btrack.TimeVelEstBeam[beam] = (hdr.timeVelEstBeam[beam]);

                        btrack.VelXyz[beam] = (hdr.velXyz[beam]);
                        btrack.FomXyz[beam] = (hdr.fomXyz[beam]);
                        btrack.TimeDiff1Xyz[beam] = (hdr.timeDiff1Xyz[beam]);
                        btrack.TimeDiff2Xyz[beam] = (hdr.timeDiff2Xyz[beam]);
                        btrack.TimeVelEstXyz[beam] = (hdr.timeVelEstXyz[beam]);

                }
            }
            return btrack;
        }
    }
}
