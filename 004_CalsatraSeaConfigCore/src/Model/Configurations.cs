using Calsatra.Driver.AD2CP.DataModel;

using Calsatra.Driver.AD2CP.Instrument;

using Calsatra.SeaConfig.Core.AdvancedDeployModel;



namespace Calsatra.SeaConfig.Core.Model

{
    /// <summary>

    /// impl Configurations

    /// </summary>

    public class Configurations : IConfigurations

    {

        /// <summary>

        /// setget the ad2cp configuration

        /// </summary>

        public AD2CPConfiguration Ad2cpConfiguration { get; set; }



        /// <summary>

        /// get set the advanced deploy config

        /// </summary>

        public AdvancedDeployConfig AdvancedDeployConfig { get; set; }



        /// <summary>

        /// setget the default deployment config

        /// </summary>

        public DeploymentConfig DefaultDeployConfig { get; set; }

    }

}
