/*
 * Declares the .deploy file operations the program uses: finding settings in a file or in config
 * text, loading and saving plans, and naming a default file for an instrument.
 */
using Calsatra.Driver.AD2CP.Instrument;
using Calsatra.SeaConfig.Core.DeployWizardModel;

namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>Reads and writes .deploy files (DeployFileService).</summary>
    public interface IDeployFileService
    {
        string FindInFile(string filePath, string tag);

        string FindConfigSetting(string config, string command, string parameter);

        /// <summary>
        /// T is bound to IAppDeploymentConfig, so loading and saving work with any plan type that
        /// implements it.
        /// </summary>
        T LoadFromFile<T>(string filePath) where T : IAppDeploymentConfig;

        void SaveToFile<T>(T appDeployConfig, string filePath, bool customize = false) where T : IAppDeploymentConfig;

        string GetDefaultFileName(AD2CPConfiguration ad2CPConfiguration);
    }
}
