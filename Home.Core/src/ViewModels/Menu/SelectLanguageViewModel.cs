/*
 * Presents the supported languages as a selectable list and applies the user's choice. The
 * AllLanguages getter lazily builds the list once, marking the language service's current
 * language, or the first entry after sorting by name if none matches. Choosing an entry clears
 * every other selection, marks it, and asks the language service to load that language's
 * translations. The first-start command records that a language was chosen, closes this screen and
 * then opens the first-start screen.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using Home.Core.Models;
using Home.Core.Services.Interfaces;
using MvvmCross.Core.ViewModels;


namespace Home.Core.ViewModels.Menu
{
    public class SelectLanguageViewModel : BaseViewModel
    {
        private IAppLanguageCoreService _languageService;
        private IAppDataCoreService _dataCoreService;
        /// <summary>
        /// Built once by fillSelectableLanguages on the first read of AllLanguages; selectLanguage
        /// and deselectAllLangauges work on this same list.
        /// </summary>
        private List<SelectableLanguage> _allLanguages;



        public SelectLanguageViewModel(IAppLanguageCoreService languageService, IAppDataCoreService dataCoreService)
        {
            _languageService = languageService;
            _dataCoreService = dataCoreService;

            LanguageSelectedCommand = new MvxCommand<SelectableLanguage>(selectLanguage);
            CloseCommand = new MvxAsyncCommand(close);

            ShowFirstStartScreen = new MvxAsyncCommand(showFirstStartScreen);
        }


        #region Commands


        public IMvxAsyncCommand CloseCommand { get; private set; }

        private async Task close()
        {
            await NavigationService.Close(this);
        }



        public IMvxAsyncCommand ShowFirstStartScreen { get; private set; }

        private async Task showFirstStartScreen()
        {
            // The flag lives on the data service, and IsLanguageSelectedAtFirstStart reads it back
            // from there.
            _dataCoreService.IsLanguageSelectedOnFirstStart = true;

            await NavigationService.Close(this);

            await NavigationService.Navigate<FirstStartViewModel>();
        }



        #endregion




        #region Properties


        public bool IsLanguageSelectedAtFirstStart => _dataCoreService.IsLanguageSelectedOnFirstStart;

        public IMvxCommand<SelectableLanguage> LanguageSelectedCommand { get; private set; }

        

        private void selectLanguage(SelectableLanguage language)
        {
            // Clearing every entry first keeps at most one language selected; this walks the list
            // filled by the AllLanguages getter.
            deselectAllLangauges();
            
            language.IsSelected = true;

            _languageService.LoadTranslationsForLanguage(language.Value);
        }

        private void deselectAllLangauges()
        {
            foreach (var language in _allLanguages)
            {
                language.IsSelected = false;
            }
        }


        


        public List<SelectableLanguage> AllLanguages
        {
            get
            {
                if (_allLanguages == null)
                    fillSelectableLanguages();

                return _allLanguages;
            }
        }

      

        private void fillSelectableLanguages()
        {
            var usedLanguage = _languageService.SelectedLanguage;

            _allLanguages = new List<SelectableLanguage>();
            var isAlreadySelected = false;

            foreach (var language in _languageService.SupportedLanguages)
            {
                if (usedLanguage != null && language.Equals(usedLanguage))
                {
                    _allLanguages.Add(new SelectableLanguage(Loca, language, true));

                    isAlreadySelected = true;
                }
                else
                {
                    _allLanguages.Add(new SelectableLanguage(Loca, language, false));
                }
            }

            // Sorting happens after the selected flags are set, so the fallback below picks the
            // alphabetically first name; for example, names "German" and "English" with no match
            // leave "English" selected.
            _allLanguages = _allLanguages
                .OrderBy(o => o.Name.Value)
                .ToList();

            if (isAlreadySelected == false)
            {
                _allLanguages[0].IsSelected = true;
            }
        }


        #endregion
    }
}
