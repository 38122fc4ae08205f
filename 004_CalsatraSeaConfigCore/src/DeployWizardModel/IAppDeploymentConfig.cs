using Calsatra.Driver.AD2CP.DataModel;

namespace Calsatra.SeaConfig.Core.DeployWizardModel
{
    /// <summary>A deployment plan that DeployFileService writes to and reads from .deploy files.</summary>
    public interface IAppDeploymentConfig
    {
        int Version { get; set; }

        /// <summary>
        /// There is no setter here, so users of this interface cannot change the instrument.
        /// </summary>
        InstrumentId InstrumentId { get; }

        string[] ExtDeploymentConfig { get; set; }

        DeploymentConfig DeploymentConfig { get; set; }
    }
}
