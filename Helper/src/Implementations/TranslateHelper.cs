/*
 * Keeps one in-memory translation dictionary and fills it from JSON files read through the
 * injected file store. Loading a file replaces the whole dictionary, while merging folds a file's
 * entries into the current one. Both publish a LanguageChangedMessage on the messenger after a
 * successful change so listeners can refresh. Lookups read straight from that dictionary. Missing
 * files are logged rather than thrown, and the dictionary starts empty, so lookups can run before
 * any file has been loaded.
 */
namespace Helper.Implementations
{
    using Extensions;
    using Interfaces;
    using Models.Localisation;
    using MvvmCross.Plugins.File;
    using MvvmCross.Plugins.Messenger;
    using Newtonsoft.Json;
    using System;
    using System.IO;


    public class TranslateHelper : ITranslateHelper
    {

        #region fields

        private readonly IMvxFileStore _fileStore = null;
        private readonly IMvxMessenger _messenger = null;
        /// <summary>
        /// Starts as an empty dictionary in the constructor and is only reassigned with a non-null
        /// deserialized result.
        /// </summary>
        private LocalisationDictionary translations = null;


        #endregion

        #region constructors

        public TranslateHelper(IMvxFileStore fileStore, IMvxMessenger messenger)
        {
            this._fileStore = fileStore;
            this._messenger = messenger;
            this.translations = new LocalisationDictionary();


        }

        #endregion


        #region methods

        /// <summary>
        /// Loads the translations from file path.
        /// Returns true if successfull.
        /// </summary>
        public bool LoadTranslationsFromJsonFile(string translationFilePath)
        {

            bool result = false;

            if (_fileStore.Exists(translationFilePath))
            {

                // The reader is opened outside the try, so only failures while deserializing are
                // caught and logged below.
                using (JsonTextReader reader = GetJsonReaderForFile(translationFilePath))
                {
                    JsonSerializer serializer = new JsonSerializer();

                    try
                    {
                        // This replaces the whole set rather than merging. If deserializing yields
                        // null, the current translations are kept, false is returned and nothing
                        // is published.
                        LocalisationDictionary loaded = serializer.Deserialize<LocalisationDictionary>(reader);
                        if (loaded != null)
                        {
                            translations = loaded;
                            // An empty JSON object such as {} still replaces the translations and
                            // publishes the message, but its Count of 0 makes the method return
                            // false.
                            result = translations.Count > 0;
                            _messenger.Publish(new LanguageChangedMessage(this));
                        }

                    }
                    catch (Exception)
                    {
                        this.Log("Could not parse language! Error in json file!");

                    }

                }
            }
            else
            {
                this.Log("Fatal! Did not find " + translationFilePath);
            }

            return result;

        }

        /// <summary>
        /// Merges the translations from json file path.
        /// </summary>
        public void MergeTranslationsFromJsonFile(string translationFilePath)
        {
            if (_fileStore.Exists(translationFilePath))
            {
                using (JsonTextReader reader = GetJsonReaderForFile(translationFilePath))
                {

                    // Unlike loading, there is no try here, so the serializer's exception for a
                    // malformed file reaches the caller.
                    LocalisationDictionary tempTranslation = new JsonSerializer().Deserialize<LocalisationDictionary>(reader);

                    // A null or empty result leaves the current translations untouched and
                    // publishes nothing.
                    if (tempTranslation != null && tempTranslation.Count > 0)
                    {
                        translations.merge(tempTranslation);
                        _messenger.Publish(new LanguageChangedMessage(this));
                    }
                    else
                    {
                        this.Log("Something went wrong with deserializing translation file or file was empty.");
                    }

                }
            }
            else
            {
                this.Log("Fatal! Did not find " + translationFilePath);
            }
        }




        /// <summary>
        /// Gets a value indicating whether translations are loaded.
        /// </summary>
        /// <value><c>true</c> if are translation loaded; otherwise, <c>false</c>.</value>
        public bool AreTranslationLoaded
        {
            get
            {

                bool result = false;

                // Guards against translations being null.
                if (translations != null)
                {
                    // True as soon as any entry exists, whether it came from a load or a merge.
                    result = translations.Count > 0;
                }

                return result;
            }
        }


        /// <summary>
        /// Gets the translation for key.
        /// </summary>
        /// <returns>The translation for key.</returns>
        /// <param name="translationKey">Translation key.</param>
        public string GetTranslationForKey(string translationKey)
        {



            // What happens for an unknown key is decided by the LocalisationDictionary indexer.
            return translations[translationKey];
        }




        #endregion

        #region helpers

        private JsonTextReader GetJsonReaderForFile(string filePath)
        {
            // Disposing the returned JsonTextReader also closes the StreamReader and the opened
            // file stream, because Json.NET closes its input by default.
            return new JsonTextReader(new StreamReader(_fileStore.OpenRead(filePath)));
        }

        #endregion
    }

}
