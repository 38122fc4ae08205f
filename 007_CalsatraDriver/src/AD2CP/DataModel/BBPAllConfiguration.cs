/*
 * Groups instrument data in three parts: BBPInfo for identity, sensors, hardware, user and
 * instrument settings and beam setups, BBPConfigLimits for the limit replies, and DeploymentConfig
 * for the settings. BBPDvlConfigLimits is a separate bundle of single limit objects for the DVL
 * types.
 */
namespace Calsatra.Driver.AD2CP.DataModel
{
    public class BBPAllConfiguration
    {
        public BBPInfo BBPInfo { get; set; }

        public BBPConfigLimits BBPConfigLimits { get; set; }

        public DeploymentConfig DeploymentConfig { get; set; }
    }

    public class BBPInfo
    {
        /// <summary>
        /// Holds the same types as AllConfiguration's ID, BOARDSENSGET, HW, USER, INST and
        /// BeamConfigurations, but under descriptive names.
        /// </summary>
        public BBPId Id { get; set; }
        public BBPSensors Sensors { get; set; }
        public BBPHw Hardware { get; set; }
        public BBPUserConfig UserSetup { get; set; }
        public BBPInstrumentConfig Instrument { get; set; }
        public BeamConfiguration[] BeamConfigurations { get; set; }
    }

    public class BBPConfigLimits
    {
        /// <summary>
        /// Most limit kinds are arrays, as are the matching kinds in DeploymentConfig, while the
        /// Alternate, Ladcp, Misc and Imm limits are single objects.
        /// </summary>
        public PlanConfigLimits[] PlanLimits { get; set; }
        public ProfileConfigLimits[] ProfileLimits { get; set; }
        public BurstConfigLimits[] BurstConfigLimits { get; set; }
        public BTConfigLimits[] BTConfigLimits { get; set; }
        public BurstHrConfigLimits[] BurstHrConfigLimits { get; set; }
        public EchoSounderConfigLimits[] EchoSounderConfigLimits { get; set; }
        public TmAvgConfigLimits[] TmAvgLimits { get; set; }
        public TmBottomTrackConfigLimits[] TmBottomTrackLimits { get; set; }
        public WaveProcessingConfigLimits[] WaveProcessingConfigLimits { get; set; }
        public TmWaveConfigLimits[] TmWaveConfigLimits { get; set; }
        public AlternateConfigLimits AlternateLimits { get; set; }
        public LadcpConfigLimits LadcpLimits { get; set; }
        public MiscConfigLimits MiscLimits { get; set; }
        public ImmConfigLimits ImmLimits { get; set; }
    }
    public class BBPDvlConfigLimits
    {
        public DvlConfigLimits DvlLimits { get; set; }
        public DvlProfileConfigLimits DvlProfileLimits { get; set; }
        public BTConfigLimits BTConfigLimits { get; set; }
    }
}
