/*
 * Chooses the app language, persists it through IAppDataCoreService and loads its JSON translation
 * file into ITranslateHelper. The language comes from the stored choice first, then from a device
 * match against the fixed supported list, and finally falls back to English. The file is read from
 * a fixed folder in the file store, and a file that fails to parse leads to a single retry with
 * English. LoadAppTranslations runs the automatic choice, while LoadTranslationsForLanguage
 * applies an explicit choice.
 */
using System;
using System.Collections.Generic;
using Helper.Interfaces;
using Helper.Models.Localisation;
using Home.Core.Services.Interfaces;
using MvvmCross.Plugins.File;
using IO = System.IO;
using NativeServices.Abstractions.Services;

namespace Home.Core.Services
{
    public class AppLanguageCoreService : IAppLanguageCoreService
    {
        /// <summary>
        /// This is an index into _supportedLanguages. Position 3 is the entry with id 4, en-GB, so
        /// inserting or reordering entries changes the fallback.
        /// </summary>
        private const int fallbackLanguageIndex = 3;

        // localization service via DI
        private ITranslateHelper _translateHelper;
        private IAppDataCoreService _dataCoreService;
        private IMvxFileStore _fileStore;
        private IDeviceService _deviceService;

        public AppLanguageCoreService(ITranslateHelper translateHelper, IAppDataCoreService dataCoreService, IMvxFileStore fileStore, IDeviceService deviceService)
        {
            _translateHelper = translateHelper;
            _dataCoreService = dataCoreService;
            _fileStore = fileStore;
            _deviceService = deviceService;
        }
        
        public void LoadTranslationsForLanguage(Helper.Models.Localisation.Language language)
        {
            // The setter persists the choice before loading, so it is kept across restarts even if
            // the translation file is missing.
            SelectedLanguage = language;
            loadTranslationForSelectedLanguage();
        }
        
        public void LoadAppTranslations()
        {
            // Choosing must come first, because loadTranslationForSelectedLanguage only logs when
            // no language is selected.
            setInitialAppLanguage();
            loadTranslationForSelectedLanguage();
        }
        
        public bool AreTranslationsLoaded
        {
            get
            {
                bool isLoaded = false;

                // Without a helper, this reports false rather than throwing.
                if (_translateHelper != null)
                {
                    isLoaded = _translateHelper.AreTranslationLoaded;
                }

                return isLoaded;
            }
        }

        private Language _selectedLanguage;
        public Language SelectedLanguage
        {
            get { return _selectedLanguage; }
            private set
            {
                _selectedLanguage = value;
                _dataCoreService.CurrentLanguage = _selectedLanguage;
            }
        }

        /// <summary>
        /// The device lookup walks this list in order, so when two entries share a language and
        /// country pair, the earlier one wins.
        /// </summary>
        private IList<Language> _supportedLanguages = new List<Language>()
        {
            //DACH
            new Language(1, "de", "DE", "de.json"),
            new Language(2, "de", "CH", "de_ch.json"),
            new Language(3, "de", "AT", "de_at.json"),
            new Language(4, "en", "GB", "en.json"),
            //other
            new Language(5, "fr", "FR", "fr.json"),
            new Language(6, "fr", "CH", "fr_ch.json"),
            new Language(7, "fr", "BE", "fr_be.json"),
            new Language(8, "nl", "NL", "nl.json"),
            new Language(9, "nl", "BE", "nl_be.json"),
            new Language(10, "it", "IT", "it.json"),
            new Language(11, "no", "NO", "no.json"),
            new Language(12, "da", "DK", "da.json"),
            new Language(13, "se", "SE", "se.json"),
            new Language(14, "fi", "FI", "fi.json"),
            new Language(15, "ru", "RU", "ru.json"),
            new Language(16, "pl", "PL", "pl.json"),
            new Language(17, "cs", "CZ", "cs.json"),
            new Language(18, "es", "ES", "es.json"),
            new Language(19, "sk", "SK", "sk.json"),
            new Language(20, "hr", "HR", "hr.json"),
            new Language(21, "tr", "TR", "tr.json"),
            new Language(22, "pt", "PT", "pt.json"),
            new Language(23, "hu", "HU", "hu.json"),
            new Language(24, "el", "EL", "el.json"),
            new Language(25, "uk", "UK", "uk.json"),
            new Language(26, "ro", "RO", "ro.json"),
            new Language(27, "sr", "SR", "sr.json"),
            new Language(28, "sl", "SL", "sl.json"),
            new Language(29, "cn", "CN", "cn.json"),
            new Language(30, "et", "EE", "et.json"),
            new Language(31, "lv", "LV", "lv.json"),
            new Language(32, "lt", "LT", "lt.json")
        };

        /// <summary>
        /// Returns the list itself, so callers see, and can change, the same instance the fallback
        /// index points into.
        /// </summary>
        public IList<Language> SupportedLanguages
        {
            get { return _supportedLanguages; }
        }

        private void setInitialAppLanguage()
        {
            // The order of precedence is: the stored choice, then a language already selected in
            // this instance, then a device match, then English.
            Language storedLanguage = _dataCoreService.CurrentLanguage;

            if(storedLanguage != null)
            {
                // These assignments bypass the SelectedLanguage setter, so a device-derived or
                // English default is not written to the store.
                _selectedLanguage = storedLanguage;
            }

            if(_selectedLanguage == null)
            {
                _selectedLanguage = getSupportedLanguageFromDevice();
            }

            if(_selectedLanguage == null)
            {
                _selectedLanguage = _supportedLanguages[fallbackLanguageIndex];
            }
        }

        private Language getSupportedLanguageFromDevice()
        {
            Language supportedDeviceLanguage = null;
            string deviceLanguageIdentifier = _deviceService.LanguageIdentifier;
            string deviceCountryIdentifier = _deviceService.CountryIdentifier;

            foreach(Language lang in _supportedLanguages)
            {
                // Both codes must match with case-sensitive string equality. Example: a device
                // reporting de/AT picks id 3, while de/LU matches nothing and leads to the English
                // fallback.
                if(lang.LanguageCode.Equals(deviceLanguageIdentifier) &&
                   lang.CountryCode.Equals(deviceCountryIdentifier))
                {
                    supportedDeviceLanguage = lang;
                    break;
                }
            }

            return supportedDeviceLanguage;
        }

        private void loadTranslationForSelectedLanguage()
        {
            if (_selectedLanguage != null)
            {
                string selectedTranslationFileName = _selectedLanguage.TranslationFileName;
                // NativePath turns the store-relative path under the loca folder into a platform
                // path, which is used for both the existence check and the loader.
                string path = _fileStore.NativePath(IO.Path.Combine("EndCustomer/DeviceApp/V1/DeviceData", "loca", selectedTranslationFileName));

                // A missing file is skipped silently: nothing is loaded and no English fallback is
                // tried.
                if(_fileStore.Exists(path))
                {
                    bool loadSuccess = _translateHelper.LoadTranslationsFromJsonFile(path);

                    if (!loadSuccess)
                    {
                        // failed to parese language file fallback to english
                        parseLanguageFailedFallbackToEnglish(selectedTranslationFileName);
                    }
                }
            }
            else
            {
                // not supposed to be, should be set in setInitialAppLanguage
                Helper.Extensions.LogExtension.Log(this, "Selected language should not be null at this point.");
            }
        }

        private void parseLanguageFailedFallbackToEnglish(string translationFileName)
        {
            Language englishLang = _supportedLanguages[fallbackLanguageIndex];

            //be save reload with fallback english
            if (!translationFileName.Equals(englishLang.TranslationFileName))
            {
                // The setter persists English, so the failing language is not chosen again on the
                // next start.
                SelectedLanguage = englishLang;
                loadTranslationForSelectedLanguage();
            }
        }
    }
}
