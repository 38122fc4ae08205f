// Calsatra.Driver.AD2CP.Network/Instrument/IInstrumentService.cs

using Calsatra.Driver.AD2CP.Common;
using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;

namespace Calsatra.Driver.AD2CP.Instrument
{
    /// <summary>
    /// Instrument service.
    /// </summary>
    public interface IInstrumentService
    {
        /// <summary>
        /// Async upgrade an instrument firmware.
        /// </summary>
        /// <returns>true if upgrade is successful.</returns>
        /// <param name="ipAddress">Ip address of the instrument, e.g "192.168.1.1".</param>
        /// <param name="fileName">Firmware *.NOR file name.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <param name="progress">Progress.</param>
        Task<Boolean> UpgradeFirmwareAsync(IPAddress ipAddress, String fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress);
    }
}
