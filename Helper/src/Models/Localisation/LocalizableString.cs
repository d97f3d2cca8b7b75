using System.Collections.Generic;
using System.Linq;
using Helper.Interfaces;
using MvvmCross.Core.ViewModels;

namespace Helper.Models.Localisation
{
    /// <summary>
    /// The text of one translation key in the loaded language; the key itself while no translation
    /// for it is loaded.
    /// </summary>
    public class LocalizableString : MvxNotifyPropertyChanged
    {
        private readonly ITranslateHelper _translateHelper;

        public LocalizableString(string key, ITranslateHelper translateHelper)
        {
            Key = key;
            _translateHelper = translateHelper;
        }

        /// <summary>
        /// A string with no text.
        /// </summary>
        public static LocalizableString Empty => new LocalizableString(string.Empty, null);

        public string Key { get; private set; }

        public string Value
        {
            get
            {
                if (_translateHelper == null || !_translateHelper.AreTranslationLoaded)
                {
                    return Key;
                }
                try
                {
                    return _translateHelper.GetTranslationForKey(Key) ?? Key;
                }
                catch (KeyNotFoundException)
                {
                    return Key;
                }
            }
        }

        /// <summary>
        /// Tells bindings that the language changed.
        /// </summary>
        public void Refresh()
        {
            RaisePropertyChanged(nameof(Value));
        }

        public override string ToString()
        {
            return Value;
        }
    }

    /// <summary>
    /// A format whose arguments may be localizable strings, e.g. ("{0} {1}", 5, loca["_key_minutes"]).
    /// </summary>
    public class MultiLocaString
    {
        private readonly string _format;
        private readonly object[] _args;

        public MultiLocaString(string format, params object[] args)
        {
            _format = format;
            _args = args;
        }

        public string Value
        {
            get
            {
                return string.Format(_format, _args.Select(a => a is LocalizableString l ? l.Value : a).ToArray());
            }
        }

        public override string ToString()
        {
            return Value;
        }
    }
}
