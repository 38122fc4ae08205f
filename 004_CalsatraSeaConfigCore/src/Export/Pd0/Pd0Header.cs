using System;
using System.Runtime.InteropServices;

namespace Calsatra.SeaConfig.Core.Export.Pd0
{
    /// <summary>PD0 ensemble header (6 bytes); the data type offsets follow it.</summary>
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct Pd0Header
    {
        /// <summary>Header ID and data source ID, 7F7Fh.</summary>
        public UInt16 Id;
        /// <summary>Bytes in the ensemble, without the checksum.</summary>
        public UInt16 Size;
        public byte Spare;
        /// <summary>
        /// Number of data types. One 2-byte offset per type follows the header, in the same order
        /// as the data blocks.
        /// </summary>
        public byte NDataTypes;
    }
}
