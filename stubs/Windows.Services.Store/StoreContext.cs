// Stand-in for Windows.Services.Store (Windows SDK): the store knows no package of this program, offers no update and installs nothing.
using System.Collections.Generic;
using System.Threading.Tasks;

namespace Windows.Services.Store
{
    public enum StorePackageUpdateState
    {
        Pending = 0,
        Completed = 3,
        Canceled = 4,
        OtherError = 5,
        ErrorLowBattery = 6,
        ErrorWiFiRecommended = 7,
        ErrorWiFiRequired = 8
    }

    /// <summary>An update of a store package.</summary>
    public sealed class StorePackageUpdate
    {
    }

    public sealed class StorePackageUpdateResult
    {
        internal StorePackageUpdateResult(StorePackageUpdateState overallState)
        {
            OverallState = overallState;
        }

        public StorePackageUpdateState OverallState { get; }
    }

    /// <summary>
    /// The store seen from a program that is not a store install: no updates, no silent download.
    /// </summary>
    public sealed class StoreContext
    {
        private StoreContext()
        {
        }

        public static StoreContext GetDefault()
        {
            return new StoreContext();
        }

        public bool CanSilentlyDownloadStorePackageUpdates => false;

        public Task<IReadOnlyList<StorePackageUpdate>> GetAppAndOptionalStorePackageUpdatesAsync()
        {
            return Task.FromResult<IReadOnlyList<StorePackageUpdate>>(new List<StorePackageUpdate>());
        }

        public Task<StorePackageUpdateResult> TrySilentDownloadStorePackageUpdatesAsync(IEnumerable<StorePackageUpdate> updates)
        {
            return Task.FromResult(new StorePackageUpdateResult(StorePackageUpdateState.OtherError));
        }

        public Task<StorePackageUpdateResult> TrySilentDownloadAndInstallStorePackageUpdatesAsync(IEnumerable<StorePackageUpdate> updates)
        {
            return Task.FromResult(new StorePackageUpdateResult(StorePackageUpdateState.OtherError));
        }
    }
}
