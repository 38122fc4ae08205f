/*
 * Packed 64-byte block: start and step frequency floats, then fourteen inline spare floats.
 */
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct SpectrumStructV3
    {
        public float startFrequency;
        public float stepFrequency;
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 14)]
        public float[] spare;
    }
}
