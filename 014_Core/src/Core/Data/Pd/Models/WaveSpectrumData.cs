using System;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.Pd.Models
{
	/// <summary>
	/// Class to hold WaveSpectrumData as per PD68 spec 7.13.2
	/// </summary>
	public class WaveSpectrumData
    {
        //
        // De/ser is on a per-field basis to hopefully avoid any alignment issues
        // that would occur from attempting to cast bytes to a structure directly
        //

        public static int MinSize = 48;

        public DateTime Timestamp { get; set; }

        public PdSpectrumType? SpectrumType { get; set; }

        //
        // Long field values reported in the middle of CURRENT MEASUREMENT
        //

        public double? LowFrequency { get; set; }
        public double? HighFrequency { get; set; }
        public double? FrequencyStep { get; set; }

        public double[] Energy { get; set; }

        public ushort Checksum { get; set; }
    }
}
