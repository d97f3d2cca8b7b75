/*
 * Builds the table that maps Bluetooth service UUIDs to readable service names. GetServiceName and
 * TryGetServiceName in AssignedNumbers.cs search this table. The static constructor there calls
 * InitializeServiceNames once, before InitializeCharacteristicNames, so the table is filled before
 * any member of the class is first used. Entries are keyed by Uuid, so lookups rely on Uuid's own
 * equality and hash code. A UUID that is absent here yields null from GetServiceName and false
 * from TryGetServiceName.
 */
using System.Collections.Generic;

namespace Talralor.BleLibrary.Utility
{
    /// <summary>
    /// Selected list of assigned numbers for the Bluetooth standard.
    /// Can be updated from https://www.bluetooth.com/specifications/assigned-numbers/service-discovery/
    /// </summary>
    public static partial class AssignedNumbers
    {
        /// <summary>
        /// Runs inside the static constructor, so an exception from any Add below would surface as
        /// a TypeInitializationException on the first use of AssignedNumbers and leave the class
        /// unusable.
        /// </summary>
        private static void InitializeServiceNames()
        {
            // A fresh dictionary is created here rather than added to, so calling this method
            // again would replace the table, not extend it.
            ServiceNames = new Dictionary<Uuid, string>();
            // Dictionary.Add throws on a key already present, so every Uuid in this method must be
            // distinct, though names may repeat; every name must also be non-null, because
            // GetServiceName treats a null result as no entry.
            ServiceNames.Add(new Uuid(0x1800), "Generic Access");
            ServiceNames.Add(new Uuid(0x1801), "Generic Attribute");
            ServiceNames.Add(new Uuid(0x1802), "Immediate Alert");
            ServiceNames.Add(new Uuid(0x1803), "Link Loss");
            ServiceNames.Add(new Uuid(0x1804), "Tx Power");
            ServiceNames.Add(new Uuid(0x1805), "Current Time");
            ServiceNames.Add(new Uuid(0x1806), "Reference Time Update");
            ServiceNames.Add(new Uuid(0x1807), "Next DST Change");
            ServiceNames.Add(new Uuid(0x1808), "Glucose");
            ServiceNames.Add(new Uuid(0x1809), "Health Thermometer");
            ServiceNames.Add(new Uuid(0x180A), "Device Information");
            // Keys need not be contiguous: 0x180B and 0x180C have no entry, so GetServiceName(new
            // Uuid(0x180B)) returns null while GetServiceName(new Uuid(0x180D)) returns "Heart
            // Rate".
            ServiceNames.Add(new Uuid(0x180D), "Heart Rate");
            ServiceNames.Add(new Uuid(0x180E), "Phone Alert Status");
            ServiceNames.Add(new Uuid(0x180F), "Battery");
            ServiceNames.Add(new Uuid(0x1810), "Blood Pressure");
            ServiceNames.Add(new Uuid(0x1811), "Alert Notification");
            ServiceNames.Add(new Uuid(0x1812), "Human Interface Device");
            ServiceNames.Add(new Uuid(0x1813), "Scan Parameters");
            ServiceNames.Add(new Uuid(0x1814), "Running Speed and Cadence");
            ServiceNames.Add(new Uuid(0x1815), "Automation IO");
            ServiceNames.Add(new Uuid(0x1816), "Cycling Speed and Cadence");
            ServiceNames.Add(new Uuid(0x1818), "Cycling Power");
            ServiceNames.Add(new Uuid(0x1819), "Location and Navigation");
            ServiceNames.Add(new Uuid(0x181A), "Environmental Sensing");
            ServiceNames.Add(new Uuid(0x181B), "Body Composition");
            ServiceNames.Add(new Uuid(0x181C), "User Data");
            ServiceNames.Add(new Uuid(0x181D), "Weight Scale");
            ServiceNames.Add(new Uuid(0x181E), "Bond Management");
            ServiceNames.Add(new Uuid(0x181F), "Continuous Glucose Monitoring");
            ServiceNames.Add(new Uuid(0x1820), "Internet Protocol Support");
            ServiceNames.Add(new Uuid(0x1821), "Indoor Positioning");
            ServiceNames.Add(new Uuid(0x1822), "Pulse Oximeter");
            ServiceNames.Add(new Uuid(0x1823), "HTTP Proxy");
            ServiceNames.Add(new Uuid(0x1824), "Transport Discovery");
            ServiceNames.Add(new Uuid(0x1825), "Object Transfer");
            ServiceNames.Add(new Uuid(0x1826), "Fitness Machine");
            ServiceNames.Add(new Uuid(0x1827), "Mesh Provisioning");
            ServiceNames.Add(new Uuid(0x1828), "Mesh Proxy");
            ServiceNames.Add(new Uuid(0x1829), "Reconnection Configuration");
            // Values 0x182A through 0x1839 are skipped, so those UUIDs look up as null.
            ServiceNames.Add(new Uuid(0x183A), "Insulin Delivery");
            ServiceNames.Add(new Uuid(0x183B), "Binary Sensor");
            ServiceNames.Add(new Uuid(0x183C), "Emergency Configuration");
            ServiceNames.Add(new Uuid(0x183E), "Physical Activity Monitor");
            ServiceNames.Add(new Uuid(0x1843), "Audio Input Control");
            ServiceNames.Add(new Uuid(0x1844), "Volume Control");
            ServiceNames.Add(new Uuid(0x1845), "Volume Offset Control");
            ServiceNames.Add(new Uuid(0x1846), "Coordinated Set Identification");
            ServiceNames.Add(new Uuid(0x1847), "Device Time");
            ServiceNames.Add(new Uuid(0x1848), "Media Control");
            ServiceNames.Add(new Uuid(0x1849), "Generic Media Control");
            ServiceNames.Add(new Uuid(0x184A), "Constant Tone Extension");
            ServiceNames.Add(new Uuid(0x184B), "Telephone Bearer");
            ServiceNames.Add(new Uuid(0x184C), "Generic Telephone Bearer");
            ServiceNames.Add(new Uuid(0x184D), "Microphone Control");
            ServiceNames.Add(new Uuid(0x184E), "Audio Stream Control");
            ServiceNames.Add(new Uuid(0x184F), "Broadcast Audio Scan");
            ServiceNames.Add(new Uuid(0x1850), "Published Audio Capabilities");
            ServiceNames.Add(new Uuid(0x1851), "Basic Audio Announcement");
            ServiceNames.Add(new Uuid(0x1852), "Broadcast Audio Announcement");
            ServiceNames.Add(new Uuid(0x1853), "Common Audio");
            ServiceNames.Add(new Uuid(0x1854), "Hearing Access");
            ServiceNames.Add(new Uuid(0x1855), "TMAS");
            // 0xFFF3 and 0xFFF4 map to the same name; duplicate values are allowed because only
            // keys must be unique.
            ServiceNames.Add(new Uuid(0xFFF3), "FiRa Consortium Service");
            ServiceNames.Add(new Uuid(0xFFF4), "FiRa Consortium Service");
            ServiceNames.Add(new Uuid(0xFFF5), "Car Connectivity Consortium, LLC Service");
            ServiceNames.Add(new Uuid(0xFFF6), "ZigBee Alliance Service");
            ServiceNames.Add(new Uuid(0xFFF7), "ZigBee Alliance Service");
            ServiceNames.Add(new Uuid(0xFFF8), "Mopria Alliance BLE Service");
            ServiceNames.Add(new Uuid(0xFFF9), "FIDO2 Secure Client-to-Authenticator Transport Service");
            ServiceNames.Add(new Uuid(0xFFFA), "ASTM Remote ID Service");
            ServiceNames.Add(new Uuid(0xFFFB), "Direct Thread Commissioning Service");
            ServiceNames.Add(new Uuid(0xFFFC), "Wireless Power Transfer (WPT) Service");
            ServiceNames.Add(new Uuid(0xFFFD), "Universal Second Factor Authenticator Service");
            ServiceNames.Add(new Uuid(0xFFFE), "Wireless Power Transfer Service");
            // This key is given as a full 128-bit UUID string rather than a 16-bit number, using a
            // different Uuid constructor.
            ServiceNames.Add(new Uuid("00001530-1212-EFDE-1523-785FEABCD123"), "Nordic Basic DFU Service");
            // Here a four-digit hex string is used instead of a ushort. Uuid decides whether this
            // key equals new Uuid(0xFE58), so adding both forms could throw a duplicate-key
            // exception.
            ServiceNames.Add(new Uuid("FE58"), "Nordic Unsigned DFU Service");
            ServiceNames.Add(new Uuid("FE59"), "Nordic Signed DFU Service");

            // Talralor Services
            ServiceNames.Add(new Uuid("0000AD00-0200-8F90-E411-7E83E0DE6066"), "Talralor Template Control Service");
            // Differs from the key above only in its first group, 0000AD80 against 0000AD00, so
            // the two entries stay distinct.
            ServiceNames.Add(new Uuid("0000AD80-0200-8F90-E411-7E83E0DE6066"), "Talralor Template Data Service");
            ServiceNames.Add(new Uuid("0000AD00-7EAF-11E4-9725-0002A5D5C51B"), "Talralor Air Test Service");
        }
    }
}
