/*
 * Holds per-beam lag-2 correlation, amplitude and velocity values, together with a timestamp and
 * an instrument configuration, and is serialised under the XML type name pd_hrextendeddata. The
 * getters return null when the array is missing or the beam index is outside 0 to NBeams-1.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.Core.Data.Pd.Models
{
	[XmlType(TypeName = "pd_hrextendeddata")]
	public class HrExtendedData
	{
		public static int MinSize = 54;

		public int NBeams
		{
			get { return nBeams; }
			set { nBeams = value; }
		}

		public DateTime Timestamp
		{
			get { return timeStamp; }
			set { timeStamp = value; }
		}

		public byte[] CorrelationLag2
		{
			get { return correlationLag2; }
			set { correlationLag2 = value; }
		}

		public byte[] AmplitudeLag2
		{
			get { return amplitudeLag2; }
			set { amplitudeLag2 = value; }
		}

		public double[] VelocityLag2
		{
			get { return velocityLag2; }
			set { velocityLag2 = value; }
		}

		public IInstrumentConfiguration Configuration
		{
			get { return configuration; }
			set { configuration = value; }
		}

		public double? GetVelocityLag2(int beam)
		{
			if (velocityLag2 == null)
			{
				return null;
			}

			// The bound is NBeams rather than the array length, so each array must hold at least
			// NBeams entries or indexing throws.
			if (beam >= nBeams || beam < 0)
			{
				return null;
			}

			return velocityLag2[beam];
		}

		public byte? GetAmplitude(int beam, int cell)
		{
			if (amplitudeLag2 == null)
			{
				return null;
			}

			if (beam >= nBeams || beam < 0)
			{
				return null;
			}

			return amplitudeLag2[beam];
		}

		public byte? GetCorrelation(int beam, int cell)
		{
			if (correlationLag2 == null)
			{
				return null;
			}

			if (beam >= nBeams || beam < 0)
			{
				return null;
			}

			return correlationLag2[beam];
		}

		/// <summary>
		/// All three arrays must be non-null. Each is copied element by element, while
		/// Configuration is not set on the clone and stays null.
		/// </summary>
		public HrExtendedData Clone()
		{
			return new HrExtendedData()
			{
				CorrelationLag2 = (byte[]) CorrelationLag2.Clone(),
				AmplitudeLag2 = (byte[]) AmplitudeLag2.Clone(),
				NBeams = NBeams,
				Timestamp = Timestamp,
				VelocityLag2 = (double[]) VelocityLag2.Clone()
			};
		}

		#region Private fields

		private byte[] amplitudeLag2;
		private byte[] correlationLag2;
		private double[] velocityLag2;
		private DateTime timeStamp;
		private int nBeams;
		private IInstrumentConfiguration configuration;

		#endregion
	}
}
