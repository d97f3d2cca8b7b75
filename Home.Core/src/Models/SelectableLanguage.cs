/*
 * Bindable language option for a picker. It wraps a Language in a selection flag that raises
 * change notifications, and it looks up its display name in the supplied string cache.
 */
using Helper.Models.Localisation;
using MvvmCross.Core.ViewModels;

namespace Home.Core.Models
{
    public class SelectableLanguage : MvxViewModel
    {
        private bool _isSelected;
        private ILocaStringCache _stringCache;

        public Language Value { get; private set; }

        public SelectableLanguage(ILocaStringCache stringCache, Language language, bool isSelected = false)
        {
            _stringCache = stringCache;
            Value = language;
            IsSelected = isSelected;
        }

        public bool IsSelected
        {
            get { return _isSelected; }
            set { SetProperty(ref _isSelected, value); }
        }

        public LocalizableString Name
        {
            get
            {
                // The key is built from the language and country codes, so "en" and "GB" give
                // "_key_en_GB". It is looked up again on every read.
                string key = "_key_" + Value.LanguageCode + "_" + Value.CountryCode;
                return _stringCache[key];
            }
        }
    }
}
