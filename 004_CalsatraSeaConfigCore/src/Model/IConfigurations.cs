using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.AdvancedDeployModel;

namespace Calsatra.SeaConfig.Core.Model
{
    /// <summary>The configurations of the connected instrument that the program shares (Configurations).</summary>
    public interface IConfigurations
    {
        /// <summary>
        /// Configuration read from the instrument. InstrumentId.BuildFrom derives the instrument
        /// identity from it.
        /// </summary>
        AD2CPConfiguration Ad2cpConfiguration { get; set; }

        AdvancedDeployConfig AdvancedDeployConfig { get; set; }

        DeploymentConfig DefaultDeployConfig { get; set; }
    }
}
