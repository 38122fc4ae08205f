// Calsatra.Driver.AD2CP.SEC/ISECDriver.cs

using Calsatra.Driver.AD2CP.Common;
using Calsatra.Driver.Link;
using System;
using System.IO;
using System.Threading;
using System.Threading.Tasks;

namespace Calsatra.Driver.AD2CP.SEC
{
    /// <summary>
    /// sec ack response.
    /// </summary>
    public enum Response : short
    {
        /// <summary>
        /// error response.
        /// </summary>
        Error = 5397,
        /// <summary>
        /// success response.
        /// </summary>
        Success = 1542
    }

    /// <summary>
    /// SEC driver.
    /// </summary>
    public interface ISECDriver : IDisposable
    {
        /// <summary>
        /// Read-only through this interface, so callers can read the timeout but cannot change it
        /// here.
        /// </summary>
        TimeSpan Timeout { get; }
        Calsatra.Driver.Link.ILink Link { get; }

        /// <summary>
        /// Returns the whole configuration as raw bytes, while GetNetworkConfig returns the typed
        /// SECConfiguration.
        /// </summary>
        byte[] GetAllConfig();
        BoardInfo GetBoardInfo();
        SECConfiguration GetNetworkConfig();
        PTPStatus GetPTPStatus();
        void Reboot();

        /// <summary>
        /// Logs can go to a file name or to a caller-supplied Stream; each target has a plain form
        /// and a form that takes a CancellationToken and reports progress as an int.
        /// </summary>
        Task DownloadLogAsync(string fileName);
        Task DownloadLogAsync(string fileName, CancellationToken cancellationToken, IProgress<int> progress);

        Task DownloadLogAsync(Stream stream);
        Task DownloadLogAsync(Stream stream, CancellationToken cancellationToken, IProgress<int> progress);

        /// <summary>
        /// Takes the same SECConfiguration type that GetNetworkConfig returns, so a
        /// read-modify-write of the network settings uses a single type.
        /// </summary>
        void SetNetworkConfig(SECConfiguration config);
        /// <summary>
        /// Firmware upgrade and file upload report progress as UpgradeProgress rather than the int
        /// used by log downloads, and both return a Task of Boolean.
        /// </summary>
        Task<Boolean> UpgradeFirmwareAsync(string fileName);
        Task<Boolean> UpgradeFirmwareAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress);


        Task<bool> UploadFileAsync(string fileName);
        Task<bool> UploadFileAsync(string fileName, CancellationToken cancellationToken, IProgress<UpgradeProgress> progress);
    }


}
