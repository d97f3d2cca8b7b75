using System;
using System.Collections.Generic;

namespace Talralor.Bluetooth.Core
{
    // https://www.bluetooth.com/specifications/assigned-numbers/company-identifiers
    public static partial class AssignedNumbers
    {
        /// <summary>
        /// Builds the company-identifier table. The repository holds no copy of the assigned
        /// company list; the one identifier it names (001 BeaconDecoder, for iBeacon data) is the
        /// only entry, so every other identifier reads as not found.
        /// </summary>
        static void InitializeCompanyIdentifiers()
        {
            CompanyIdentifiers = new Dictionary<UInt16, String>();
            CompanyIdentifiers.Add(0x004C, "Apple");
        }
    }
}
