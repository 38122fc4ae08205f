/*
 * Decodes binary profile records into ProfileData through extension methods for the V3, V5 and V7
 * header layouts, which all follow the same path. Each reuses or creates the target and keeps the
 * source as RawData. It pins the block, reads the fixed header at byte 0 and rejects the wrong
 * version. It then derives where each optional section ends from the header's data flags,
 * range-checks the sections it will read, and copies scaled header fields. InitBeamCell is called
 * with the presence flags before the loops write into Velocity, Amplitude and the other per-cell
 * arrays, and EnsureRange is the one shared guard.
 */
using System;
using System.Runtime.InteropServices;
using Calsatra.Core.Data.AD2CP.Models;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.AD2CP.Serializer
{
    /// <summary>
    /// Holds only static extension methods on ProfileData, so callers write
    /// profile.DeSerializeV3(block) and may pass a null profile to get a fresh one back.
    /// </summary>
    public static class Profile
    {
        /// <summary>
        /// Throws ArgumentOutOfRangeException unless the bytes from start up to start + length lie
        /// inside data; a length of zero or less passes with no check, so absent or empty sections
        /// never fail. Callers pass long lengths so beam × cell products cannot overflow before the
        /// comparison.
        /// </summary>
        private static void EnsureRange(byte[] data, long start, long length)
        {
            // Example: with a 100-byte block, start 90 and length 20 end at 110, which exceeds 100
            // and throws; start 80 with the same length ends exactly at 100 and passes.
            if (length > 0 && (start < 0 || start + length > data.Length))
                throw new ArgumentOutOfRangeException(nameof(data));
        }

        /// <summary>
        /// Kept for callers that still hold a separate type and byte array; it wraps them in a new
        /// DataBlock and runs the DataBlock overload, so both paths decode identically.
        /// </summary>
        [Obsolete("This Method is Deprecated use DeSerializeV3(DataBlock block)")]
        public static ProfileData DeSerializeV3(this ProfileData profile, DataBlockType type, byte[] data)
        {
            return DeSerializeV3(profile, new DataBlock(type, data));
        }
        /// <summary>
        /// Decodes a version 3 record. Section offsets are accumulated in a fixed order from the
        /// flags, so each section starts where the previous one ends; Echo or Spectrum records then
        /// replace the beam and cell counts used for the arrays. Throws InvalidVersionException for
        /// any other version and ArgumentOutOfRangeException when a flagged section would run past
        /// the block.
        /// </summary>
        public static ProfileData DeSerializeV3(this ProfileData profile, DataBlock block)
        {
            if (profile == null)
                profile = new ProfileData();
            // RawData gets a new DataBlock built from the same type and data, rather than the
            // passed block object itself.
            profile.RawData = new DataBlock(block.Type, block.Data);

            // The pinned wrapper backs every As<T>(offset) struct read below, so all struct reads
            // must stay inside this using block.
            using (var wrapper = block.PinBlock())
            {
                var data = block.Data;
                var hdr = wrapper.As<ProfileStructV3>(0);
                // The header is read at byte 0 before its version is known; a record whose version
                // field is not 3 stops here before any flags or offsets are trusted.
                if (hdr.version != 3)
                {
                    throw new InvalidVersionException();
                }

                // Every offset and every read below is gated by these same flags, so a section
                // whose flag is clear takes no bytes and is never touched.
                EnabledDataTypes includedData = (EnabledDataTypes)hdr.enabledData;

                //convert header stuff
                profile.Timestamp = hdr.GetDateTime();

                // The header holds a power-of-ten exponent: a stored -3 gives 10^-3 = 0.001, so a
                // raw velocity of 1234 later becomes 1.234.
                float velocityScaling = (float)Math.Pow(10, hdr.velocityScaling);

                int nBeams = hdr.GetBeams();
                int nCells = hdr.GetCells();
                int offset = hdr.offsetOfData;

                // Velocity uses two bytes per beam/cell pair. Example: offset 40 with 4 beams and
                // 10 cells gives velocityEnd 40 + 80 = 120; amplitude and correlation at one byte
                // each then end at 160 and 200.
                int velocityEnd = offset + (includedData.HasFlag(EnabledDataTypes.Velocity) ? nBeams * nCells * sizeof(ushort) : 0);
                int amplitudeEnd = velocityEnd + (includedData.HasFlag(EnabledDataTypes.Amplitude) ? nBeams * nCells : 0);
                int correlationEnd = amplitudeEnd + (includedData.HasFlag(EnabledDataTypes.Correlation) ? nBeams * nCells : 0);
                // The altimeter, AST and raw-altimeter sections are fixed-size structs whose sizes
                // come from their marshalled layouts; each starts where the previous one ends.
                int altimeterEnd = correlationEnd + (includedData.HasFlag(EnabledDataTypes.Altimeter) ? Marshal.SizeOf<AltimeterStruct>() : 0);
                int astEnd = altimeterEnd + (includedData.HasFlag(EnabledDataTypes.Ast) ? Marshal.SizeOf<AltimeterASTStruct>() : 0);
                // At this point altimeterRawEnd covers only the raw-altimeter struct; its
                // variable-length samples are added below once their count has been read.
                int altimeterRawEnd = astEnd + (includedData.HasFlag(EnabledDataTypes.AltimeterRaw) ? Marshal.SizeOf<AltimeterRawStruct>() : 0);
                if (includedData.HasFlag(EnabledDataTypes.AltimeterRaw))
                {
                    // The struct is range-checked before numberOfSamples is read from it, because
                    // that count itself decides how far the sample area reaches.
                    EnsureRange(data, astEnd, Marshal.SizeOf<AltimeterRawStruct>());
                    AltimeterRawStruct altimeterRaw = wrapper.As<AltimeterRawStruct>(astEnd);
                    EnsureRange(data, altimeterRawEnd, (long)altimeterRaw.numberOfSamples * sizeof(ushort));
                    // Example: 100 samples add 200 bytes, so Echo and every section after it shift
                    // by 200.
                    altimeterRawEnd += (int)altimeterRaw.numberOfSamples * sizeof(ushort);
                }

                // Echo samples take two bytes per echo cell, followed by an IMU struct when that
                // flag is set; both are folded into echoEnd, so percent good starts after the IMU
                // data.
                int echoEnd = altimeterRawEnd + (includedData.HasFlag(EnabledDataTypes.Echo) ? hdr.GetEchoCells() * sizeof(ushort) : 0) + (includedData.HasFlag(EnabledDataTypes.Imu) ? Marshal.SizeOf<ImuStruct>() : 0);
                // Percent good takes one byte per cell, read from echoEnd; the eight-byte StDev
                // block, when flagged, follows it, so the spectrum struct at percentGoodEnd sits
                // past both.
                int percentGoodEnd = echoEnd + (includedData.HasFlag(EnabledDataTypes.PctGood) ? nCells : 0) + (includedData.HasFlag(EnabledDataTypes.StDev) ? sizeof(ulong) : 0);

                // The spectrum struct acts as a header; the spectrum samples themselves start at
                // spectrumEnd.
                int spectrumEnd = percentGoodEnd + (includedData.HasFlag(EnabledDataTypes.Spectrum) ? Marshal.SizeOf<SpectrumStructV3>() : 0);

                if (includedData.HasFlag(EnabledDataTypes.Echo))
                {
                    // Echo wins over Spectrum when both flags are set. An echo record is treated
                    // as one beam whose cells are the echo cells; from here on nBeams and nCells
                    // hold these mode-specific counts, while the section offsets above were fixed
                    // from the header's general counts.
                    nBeams = 1;
                    nCells = hdr.GetEchoCells();

                    // In echo records the shared ambiguity/echo field is read in tenths: a stored
                    // 5000 gives 500.
                    profile.EchoSounderFrequency = (float)(hdr.ambVelocity_echoSounder / 10.0d);

                    profile.OriginalCoordinateSystem = CoordinateSystem.BEAM;
                    // The channel is the low four bits of dataSetDefinition minus one: a low
                    // nibble of 1 maps the single beam to channel 0.
                    profile.BeamToChannelMapping = new int[] { (hdr.dataSetDefinition & 0x000F) - 1 };
                }
                else if (includedData.HasFlag(EnabledDataTypes.Spectrum))
                {
                    // Spectrum records take their beam and cell counts from the spectrum fields of
                    // the header instead.
                    nBeams = hdr.GetSpectrumBeams();
                    nCells = hdr.GetSpectrumCells();

                    // Only the start and step frequencies are taken from the spectrum struct here;
                    // its samples are read in the main loop.
                    EnsureRange(data, percentGoodEnd, Marshal.SizeOf<SpectrumStructV3>());
                    var spec = wrapper.As<SpectrumStructV3>(percentGoodEnd);
                    profile.SpectrumFrequencyStart = spec.startFrequency;
                    profile.SpectrumFrequencyStep = spec.stepFrequency;

                    profile.BeamToChannelMapping = hdr.DataSetBeamMap();
                }
                else
                {
                    // For ordinary profiles the same shared field is a velocity, scaled by the
                    // same power of ten as the velocity samples.
                    profile.AmbiguityVelocity = hdr.ambVelocity_echoSounder * velocityScaling;
                    profile.OriginalCoordinateSystem = hdr.GetCoordinateSystem();
                    profile.BeamToChannelMapping = hdr.DataSetBeamMap();
                }

                profile.NBeams = nBeams;
                profile.NCells = nCells;
                profile.ZeroCell = false;

                //convert status
                profile.Error = hdr.GetErrorTypes();
                profile.Status = hdr.GetStatus();

                // Blanking is scaled by 0.001 for echosounder blocks and by 0.01 for all others: a
                // stored 500 gives 0.5 in an echosounder block but 5.0 otherwise. The test is on
                // the block type, not on the Echo flag used above.
                profile.BlankingDistance =
                    block.Type.Equals(DataBlockTypes.Ad2cpEchoSounderV3)
                        ? hdr.blanking * 0.001f
                        : hdr.blanking * 0.01f; //this is different for echosounder
                // Cell size is scaled by 0.001: a stored 2000 becomes 2.0.
                profile.CellSize = hdr.cellSize * 0.001f;

                // These checks run after the mode-specific counts are set and before any array is
                // filled, so a short block throws ArgumentOutOfRangeException instead of failing
                // partway through the loops; zero beams or cells give a zero length and pass.
                if (includedData.HasFlag(EnabledDataTypes.Velocity))
                {
                    EnsureRange(data, offset, (long)nBeams * nCells * sizeof(ushort));
                }
                if (includedData.HasFlag(EnabledDataTypes.Amplitude))
                {
                    EnsureRange(data, velocityEnd, (long)nBeams * nCells);
                }
                if (includedData.HasFlag(EnabledDataTypes.Correlation))
                {
                    EnsureRange(data, amplitudeEnd, (long)nBeams * nCells);
                }
                if (includedData.HasFlag(EnabledDataTypes.Spectrum))
                {
                    // Spectrum samples are two bytes per beam/cell pair and start after the
                    // spectrum struct.
                    EnsureRange(data, spectrumEnd, (long)nBeams * nCells * sizeof(short));
                }
                if (includedData.HasFlag(EnabledDataTypes.Echo))
                {
                    // The echo check uses GetEchoCells, the same count the echo loop below
                    // iterates over.
                    EnsureRange(data, altimeterRawEnd, (long)hdr.GetEchoCells() * sizeof(short));
                }
                if (includedData.HasFlag(EnabledDataTypes.PctGood))
                {
                    EnsureRange(data, echoEnd, nCells);
                }

                // InitBeamCell receives the presence flags in a fixed order: velocity, amplitude,
                // correlation, percent good, StDev, echo, spectrum, then two false values. It is
                // called after NBeams and NCells are set and before the loops below write into the
                // arrays.
                profile.InitBeamCell(includedData.HasFlag(EnabledDataTypes.Velocity),
                    includedData.HasFlag(EnabledDataTypes.Amplitude),
                    includedData.HasFlag(EnabledDataTypes.Correlation),
                    includedData.HasFlag(EnabledDataTypes.PctGood),
                    includedData.HasFlag(EnabledDataTypes.StDev),
                    includedData.HasFlag(EnabledDataTypes.Echo),
                    includedData.HasFlag(EnabledDataTypes.Spectrum),
                    false,
                    false);
                profile.NominalCorrelation = hdr.nominalCorrelation;
                profile.EnsembleCounter = hdr.ensembleCounter;

                if (includedData.HasFlag(EnabledDataTypes.Altimeter))
                {
                    // The altimeter and AST structs are range-checked just before each is read;
                    // they are not covered by the section checks above.
                    EnsureRange(data, correlationEnd, Marshal.SizeOf<AltimeterStruct>());
                    var alti = wrapper.As<AltimeterStruct>(correlationEnd);
                    profile.AltimeterDistanceLE = alti.distanceLE;
                    profile.AltimeterQualityLE = alti.qualityLE;
                    profile.AltimeterStatus = alti.status;
                }

                if (includedData.HasFlag(EnabledDataTypes.Ast))
                {
                    EnsureRange(data, altimeterEnd, Marshal.SizeOf<AltimeterASTStruct>());
                    var ast = wrapper.As<AltimeterASTStruct>(altimeterEnd);
                    profile.AltimeterDistanceAST = ast.distanceAST;
                    profile.AltimeterQualityAST = ast.qualityAST;
                    // The AST time offset is multiplied by 0.0001: a stored 25 becomes 0.0025.
                    profile.AltimeterTimeOffsetAST = ast.offsetAST_100us * 0.0001f;
                    // Stored values above 500 are divided by 1000 and smaller ones are kept as
                    // they are: 10250 becomes 10.25, while 400 stays 400.
                    profile.AltimeterPressure = ast.altiPressure > 500 ? ast.altiPressure * 0.001f : ast.altiPressure;
                }

                if (includedData.HasFlag(EnabledDataTypes.AltimeterRaw))
                {
                    // No new range check is made here: both the struct and its samples were
                    // checked when altimeterRawEnd was computed.
                    var raw = wrapper.As<AltimeterRawStruct>(astEnd);
                    var dataStart = astEnd + Marshal.SizeOf<AltimeterRawStruct>();
                    profile.AltimeterSampleDistance = raw.samplesDistance;
                    var num = raw.numberOfSamples;
                    var rawSamples = new float?[raw.numberOfSamples];
                    for (int i = 0; i < num; i++)
                    {
                        // Samples are signed 16-bit values starting at dataStart, two bytes apart,
                        // divided by 256: a raw 512 becomes 2.0 and -256 becomes -1.0.
                        var sample = BitConverter.ToInt16(data, dataStart + i * sizeof(ushort));
                        rawSamples[i] = (float)(sample / 256.0);
                    }
                    profile.AltimeterRawSamples = rawSamples;
                }

                for (int i = 0; i < nBeams; i++)
                {
                    for (int j = 0; j < nCells; j++)
                    {
                        // Arrays are filled beam by beam: with 10 cells, beam 2 cell 3 is k = 23,
                        // whose velocity starts at byte offset + 46 and whose amplitude is byte
                        // velocityEnd + 23.
                        int k = nCells * i + j;

                        //process velocity
                        if (includedData.HasFlag(EnabledDataTypes.Velocity))
                        {
                            profile.Velocity[k] = BitConverter.ToInt16(data, offset + k * 2) * velocityScaling;
                        }

                        //process amplitude
                        if (includedData.HasFlag(EnabledDataTypes.Amplitude))
                        {
                            profile.Amplitude[k] = data[velocityEnd + k];
                        }

                        //process correlation
                        if (includedData.HasFlag(EnabledDataTypes.Correlation))
                        {
                            profile.Correlation[k] = data[amplitudeEnd + k];
                        }

                        //process spectrum
                        if (includedData.HasFlag(EnabledDataTypes.Spectrum))
                        {
                            // Spectrum samples are signed 16-bit values divided by 100: a raw 1234
                            // becomes 12.34.
                            profile.SpectrumRawSamples[k] = BitConverter.ToInt16(data, spectrumEnd + k * 2) / 100.0f;
                        }
                    }
                }

                //process echo
                if (includedData.HasFlag(EnabledDataTypes.Echo))
                {
                    // Echo values are signed 16-bit values starting at altimeterRawEnd, scaled by
                    // 0.01, so a raw 4500 becomes 45.0.
                    for (int i = 0; i < hdr.GetEchoCells(); i++)
                    {
                        profile.Echo[i] = BitConverter.ToInt16(data, altimeterRawEnd + i * 2) * 0.01f;
                    }
                }

                //process percent good
                if (includedData.HasFlag(EnabledDataTypes.PctGood))
                {
                    for (int i = 0; i < nCells; i++)
                    {
                        // Percent good is one byte per cell starting at echoEnd; in echo records
                        // nCells is the echo cell count.
                        profile.PercentGood[i] = data[echoEnd + i];
                    }
                }
            }

            // Returns the instance that was passed in, or the new one created for null, with all
            // decoded fields set.
            return profile;
        }



        [Obsolete("This Method is Deprecated use DeSerializeV5(DataBlock block)")]
        public static ProfileData DeSerializeV5(this ProfileData profile, DataBlockType type, byte[] data)
        {
            return DeSerializeV5(profile, new DataBlock(type, data));
        }
        /// <summary>
        /// Decodes a version 5 record. Its header gives beam and cell counts, velocity scaling,
        /// blanking and cell size directly, and the sections are velocity, amplitude, correlation,
        /// percent good and qualification, in that order. Unlike V3 there are no altimeter, echo or
        /// spectrum sections and no mode switch.
        /// </summary>
        public static ProfileData DeSerializeV5(this ProfileData profile, DataBlock block)
        {
            if (profile == null)
                profile = new ProfileData();
            profile.RawData = new DataBlock(block.Type, block.Data);

            using (var wrapper = block.PinBlock())
            {
                var data = block.Data;
                var hdr = wrapper.As<ProfileStructV5>(0);

                // Any version other than 5 throws InvalidVersionException before the flags are
                // used.
                if (hdr.version != 5)
                {
                    throw new InvalidVersionException();
                }

                IncludedDataTypes includedData = (IncludedDataTypes)hdr.includedData;

                //convert header stuff
                profile.Timestamp = hdr.GetDateTime();

                // Here the scaling is used as a multiplier as stored, with no power of ten
                // applied.
                float velocityScaling = hdr.velocityScaling;

                int offset = hdr.offsetOfData;

                int velocityEnd = offset + (includedData.HasFlag(IncludedDataTypes.Velocity) ? hdr.nBeams * hdr.nCells * sizeof(ushort) : 0);
                int amplitudeEnd = velocityEnd + (includedData.HasFlag(IncludedDataTypes.Amplitude) ? hdr.nBeams * hdr.nCells : 0);
                int correlationEnd = amplitudeEnd + (includedData.HasFlag(IncludedDataTypes.Correlation) ? hdr.nBeams * hdr.nCells : 0);
                // Qualification follows percent good, so qualificationEnd is where qualification
                // begins, not where it ends.
                int qualificationEnd = correlationEnd+(includedData.HasFlag(IncludedDataTypes.PctGood) ? hdr.nCells : 0);

                if (includedData.HasFlag(IncludedDataTypes.Velocity))
                {
                    EnsureRange(data, offset, (long)hdr.nBeams * hdr.nCells * sizeof(ushort));
                }
                if (includedData.HasFlag(IncludedDataTypes.Amplitude))
                {
                    EnsureRange(data, velocityEnd, (long)hdr.nBeams * hdr.nCells);
                }
                if (includedData.HasFlag(IncludedDataTypes.Correlation))
                {
                    EnsureRange(data, amplitudeEnd, (long)hdr.nBeams * hdr.nCells);
                }
                if (includedData.HasFlag(IncludedDataTypes.PctGood))
                {
                    EnsureRange(data, correlationEnd, hdr.nCells);
                }
                if (includedData.HasFlag(IncludedDataTypes.Qualification))
                {
                    // Qualification is read from every second byte, so the last read is at
                    // qualificationEnd + 2 × (nCells − 1) and the span is 2 × nCells − 1 bytes: 10
                    // cells need 19 bytes. With zero cells the length is -1 and the check is
                    // skipped.
                    EnsureRange(data, qualificationEnd, hdr.nCells * 2L - 1);
                }

                //convert header
                profile.NCells = hdr.nCells;
                profile.NBeams = hdr.nBeams;

                profile.OriginalCoordinateSystem = hdr.GetCoordinateSystem();
                profile.ZeroCell = false;

                //convert status
                profile.Error = hdr.GetErrorTypes();
                profile.Status = hdr.GetStatus();

                // Unlike V3, blanking and cell size are copied with no scale factor.
                profile.BlankingDistance = hdr.blanking;
                profile.CellSize = hdr.cellSize;

                profile.NumAvgPings = hdr.numAvgPings;
                profile.DepthAverageSpeed = hdr.avgDepthSpeed;
                profile.DepthAverageDirection = hdr.avgDepthDirection;

                // Only velocity, amplitude, correlation, percent good and the last slot,
                // qualification, can be set here; the four slots between percent good and
                // qualification are always false for this layout.
                profile.InitBeamCell(
                    includedData.HasFlag(IncludedDataTypes.Velocity),
                    includedData.HasFlag(IncludedDataTypes.Amplitude),
                    includedData.HasFlag(IncludedDataTypes.Correlation),
                    includedData.HasFlag(IncludedDataTypes.PctGood),
                    false,
                    false,
                    false,
                    false,
                    includedData.HasFlag(IncludedDataTypes.Qualification));

                profile.NominalCorrelation = hdr.nominalCorrelation;

                // Same beam-major indexing as V3: k = nCells × beam + cell.
                for (int i = 0; i < hdr.nBeams; i++)
                {
                    for (int j = 0; j < hdr.nCells; j++)
                    {
                        int k = hdr.nCells * i + j;

                        //process velocity
                        if (includedData.HasFlag(IncludedDataTypes.Velocity))
                        {
                            profile.Velocity[k] = BitConverter.ToInt16(data, offset + k * 2) * velocityScaling;
                        }

                        //process amplitude
                        if (includedData.HasFlag(IncludedDataTypes.Amplitude))
                        {
                            profile.Amplitude[k] = data[velocityEnd + k];
                        }

                        //process correlation
                        if (includedData.HasFlag(IncludedDataTypes.Correlation))
                        {
                            profile.Correlation[k] = data[amplitudeEnd + k];
                        }
                    }
                }

                //process percent good
                if (includedData.HasFlag(IncludedDataTypes.PctGood))
                {
                    for (int i = 0; i < hdr.nCells; i++)
                    {
                        profile.PercentGood[i] = data[correlationEnd + i];
                    }
                }

                if (includedData.HasFlag(IncludedDataTypes.Qualification))
                {
                    for (int i = 0; i < hdr.nCells; i++)
                    {
                        // Each qualification value is the first byte of a two-byte pair: cell 3
                        // reads qualificationEnd + 6.
                        profile.Qualification[i] = data[qualificationEnd + i*2];
                    }
                }
            }

            return profile;
        }

        /// <summary>
        /// Decodes the V7 layout, which matches V5 section for section; the differences are the
        /// version value it accepts and the masking of nominal correlation.
        /// </summary>
        public static ProfileData DeSerializeV7(this ProfileData profile, DataBlock block)
        {
            if (profile == null)
                profile = new ProfileData();
            profile.RawData = new DataBlock(block.Type, block.Data);

            using (var wrapper = block.PinBlock())
            {
                var data = block.Data;
                var hdr = wrapper.As<ProfileStructV7>(0);

                // This layout is accepted only when the header's version field is 0, not 7.
                if (hdr.version != 0)
                {
                    throw new InvalidVersionException();
                }

                IncludedDataTypes includedData = (IncludedDataTypes) hdr.includedData;

                //convert header stuff
                profile.Timestamp = hdr.GetDateTime();

                float velocityScaling = hdr.velocityScaling;

                int offset = hdr.offsetOfData;

                int velocityEnd = offset + (includedData.HasFlag(IncludedDataTypes.Velocity) ? hdr.nBeams * hdr.nCells * sizeof(ushort) : 0);
                int amplitudeEnd = velocityEnd + (includedData.HasFlag(IncludedDataTypes.Amplitude) ? hdr.nBeams * hdr.nCells : 0);
                int correlationEnd = amplitudeEnd + (includedData.HasFlag(IncludedDataTypes.Correlation) ? hdr.nBeams * hdr.nCells : 0);
                // As in V5, qualificationEnd marks where qualification starts, right after the
                // percent-good bytes.
                int qualificationEnd = correlationEnd + (includedData.HasFlag(IncludedDataTypes.PctGood) ? hdr.nCells : 0);

                if (includedData.HasFlag(IncludedDataTypes.Velocity))
                {
                    EnsureRange(data, offset, (long)hdr.nBeams * hdr.nCells * sizeof(ushort));
                }
                if (includedData.HasFlag(IncludedDataTypes.Amplitude))
                {
                    EnsureRange(data, velocityEnd, (long)hdr.nBeams * hdr.nCells);
                }
                if (includedData.HasFlag(IncludedDataTypes.Correlation))
                {
                    EnsureRange(data, amplitudeEnd, (long)hdr.nBeams * hdr.nCells);
                }
                if (includedData.HasFlag(IncludedDataTypes.PctGood))
                {
                    EnsureRange(data, correlationEnd, hdr.nCells);
                }
                if (includedData.HasFlag(IncludedDataTypes.Qualification))
                {
                    // Same 2 × nCells − 1 span as V5, since qualification is read from every
                    // second byte.
                    EnsureRange(data, qualificationEnd, hdr.nCells * 2L - 1);
                }

                //convert header
                profile.NCells = hdr.nCells;
                profile.NBeams = hdr.nBeams;

                profile.OriginalCoordinateSystem = hdr.GetCoordinateSystem();
                profile.ZeroCell = false;

                //convert status
                profile.Error = hdr.GetErrorTypes();
                profile.Status = hdr.GetStatus();

                profile.BlankingDistance = hdr.blanking;
                profile.CellSize = hdr.cellSize;

                profile.NumAvgPings = hdr.numAvgPings;
                profile.DepthAverageSpeed = hdr.avgDepthSpeed;
                profile.DepthAverageDirection = hdr.avgDepthDirection;

                profile.InitBeamCell(
                    includedData.HasFlag(IncludedDataTypes.Velocity),
                    includedData.HasFlag(IncludedDataTypes.Amplitude),
                    includedData.HasFlag(IncludedDataTypes.Correlation),
                    includedData.HasFlag(IncludedDataTypes.PctGood),
                    false,
                    false,
                    false,
                    false,
                    includedData.HasFlag(IncludedDataTypes.Qualification));

                // Only the low byte of the header's nominal correlation is kept: 0x1234 becomes
                // 0x34.
                profile.NominalCorrelation = (byte) (hdr.nominalCorrelation & 0xFF);

                for (int i = 0; i < hdr.nBeams; i++)
                {
                    for (int j = 0; j < hdr.nCells; j++)
                    {
                        int k = hdr.nCells * i + j;

                        //process velocity
                        if (includedData.HasFlag(IncludedDataTypes.Velocity))
                        {
                            profile.Velocity[k] = BitConverter.ToInt16(data, offset + k * 2) * velocityScaling;
                        }

                        //process amplitude
                        if (includedData.HasFlag(IncludedDataTypes.Amplitude))
                        {
                            profile.Amplitude[k] = data[velocityEnd + k];
                        }

                        //process correlation
                        if (includedData.HasFlag(IncludedDataTypes.Correlation))
                        {
                            profile.Correlation[k] = data[amplitudeEnd + k];
                        }
                    }
                }

                //process percent good
                if (includedData.HasFlag(IncludedDataTypes.PctGood))
                {
                    for (int i = 0; i < hdr.nCells; i++)
                    {
                        profile.PercentGood[i] = data[correlationEnd + i];
                    }
                }

                if (includedData.HasFlag(IncludedDataTypes.Qualification))
                {
                    for (int i = 0; i < hdr.nCells; i++)
                    {
                        // Reads the first byte of each two-byte qualification pair, as in V5.
                        profile.Qualification[i] = data[qualificationEnd + i * 2];
                    }
                }
            }

            return profile;
        }
    }
}
