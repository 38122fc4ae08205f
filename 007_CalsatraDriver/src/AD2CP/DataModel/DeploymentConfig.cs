/*
 * Defines the deployment settings tree. DeploymentConfig holds one object or array per command
 * type, and BBPDvlConfig holds the DVL-specific ones. BBPConfiguration ties these to instrument
 * details, the clock, echo sounder data and transform matrices for each measurement kind.
 */
using System;
using System.Xml.Serialization;

namespace Calsatra.Driver.AD2CP.DataModel
{
    [Serializable]
    public class DeploymentConfig
    {
        public AlternateConfig AlternateConfig { get; set; }
        public LadcpConfig LadcpConfig { get; set; }
        public SeasonConfig SeasonConfig { get; set; }
        public PlanConfig[] PlanConfig { get; set; }
        public ProfileConfig[] ProfileConfig { get; set; }
        public BurstConfig[] BurstConfig { get; set; }
        public BurstHrConfig[] BurstHrConfig { get; set; }
        public EchoSounderConfig[] EchoSounderConfig { get; set; }
        public BTConfig[] BTConfig { get; set; }
        public TmAvgConfig[] TmAvgConfig { get; set; }
        public TmBottomTrackConfig[] TmBottomTrackConfig { get; set; }
        public SpectrumConfig[] SpectrumConfig { get; set; }
        public AdditionalOnlineDataFormats AdditionalOnlineDataFormats { get; set; }
        public WaveProcessingConfig[] WaveProcessingConfig { get; set; }
        public TmWaveConfig[] TmWaveConfig { get; set; }
        public ImmConfig ImmConfig { get; set; }
    }

    [Serializable]
    public class BBPDvlConfig
    {
        public DvlConfig DvlConfig { get; set; }
        public DvlProfileConfig DvlProfileConfig { get; set; }
        public BTConfig BTConfig { get; set; }
        public BTHWConfig BTHWConfig { get; set; }

    }

    public class BBPConfiguration
    {
        /// <summary>
        /// Creates Deployment, Dvl and Details, so a new instance has them non-null. Every array
        /// property, InstrumentCLOCK and the members of these three objects start as null.
        /// </summary>
        public BBPConfiguration()
        {
            Deployment = new DeploymentConfig();
            Dvl = new BBPDvlConfig();
            Details = new BBPInfo();
        }
        /// <summary>
        /// Nullable, so an absent clock reading is null rather than DateTime.MinValue.
        /// </summary>
        public DateTime? InstrumentCLOCK { get; set; }
        public EchoSounderInfo[] EchoSounderInfo { get; set; }        

        public DeploymentConfig Deployment { get; set; }
        public BBPDvlConfig Dvl { get; set; }
        public BBPInfo Details { get; set; }
        public TransMatrix[] AvgTransMatrices { get; set; }
        public TransMatrix[] BurstTransMatrices { get; set; }
        public TransMatrix[] BottomTrackTransMatrices { get; set; }
        public TransMatrix[] CurProfTransMatrices { get; set; }
    }

    /// <summary>
    /// Rows and Cols are stored beside Matrix; the class neither sets them nor checks them against
    /// Matrix.GetLength(0) and GetLength(1).
    /// </summary>
    public class TransMatrix
    {
        public int Rows { get; set; }
        public int Cols { get; set; }
        public Double[,] Matrix { get; set; }
    }
}
