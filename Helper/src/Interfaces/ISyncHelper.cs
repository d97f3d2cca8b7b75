using System;
using System.Threading;
using System.Threading.Tasks;
using Helper.Models;
using Helper.Models.Backend;
using MvvmCross.Plugins.File;

namespace Helper.Interfaces
{
    /// <summary>
    /// Init must succeed before IsSyncNecessary or SyncBackendData are called.
    /// </summary>
    public interface ISyncHelper
    {
        /// <summary>
        /// Init the the specified baseUrl, userName, password and isPorfessional.
        /// </summary>
        /// <returns>The init.</returns>
        /// <param name="baseUrl">Base URL.</param>
        /// <param name="userName">User name.</param>
        /// <param name="password">Password.</param>
        /// <param name="isPorfessional">If set to <c>true</c> is porfessional.</param>
        Task<bool> Init(string baseUrl, string userName, string password, bool isPorfessional = false);

        /// <summary>
        /// Determines if  is sync necessary.
        /// </summary>
        /// <returns><c>true</c> if is sync necessary; otherwise, <c>false</c>.</returns>
        /// <param name="deviceType">Device type.</param>
        /// <param name="lastTimestamp">Last timestamp.</param>
        Task<bool> IsSyncNecessary(string deviceType, DateTime lastTimestamp);

        /// <summary>
        /// Syncs the backend data async.
        /// </summary>
        /// <returns>The backend data async.</returns>
        /// <param name="deviceType">Device type.</param>
        /// <param name="oldDataFolder">Old data folder.</param>
        Task<DateTime> SyncBackendData(string deviceType, IProgress<float> progress, CancellationToken cancelationToken, string oldDataFolder = null);

    }
}
