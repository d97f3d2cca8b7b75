using System;
using System.Threading;
using System.Threading.Tasks;
using Home.Core.Models;

namespace Home.Core.Services.Interfaces
{
    /// <summary>
    /// This service is used to manage CMS Data (im-/export of app specific content)
    /// that can be unlinked from the current application user.
    /// </summary>
    public interface IAppDataSyncCoreService
    {
        /// <summary>
        /// Returns false when the sync did not succeed. Progress is optional, and cancellation goes
        /// through the token.
        /// </summary>
        Task<bool> SyncAppDataWithServer(
            WeltaviaDeviceSeries deviceSeries, 
            CancellationToken cancellationToken, 
            IProgress<float> progress = null);

        /// <summary>
        /// Unpacks the content bundled for a series, for use when no server sync is available.
        /// </summary>
        Task<bool> UnzipFallbackData(WeltaviaDeviceSeries deviceSeries);
    }
}
