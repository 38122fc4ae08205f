/*
 * Twenty single-bit masks in five groups of four: beam velocity, beam distance, beam FOM, XYZ
 * velocity and XYZ FOM. Beam n uses bit n−1 of its group, so Beam3DistValid is bit 6 (0x40).
 */
namespace Calsatra.Core.Data.Models
{
    public enum DvlValidTypes
    {
        Beam1VelValid = 0x00000001,
        Beam2VelValid = 0x00000002,
        Beam3VelValid = 0x00000004,
        Beam4VelValid = 0x00000008,

        Beam1DistValid = 0x00000010,
        Beam2DistValid = 0x00000020,
        Beam3DistValid = 0x00000040,
        Beam4DistValid = 0x00000080,

        Beam1FomValid = 0x00000100,
        Beam2FomValid = 0x00000200,
        Beam3FomValid = 0x00000400,
        Beam4FomValid = 0x00000800,

        XVelValid = 0x00001000,
        YVelValid = 0x00002000,
        Z1VelValid = 0x00004000,
        Z2VelValid = 0x00008000,

        XFomValid = 0x00010000,
        YFomValid = 0x00020000,
        Z1FomValid = 0x00040000,
        Z2FomValid = 0x00080000
    }
}
