/*
 * Plain result types for a heading correction: per-block samples are collected into a summary that
 * also carries optional aggregate statistics and truncation details.
 */
using System.Collections.Generic;

namespace Calsatra.SeaConfig.Core.Service
{
    public class HeadingCorrectionSample
    {
        public int BlockIndex { get; set; }
        public double OriginalHeadingDeg { get; set; }
        public double CorrectedHeadingDeg { get; set; }
        /// <summary>
        /// Stored on its own, and nothing here keeps it equal to corrected minus original.
        /// </summary>
        public double DeltaDeg { get; set; }
    }

    public class HeadingCorrectionSummary
    {
        public List<HeadingCorrectionSample> Samples { get; set; }
        /// <summary>
        /// Each statistic is nullable, so it can be left unset.
        /// </summary>
        public double? MeanDeltaDeg { get; set; }
        public double? MeanAbsDeltaDeg { get; set; }
        public double? RmsDeltaDeg { get; set; }
        public double? MinDeltaDeg { get; set; }
        public double? MaxDeltaDeg { get; set; }
        public uint? InstrumentSerialNumber { get; set; }
        public bool IsTruncated { get; set; }
        public int MaxBlocks { get; set; }
    }
}
