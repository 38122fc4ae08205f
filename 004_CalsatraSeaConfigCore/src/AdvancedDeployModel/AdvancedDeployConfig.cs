using Calsatra.Driver.AD2CP.DataModel;
using Calsatra.SeaConfig.Core.Model;

namespace Calsatra.SeaConfig.Core.AdvancedDeployModel
{
    /// <summary>The deployment of the "advanced" (non-wizard) path: the configuration and its measurement-load extension.</summary>
    public class AdvancedDeployConfig
    {
        public DeploymentConfig DeploymentConfig { get; set; }

        /// <summary>
        /// Both properties stay null until assigned; nothing here keeps them consistent.
        /// </summary>
        public DeploymenConfigExtension DeploymenConfigExtension { get; set; }
    }
}
