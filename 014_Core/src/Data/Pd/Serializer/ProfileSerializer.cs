/*
 * Decodes one binary PD profile record into the shared ProfileData model. The shorter Deserialize
 * overloads fill in a 0.001 speed multiplier and/or 3 profile beams and forward to the
 * five-argument version. That version checks the 0xA5 id byte, the size word and the clock. It
 * then uses the type byte to choose beam count, cell count and where the payload starts. Finally
 * it verifies that the payload splits into velocity, amplitude and optional correlation arrays of
 * NCells×NBeams values each, and reads them component-major.
 */
using System;
using System.Text;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;
using Calsatra.Core.Data.Pd.Models;


using Calsatra.Core.Data.Tools;

namespace Calsatra.Core.Data.Pd.Serializer
{
    using ProfileData = Calsatra.Core.Data.Models.ProfileData;

    /// <summary>
    /// Profile / current data structure.
    /// All data is encoded using little-endian
    /// </summary>
    public static class ProfileSerializer
    {
        /// <summary>
        /// Minimum data size, type information, status and at least on cell ( velocity, amplitude )
        /// </summary>
        public const int DataMinSize = 32;

        private const float DefaultSpeedMultiplier = 0.001f; // mm/s
        /// <summary>
        /// Beam count used by the overloads that take no nProfileBeams argument.
        /// </summary>
        private const int DefaultAWACBeams = 3;

        /// <summary>
        /// Deserialize with default speed multiplier and profile beams
        /// </summary>
        /// <param name="p"></param>
        /// <param name="data"></param>
        /// <param name="coordinateSystem"></param>
        /// <returns></returns>
        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, CoordinateSystem coordinateSystem)
        {
            // Forwards with the 0.001 multiplier; the next overload adds the 3-beam default.
            return p.Deserialize(data, nCells, coordinateSystem, DefaultSpeedMultiplier);
        }


        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, CoordinateSystem coordinateSystem, float speedMultiplier)
        {
            return p.Deserialize(data, nCells, coordinateSystem, speedMultiplier, DefaultAWACBeams);
        }

        /// <summary>
        /// Deserialize with default speed multiplier 
        /// </summary>
        /// <param name="p"></param>
        /// <param name="data"></param>
        /// <param name="coordinateSystem"></param>
        /// <returns></returns>
        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, CoordinateSystem coordinateSystem, int nProfileBeams)
        {
            return p.Deserialize(data, nCells, coordinateSystem, DefaultSpeedMultiplier, nProfileBeams);
        }

        /// <summary>
        /// Expects a non-null array of at least DataMinSize bytes. If p is null, a new ProfileData
        /// is created and returned; otherwise p is filled in place. Any failed check throws
        /// FormatException.
        /// </summary>
        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, CoordinateSystem coordinateSystem, float speedMultiplier, int nProfileBeams)
        {
            var pos = 0;
            if (data.Length < DataMinSize)
                throw new System.FormatException("Data structure for ProfileData is to short (" + DataMinSize + " byte minimum), unable to deserialize.");

            // ID
            if (data[pos] != 0xA5) // should be 0xA5
                throw new System.FormatException("Invalid ProfileData structure, id tag is not " + ((byte)0xA5).ToString("X2") + " : 0x" + data[pos].ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { data[pos] }) + "').");
            pos++;

            // Enum.ToObject accepts any byte, so an unknown type byte is only rejected later by
            // the switch's default branch.
            var pt = (PdDataTypes)Enum.ToObject(typeof(PdDataTypes), data[pos]);
            if (p == null)
                p = new ProfileData();

            // RawData is set before the remaining checks, so a p passed in keeps the raw block
            // even if a later check throws.
            p.RawData = new DataBlock(new DataBlockType(MainType.Instrument, (ushort)pt), data);

            pos++;
            // raw size and type of data
            var dataSize = (ushort)(BitConverter.ToUInt16(data, 2) * 2);
            pos += 2;
            if (dataSize != data.Length)
                throw new System.FormatException("Invalid size for ProfileData structure : " + data.Length + " (" + dataSize + ").");

            // Time stamp
            var timeStamp = PdTools.ClockToDateTime(data, pos);
            pos += 6;
            if (!timeStamp.HasValue)
                throw new System.FormatException("Invalid timestamp for ProfileData structure.");

            p.Timestamp = timeStamp.Value;

            // These three types carry a 16-bit millisecond count after the clock. That moves the
            // error word from offset 10 to offset 12.
            if (pt == PdDataTypes.HRProfileData || pt == PdDataTypes.Ad2cpAvg_4Beams || pt == PdDataTypes.Ad2cpAvg_DF7)
            {
                var milliSeconds = BitConverter.ToUInt16(data, pos);
                pos += 2;

                p.Timestamp += TimeSpan.FromMilliseconds(milliSeconds);
            }

            // Error
            p.Error = ConvertHelper.ToInstrumentError((PdErrors)Enum.ToObject(typeof(PdErrors), BitConverter.ToUInt16(data, pos)));
            pos += 2;

            // Status
            int statusPos = 25;
            int dataOffset = 0;
            int vpos = 0;
            bool hasCorr = false, hasPressure = false, isBDGC = false;
            // Sets beam count, the velocity start offset and which optional sections are present.
            // Types with hasCorr take beam and cell counts from bytes 34 and 35, using 3 beams or
            // the nCells argument when those bytes are 0. The other types use the nCells argument.
            switch (pt)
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
                case PdDataTypes.ProcessedCurrentData: // always three beams, xyzz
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
                    p.NBeams = data[34] == 0 ? 3 : data[34];// Number of beams
                    p.NCells = data[35] == 0 ? nCells : data[35]; // Number of cells            
                    dataOffset = 54;
                    hasCorr = true;
                    break;
                case PdDataTypes.Ad2cpAvg_DF7:
                    p.NBeams = data[34] == 0 ? 3 : data[34];// Number of beams
                    p.NCells = data[35] == 0 ? nCells : data[35]; // Number of cells            
                    dataOffset = 54;
                    hasCorr = true;
                    hasPressure = true;
                    isBDGC = true;
                    break;
                default:
                    throw new System.FormatException(String.Format("Invalid data type found for ProfileData : 0x{0}.", pt.ToString("X2")));
            }

            // Status
            p.Status = ConvertHelper.ToInstrumentStatus((PdStatusBits)Enum.ToObject(typeof(PdStatusBits), data[statusPos]));

            var nb = p.NBeams;
            // With hasCorr, the header's cell count overrides the argument. Otherwise the argument
            // is stored on the profile.
            if (hasCorr) nCells = p.NCells; else p.NCells = nCells;

            // Check sizes
            var count = 3;
            if (hasCorr) count += 1;
            if (hasPressure) count += 1;
            // Example: AQPProfiler_3Beams with 20 cells has dataSize 212. That gives (212 − 30 −
            // 2) / 3 = 60, which equals 20 × 3 and passes the check below.
            var dynamicRawDataSize = dataSize - dataOffset - 2;
            // Removes a further 2 bytes per cell before the division.
            if (isBDGC) dynamicRawDataSize -= p.NCells * 2;
            vpos = dynamicRawDataSize / count; // velocity


            if (vpos != (p.NCells * nb)) // vpos is same for all velocity, correlation, etc.
                throw new System.FormatException(String.Format("Error in data structure for ProfileData, size calculation for nCells*nBeams does not add up ({0}) to expected size ({1}).", p.NCells * p.NBeams, vpos));

            p.OriginalCoordinateSystem = coordinateSystem;
            // Velocity, Amplitude and Correlation all have length vpos.
            p.Velocity = new float[vpos];

            var currentDataOffset = dataOffset;
            // xi walks beam by beam, so beam b, cell c lands at b*nCells + c. This is the layout
            // PdHelper's transforms index.
            var xi = 0;

            // Velocity Data ( cells followed by each beam )
            for (var nbi = 0; nbi < nb; nbi++)
            {
                for (var bi = 0; bi < nCells; bi++)
                {
                    // usually mm/s, depending on the given multiplier
                    p.Velocity[xi++] = BitConverter.ToInt16(data, currentDataOffset) * speedMultiplier;
                    currentDataOffset += 2;
                }
            }

            // Amplitude
            p.Amplitude = new byte[vpos];
            // Amplitudes start right after the last velocity, one byte each, in the same
            // beam-then-cell order.
            xi = 0;
            for (var nbi = 0; nbi < nb; nbi++)
            {
                for (var bi = 0; bi < nCells; bi++)
                {
                    p.Amplitude[xi++] = data[currentDataOffset];
                    currentDataOffset++;
                }
            }

            // Correlation
            if (hasCorr)
            {
                // Correlation follows the amplitudes with the same size and order.
                p.Correlation = new byte[vpos];
                xi = 0;
                for (var nbi = 0; nbi < nb; nbi++)
                {
                    for (var bi = 0; bi < nCells; bi++)
                    {
                        p.Correlation[xi++] = data[currentDataOffset];
                        currentDataOffset++;
                    }
                }
            }

            // Returns the same instance that was filled, either the one passed in or the one
            // created when p was null.
            return p;
        }
    }
}
