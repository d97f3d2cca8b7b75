using System.Collections.Generic;

namespace Talralor.BleLibrary.Utility
{
    /// <summary>
    /// The tables and lookups over the entries of AssignedNumbers.ServiceNames.cs and
    /// AssignedNumbers.CharacteristicNames.cs, in the structure of
    /// Talralor.Bluetooth.Core.AssignedNumbers; the company identifiers are that class's table.
    /// </summary>
    public static partial class AssignedNumbers
    {
        public static Dictionary<ushort, string> CompanyIdentifiers
        {
            get { return Talralor.Bluetooth.Core.AssignedNumbers.CompanyIdentifiers; }
        }

        public static Dictionary<Uuid, string> ServiceNames
        {
            get;
            private set;
        }

        public static Dictionary<Uuid, string> CharacteristicNames
        {
            get;
            private set;
        }

        /// <summary>
        /// Returns null for an id with no entry.
        /// </summary>
        public static string GetCompanyIdentifier(ushort id)
        {
            return Talralor.Bluetooth.Core.AssignedNumbers.GetCompanyIdentifier(id);
        }

        public static bool TryGetCompanyIdentifier(ushort id, out string identifier)
        {
            identifier = GetCompanyIdentifier(id);
            return identifier != null;
        }

        /// <summary>
        /// An unknown uuid gives null rather than an exception.
        /// </summary>
        public static string GetServiceName(Uuid uuid)
        {
            string name;
            return ServiceNames.TryGetValue(uuid, out name) ? name : null;
        }

        public static bool TryGetServiceName(Uuid uuid, out string name)
        {
            name = GetServiceName(uuid);
            return name != null;
        }

        public static string GetCharacteristicName(Uuid uuid)
        {
            string name;
            return CharacteristicNames.TryGetValue(uuid, out name) ? name : null;
        }

        public static bool TryGetCharacteristicName(Uuid uuid, out string name)
        {
            name = GetCharacteristicName(uuid);
            return name != null;
        }

        /// <summary>
        /// Fills both tables once, before the first use of any member.
        /// </summary>
        static AssignedNumbers()
        {
            InitializeServiceNames();
            InitializeCharacteristicNames();
        }
    }
}
