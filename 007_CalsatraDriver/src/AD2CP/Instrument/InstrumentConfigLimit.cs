/*
 * Groups the limit sets for one deployment key: an array for each measurement type plus single
 * alternate, Ladcp and miscellaneous limit objects, all held in public fields with no logic or
 * defaults.
 */
using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Instrument configuration limits
    /// </summary>
    public class InstrumentConfigLimit
    {
        /// <summary>
        /// Key that these limits are grouped under; nothing here checks it against the contents of
        /// the limit fields.
        /// </summary>
        public DeployConfigLimitKey Key;
        /// <summary>
        /// Each array field can hold several entries, unlike the three single-object fields below,
        /// and none is initialized here, so any may be null until assigned.
        /// </summary>
        public PlanConfigLimits[] PlanConfigLimits;
        public ProfileConfigLimits[] ProfileConfigLimits;
        public BurstConfigLimits[] BurstConfigLimits;
        public BurstHrConfigLimits[] BurstHrConfigLimits;
        public EchoSounderConfigLimits[] EchoSounderConfigLimits;
        public BTConfigLimits[] BTConfigLimits;
        public TmAvgConfigLimits[] TmAvgConfigLimits;
        public TmBottomTrackConfigLimits[] TmBottomTrackConfigLimits;
        public WaveProcessingConfigLimits[] WaveProcessingConfigLimits;
        public TmWaveConfigLimits[] TmWaveConfigLimits;
        /// <summary>
        /// Alternate/Alternate HR configuration profile
        /// </summary>
        public AlternateConfigLimits AlternateConfigLimits;
        /// <summary>
        /// LADPC configuration Limits
        /// </summary>
        public LadcpConfigLimits LadcpConfigLimits;
        /// <summary>
        /// Miscellinius
        /// </summary>
        public MiscConfigLimits MiscConfigLimits;
    }
}
