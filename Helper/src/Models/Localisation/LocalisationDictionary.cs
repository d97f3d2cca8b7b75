using System.Collections.Generic;

namespace Helper.Models.Localisation
{
    /// <summary>
    /// Translations of one language: key to text, as read from a JSON translation file.
    /// </summary>
    public class LocalisationDictionary : Dictionary<string, string>
    {
        /// <summary>
        /// Adds the other dictionary's entries; its texts replace those of the same key.
        /// </summary>
        public void merge(LocalisationDictionary other)
        {
            foreach (var entry in other)
            {
                this[entry.Key] = entry.Value;
            }
        }
    }
}
