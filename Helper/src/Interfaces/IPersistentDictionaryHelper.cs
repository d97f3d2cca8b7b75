/*
 * Contract for a keyed value store with typed reads that fall back to a supplied default.
 */
using MvvmCross.Plugins.File;
using Newtonsoft.Json;

namespace Helper.Interfaces
{
	public interface IPersistentDictionaryHelper
	{
        void AddOrReplace(string key, object value, bool autosave = false);

        T Get<T>(string key, T fallbackValue = default(T));

        void WriteToDisk();
	}
}
