/*
 * Gives all view models lazily resolved access to shared services, plus cancel, paging and
 * platform helpers. Each service property resolves from the Mvx container on first read and caches
 * the instance in its field. Resolution therefore waits until a subclass needs the service, and
 * later reads return the same object. ViewAppearing makes sure translations are loaded before a
 * view shows, which Loca lookups rely on.
 */
using System;
using Helper.Extensions;
using Helper.Models.Localisation;
using Home.Core.Interfaces;
using Home.Core.Models;
using Home.Core.Services.Interfaces;
using MvvmCross.Core.Navigation;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform;
using MvvmCross.Platform.Logging;
using MvvmCross.Plugins.Messenger;
using NativeServices.Abstractions.Services;

namespace Home.Core.ViewModels
{
    /// <summary>
    /// Define a Base ViewModel for all app specific viewmodels
    /// </summary>
    public class BaseViewModel: MvxViewModel, IMvxPagedViewModel, ICancelable
    {
        private IMvxNavigationService navigationService;
        private IMvxMessenger messenger;
        private ILocaStringCache stringCache;
        private IMvxLog log;
        private IAppStateCoreService appStateCoreService;
        private IAppDataCoreService appDataCoreService;
        private IDialogService dialogService;
        private IAnalyticsService analyticsService;
        private IColorService colorService;
        private IDeviceService deviceService;

        /// <summary>
        /// Set only by Cancel and never cleared here. Subclasses read it to stop work after a
        /// cancel.
        /// </summary>
        protected bool _wasCanceled;

        public BaseViewModel()
        {
            _wasCanceled = false;
        }

        protected IMvxNavigationService NavigationService
        {
            get
            {
                // The ?? assignment resolves once and stores the result, so later reads skip the
                // container. Every service property below follows this pattern.
                return navigationService ?? (navigationService = Mvx.Resolve<IMvxNavigationService>());
            }
        }

        protected IMvxMessenger Messenger
        {
            get
            {
                return messenger ?? (messenger = Mvx.Resolve<IMvxMessenger>());
            }
        }

        public ILocaStringCache Loca
        {
            get
            {
                return stringCache ?? (stringCache = Mvx.Resolve<ILocaStringCache>());
            }
        }

        protected IMvxLog Log
        {
            get
            {
                return log ?? (log = Mvx.Resolve<IMvxLog>());
            }
        }

        protected IAppStateCoreService AppStateCoreService
        {
            get
            {
                return appStateCoreService ?? (appStateCoreService = Mvx.Resolve<IAppStateCoreService>());
            }
        }

        protected IAppDataCoreService AppDataCoreService
        {
            get
            {
                return appDataCoreService ?? (appDataCoreService = Mvx.Resolve<IAppDataCoreService>());
            }
        }

        public IColorService Colors
        {
            get
            {
                return colorService ?? (colorService = Mvx.Resolve<IColorService>());
            }
        }

        protected IDialogService DialogService
        {
            get
            {
                return dialogService ?? (dialogService = Mvx.Resolve<IDialogService>());
            }
        }

        IDeviceInfoCoreService _deviceInfoCoreService;
        protected IDeviceInfoCoreService DeviceInfoCoreService
        {
            get
            {
                return _deviceInfoCoreService ?? (_deviceInfoCoreService = Mvx.Resolve<IDeviceInfoCoreService>());
            }
        }

        protected IAnalyticsService AnalyticsService {
            get {
                return analyticsService ?? (analyticsService = Mvx.Resolve<IAnalyticsService>());
            }
        }

        protected IDeviceService DeviceService {
            get {
                return deviceService ?? (deviceService = Mvx.Resolve<IDeviceService>());
            }
        }

		/// <summary>
		/// Identifies this view model in paged views by its hash code. Repeated reads on the same
		/// instance give the same text as long as GetHashCode does.
		/// </summary>
		public string PagedViewId {
			get {
                return this.GetHashCode().ToString();
			}
		}

        /// <summary>
        /// Virtual so subclasses can stop their own work. Overrides that skip the base call leave
        /// _wasCanceled false.
        /// </summary>
        public virtual void Cancel()
        {
            _wasCanceled = true;
        }

        /// <summary>
        /// Loads the app translations on the first appearing view that finds them missing, so Loca
        /// lookups in this and later views return text. The base ViewAppearing is not called here.
        /// </summary>
        public override void ViewAppearing()
        {
            var langService = Mvx.Resolve<IAppLanguageCoreService>();
            if (!langService.AreTranslationsLoaded)
            {
                langService.LoadAppTranslations();
            }
        }

        public AppState AppState => AppStateCoreService.AppState;

        /// <summary>
        /// Both properties compare the cached DeviceService OS, so at most one of them is true. On
        /// any other system both are false.
        /// </summary>
        protected bool isIOS => DeviceService.OS == NativeServices.Abstractions.Services.OperatingSystem.iOS;
        protected bool isAndroid => DeviceService.OS == NativeServices.Abstractions.Services.OperatingSystem.Android;


        /// <summary>
        /// Runs the action only on iOS. A null action or another OS makes this a no-op, and the
        /// next helper does the same for Android.
        /// </summary>
        protected void ExecuteOnIOS(Action action)
        {
            if (isIOS && action != null)
                action();
        }

        protected void ExecuteOnAndroid(Action action)
        {
            if (isAndroid && action != null)
                action();
        }
    }

    /// <summary>
    /// Define a Base ViewModel for all app specific viewmodels
    /// This version includes parameters
    /// </summary>
    public abstract class BaseViewModel<TParameter> : BaseViewModel, IMvxViewModel<TParameter>
    {
        /// <summary>
        /// MvvmCross navigation passes the navigation parameter here before Initialize runs.
        /// </summary>
        public abstract void Prepare(TParameter parameter);
    }
}
