namespace Calsatra.Core.QC
{
    /// <summary>
    /// Bit positions of the QC flags (see <see cref="CurrentQCFlags"/>): a check sets <c>1 &lt;&lt; (int)code</c>.
    /// </summary>
    public enum QualityCodes
    {
        /// <summary>
        /// Values are bit positions, so renumbering changes what stored flags mean. Bits 0, 1, 7
        /// and 11 are unassigned.
        /// </summary>
        AboveTheSurfacePressure = 2,
        AboveTheSurfaceAmplitude = 3,
        LowSNR = 4,
        AmplitudeSpike = 5,
        VelocitySpike = 6,
        LowPressure = 8,
        HighTilt = 9,
        Orientation = 10,
        TransducerAmplitudeDifference = 12,
        LowCorrelation = 13
    }
}
