/*
 * Keeps one settings object per interface, keyed by interface identifier, plus the identifier of
 * the selected interface, and round-trips as JSON. Lookups never return null: an unknown
 * identifier gets a new default entry stored in the table.
 */
using System.Collections.Generic;

using Applications.Shared.Model.DirectTestMode;

using Newtonsoft.Json;

namespace DirectTestMode.Model
{
    public class Configuration
    {
        public string InterfaceIdentifier { get; set; }

        /// <summary>
        /// Derived from InterfaceIdentifier on every read and left out of JSON, so the settings are
        /// serialized only once, inside InterfaceSettingsTable.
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

        public InterfaceSettings GetInterfaceSettings(Talralor.DotNETLibrary.Communication.Serial.Driver.IInterface  @interface)
        {
            return GetInterfaceSettings(@interface.Identifier);
        }

        public InterfaceSettings GetInterfaceSettings(string interfaceIdentifier)
        {            
            // On a miss the new default entry is added, so later changes to it persist in the
            // table. A null identifier makes the dictionary throw.
            if (!InterfaceSettingsTable.TryGetValue(interfaceIdentifier, out InterfaceSettings interfaceSettings))
            {
                interfaceSettings = new InterfaceSettings();

                InterfaceSettingsTable.Add(interfaceIdentifier, interfaceSettings);
            }

            return interfaceSettings;
        }
    }
}
