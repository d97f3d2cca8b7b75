using System;

namespace ComLib.Configuration
{
    /// <summary>
    /// Number of data points an import wrote.
    /// </summary>
    public class ConfigurationImportSuccessEventArgs : EventArgs
    {
        public int Count { get; }

        public ConfigurationImportSuccessEventArgs(int count)
        {
            Count = count;
        }
    }

    /// <summary>
    /// Number of data points an export wrote into the document.
    /// </summary>
    public class ConfigurationExportSuccessEventArgs : EventArgs
    {
        public int Count { get; }

        public ConfigurationExportSuccessEventArgs(int count)
        {
            Count = count;
        }
    }
}
