/*
 * Decodes one binary profile package into a ProfileData: it checks the sync byte, the word-count
 * size field and the clock timestamp, then takes the beam and cell counts and the payload start
 * from the package type and reads the velocity, amplitude and correlation arrays. The shorter
 * Deserialize overloads only fill in a speed multiplier of 0.001 or three profile beams and
 * forward to the full one. Header fields are read at fixed byte positions, while the payload is
 * walked with a running offset. A layout mismatch raises FormatException, though fields already
 * set on p before the throw keep their values.
 */
using System;

using Calsatra.Core.Common;
using Calsatra.Core.Data.Pd.Models;
using Calsatra.Core.Data.Models;

using ProfileData = Calsatra.Core.Data.Pd.Models.ProfileData;

namespace Calsatra.Core.Data.Pd.Convert
{
    public static class ProfileSerializer
    {
        /// <summary>
        /// Buffers shorter than this are rejected before the id tag is inspected.
        /// </summary>
        public const int DataMinSize = 32;

        private const double DefaultSpeedMultiplier = 0.001; // mm/s -> m/s
        /// <summary>
        /// Used only by the types that take their beam count from the argument (AQD velocity, AWAC,
        /// Continental); the other types read their beam count from the package or set a fixed one.
        /// </summary>
        private const int DefaultAWACBeams = 3;

        /// <summary>
        /// Every package must start with this sync byte; the sensor deserializer checks the same
        /// value.
        /// </summary>
        private const byte IdTag = 0xA5;

        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, CoordinateSystem coordinateSystem)
        {
            return Deserialize(p, data, nCells, coordinateSystem, ProfileSerializer.DefaultSpeedMultiplier);
        }

        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, CoordinateSystem coordinateSystem, double speedMultiplier)
        {
            return Deserialize(p, data, nCells, coordinateSystem, speedMultiplier, ProfileSerializer.DefaultAWACBeams);
        }

        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, CoordinateSystem coordinateSystem, int nProfileBeams)
        {
            return Deserialize(p, data, nCells, coordinateSystem, ProfileSerializer.DefaultSpeedMultiplier, nProfileBeams);
        }

        /// <summary>
        /// Fixed header: byte 0 is the tag, byte 1 the type, bytes 2-3 the size in 16-bit words and
        /// bytes 4-9 the clock; the high-resolution types then carry a millisecond offset at bytes
        /// 10-11, and every type except ProcessedCurrentData has an error word after that.
        /// </summary>
        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, CoordinateSystem coordinateSystem, double speedMultiplier, int nProfileBeams)
        {
            int index = 0;

            // length
            if (data.Length < ProfileSerializer.DataMinSize)
            {
                throw new FormatException("Data structure for ProfileData is to short (" + ProfileSerializer.DataMinSize.ToString() + " byte minimum), unable to deserialize.");
            }

            // Identifier tag
            if (data[index] != IdTag)
            {
                throw new FormatException("Invalid ProfileData structure, id tag is not " + IdTag.ToString("X2") + " : 0x" + data[index].ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { data[index] }) + "').");
            }

            index++;

            // Type
            PdDataTypes pdType = (PdDataTypes)Enum.ToObject(typeof(PdDataTypes), data[index]);
            index++;

            // Size
            UInt16 size = (UInt16)(BitConverter.ToUInt16(data, 2) * 2);
            // The size field counts 16-bit words, so a raw value of 106 means 212 bytes, and the
            // buffer must be exactly that long.
            index += 2;

            // check size
            if (size != data.Length)
            {
                throw new FormatException("Invalid size for ProfileData structure : " + data.Length.ToString() + " (" + size.ToString() + ").");
            }

            // Timestamp
            var dateTime = PdTools.ClockToDateTime(data, index);
            index += 6;

            // A null result from ClockToDateTime is treated as a corrupt package.
            if (dateTime.HasValue == false)
            {
                throw new FormatException("Invalid timestamp for ProfileData structure.");
            }

            p.Timestamp = dateTime.Value;

            // HR - 1ms timestamp
            if ((pdType == PdDataTypes.HRProfileData) || (pdType == PdDataTypes.Ad2cpAvg_4Beams) || (pdType==PdDataTypes.Ad2cpAvg_DF7) || (pdType == PdDataTypes.ProcessedCurrentData))
            {
                var timeOffset = BitConverter.ToUInt16(data, index);
                index += 2;

                // Adds sub-second precision: an offset of 250 moves the clock time forward by 0.25
                // s.
                p.Timestamp += TimeSpan.FromMilliseconds(timeOffset);
            }

            // Error
            if (pdType != PdDataTypes.ProcessedCurrentData)
            {
                p.Error = BitConverter.ToUInt16(data, index);
                index += 2;
            }

            // offsets and sizes
            int statusOffset = 25;
            // statusOffset and dataOffset are absolute positions; after the error word, index is
            // no longer used.
            int dataOffset = 0; // start of actual velocity/amplitude/correlation data

            int typeSize = 0;  // 3 for velocity, 1 for amplitude and 1 for correlation

            bool amplitudeAvailable = true;
            bool correlationAvailable = false;
            bool pressureAvailable = false;
            bool medianPressureAvailable = false;

            switch (pdType)
            {
                case PdDataTypes.AQDVelocityData:
                    
                    p.NBeams = nProfileBeams;
                    p.NCells = nCells;

                    dataOffset = 30;
                    break;

                case PdDataTypes.AQPProfiler_1Beams:
                    p.NBeams = 1;
                    dataOffset = 30;
                    break;

                case PdDataTypes.AQPProfiler_2Beams:
                    p.NBeams = 2;
                    dataOffset = 30;
                    break;

                case PdDataTypes.AQPProfiler_3Beams:
                    p.NBeams = 3;
                    dataOffset = 30;
                    break;

                case PdDataTypes.AWACProfile:
                case PdDataTypes.Continental_3Beams:
                    p.NBeams = nProfileBeams; 
                    dataOffset = 118;
                    break;

                case PdDataTypes.HRProfileData:
                case PdDataTypes.Ad2cpAvg_4Beams:
                    // The beam and cell counts are carried in the package; a zero byte falls back
                    // to 3 beams or to the caller's nCells.
                    p.NBeams = (data[34] != 0) ? data[34] : 3;
                    p.NCells = (data[35] != 0) ? data[35] : nCells;

                    dataOffset = 54;
                    correlationAvailable = true;
                    break;

                case PdDataTypes.Ad2cpAvg_DF7:
                    p.NBeams = (data[34] != 0) ? data[34] : 3;
                    p.NCells = (data[35] != 0) ? data[35] : nCells;

                    dataOffset = 54;
                    correlationAvailable = true;
                    pressureAvailable = true;
                    medianPressureAvailable = true;
                    break;

                case PdDataTypes.ProcessedCurrentData:
                    p.NBeams = (data[12] != 0) ? data[12] : 3;
                    p.NCells = (data[13] != 0) ? data[13] : nCells;

                    dataOffset = 14;
                    amplitudeAvailable = false;
                    break;

                default:
                    // Enum.ToObject accepts any byte, so a type with no profile layout ends up
                    // here.
                    throw new FormatException(String.Format("Invalid data type found for ProfileData : 0x{0}.", ((System.Enum)pdType).ToString("X2") )); // never..
            }

            // Types with no cell count in the package take nCells from the caller, which also
            // covers the AQP cases that set none above.
            if (!((pdType == PdDataTypes.HRProfileData) || (pdType == PdDataTypes.Ad2cpAvg_4Beams) || (pdType == PdDataTypes.Ad2cpAvg_DF7) || (pdType == PdDataTypes.ProcessedCurrentData)))
            {
                p.NCells = nCells;
            }

            // ProcessedCurrentData skips the status byte, the coordinate system and the size
            // consistency check.
            if (pdType != PdDataTypes.ProcessedCurrentData)
            {
                p.Status = data[statusOffset];
                
                // Bytes per cell per beam: 2 for the velocity word plus 1 for amplitude, plus 1
                // each for correlation and pressure when present.
                typeSize = 3; // velocity (16 bits) per cell/beam

                if (correlationAvailable)
                {
                    typeSize++;
                }

                if(pressureAvailable)
                {
                    typeSize++;
                }

                // Payload bytes exclude the header before dataOffset and a trailing 2-byte word.
                // Example: AQP with 3 beams, 20 cells and size 212 gives realSize = 212 - 30 - 2 =
                // 180, and 180 / 3 = 60 = 20 × 3, so the check passes.
                var realSize = (size - dataOffset - 2);

                if(medianPressureAvailable)
                {
                    // Median pressure adds one 16-bit value per cell whatever the beam count, so
                    // those bytes are removed before dividing.
                    realSize -= (p.NCells * 2);
                }

                // Integer division, so surplus bytes that do not make up a whole unit do not fail
                // the check.
                typeSize = realSize / typeSize;

                if (typeSize != (p.NCells * p.NBeams))
                {
                    throw new FormatException(String.Format("Error in data structure for ProfileData, size calculation for nCells*nBeams does not add up ({0}) to expected size ({1}).", (p.NCells * p.NBeams), typeSize));
                }

                p.OriginalCoordinateSystem = coordinateSystem;
            }

            // Velocity.
            p.Velocity = new double[p.NCells * p.NBeams];

            int currentDataOffset = dataOffset;

            // BitConverter.IsLittleEndian is true here..
            for (int b = 0; b < p.NBeams; ++b)
            {
                for (int c = 0; c < p.NCells; ++c)
                {
                    // Beam-major layout: all cells of beam 0, then all of beam 1, so cell c of
                    // beam b sits at c + b*NCells. A raw value of -1234 with the default
                    // multiplier gives -1.234.
                    p.Velocity[c + b * p.NCells] = BitConverter.ToInt16(data, currentDataOffset) * speedMultiplier;
                    currentDataOffset += 2;
                }
            }

            // amplitude
            if (amplitudeAvailable)
            {
                // Amplitude and then correlation follow the velocities in the same beam-major
                // order, one byte each; the pressure bytes count in the size check, but no values
                // are read from them here.
                p.Amplitude = new byte[p.NCells * p.NBeams];

                for (int b = 0; b < p.NBeams; ++b)
                {
                    for (int c = 0; c < p.NCells; ++c)
                    {
                        p.Amplitude[c + b * p.NCells] = data[currentDataOffset];
                        currentDataOffset++;
                    }
                }
            }

            // correlation
            if (correlationAvailable)
            {
                p.Correlation = new byte[p.NCells * p.NBeams];

                for (int b = 0; b < p.NBeams; ++b)
                {
                    for (int c = 0; c < p.NCells; ++c)
                    {
                        p.Correlation[c + b * p.NCells] = data[currentDataOffset];
                        currentDataOffset++;
                    }
                }
            }

            return p;
        }
    }
}
