/*
 * Holds one wave energy spectrum: an Energy array with its LowFrequency, HighFrequency and
 * FrequencyStep, plus spectrum type, timestamp and checksum. The array starts null, and its length
 * is not checked against the frequency values here. MinSize is 44.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.DataModels.Pd
{
    public class WaveSpectrumData
    {
        public static readonly int MinSize = 44;
        private DateTime timeStamp;

        private PdSpectrumType? spectrumType;

        private double? lowFrequency;

        private double? highFrequency;

        private double? frequencyStep;

        private double[] energy;

        private ushort checksum;

        public DateTime Timestamp { get => timeStamp; set => timeStamp = value; }
        public PdSpectrumType? SpectrumType { get => spectrumType; set => spectrumType = value; }
        public double? LowFrequency { get => lowFrequency; set => lowFrequency = value; }
        public double? HighFrequency { get => highFrequency; set => highFrequency = value; }
        public double? FrequencyStep { get => frequencyStep; set => frequencyStep = value; }
        public double[] Energy { get => energy; set => energy = value; }
        public ushort Checksum { get => checksum; set => checksum = value; }
    }
}
