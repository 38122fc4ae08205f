/*
 * Names the wizard's measurement applications, each as one bit of a ulong, so a plan can be stored
 * and compared as a bitwise combination. Key and Description give each bit a lookup key and
 * display text, and ShortDescription gives a short label. Several bits share one short label, so a
 * short label alone does not identify a flag. Members from bit 40 upward carry no Key attribute.
 */
using System;
using System.ComponentModel;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>
    /// The measurement applications of a wizard plan. A plan is a combination of flags: bits 0-15 average modes
    /// (ApplicationConfigHelper.AvgFlagMask), bits 16-31 burst modes (BurstFlagMask), bits 32-39 extensions of a burst
    /// (ExtensionFlagMask). The names are written into .deploy files.
    /// </summary>
    [Flags]
    public enum Application : ulong
    {
        /// <summary>
        /// None is zero, so it is the value of an empty plan, and HasFlag(None) is true for every
        /// value.
        /// </summary>
        [Key("Application.None")]
        [Description("None")]
        None = 0,

        /// <summary>
        /// Average modes use bits 0-6 of the 0-15 average range.
        /// </summary>
        [Key("Application.Avg")]
        [Description("Average current profile")]
        [ShortDescription("Average")]
        Avg = 1UL << 0,

        [Key("Application.AvgFine")]
        [Description("Average fine profile")]
        [ShortDescription("FineProfile")]
        AvgFine = 1UL << 1,

        [Key("Application.AvgCoarse")]
        [Description("Average coarse profile")]
        [ShortDescription("CoarseProfile")]
        AvgCoarse = 1UL << 2,

        [Key("Application.AvgIce")]
        [Description("Average with ice drift")]
        [ShortDescription("IceDrift")]
        AvgIce = 1UL << 3,

        [Key("Application.AvgIceThick")]
        [Description("Average with ice drift and ice draft")]
        [ShortDescription("IceDraft")]
        AvgIceThick = 1UL << 4,

        [Key("Application.AvgBottomTrack")]
        [Description("Average with bottom track")]
        [ShortDescription("AvgBottomTrack")]
        AvgBottomTrack = 1UL << 5,

        /// <summary>
        /// Shares the short label FineProfile with AvgFine.
        /// </summary>
        [Key("Application.AvgMediumFine")]
        [Description("Average medium fine profile")]
        [ShortDescription("FineProfile")]
        AvgMediumFine = 1UL << 6,

        /// <summary>
        /// Burst modes start at bit 16. Burst4Beams, Burst5Beams and BurstVerticalBeam all have the
        /// short label Burst.
        /// </summary>
        [Key("Application.Burst4Beams")]
        [Description("Burst using 4 beams")]
        [ShortDescription("Burst")]
        Burst4Beams = 1UL << 16,

        [Key("Application.Burst5Beams")]
        [Description("Burst using 5 beams")]
        [ShortDescription("Burst")]
        Burst5Beams = 1UL << 17,

        [Key("Application.BurstVerticalBeam")]
        [Description("Burst using vertical beam")]
        [ShortDescription("Burst")]
        BurstVerticalBeam = 1UL << 18,

        [Key("Application.BurstWaves")]
        [Description("Wave height and direction")]
        [ShortDescription("Waves")]
        BurstWaves = 1UL << 19,

        [Key("Application.BurstWaves5Beams")]
        [Description("Waves and burst using 5 beams")]
        [ShortDescription("WavesBurst")]
        BurstWaves5Beams = 1UL << 20,

        /// <summary>
        /// Shares IceDraft with AvgIceThick, but one is an average bit and the other a burst bit.
        /// </summary>
        [Key("Application.BurstIceThickness")]
        [Description("Ice draft")]
        [ShortDescription("IceDraft")]
        BurstIceThickness = 1UL << 21,

        [Key("Application.BurstTide")]
        [Description("Tide")]
        [ShortDescription("Tide")]
        BurstTide = 1UL << 22,

        [Key("Application.BurstWaveHeight")]
        [Description("Wave height")]
        [ShortDescription("WaveHeight")]
        BurstWaveHeight = 1UL << 23,

        [Key("Application.BurstAltimeter")]
        [Description("Altimeter")]
        [ShortDescription("Altimeter")]
        BurstAltimeter = 1UL << 24,

        /// <summary>
        /// Bit 25 has no member, so the burst bits are not contiguous.
        /// </summary>
        [Key("Application.BurstEchoSounder")]
        [Description("Echo sounder")]
        [ShortDescription("EchoSounder")]
        BurstEchoSounder = 1UL << 26,

        /// <summary>
        /// Extension bits start at 32. The shift is done on 1UL because shifting an int by 32 would
        /// wrap back to bit 0.
        /// </summary>
        [Key("Application.ExtBurstHR")]
        [Description("High resolution")]
        [ShortDescription("HR")]
        ExtBurstHR = 1UL << 32,

        /// <summary>
        /// Has the same Description and short label as BurstEchoSounder. Only the bit position, in
        /// the extension range, tells the two apart.
        /// </summary>
        [Key("Application.ExtBurstEchoSounder")]
        [Description("Echo sounder")]
        [ShortDescription("EchoSounder")]
        ExtBurstEchoSounder = 1UL << 33,

        // Plan names of older .deploy files, read only so that 002's SettingsService can move such a plan to today's
        // names when it loads the file (BurstMonPrePostSampling -> Burst4Beams + AwacLikePrePostSample,
        // ContMonPrePostSampling -> ContinuousMode + AwacLikePrePostSample). Bits 40-43: outside the average, burst and
        // extension masks.
        [Description("Burst with pre/post sampling (old name)")]
        BurstMonPrePostSampling = 1UL << 40,

        [Description("Continuous with pre/post sampling (old name)")]
        ContMonPrePostSampling = 1UL << 41,

        /// <summary>
        /// Like the other members from bit 40 upward, this has no Key attribute.
        /// </summary>
        [Description("Continuous mode")]
        ContinuousMode = 1UL << 42,

        [Description("AWAC-like pre/post sample")]
        AwacLikePrePostSample = 1UL << 43,

        // The names the SeaConfig windows (002, 005) use for other instrument families' plans (bits 44-59).
        Burst = 1UL << 44,
        RegularProfileVBeam = 1UL << 45,
        RegularEchoSounder = 1UL << 46,
        AverageDynamics = 1UL << 47,
        /// <summary>
        /// Bits 48-51 have no member.
        /// </summary>
        AverageHR = 1UL << 52,
        AverageHR5 = 1UL << 53,
        BurstHR5 = 1UL << 54,
        Dynamics = 1UL << 55,
        TimeSeriesEchosounder = 1UL << 56,
        Ambiguity195 = 1UL << 57,
        WaveHeightEchosounder = 1UL << 58,
        /// <summary>
        /// The highest used bit is 59, and bits 60-63 have no member.
        /// </summary>
        TimeSeriesEchosounderBT = 1UL << 59
    }
}
