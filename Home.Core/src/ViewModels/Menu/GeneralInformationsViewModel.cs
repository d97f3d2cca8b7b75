/*
 * Backs the general-information menu screen with three localized HTML texts (imprint, legal,
 * privacy), an analytics on/off toggle and a close command. Each text property loads lazily on
 * first read through readHTMLContent, which tries the selected language's file and then en.html,
 * and caches the result in its backing field. Setting IsAnalyticsActive stores the value and then
 * runs the enable or disable tracking command, both of which call AnalyticsService.EnableTracking.
 * The toggle's starting value is read from AnalyticsService at construction.
 */
using System;
using System.IO;
using System.Threading.Tasks;
using Home.Core.Services.Interfaces;
using MvvmCross.Core.ViewModels;
using MvvmCross.Platform.Logging;
using MvvmCross.Plugins.File;

namespace Home.Core.ViewModels.Menu
{
    public class GeneralInformationsViewModel : BaseViewModel
    {
        private const string FALLBACK_HTML = "en.html";
        private IMvxFileStore _fileStore;
        private IAppLanguageCoreService _languageService;

        private string _imprintStringContent;
        private string _legalStringContent;
        private string _privacyStringContent;

        private bool mIsAnalyticsActive;
        private bool _analyticsOptionVisible;

        public GeneralInformationsViewModel(IMvxFileStore fileStore, IAppLanguageCoreService languageService)
        {
            _fileStore = fileStore;
            _languageService = languageService;

            CloseCommand = new MvxAsyncCommand(close);
            EnableTrackingCommand = new MvxAsyncCommand(enableTracking);
            DisableTrackingCommand = new MvxAsyncCommand(disableTracking);
            // This writes the field directly rather than the property, so the tracking commands
            // don't run during construction.
            mIsAnalyticsActive = AnalyticsService.IsAnalyticsEnabled;
        }

        public string ImprintStringContent
        {
            get
            {
                // A null field means not loaded yet or both reads failed. After a failure the
                // files are read again on the next access.
                if (_imprintStringContent == null)
                {
                    readHTMLContent("EndCustomer/DeviceApp/V1/DeviceData/infos/imprint", out _imprintStringContent);
                }

                return _imprintStringContent;
            }
        }

        public string LegalStringContent
        {
            get
            {
                if (_legalStringContent == null)
                {
                    readHTMLContent("EndCustomer/DeviceApp/V1/DeviceData/infos/legal", out _legalStringContent);
                }

                return _legalStringContent;
            }
        }

        public string PrivacyStringContent
        {
            get
            {
                if (_privacyStringContent == null)
                {
                    readHTMLContent("EndCustomer/DeviceApp/V1/DeviceData/infos/privacy", out _privacyStringContent);
                }

                return _privacyStringContent;
            }
        }

        public bool IsAnalyticsActive
        {
            get { return this.mIsAnalyticsActive; }
            set {
                this.SetProperty(ref this.mIsAnalyticsActive, value);

                // SetProperty's result is ignored, so setting the current value again still runs a
                // command. The command's task is not awaited because property setters can't be
                // async.
                if (value == true)
                {
                    EnableTrackingCommand.ExecuteAsync();
                }
                else
                {
                    DisableTrackingCommand.ExecuteAsync();
                }
            }
        }

        /// <summary>
        /// This is a bindable flag only: this class stores it and raises change notification but
        /// never sets it.
        /// </summary>
        public bool IsAnalyticsOptionVisible
        {
            get { return this._analyticsOptionVisible; }
            set { this.SetProperty(ref this._analyticsOptionVisible, value); }
        }

        /// <summary>
        /// The path is folder/languageCode.html, so code "de" gives ".../infos/legal/de.html",
        /// mapped to a native path. The out parameter writes straight into the caller's cache
        /// field.
        /// </summary>
        private void readHTMLContent(string folderContainingContent, out string content)
        {
            string languageCode = _languageService.SelectedLanguage.LanguageCode;
            string pathToHtml = _fileStore.NativePath(Path.Combine(folderContainingContent, languageCode + ".html"));
            _fileStore.TryReadTextFile(pathToHtml, out content);

            // Null content counts as a failed read and triggers the en.html fallback. If that also
            // fails, content stays null.
            if (content == null)
            {
                pathToHtml = _fileStore.NativePath(Path.Combine(folderContainingContent, FALLBACK_HTML));
                _fileStore.TryReadTextFile(pathToHtml, out content);
            }
        }

        public IMvxAsyncCommand CloseCommand { get; private set; }

        private async Task close()
        {
            await NavigationService.Close(this);
        }

        public IMvxAsyncCommand EnableTrackingCommand { get; private set; }

        /// <summary>
        /// The enable and disable methods differ only in the flag passed to AnalyticsService and in
        /// the debug log line.
        /// </summary>
        private async Task enableTracking()
        {
            Log.Debug("------> Enable Tracking");

            await AnalyticsService.EnableTracking(true);
        }

        public IMvxAsyncCommand DisableTrackingCommand { get; private set; }

        private async Task disableTracking()
        {
            Log.Debug("------> Disable Tracking");

            await AnalyticsService.EnableTracking(false);
        }

    }
}
