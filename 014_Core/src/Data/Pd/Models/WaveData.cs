/*
 * Holds one decoded wave estimate record. WaveSerializer fills every property from fixed byte
 * offsets and scales, and ToString prints them one per line. FixedSize is the minimum array length
 * the serializer accepts.
 */
using System;
using System.Text;

namespace Calsatra.Core.Data.Pd.Models
{
    /// <summary>
    /// Class to hold WaveData as per PD68 spec 7.13.4
    /// </summary>
    public class WaveData
    {
        //
        // De/ser is on a per-field basis to hopefully avoid any alignment issues
        // that would occur from attempting to cast bytes to a structure directly
        //

        public static int FixedSize = 80;
        /// <summary>
        /// This is always set after deserialization, because a clock that cannot be converted
        /// throws instead.
        /// </summary>
        public DateTime Timestamp { get; set; }

        /// <summary>
        /// Bits 0-15:     Spectrum Type (0 = Fourier, 1 = PUV, 2 = MLM)
        /// </summary>
        public PdSpectrumType? SpectrumType { get; set; }

        /// <summary>
        /// Bits 16-31:    Processing Method Bitfields; 0 = FFT (default), 1 = MLM
        /// </summary>
        public PdWaveProcessingMethod? ProcessingMethod { get; set; }

        //
        // Long field values reported in the middle of CURRENT MEASUREMENT
        //

        public double? Hm0 { get; set; }
        /// <summary>
        /// Heights are stored in engineering units after a 0.001 scale, and they stay null when the
        /// raw value converts to null.
        /// </summary>
        public double? H3 { get; set; }
        public double? H10 { get; set; }
        public double? HMax { get; set; }

        /// <summary>
        /// Periods, directions and spread use a 0.01 scale.
        /// </summary>
        public double? Tm02 { get; set; }
        public double? Tp { get; set; }
        public double? Tz { get; set; }
        public double? DirTp { get; set; }
        public double? SprTp { get; set; }
        public double? DirMean { get; set; }
        /// <summary>
        /// UI is the raw value divided by 65535, in the range 0 to 1.
        /// </summary>
        public double? UI { get; set; }
        /// <summary>
        /// Mean pressure is the signed raw value times 0.0001 and is always assigned by the
        /// serializer.
        /// </summary>
        public double? PressureMean { get; set; }
        /// <summary>
        /// These two are raw unsigned 16-bit counts, always assigned, so they range from 0 to
        /// 65535.
        /// </summary>
        public int? NumNoDet { get; set; }
        public int? NumBadDet { get; set; }
        /// <summary>
        /// The mean current speed (0.001 scale) and direction (0.01 scale) are always assigned,
        /// never null.
        /// </summary>
        public double? CurSpeedMean { get; set; }
        public double? CurDirMean { get; set; }
        /// <summary>
        /// The 32-bit error word is held as flags, which can include bits with no named value.
        /// </summary>
        public PdWaveErrors? Error { get; set; }
        /// <summary>
        /// These fields use a 0.001 scale and can be null.
        /// </summary>
        public double? ASTDistanceMean { get; set; }
        public double? ICEDistanceMean { get; set; }
        public double? FreqDirAmbLimit { get; set; }


        /// <summary>
        /// T3, T10 and TMax use a 0.01 scale, and HMean uses 0.001.
        /// </summary>
        public double? T3 { get; set; }
        public double? T10 { get; set; }
        public double? TMax { get; set; }
        public double? HMean { get; set; }
        public int? NZeroCross { get; set; }

        /// <summary>
        /// The checksum as stored in the record; the serializer does not verify it.
        /// </summary>
        public ushort Checksum { get; set; }

        /// <summary>
        /// Null values print as empty text, and the checksum prints as four uppercase hex digits.
        /// </summary>
        public override string ToString()
        {
            var sb = new StringBuilder("WaveData:\n");
            sb.AppendLine("  Timestamp   : " + Timestamp);
            sb.AppendLine("  SpectrumType: " + SpectrumType);
            sb.AppendLine("  Proc Method : " + ProcessingMethod);
            sb.AppendLine("  Hm0         : " + Hm0);
            sb.AppendLine("  H3          : " + H3);
            sb.AppendLine("  H10         : " + H10);
            sb.AppendLine("  HMax        : " + HMax);

            sb.AppendLine("  Tm02        : " + Tm02);
            sb.AppendLine("  Tp          : " + Tp);
            sb.AppendLine("  Tz          : " + Tz);
            sb.AppendLine("  DirTp       : " + DirTp);
            sb.AppendLine("  SprTp       : " + SprTp);
            sb.AppendLine("  DirMean     : " + DirMean);
            sb.AppendLine("  UI          : " + UI);
            sb.AppendLine("  PressureMean: " + PressureMean);
            sb.AppendLine("  NumNoDet    : " + NumNoDet);
            sb.AppendLine("  NumBadDet   : " + NumBadDet);
            sb.AppendLine("  CurSpeedMean: " + CurSpeedMean);
            sb.AppendLine("  CurDirMean  : " + CurDirMean);
            sb.AppendLine("  Error       : 0x" + Error);
            sb.AppendLine("  ASTDistMean : " + ASTDistanceMean);
            sb.AppendLine("  ICEDistMean : " + ICEDistanceMean);
            sb.AppendLine("  FreqDirLimit: " + FreqDirAmbLimit);
            sb.AppendLine("  T3          : " + T3);
            sb.AppendLine("  T10         : " + T10);
            sb.AppendLine("  TMax        : " + TMax);
            sb.AppendLine("  HMean       : " + HMean);
            sb.AppendLine("  NZeroCross  : " + NZeroCross);
            sb.AppendLine("  Checksum    : 0x" + Checksum.ToString("X4"));
            return sb.ToString();
        }
    }
}
