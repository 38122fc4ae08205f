/*
 * Holds the decoded fields of one wave spectrum package: the timestamp, an optional spectrum type,
 * the frequency range and step, the energy values and the checksum. All of them are plain get/set
 * properties, with no validation or conversion.
 */
using System;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Structure for a Paradopp Wave Spectrum (WS) package.
    /// </summary>
    public class WaveSpectrumData
    {
        // Time
        private DateTime   timeStamp;
        private PdSpectrumType? spectrumType;
        private double? lowFrequency;
        private double? highFrequency;
        private double? frequencyStep;
        /// <summary>
        /// Nothing here ties the length of this array to LowFrequency, HighFrequency or
        /// FrequencyStep; keeping them consistent is up to whoever sets them.
        /// </summary>
        private double[] energy;
        private UInt16 checksum;

        public DateTime Timestamp
        {
            get { return timeStamp;  }
            set { timeStamp = value; }
        }

        public PdSpectrumType? SpectrumType
        {
            get { return spectrumType; }
            set { spectrumType = value; }
        }
        
        public double? LowFrequency
        {
            get { return lowFrequency; }
            set { lowFrequency = value; }
        }

        public double? HighFrequency
        {
            get { return highFrequency; }
            set { highFrequency = value; }
        }

        public double? FrequencyStep
        {
            get { return frequencyStep; }
            set { frequencyStep = value; }
        }

        public double[] Energy
        {
            get { return energy; }
            set { energy = value; }
        }

        public UInt16 Checksum
        {
            get { return checksum; }
            set { checksum = value; }
        }

        /// <summary>
        /// A lower bound on package length in bytes; real packages can be longer.
        /// </summary>
        public static readonly Int32 MinSize = 44; // note: variable size.
    }
}
