/*
 * Holds wave estimates for one frequency band between LowFrequency and HighFrequency, with
 * spectrum type, processing method, error and checksum. Every estimate is nullable, so a value the
 * record lacks stays null rather than reading as zero. The timestamp and checksum are plain
 * values. Unlike WaveData, the class carries no XmlType name.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.DataModels.Pd
{
    public class WaveBandData
    {
        /// <summary>
        /// A constant 48. Records that carry arrays declare MinSize instead.
        /// </summary>
        public static readonly int FixedSize = 48;
        private DateTime timeStamp;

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
        /// <summary>
        /// A plain ushort, so it reads 0 until assigned.
        /// </summary>
        private ushort checksum;

        public DateTime Timestamp { get => timeStamp; set => timeStamp = value; }

        public PdSpectrumType? SpectrumType { get => spectrumType; set => spectrumType = value; }
        public PdWaveProcessingMethod? ProcessingMethod { get => processingMethod; set => processingMethod = value; }
        public double? LowFrequency { get => lowFrequency; set => lowFrequency = value; }
        public double? HighFrequency { get => highFrequency; set => highFrequency = value; }
        public double? Hm0 { get => hm0; set => hm0 = value; }
        public double? Tm02 { get => tm02; set => tm02 = value; }
        public double? Tp { get => tp; set => tp = value; }
        public double? DirTp { get => dirTp; set => dirTp = value; }
        public double? SprTp { get => sprTp; set => sprTp = value; }
        public double? DirMean { get => dirMean; set => dirMean = value; }
        public PdWaveErrors? Error { get => error; set => error = value; }
        public ushort Checksum { get => checksum; set => checksum = value; }
    }
}
