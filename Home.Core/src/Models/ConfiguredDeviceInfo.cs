/*
 * Describes one known device as the app keeps it. Identity and type come from the constructor,
 * while the name and colour can be edited. Live states such as reachability, connection and the
 * error, warning and info flags are marked JsonIgnore, whereas the identity fields, UserSetName,
 * PassHash and ColorArgb are left for JSON. Image and family are derived once from the series by
 * the extension methods. Localised text and colours come from services resolved through Mvx on
 * each access.
 */
using MvvmCross.Core.ViewModels;
using Newtonsoft.Json;
using Weltavia.OTA.Library;
using MvvmCross.Platform.UI;
using Home.Core.Services.Interfaces;
using Helper.Models.Localisation;
using MvvmCross.Platform;

namespace Home.Core.Models
{
    public class ConfiguredDeviceInfo : MvxNotifyPropertyChanged
    {
        private string _userSetName = string.Empty;
        private MvxColor _color;
        public string GUID { get; set; }

        public uint? DeviceUniqueId { get; set; }

        public WeltaviaDeviceSeries DeviceSeries { get; set; }

        public WeltaviaDeviceVariant DeviceVariant { get; set; }

        public string BleDeviceName { get; set; }

        public string ImageName { get; private set; }

        public string DeviceFamily { get; private set; }

        public bool IsDemoModeDevice { get; private set; }

        public int? PassHash { get; set; }

        /// <summary>
        /// The ushort series and variant are cast straight to the enums, so values without a named
        /// member are kept as they are. UserSetName starts out as the BLE name. ImageName and
        /// DeviceFamily are computed only here, so a later change to DeviceSeries does not update
        /// them.
        /// </summary>
        public ConfiguredDeviceInfo(string uuid, uint? deviceUniqueId, ushort deviceSeries, ushort deviceVariant, string bleDeviceName, bool isDemoModeDevice)
        {
            GUID = uuid;
            DeviceUniqueId = deviceUniqueId;
            DeviceSeries = (WeltaviaDeviceSeries)deviceSeries;
            DeviceVariant = (WeltaviaDeviceVariant)deviceVariant;
            BleDeviceName = bleDeviceName;
            IsDemoModeDevice = isDemoModeDevice;
            UserSetName = bleDeviceName;
            ImageName = DeviceSeries.GetDeviceImage();
            DeviceFamily = DeviceSeries.GetDeviceFamily();
        }

        public string UserSetName
        {
            get
            {
                return _userSetName;
            }
            set
            {
                SetProperty(ref _userSetName, value);
            }
        }

        [JsonIgnore]
        public MvxColor Color
        {
            get
            {
                return _color;
            }
            set
            {
                SetProperty(ref _color, value);
            }
        }

        /// <summary>
        /// Carries the colour through JSON as an ARGB int, since Color itself is ignored. A null
        /// Color reads as the ARGB of MvxColors.Transparent.
        /// </summary>
        public int ColorArgb
        {
            get
            {
                int color = MvxColors.Transparent.ARGB;

                if (Color != null)
                {
                    color = Color.ARGB;
                }

                return color;
            }
            // Sets Color only while none is set yet, so a value read from JSON fills an empty
            // colour but never overwrites one already chosen.
            set
            {
                if (Color == null)
                {
                    Color = new MvxColor(value);
                }
            }
        }

        [JsonIgnore]
        public string DeviceTypeString
        {
            get
            {
                return DeviceSeries.ToDeviceSeriesString();
            }
        }

        [JsonIgnore]
        public LocalizableString TranslatedDeviceFamily
        {
            get
            {
                // DeviceFamily holds a localisation key, which the string cache turns into the
                // displayed text.
                return Loca[DeviceFamily];
            }
        }

        private bool _isReachable;
        [JsonIgnore]
        public bool IsReachable
        {
            get
            {
                return _isReachable;
            }
            set
            {
                SetProperty(ref _isReachable, value);
                // The combined flag has no field of its own, so each of its two inputs also raises
                // its change notice.
                RaisePropertyChanged(() => IsNotReachableOrAlreadyConnected);
            }
        }

        private bool _isConnected;
        [JsonIgnore]
        public bool IsConnected
        {
            get
            {
                return _isConnected;
            }
            set
            {
                SetProperty(ref _isConnected, value);
                RaisePropertyChanged(() => IsNotReachableOrAlreadyConnected);
            }
        }

        /// <summary>
        /// True when the device is out of reach or is already connected. For example, IsReachable
        /// true and IsConnected false gives false, and IsReachable false gives true whatever
        /// IsConnected is.
        /// </summary>
        [JsonIgnore]
        public bool IsNotReachableOrAlreadyConnected {
            get
            {
                return !IsReachable || IsConnected;
            }
        }

        private bool _hasError;
        [JsonIgnore]
        public bool HasError
        {
            get
            {
                return _hasError;
            }
            set
            {
                SetProperty(ref _hasError, value);
            }
        }

        private bool _hasWarning;
        [JsonIgnore]
        public bool HasWarning
        {
            get
            {
                return _hasWarning;
            }
            set
            {
                SetProperty(ref _hasWarning, value);
            }
        }

        private bool _hasInfo;
        [JsonIgnore]
        public bool HasInfo
        {
            get
            {
                return _hasInfo;
            }
            set
            {
                SetProperty(ref _hasInfo, value);
            }
        }

        /// <summary>
        /// These three fixed colours are read from IColorService on every get, so they follow
        /// whatever that service returns at the time.
        /// </summary>
        [JsonIgnore]
        public MvxColor RedColor
        {
            get
            {
                return Colors.Red;
            }
        }

        [JsonIgnore]
        public MvxColor OrangeColor
        {
            get
            {
                return Colors.Orange1;
            }
        }

        [JsonIgnore]
        public MvxColor BlueColor
        {
            get
            {
                return Colors.Blue1;
            }
        }

        #region Services
        /// <summary>
        /// Resolved from the Mvx container on every access rather than stored in a field, so the
        /// object needs no services at construction.
        /// </summary>
        [JsonIgnore]
        public ILocaStringCache Loca
        {
            get
            {
                return Mvx.Resolve<ILocaStringCache>();
            }
        }

        [JsonIgnore]
        public AppState AppState
        {
            get
            {
                return Mvx.Resolve<IAppStateCoreService>().AppState;
            }
        }

        [JsonIgnore]
        IColorService Colors
        {
            get
            {
                return Mvx.Resolve<IColorService>();
            }
        }
        #endregion
    }
}
