using System;
using System.Collections.Generic;
using Helper.Models.Localisation;
using Home.Core.Models;

namespace Home.Core.Services.Interfaces
{
    /// <summary>
    /// This service is used to manage user-defined app data
    /// that can not be unlinked from the current application user
    /// and causes inconsistencies if not used as a persistant
    /// storage.
    /// </summary>
    public interface IAppDataCoreService
    {
        /// <summary>
        /// The App Start Counter 
        /// </summary>
        /// <exception cref="FormatException">Thrown if value is cornered to an invalid negative value</exception>
        /// <value>The app start count.</value>
        int AppStartCount { get; set; }

        /// <summary>
        /// The Location Access Request Counter.
        /// </summary>
        /// <exception cref="FormatException">Thrown if value is cornered to an invalid negative value</exception>
        /// <value>The location access request count.</value>
        int LocationPermissionRequestCount { get; set; }

        /// <summary>
        /// The Camera Access Request Counter.
        /// </summary>
        int CameraPermissionRequestCount { get; set; }

        /// <summary>
        /// Registered device items, accessible by GUID
        /// </summary>
        Dictionary<string, ConfiguredDeviceInfo> ConfiguredDeviceInfos { get; set; }

        /// <summary>
        /// The cached currently defined application language
        /// </summary>
        Language CurrentLanguage { get; set; }

        /// <summary>
        /// Is Language already selected on first start of app
        /// </summary>
        bool IsLanguageSelectedOnFirstStart { get; set; }

        /// <summary>
        /// Stores the timestamp of the last successful app data file sync in the app preferences.
        /// Needs to be used after every successful sync.
        /// </summary>
        /// <param name="deviceType">the device's series property</param>
        /// <param name="dateTime">the timestamp to be stored</param>
        void SaveLastSyncSuccessTimestamp(string deviceType, DateTime dateTime);

        /// <summary>
        /// Retrieves the timestamp of the last successful app data file sync from the app preferences.
        /// Use this sync value to determine an app data file sync.  
        /// </summary>
        /// <param name="deviceType">the device's series property</param>
        /// <param name="fallback">the fallback timestamp that is returned if timestamp cannot be retrieved</param>
        /// <returns>DateTime the timestamp of the last file sync or fallback timestamp</returns>
        DateTime GetLastSyncSuccessTimestamp(string deviceType, DateTime fallback);
    }
}
