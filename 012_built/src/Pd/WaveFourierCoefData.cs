/*
 * Holds Fourier coefficient arrays A1, B1, A2 and B2 for a frequency range given by LowFrequency,
 * HighFrequency and FrequencyStep, plus processing method, timestamp and checksum. The arrays
 * start null and are neither allocated nor length-checked here, so whoever fills them decides how
 * many frequencies they cover. The class declares MinSize 32 rather than a fixed size.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.DataModels.Pd
{
    public class WaveFourierCoefData
    {
        public static readonly int MinSize = 32;
        private DateTime timeStamp;

        private PdWaveProcessingMethod? processingMethod;

        private double? lowFrequency;

        private double? highFrequency;

        private double? frequencyStep;

        private double[] a1;

        private double[] b1;

        private double[] a2;

        private double[] b2;

        private ushort checksum;

        public DateTime Timestamp { get => timeStamp; set => timeStamp = value; }
        public PdWaveProcessingMethod? ProcessingMethod { get => processingMethod; set => processingMethod = value; }
        public double? LowFrequency { get => lowFrequency; set => lowFrequency = value; }
        public double? HighFrequency { get => highFrequency; set => highFrequency = value; }
        public double? FrequencyStep { get => frequencyStep; set => frequencyStep = value; }
        public double[] A1 { get => a1; set => a1 = value; }
        public double[] B1 { get => b1; set => b1 = value; }
        public double[] A2 { get => a2; set => a2 = value; }
        public double[] B2 { get => b2; set => b2 = value; }
        public ushort Checksum { get => checksum; set => checksum = value; }
    }
}
