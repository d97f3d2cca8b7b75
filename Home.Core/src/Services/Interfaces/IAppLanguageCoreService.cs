using System.Collections.Generic;
using Helper.Models.Localisation;

namespace Home.Core.Services.Interfaces
{
    /// <summary>
    /// Translations must be loaded before text is shown; AreTranslationsLoaded reports whether that
    /// has happened.
    /// </summary>
    public interface IAppLanguageCoreService
    {
        /// <summary>
        /// Loads available translations for specific locale
        /// </summary>
        /// <param name="language">the language to be loaded</param>
        void LoadTranslationsForLanguage(Language language);

        /// <summary>
        /// Loads the app translations.
        /// </summary>
        void LoadAppTranslations();

        /// <summary>
        /// Gets a value indicating whether Translation are loaded.
        /// </summary>
        /// <value><c>true</c> if are translations loaded; otherwise, <c>false</c>.</value>
        bool AreTranslationsLoaded { get; }

        /// <summary>
        /// Gets the selected Language.
        /// </summary>
        /// <value>The selected language.</value>
        Language SelectedLanguage { get; }

        /// <summary>
        /// Gets the supported languages.
        /// </summary>
        /// <value>The supported languages.</value>
        IList<Language> SupportedLanguages { get; }
    }
}
