/*
 * Summarises the devices of one series for display. Callers set the unconfigured and recovery-mode
 * counts, and the getters turn them into flags and localised count texts. Image and family key
 * come from the series extension methods, and the string cache is resolved once in the
 * constructor.
 */
using Helper.Models.Localisation;
using MvvmCross.Platform;

namespace Home.Core.Models
{
    public class DeviceGroup
    {
        private ILocaStringCache _stringCache;

        public WeltaviaDeviceSeries Series { get; private set; }

        public string ImageName { get; private set; }

        public int DevicesInRecoveryMode { get; set; }

        public int DeviceCount { get; set; }

        public DeviceGroup(WeltaviaDeviceSeries groupSeries)
        {
            Series = groupSeries;
            ImageName = groupSeries.GetDeviceImage();
            _stringCache = Mvx.Resolve<ILocaStringCache>();
        }

        public string DeviceTypeString
        {
            get
            {
                return Series.ToDeviceSeriesString();
            }
        }

        public LocalizableString TranslatedDeviceFamily
        {
            get
            {
                return Loca[Series.GetDeviceFamily()];
            }
        }

        public ILocaStringCache Loca
        {
            get
            {
                return _stringCache;
            }
        }

        public bool HasDevicesInRecoveryMode
        {
            get
            {
                return DevicesInRecoveryMode > 0;
            }
        }

        public bool HasUnconfiguredDevices
        {
            get
            {
                return DeviceCount > 0;
            }
        }

        /// <summary>
        /// Uses the plural key only for counts above one, so 0 and 1 both get the singular text.
        /// For example, DeviceCount 3 yields "3 " followed by the plural key's value, and 1 yields
        /// "1 " followed by the singular key's value.
        /// </summary>
        public string UnconfiguredDevicesText
        {
            get
            {
                if (DeviceCount > 1)
                {
                    return string.Format("{0} {1}", DeviceCount, Loca["_key_unconfigured_devices"].Value);
                }
                else
                {
                    return string.Format("{0} {1}", DeviceCount, Loca["_key_unconfigured_device"].Value);
                }
            }
        }

        /// <summary>
        /// Same count rule as the unconfigured text, applied to DevicesInRecoveryMode: only values
        /// above one use the plural key.
        /// </summary>
        public string DevicesNeedingRecoveryText
        {
            get
            {
                if (DevicesInRecoveryMode > 1)
                {
                    return string.Format("{0} {1}", DevicesInRecoveryMode, Loca["_key_devices_in_recovery_mode"].Value);
                }
                else
                {
                    return string.Format("{0} {1}", DevicesInRecoveryMode, Loca["_key_device_in_recovery_mode"].Value);
                }
            }
        }
    }
}
