using System.Collections.Generic;

using Newtonsoft.Json;

namespace LinkTest.Model
{
    /// <summary>
    /// The chosen interface and the settings kept for each interface (settings.json).
    /// </summary>
    public class Configuration
    {
        public string InterfaceIdentifier { get; set; }

        /// <summary>
        /// The settings of the chosen interface. Reading this adds default settings for an unknown
        /// identifier to the table; JsonIgnore keeps it out of the saved file.
        /// </summary>
        [JsonIgnore]
        public InterfaceSettings InterfaceSettings
        {
            get { return GetInterfaceSettings(InterfaceIdentifier); }
        }

        public Dictionary<string, InterfaceSettings> InterfaceSettingsTable { get; set; }

        public Configuration()
        {
            InterfaceSettingsTable = new Dictionary<string, InterfaceSettings>();
        }

        public InterfaceSettings GetInterfaceSettings(string interfaceIdentifier)
        {
            if (!InterfaceSettingsTable.TryGetValue(interfaceIdentifier, out InterfaceSettings interfaceSettings))
            {
                interfaceSettings = new InterfaceSettings();
                InterfaceSettingsTable.Add(interfaceIdentifier, interfaceSettings);
            }

            return interfaceSettings;
        }
    }
}
