using System.Collections.Generic;
using Helper.Interfaces;
using MvvmCross.Plugins.Messenger;

namespace Helper.Models.Localisation
{
    public interface ILocaStringCache
    {
        LocalizableString this[string key] { get; }
    }

    /// <summary>
    /// One LocalizableString per key; all are refreshed when the language changes.
    /// </summary>
    public class LocaStringsCache : ILocaStringCache
    {
        private readonly ITranslateHelper _translateHelper;
        private readonly Dictionary<string, LocalizableString> _strings = new Dictionary<string, LocalizableString>();
        private readonly MvxSubscriptionToken _languageChangedToken;

        public LocaStringsCache(ITranslateHelper translateHelper, IMvxMessenger messenger)
        {
            _translateHelper = translateHelper;
            _languageChangedToken = messenger.Subscribe<LanguageChangedMessage>(languageChanged);
        }

        public LocalizableString this[string key]
        {
            get
            {
                lock (_strings)
                {
                    if (!_strings.TryGetValue(key, out var locaString))
                    {
                        _strings[key] = locaString = new LocalizableString(key, _translateHelper);
                    }
                    return locaString;
                }
            }
        }

        private void languageChanged(LanguageChangedMessage message)
        {
            List<LocalizableString> strings;
            lock (_strings)
            {
                strings = new List<LocalizableString>(_strings.Values);
            }
            foreach (var locaString in strings)
            {
                locaString.Refresh();
            }
        }
    }
}
