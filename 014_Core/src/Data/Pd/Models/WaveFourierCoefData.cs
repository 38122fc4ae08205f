namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Holds one set of wave Fourier coefficients, A1, B1, A2 and B2, with their frequency range. A
    /// null property means the value was not given.
    /// </summary>
    public class WaveFourierCoefData
    {
        /// <summary>
        /// Timestamp is DateTime.MinValue until it is set.
        /// </summary>
        private System.DateTime timeStamp;
        private PdWaveProcessingMethod? processingMethod;
        private double? lowFrequency;
        private double? highFrequency;
        private double? frequencyStep;
        /// <summary>
        /// The four coefficient arrays start as null. Nothing here makes them the same length.
        /// </summary>
        private double[] a1;
        private double[] b1;
        private double[] a2;
        private double[] b2;
        private ushort checksum;

        /// <summary>
        /// This is static readonly rather than const, so other assemblies read its value at run
        /// time instead of compiling it in.
        /// </summary>
        public static readonly int MinSize = 32;

        /// <summary>
        /// Timeoffset UTC
        /// </summary>
        public System.DateTime Timestamp { get => timeStamp; set => timeStamp = value; }
        /// <summary>
        /// Unabled or Time Domain 
        /// </summary>
        public PdWaveProcessingMethod? ProcessingMethod { get => processingMethod; set => processingMethod = value; }
        /// <summary>
        /// Measurement low boundary
        /// </summary>
        public double? LowFrequency { get => lowFrequency; set => lowFrequency = value; }
        /// <summary>
        /// Measurement High boundary limited by Hardware Burst Length
        /// </summary>
        public double? HighFrequency { get => highFrequency; set => highFrequency = value; }
        /// <summary>
        /// Number of frequency bins between frequency
        /// </summary>
        public double? FrequencyStep { get => frequencyStep; set => frequencyStep = value; }
        /// <summary>
        /// Array of doubles from Average or Auto detect
        /// </summary>
        public double[] A1 { get => a1; set => a1 = value; }
        /// <summary>
        /// Array of doubles from Average or Auto detect
        /// </summary>
        public double[] B1 { get => b1; set => b1= value; }
        /// <summary>
        /// Array of doubles from Average or Auto detect
        /// </summary>
        public double[] A2 { get => a2; set => a2 = value; }
        /// <summary>
        /// Array of doubles from Average or Auto detect
        /// </summary>
        public double[] B2 { get => b2; set => b2 = value; }
        /// <summary>
        /// The checksum is stored as given; this class never checks it against the other fields.
        /// </summary>
        public ushort Checksum { get => checksum; set => checksum = value; }
    }
}
