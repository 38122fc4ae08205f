namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>Deployment parameters that depend on the connected instrument (DeployParamConfigService).</summary>
    public interface IDeployParamConfigService
    {
        /// <summary>
        /// Step size for cell size values, depending on the connected instrument.
        /// </summary>
        double GetCellSizeIncrement();
    }
}
