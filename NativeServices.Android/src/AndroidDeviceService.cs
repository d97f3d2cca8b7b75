using System;
using Android.Locations;
using Android.OS;
using Android.Util;
using MvvmCross.Platform.Droid.Views;
using NativeServices.Abstractions.Services;
using OperatingSystem = NativeServices.Abstractions.Services.OperatingSystem;
using MvvmCross.Platform.Droid.Platform;
using MvvmCross.Platform;
using Java.Util;
using Android.App;
using Android.Content;

namespace NativeServices.Android.Services
{
    public class AndroidDeviceService : IDeviceService
    {
        public string LanguageIdentifier
        {
            get
            {
                var deviceLocaleOrLanguage = Java.Util.Locale.Default.Language;

                // We are using the "moment.js" library on the web frontend.
                // The collection of locale files that's shipped with the npm package "moment" 
                // do not include locales for some Scandinavian countries we do support.
                // So here we translate between the standards.

                return applyHack(deviceLocaleOrLanguage);
            }
        }

        public string CountryIdentifier
        {
            get
            {
                var deviceCountry = Java.Util.Locale.Default.Country;

                return deviceCountry;
            }

        }

        public string LocaleIdentifier
        {
            get
            {
                // Joins the adjusted language with the raw country, e.g. "nb" and "NO" give
                // "no_NO"; an empty country leaves a trailing underscore, as in "sv_" becoming
                // "se_".
                var id = LanguageIdentifier + "_" + CountryIdentifier;
                return id;
            }

        }

        private string applyHack(string deviceLocaleOrLanguage)
        {
            var deviceLocaleOrLanguageWithHackedValue = deviceLocaleOrLanguage; // Default: do nothing

            // To be used with moment.js in webapp.
            // Norwegian bokmål speakers might end here, but they should be served "no" and not "nb":
            if (deviceLocaleOrLanguage.Contains("nb"))
            {
                // Replace changes every occurrence, e.g. "nb" becomes "no".
                deviceLocaleOrLanguageWithHackedValue = deviceLocaleOrLanguage.Replace("nb", "no");
            }
            // To be used with moment.js in webapp:
            else if (deviceLocaleOrLanguage.Contains("sv"))
            {
                deviceLocaleOrLanguageWithHackedValue = deviceLocaleOrLanguage.Replace("sv", "se");
            }
            // To be used with moment.js in webapp:
            else if (deviceLocaleOrLanguage.Contains("sl"))
            {
                deviceLocaleOrLanguageWithHackedValue = deviceLocaleOrLanguage.Replace("sl", "si");
            }

            return deviceLocaleOrLanguageWithHackedValue;
        }

        public OperatingSystem OS => OperatingSystem.Android;

        public string DeviceModel => Build.Model;

        public bool AreLocationServicesEnabled
        {
            get
            {
                // Needs a current top activity from MvvmCross to reach the location manager.
                var locationManager = (LocationManager)Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.GetSystemService(Context.LocationService);

                var gpsOn = false;
                var networkOn = false;

                // Each provider is checked separately so a failure on one does not hide the other.
                try
                {
                    gpsOn = locationManager.IsProviderEnabled(LocationManager.GpsProvider);
                }
                catch { }

                try
                {
                    networkOn = locationManager.IsProviderEnabled(LocationManager.NetworkProvider);
                }
                catch { }

                // Reports enabled when either the GPS or the network provider is on; a provider
                // whose check throws counts as off.
                return gpsOn || networkOn;
            }
        }

        public void DisplayDeviceLocationSettings()
        {
            // Opens the system location source settings screen from the current top activity.
            var intent = new Intent(global::Android.Provider.Settings.ActionLocationSourceSettings);
            Mvx.Resolve<IMvxAndroidCurrentTopActivity>().Activity.StartActivity(intent);
        }
    }
}
