using System;
using System.Threading;
using System.Threading.Tasks;

namespace Calsatra.SeaConfig.Core.Service
{
    /// <summary>Brings the limits file up to date with the connected instrument (DeployLimitService).</summary>
    public interface IDeployLimitService
    {
        /// <summary>
        /// Result reports whether the update succeeded. Progress is reported as a double.
        /// </summary>
        Task<bool> UpdateLimitsFileAsync(CancellationToken cancellationToken, IProgress<double> progress);
    }
}
