/*
 * Values 0–8 in order with Invalid as zero, so a parsed integer field casts directly.
 */
namespace Calsatra.Core.Nmea.GP
{
    public enum Quality
    {
        Invalid = 0,
        GpsFix = 1,
        DgpsFix = 2,
        PpsFix = 3,
        RealTimeKinematic = 4,
        FloatRtk = 5,
        Estimated = 6,
        ManualInputMode = 7,
        SimulationMode = 8
    }
}
