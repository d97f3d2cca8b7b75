using Newtonsoft.Json;
using MvvmCross.Plugins.File;

namespace Helper.Interfaces
{
	/// <summary>
	/// LoadTranslationsFromJsonFile replaces the loaded set, while MergeTranslationsFromJsonFile
	/// adds into it.
	/// </summary>
	public interface ITranslateHelper
	{
		bool LoadTranslationsFromJsonFile(string translationFilePath);

		/// <summary>
		/// Merge the specified translationFilePath into loaded Translations. 
		/// </summary>
		/// <returns>The merge.</returns>
		/// <param name="translationFilePath">Translation file path.</param>
		void MergeTranslationsFromJsonFile(string translationFilePath);

		bool AreTranslationLoaded { get; }

		/// <summary>
		/// Only meaningful once AreTranslationLoaded is true.
		/// </summary>
		string GetTranslationForKey(string translationKey);
	}
}
