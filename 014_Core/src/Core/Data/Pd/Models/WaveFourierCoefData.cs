using System;
using Calsatra.Core.Common;
using Calsatra.Core.Data.Models;

namespace Calsatra.Core.Data.Pd.Models
{
	/// <summary>
	/// Class to hold WaveFourierCoefData as per PD68 spec 7.13.3
	/// </summary>
	public class WaveFourierCoefData
	{
		//
		// De/ser is on a per-field basis to hopefully avoid any alignment issues
		// that would occur from attempting to cast bytes to a structure directly
		//

		public static int MinSize = 16;

		public DateTime Timestamp { get; set; }

		public PdWaveProcessingMethod? ProcessingMethod { get; set; }

		public double? LowFrequency { get; set; }
		public double? HighFrequency { get; set; }
		public double? FrequencyStep { get; set; }

		public double[] A1 { get; set; }
		public double[] B1 { get; set; }
		public double[] A2 { get; set; }
		public double[] B2 { get; set; }

		public ushort Checksum { get; set; }
	}
}
