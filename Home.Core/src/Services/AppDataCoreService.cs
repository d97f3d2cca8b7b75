/*
 * Caches app-wide values from the settings store in fields and writes each change straight back.
 * The constructor loads everything once, using zero, false, null or an empty dictionary as the
 * fallback for a missing key. After that, the getters serve from memory and every setter or save
 * call persists under the same key the value was read from. Field and store therefore stay equal
 * as long as all writes go through this class.
 */
using System;
using System.Collections.Generic;
using Home.Core.Models;
using Home.Core.Services.Interfaces;
using Helper.Extensions;
using PCLCrypto;
using NativeServices.Abstractions.Services;
using Helper.Models.Localisation;

namespace Home.Core.Services 
{
    /// <summary>
    /// This object provides central access to data that is stored in ISettingsStore and keeps them up to date.
    /// </summary>
    public class AppDataCoreService : IAppDataCoreService
    {
        #region Fields
        readonly ISettingsStoreService settingsStoreService;

        private int appStartCount;
        /// <summary>
        /// These two counts are loaded in the constructor and persisted by the setters.
        /// </summary>
        private int locationPermissionRequestCount;
        private int cameraPermissionRequestCount;
        private Language currentLanguage;
        private bool isLanguageSelectedOnFirstStart;
        /// <summary>
        /// The getter hands out this live dictionary. Changes made to it in place are persisted
        /// only when the whole dictionary is assigned back through ConfiguredDeviceInfos.
        /// </summary>
        private Dictionary<string, ConfiguredDeviceInfo> configuredDeviceInfos;
        /// <summary>
        /// Maps a device series key to the time of its last successful backend sync. A missing key
        /// means no sync has been recorded for that series.
        /// </summary>
        private Dictionary<string, DateTime> lastSyncSuccessTimestamps;
        #endregion

        #region Constructor
        public AppDataCoreService(ISettingsStoreService settingsStoreService)
        {
            this.settingsStoreService = settingsStoreService;
            appStartCount = settingsStoreService.Get<int>(0, "AppStartCount");
            locationPermissionRequestCount = settingsStoreService.Get<int>(0, "LocationPermissionRequestCount");
            cameraPermissionRequestCount = settingsStoreService.Get<int>(0, "CameraPermissionRequestCount");
            currentLanguage = settingsStoreService.Get<Language>(null, "CurrentLanguage");
            isLanguageSelectedOnFirstStart = settingsStoreService.Get<bool>(false, "IsLanguageSelectedOnFirstStart");
            configuredDeviceInfos = settingsStoreService.Get<Dictionary<string, ConfiguredDeviceInfo>>(new Dictionary<string, ConfiguredDeviceInfo>(), "ConfiguredDeviceInfos");
            lastSyncSuccessTimestamps = settingsStoreService.Get<Dictionary<string, DateTime>>(new Dictionary<string, DateTime>(), "LastSyncSuccessTimestamps");

        }
        #endregion

        public Language CurrentLanguage
        {
            get { return currentLanguage; }
            // The assignment inside the call updates the field and passes the same value to the
            // store in one step; every setter here repeats this pattern.
            set { settingsStoreService.Set(currentLanguage = value, "CurrentLanguage"); }
        }

        public bool IsLanguageSelectedOnFirstStart
        {
            get
            {
                return isLanguageSelectedOnFirstStart;
            }
            set
            {
                settingsStoreService.Set(isLanguageSelectedOnFirstStart = value, "IsLanguageSelectedOnFirstStart");
            }
        }

        public Dictionary<string, ConfiguredDeviceInfo> ConfiguredDeviceInfos
        {
            get { return configuredDeviceInfos; }
            set { settingsStoreService.Set (configuredDeviceInfos = value, "ConfiguredDeviceInfos"); }
        }

        public void SaveLastSyncSuccessTimestamp(string deviceType, DateTime dateTime)
        {
            // Adds or replaces the entry, so a second save for the same series overwrites the
            // earlier time instead of throwing on a duplicate key.
            if (lastSyncSuccessTimestamps.ContainsKey(deviceType))
            {
                lastSyncSuccessTimestamps[deviceType] = dateTime;
            }
            else
            {
                lastSyncSuccessTimestamps.Add(deviceType, dateTime);
            }

            // The whole dictionary is written back each time, not just the changed entry.
            settingsStoreService.Set(lastSyncSuccessTimestamps, "LastSyncSuccessTimestamps");
        }

        public DateTime GetLastSyncSuccessTimestamp(string deviceType, DateTime fallback)
        {
            // The caller decides what "never synced" looks like. The sync service passes
            // DateTime.MinValue and then compares the result against it.
            if (!lastSyncSuccessTimestamps.ContainsKey(deviceType))
            {
                return fallback;
            }
            else
            {
                return lastSyncSuccessTimestamps[deviceType];
            }
        }

        #region IAppDataService
        public int AppStartCount
        {
            get { return appStartCount; }
            set { settingsStoreService.Set(appStartCount = value, "AppStartCount"); }
        }

        public int LocationPermissionRequestCount
        {
            get { return locationPermissionRequestCount; }
            set { settingsStoreService.Set(locationPermissionRequestCount = value, "LocationPermissionRequestCount"); }
        }

        public int CameraPermissionRequestCount
        {
            get { return cameraPermissionRequestCount; }
            set { settingsStoreService.Set(cameraPermissionRequestCount = value, "CameraPermissionRequestCount"); }
        }
        #endregion
    }
}
