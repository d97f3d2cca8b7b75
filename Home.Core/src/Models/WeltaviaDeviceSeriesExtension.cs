/*
 * Maps a device series to the strings the app uses for it: a type name, a fallback update archive
 * and folder, an image file, and a localisation key for the family. The six Mera, Tuma and Sela
 * series share one mapping in every method except GetDeviceImage. Series not listed fall through
 * the switch to the starting value: null in the first three methods and an empty string in the
 * last two.
 */
using Weltavia.OTA.Library;
using Home.Core.Models;
using MvvmCross.Platform.Logging;
using MvvmCross.Platform;

namespace Home.Core.Models
{
    public static class WeltaviaDeviceSeriesExtension
    {
        /// <summary>
        /// internallyUsedName matters only for GAM: true gives "GAM", false gives "Duofresh". Every
        /// other series returns the same name either way.
        /// </summary>
        public static string ToDeviceSeriesString(
            this WeltaviaDeviceSeries deviceType,
            bool internallyUsedName = false)
        {
            string deviceName = null;

            switch (deviceType)
            {
                case WeltaviaDeviceSeries.App:
                    deviceName = "DeviceApp";
                    break;

                case WeltaviaDeviceSeries.Mera_Classic:
                case WeltaviaDeviceSeries.Mera_Comfort:
                case WeltaviaDeviceSeries.Tuma_Classic:
                case WeltaviaDeviceSeries.Tuma_Comfort:
                case WeltaviaDeviceSeries.Sela_Classic:
                case WeltaviaDeviceSeries.Sela_Comfort:
                    deviceName = "AquaClean";
                    break;

                case WeltaviaDeviceSeries.GAM:
                    deviceName = internallyUsedName ? "GAM" : "Duofresh";
                    break;

                case WeltaviaDeviceSeries.NURS:
                    deviceName = "Nurs";
                    break;
            }

            return deviceName;
        }

        /// <summary>
        /// NURS has a case of its own that leaves the result null, so like an unlisted series it
        /// gets no fallback archive.
        /// </summary>
        public static string GetFallbackZipName(this WeltaviaDeviceSeries deviceType)
        {
            string zipName = null;

            switch (deviceType)
            {
                case WeltaviaDeviceSeries.App:
                    zipName = "EndCustomer_DeviceApp.zip";
                    break;

                case WeltaviaDeviceSeries.Mera_Classic:
                case WeltaviaDeviceSeries.Mera_Comfort:
                case WeltaviaDeviceSeries.Tuma_Classic:
                case WeltaviaDeviceSeries.Tuma_Comfort:
                case WeltaviaDeviceSeries.Sela_Classic:
                case WeltaviaDeviceSeries.Sela_Comfort:
                    zipName = "EndCustomer_AquaClean.zip";
                    break;

                case WeltaviaDeviceSeries.GAM:
                    zipName = "EndCustomer_GAM.zip";
                    break;

                case WeltaviaDeviceSeries.NURS:
                    break;
            }

            return zipName;
        }

        /// <summary>
        /// Returns a slash-separated relative path. NURS and unlisted series give null, so callers
        /// must handle a missing folder.
        /// </summary>
        public static string GetFolderName(this WeltaviaDeviceSeries deviceType)
        {
            string folderName = null;

            switch (deviceType)
            {
                case WeltaviaDeviceSeries.App:
                    folderName = "EndCustomer/DeviceApp";
                    break;

                case WeltaviaDeviceSeries.Mera_Classic:
                case WeltaviaDeviceSeries.Mera_Comfort:
                case WeltaviaDeviceSeries.Tuma_Classic:
                case WeltaviaDeviceSeries.Tuma_Comfort:
                case WeltaviaDeviceSeries.Sela_Classic:
                case WeltaviaDeviceSeries.Sela_Comfort:
                    folderName = "EndCustomer/AquaClean";
                    break;

                case WeltaviaDeviceSeries.GAM:
                    folderName = "EndCustomer/GAM";
                    break;

                case WeltaviaDeviceSeries.NURS:
                    break;
            }

            return folderName;
        }

        /// <summary>
        /// Only Mera, GAM and NURS get an image. The Tuma and Sela cases break with the empty
        /// starting value, and so does App, which has no case.
        /// </summary>
        public static string GetDeviceImage(this WeltaviaDeviceSeries deviceType)
        {
            var image = string.Empty;

            switch (deviceType)
            {
                case WeltaviaDeviceSeries.Mera_Classic:
                case WeltaviaDeviceSeries.Mera_Comfort:
                    image = "mera.png";
                    break;

                case WeltaviaDeviceSeries.GAM:
                    image = "gam.png";
                    break;

                case WeltaviaDeviceSeries.NURS:
                    image = "nurs.png";
                    break;

                case WeltaviaDeviceSeries.Tuma_Classic:
                case WeltaviaDeviceSeries.Tuma_Comfort:
                    break;

                case WeltaviaDeviceSeries.Sela_Classic:
                case WeltaviaDeviceSeries.Sela_Comfort:
                    break;
            }

            return image;
        }

        /// <summary>
        /// Returns a localisation key rather than display text, which callers pass to the string
        /// cache. App has no case here and gets the empty starting value.
        /// </summary>
        public static string GetDeviceFamily(this WeltaviaDeviceSeries deviceType)
        {
            var family = string.Empty;

            switch (deviceType)
            {
                case WeltaviaDeviceSeries.Mera_Classic:
                case WeltaviaDeviceSeries.Mera_Comfort:
                case WeltaviaDeviceSeries.Tuma_Classic:
                case WeltaviaDeviceSeries.Tuma_Comfort:
                case WeltaviaDeviceSeries.Sela_Classic:
                case WeltaviaDeviceSeries.Sela_Comfort:
                    family = "_key_device_family_aquaclean";
                    break;

                case WeltaviaDeviceSeries.GAM:
                    family = "_key_device_family_odour_extraction";
                    break;

                case WeltaviaDeviceSeries.NURS:
                    family = "_key_device_family_urinal";
                    break;
            }

            return family;
        }
    }
}
