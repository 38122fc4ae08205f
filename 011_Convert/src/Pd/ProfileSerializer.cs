/*
 * Parses a profile record: a header tagged 0xA5 with a word-count size, a clock timestamp, error
 * and status fields, then velocity and amplitude samples for each beam and cell. The data-type
 * byte selects the beam count and the header length. The caller supplies the cell count, the
 * coordinate system, the velocity scale and, for the N-beam type only, the beam count. The shorter
 * overloads fill in a 0.001 scale and three beams when these are omitted.
 */
using System;
using System.Text;
using Calsatra.DataModels.Pd;
using Calsatra.Common;
using Calsatra.Core.Common;

namespace Calsatra.Convert.Pd
{
    public static class ProfileSerializer
    {
        private const double DefaultSpeedMultiplier = 0.001; // Convert mm/second to meters/second

        private const int DefaultAWACBeams = 3;

        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, PdCoordinateSystem coordinateSystem)
        {
            return Deserialize(p, data, nCells, coordinateSystem, DefaultSpeedMultiplier);
        }

        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, PdCoordinateSystem coordinateSystem, double speedMultiplier)
        {
            return Deserialize(p, data, nCells, coordinateSystem, speedMultiplier, DefaultAWACBeams);
        }

        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, PdCoordinateSystem coordinateSystem, int nProfileBeams)
        {
            return Deserialize(p, data, nCells, coordinateSystem, DefaultSpeedMultiplier, nProfileBeams);
        }

        public static ProfileData Deserialize(this ProfileData p, byte[] data, int nCells, PdCoordinateSystem coordinateSystem, double speedMultiplier, int nProfileBeams)
        {
            if (data.Length < ProfileData.MinSize)
            {
                throw new System.FormatException("Data structure for ProfileData is to short (" + ProfileData.MinSize + " byte minimum), unable to deserialize.");
            }
            if (data[0] != 0xA5) { throw new System.FormatException("Invalid ProfileData structure, id tag is not A5 : 0x" + data[0].ToString("X2") + "('" + System.Text.Encoding.ASCII.GetString(new byte[] { data[0] }) + "')."); }
            PdDataTypes dt = (PdDataTypes)Enum.ToObject(typeof(PdDataTypes), data[1]);
            // The size field is in 16-bit words, so a stored 106 means 212 bytes.
            UInt16 sz = (UInt16)(BitConverter.ToUInt16(data, 2) * 2);
            if (sz != data.Length) { throw new System.FormatException("Invalid size for ProfileData structure : " + data.Length + " (" + sz + ")."); }
            DateTime? ts = data.ClockToDateTime(4);
            if (ts == null) { throw new System.FormatException("Invalid timestamp for ProfileData structure."); }
            p.Timestamp = ts ?? new DateTime();
            p.Error = BitConverter.ToUInt16(data, 10);
            p.Status = data[25];
            // hdr is the byte offset at which the velocity samples start for the chosen data type.
            int hdr = 0;
            int sz1 = 0;
            switch (dt)
            {
                case PdDataTypes.Profile1Velocity: p.NBeams = 1; hdr = 30; break;
                case PdDataTypes.Profile2Velocity: p.NBeams = 2; hdr = 30; break;
                case PdDataTypes.Profile3Velocity: p.NBeams = 3; hdr = 30; break;
                // Only this type uses nProfileBeams; the fixed types ignore it.
                case PdDataTypes.ProfileNBeamsVelocity: p.NBeams = nProfileBeams; hdr = 118; break;
                default:
                    throw new FormatException(string.Format("Invalid data type found for ProfileData : 0x{0}.", ((byte)dt).ToString("X2")));
            }
            p.NCells = nCells;
            // Each beam-cell pair takes two velocity bytes and one amplitude byte, placed after
            // the header and before the 2-byte checksum; e.g. 3 beams by 20 cells with a 30-byte
            // header gives (212 - 30 - 2) / 3 = 60 = 20 * 3.
            sz1 = ((sz - hdr - 2) / 3);
            if (sz1 != (p.NCells * p.NBeams)) { throw new FormatException(string.Format("Error in data structure for ProfileData, size calculation for nCells*nBeams does not add up ({0}) to expected size ({1}).", p.NCells * p.NBeams, sz1)); }
            p.OriginalCoordinateSystem = coordinateSystem;
            p.Velocity = new double[p.NCells * p.NBeams];
            int iT = hdr;
            // Samples are stored beam by beam, so cell n of beam b lands at index n + b * NCells.
            for (int b = 0; b < p.NBeams; b++)
            {
                for (int n = 0; n < p.NCells; n++)
                {
                    // Raw signed 16-bit values are scaled; with the default 0.001, a raw 1234
                    // becomes 1.234.
                    p.Velocity[n + (b * p.NCells)] = BitConverter.ToInt16(data, iT) * speedMultiplier;
                    iT += 2;
                }
            }
            // Amplitudes follow the velocities directly, one byte each in the same beam-major
            // order, continuing from where iT stopped.
            p.Amplitude = new byte[p.NCells * p.NBeams];
            for (int b = 0; b < p.NBeams; b++)
            {
                for (int n = 0; n < p.NCells; n++)
                {
                    p.Amplitude[n + (b * p.NCells)] = data[iT];
                    iT += 1;
                }
            }
            return p;
        }

    }
}
