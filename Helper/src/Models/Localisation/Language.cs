namespace Helper.Models.Localisation
{
    /// <summary>
    /// A supported language: id, language and country codes and its translation file.
    /// </summary>
    public class Language
    {
        public Language(int id, string languageCode, string countryCode, string translationFileName)
        {
            Id = id;
            LanguageCode = languageCode;
            CountryCode = countryCode;
            TranslationFileName = translationFileName;
        }

        public int Id { get; private set; }

        public string LanguageCode { get; private set; }

        public string CountryCode { get; private set; }

        public string TranslationFileName { get; private set; }

        public override bool Equals(object obj)
        {
            return obj is Language other && other.Id == Id;
        }

        public override int GetHashCode()
        {
            return Id;
        }
    }
}
