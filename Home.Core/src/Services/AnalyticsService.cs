/*
 * Starts App Center analytics and crash reporting once the user's stored tracking preference
 * allows it, and switches tracking on or off afterwards. The preference lives in the settings
 * store, so the constructor and EnableTracking both read it through IsAnalyticsEnabled.
 * mTrackerInitialized keeps AppCenter.Start from running more than once per instance.
 */
using System;
using System.Threading.Tasks;
using Helper.Extensions;
using Home.Core.Services.Interfaces;
using Microsoft.AppCenter;
using Microsoft.AppCenter.Analytics;
using Microsoft.AppCenter.Crashes;
using NativeServices.Abstractions.Services;

namespace Home.Core.Services
{
    public class AnalyticsService : IAnalyticsService
    {
        private const string PREF_KEY = "ANALYTICS_SERVICE_ACTIVE";

        private const string AppCenterIdAndroid = "APP_CENTER_ID_ANDROID";
        private const string AppCenterIdiOS = "APP_CENTER_ID_IOS";

        private ISettingsStoreService mPreferencesService;
        private bool mTrackerInitialized;

        public AnalyticsService(ISettingsStoreService preferencesService)
        {
            mPreferencesService = preferencesService;
            InitIfTrackingEnabled();
        }

        public async Task EnableTracking(bool enable)
        {
            // Passing the current value does nothing, so no extra App Center call is made.
            if (enable != IsAnalyticsEnabled)
            {
                // The preference is stored first because InitIfTrackingEnabled reads it back.
                // Disabling before App Center has started only stores false and starts nothing.
                IsAnalyticsEnabled = enable;

                if (!mTrackerInitialized)
                    InitIfTrackingEnabled();
                else
                    await AppCenter.SetEnabledAsync(enable);
            }
        }

        public bool IsAnalyticsEnabled
        {
            get
            {
                // true is passed as the fallback value, so tracking counts as on until the user
                // turns it off.
                return mPreferencesService.Get<bool>(true, PREF_KEY);
            }
            set
            {
                mPreferencesService.Set(value, PREF_KEY);
            }
        }

        void InitIfTrackingEnabled()
        {
            if (IsAnalyticsEnabled && !mTrackerInitialized)
            {
                string appCenterIds = $"ios={AppCenterIdiOS};android={AppCenterIdAndroid}";

                AppCenter.Start(appCenterIds, typeof(Analytics), typeof(Crashes));
                AppCenter.SetEnabledAsync(IsAnalyticsEnabled);
                mTrackerInitialized = true;
            }
        }
    }
}
