/*
 * Values are the byte codes of single letters, so a one-character field casts directly; no member
 * is zero.
 */
namespace Calsatra.Core.Nmea.PTNT
{
    public enum Status
    {
        LowAlarm = (byte)'L',
        LowWarning = (byte)'M',
        Normal = (byte)'N',
        HighWarning = (byte)'O',
        HighAlarm = (byte)'P',
        TuningAnalogCircuit = (byte)'C',
    }
}
