/*
 * Keeps a string-keyed dictionary of objects in memory and stores it as JSON text in one file of
 * an MvvmCross file store. The constructor loads the file once. AddOrReplace and Get then work
 * only on the in-memory copy, and nothing reaches disk until WriteToDisk runs or autosave is
 * passed. The text is written as raw two-byte chars by getBytes and read back by getString, so
 * these two must stay paired for a saved file to load again.
 */
using System;
using System.Collections.Generic;
using Helper.Interfaces;
using MvvmCross.Plugins.File;
using Newtonsoft.Json;
using System.IO;
using Helper.Extensions;

namespace Helper.Implementations
{
    public class PersistentDictionaryHelper : IPersistentDictionaryHelper
    {
        private IMvxFileStore _fileStore;
        private string _dictionaryFileName;

        private Dictionary<string, object> dict;

        public PersistentDictionaryHelper(IMvxFileStore fileStore, string dictionaryFileName)
        {
            _fileStore = fileStore;
            _dictionaryFileName = dictionaryFileName;

            // LoadFromFile returns null when the file is missing or its text is empty, which is
            // why the empty-dictionary fallback below is needed.
            dict = LoadFromFile();

            // can't be null
            if (dict == null)
            {
                dict = new Dictionary<string, object>();
            }
        }
        public void AddOrReplace(string key, object value, bool autosave = false)
        {

            // Removing an existing key first is what makes this a replace; Dictionary.Add alone
            // throws on a duplicate key.
            if (dict.ContainsKey(key))
            {
                dict.Remove(key);
            }
                
            dict.Add(key, value);
            if (autosave)
            {
                WriteToDisk();    
            }
        }
        /// <summary>
        /// Values read back from the file are Json.NET types, so they are converted to T; a missing
        /// key gives the fallback.
        /// </summary>
        public T Get<T>(string key, T fallbackValue = default(T))
        {
            object value;
            if (!dict.TryGetValue(key, out value) || value == null)
            {
                return fallbackValue;
            }
            if (value is T typed)
            {
                return typed;
            }
            // For example, an int that was saved and reloaded comes back from Json.NET as a long.
            // It fails the check above and is converted to T here through a JToken.
            return Newtonsoft.Json.Linq.JToken.FromObject(value).ToObject<T>();
        }

        public void WriteToDisk()
        {

            var fileContent = JsonConvert.SerializeObject(dict);

            // The old file is removed before OpenWrite, so the new JSON goes into a fresh file.
            if (_fileStore.Exists(_dictionaryFileName))
            {
                _fileStore.DeleteFile(_dictionaryFileName);
            }

            using (var fs = _fileStore.OpenWrite(_dictionaryFileName))
            {
                var b = getBytes(fileContent);
                fs.Write(b, 0, b.Length);
            }

        }

        private Dictionary<string, object> LoadFromFile()
        {

            Dictionary<string, object> ret = null;

            if (_fileStore.Exists(_dictionaryFileName))
            {
                using (var fs = _fileStore.OpenRead(_dictionaryFileName))
                {
                    //if you know the file size you can use it and avoid to allocate a big buffer
                    //otherwise you can do the following:

                    byte[] buffer = new byte[2048]; //use a buffer
                    int imp;

                    //cycle until you have something to read
                    using (var memoryStream = new MemoryStream())
                    {
                        // Read returns 0 at the end of the stream. Up to 2048 bytes are copied per
                        // pass, so the file size is never needed.
                        while ((imp = fs.Read(buffer, 0, buffer.Length)) > 0)
                        {
                            //write from your buffer to a memory stream
                            memoryStream.Write(buffer, 0, imp);
                        }

                        string fileAsString = getString(memoryStream.ToArray());

                        this.Log("JSON string was: \n" + fileAsString, "LoadFromFile");

                        if (!string.IsNullOrEmpty(fileAsString))
                        {
                            ret = JsonConvert.DeserializeObject<Dictionary<string, object>>(fileAsString);
                        }
                        return ret;
                    }
                }
            }
            return ret;

        }
        private byte[] getBytes(string str)
        {
            // Each char takes sizeof(char) = 2 bytes in platform byte order, so "ab" gives 4
            // bytes. This is not UTF-8.
            var bytes = new byte[str.Length * sizeof(char)];
            System.Buffer.BlockCopy(str.ToCharArray(), 0, bytes, 0, bytes.Length);
            return bytes;
        }

        private string getString(byte[] bytes)
        {
            // Reverses getBytes by halving the byte count into chars, so 4 bytes give 2 chars.
            var chars = new char[bytes.Length / sizeof(char)];
            System.Buffer.BlockCopy(bytes, 0, chars, 0, bytes.Length);
            return new string(chars);
        }
    }
}
