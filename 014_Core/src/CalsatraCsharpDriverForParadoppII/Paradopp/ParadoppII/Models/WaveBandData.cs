namespace Calsatra.Core.Data.Pd.Models
{
    public class WaveBandData
    {
        private System.DateTime timeStamp;
        private PdSpectrumType? spectrumType;
        private PdWaveProcessingMethod? processingMethod;
        private double? lowFrequency;
        private double? highFrequency;
        private double? hm0;
        private double? tm02;
        private double? tp;
        private double? dirTp;
        private double? sprTp;
        private double? dirMean;
        private PdWaveErrors? error;
        private ushort checksum;

        public static readonly int FixedSize = 48;

        /// <summary>
        /// Timeoffset UTC
        /// </summary>
        public System.DateTime Timestamp { get => timeStamp; set => timeStamp = value; }
        /// <summary>
        /// Unabled, Auto Detect or Manually selected
        /// </summary>
        public PdSpectrumType? SpectrumType { get => spectrumType; set => spectrumType = value; }
        /// <summary>
        /// Unabled or Time Domain 
        /// </summary>
        public PdWaveProcessingMethod? ProcessingMethod { get => processingMethod; set => processingMethod = value; }
        /// <summary>
        /// Measurement low frequency range
        /// </summary>
        public double? LowFrequency { get => lowFrequency; set => lowFrequency = value; }
        /// <summary>
        /// Measurement high frequency range
        /// </summary>
        public double? HighFrequency { get => highFrequency; set => highFrequency = value; }
        /// <summary>
        /// Significant wave height
        /// </summary>
        public double? Hm0 { get => hm0; set => hm0= value; }
        /// <summary>
        /// Spectral Moment Tm02
        /// </summary>
        public double? Tm02 { get => tm02; set => tm02 = value; }
        /// <summary>
        /// Peak Period
        /// </summary>
        public double? Tp { get => tp; set => tp = value; }
        /// <summary>
        /// Peak direction
        /// </summary>
        public double? DirTp { get => dirTp; set => dirTp = value; }
        public double? SprTp { get => sprTp; set => sprTp = value; }
        public double? DirMean { get => dirMean; set => dirMean = value; }
        /// <summary>
        /// Wave Error Bitfield
        /// </summary>
        public PdWaveErrors? Error { get => error; set => error = value; }
        public ushort Checksum { get => checksum; set => checksum = value; }
    }
}
