// Calsatra.Driver.AD2CP.Network/Instrument/impl/InstrumentService.cs

using System;
using System.Net;
using System.Threading;
using System.Threading.Tasks;
using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.AD2CP.SEC;
using Calsatra.Driver.Link;

namespace Calsatra.Driver.AD2CP.Instrument.impl
{
    /// <summary>
    /// Instrument service: firmware upgrade through the SEC (TCP 9003) of an instrument that is not connected.
    /// </summary>
    public class InstrumentService : IInstrumentService
    {
        /// <summary>
        /// Opens its own SEC connection for this upgrade and disposes it when the upgrade task
        /// ends, whatever the outcome.
        /// </summary>
        public Task<bool> UpgradeFirmwareAsync(IPAddress ipAddress, string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress)
        {
            var secDriver = new SECDriver(new TcpLink(new IPEndPoint(ipAddress, 9003), SessionManagementType.CrossThreadNested), 10);
            return secDriver.UpgradeFirmwareAsync(fileName, cancellationToken, progress)
                .ContinueWith(t =>
                {
                    // Reading t.Result rethrows a failed or cancelled upgrade (as
                    // AggregateException); the finally block still disposes the driver in that
                    // case.
                    try
                    {
                        // The new firmware runs after a restart, as in Instrument.UpgradeFirmwareAsync.
                        if (t.Result)
                            secDriver.Reboot();
                        return t.Result;
                    }
                    finally
                    {
                        secDriver.Dispose();
                    }
                });
        }
    }
}
