/*
 * Packed 64-byte block: nine inline floats named rotMatrix, then four quaternion components and
 * three gyro values as floats, with no padding.
 */
using System.Runtime.InteropServices;

namespace Calsatra.Core.Data.AD2CP.Models
{
    [StructLayout(LayoutKind.Sequential, Pack = 1)]
    public struct ImuStruct
    {
        [MarshalAs(UnmanagedType.ByValArray, SizeConst = 9)]
        public float[] rotMatrix;
        public float quaternionW;
        public float quaternionX;
        public float quaternionY;
        public float quaternionZ;
        public float gyroX;
        public float gyroY;
        public float gyroZ;
    }
}
