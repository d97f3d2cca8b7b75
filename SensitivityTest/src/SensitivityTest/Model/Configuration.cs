/*
 * Persisted settings: the chosen tester and DUT interface identifiers plus a table of per-DUT
 * settings keyed by identifier. GetDutInterfaceSettings returns the stored entry or creates,
 * stores and returns a default one, so the table grows as new DUTs are looked up and callers edit
 * the returned object in place.
 */
using Talralor.Bluetooth.DirectTestMode;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Newtonsoft.Json;
using System.Collections.Generic;
using System.IO.Ports;

namespace SensitivityTest.Model
{
    public class Configuration
    {
        public string TesterInterfaceIdentifier { get; set; }

        public string DutInterfaceIdentifier { get; set; }

        /// <summary>
        /// Excluded from JSON because it is derived from DutInterfaceIdentifier; even reading it
        /// can add a default entry to the table.
        /// </summary>
        [JsonIgnore]
        public InterfaceSettings DutInterfaceSettings => GetDutInterfaceSettings(DutInterfaceIdentifier);

        public Dictionary<string, InterfaceSettings> DutInterfaceSettingsTable { get; set; }

        public Configuration()
        {
            // initialize dictionary for all DUT interfaces and their settings
            DutInterfaceSettingsTable = new Dictionary<string, InterfaceSettings>();
        }

        public InterfaceSettings GetDutInterfaceSettings(IInterface dutIinterface)
        {
            return GetDutInterfaceSettings(dutIinterface.Identifier);
        }

        /// <summary>
        /// A null identifier makes TryGetValue throw ArgumentNullException; entries added here are
        /// written out by the next SaveConfiguration.
        /// </summary>
        public InterfaceSettings GetDutInterfaceSettings(string dutInterfaceIdentifier)
        {
            InterfaceSettings dutSettings;

            // get settings for this DUT from configuration
            var success = DutInterfaceSettingsTable.TryGetValue(dutInterfaceIdentifier, out dutSettings);

            if (!success)
            {
                // add new entry for DUT interface settings with default values
                dutSettings = new InterfaceSettings();
                DutInterfaceSettingsTable.Add(dutInterfaceIdentifier, dutSettings);
            }

            return dutSettings;
        }
    }
}
