/*
 * Byte codes 0x10 to 0x12 in sequence; no member has the value zero.
 */
namespace Calsatra.Core.Data.AD2CP.Serializer
{
    public enum StringDataTypes : byte
    {
        Configuration = 0x10,
        TelemetryConfiguration = 0x11,
        AvgdConfiguration = 0x12
    }
}
