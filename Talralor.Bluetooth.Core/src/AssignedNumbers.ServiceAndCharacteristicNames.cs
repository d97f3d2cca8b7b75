/*
 * Fills the two lookup tables of the static AssignedNumbers class. Each table maps a Bluetooth
 * identifier, held as a Uuid, to a readable name: one table for services and one for
 * characteristics. Each initializer first replaces its table with a new Dictionary and then adds
 * every entry with Add, so the table is complete only once the method has returned. A second call
 * starts again from empty. Most keys come from 16-bit assigned numbers through the integer Uuid
 * constructor, and a few are parsed from text. A lookup finds a name only if the caller's Uuid is
 * equal to a stored key under Uuid's Equals and GetHashCode.
 */
using System;
using System.Collections.Generic;

namespace Talralor.Bluetooth.Core
{
    // https://www.bluetooth.com/specifications/assigned-numbers/service-uuids
    // https://www.bluetooth.com/specifications/assigned-numbers/characteristic-uuids
    public static partial class AssignedNumbers
    {
        /// <summary>
        /// Has no access modifier, so C# makes it private, and only code inside AssignedNumbers can
        /// call it. It returns nothing. Its result is the dictionary left in ServiceNames. It does
        /// not read CharacteristicNames, so it can run before or after
        /// InitializeCharacteristicNames.
        /// </summary>
        static void InitializeServiceNames()
        {
            // The field is assigned before the first Add, so it points at the new table while that
            // table is being filled. If any Add throws, ServiceNames keeps only the entries added
            // before the failing one. Code that saved a reference to an earlier table still sees
            // the earlier table.
            ServiceNames = new Dictionary<Uuid, String>();
            // The integer constructor takes the 16-bit assigned number as it stands, and 0x1800 is
            // 6144 in decimal. Dictionary.Add throws ArgumentException when an equal key is
            // already present, so each number can appear only once in this table. The same number
            // could still appear in the characteristic table, because the two dictionaries are
            // separate.
            ServiceNames.Add(new Uuid(0x1800), "Generic Access");
            ServiceNames.Add(new Uuid(0x1811), "Alert Notification Service");
            ServiceNames.Add(new Uuid(0x1815), "Automation IO");
            // Entries are not in numeric order; 0x180F sits between 0x1815 and 0x1810, for
            // example. Lookups hash the key and do not depend on position, so a new entry can go
            // anywhere as long as its key is not already in the table.
            ServiceNames.Add(new Uuid(0x180F), "Battery Service");
            ServiceNames.Add(new Uuid(0x183B), "Binary Sensor");
            ServiceNames.Add(new Uuid(0x1810), "Blood Pressure");
            ServiceNames.Add(new Uuid(0x181B), "Body Composition");
            ServiceNames.Add(new Uuid(0x181E), "Bond Management Service");
            ServiceNames.Add(new Uuid(0x181F), "Continuous Glucose Monitoring");
            ServiceNames.Add(new Uuid(0x1805), "Current Time Service");
            ServiceNames.Add(new Uuid(0x1818), "Cycling Power");
            ServiceNames.Add(new Uuid(0x1816), "Cycling Speed and Cadence");
            ServiceNames.Add(new Uuid(0x180A), "Device Information");
            ServiceNames.Add(new Uuid(0x183C), "Emergency Configuration");
            ServiceNames.Add(new Uuid(0x181A), "Environmental Sensing");
            ServiceNames.Add(new Uuid(0x1826), "Fitness Machine");
            ServiceNames.Add(new Uuid(0x1801), "Generic Attribute");
            ServiceNames.Add(new Uuid(0x1808), "Glucose");
            ServiceNames.Add(new Uuid(0x1809), "Health Thermometer");
            ServiceNames.Add(new Uuid(0x180D), "Heart Rate");
            // Names are stored exactly as written. Some carry a trailing "Service" and others do
            // not, and acronyms such as HTTP stay upper case. Callers that compare against these
            // strings must match them character for character.
            ServiceNames.Add(new Uuid(0x1823), "HTTP Proxy");
            ServiceNames.Add(new Uuid(0x1812), "Human Interface Device");
            ServiceNames.Add(new Uuid(0x1802), "Immediate Alert");
            ServiceNames.Add(new Uuid(0x1821), "Indoor Positioning");
            ServiceNames.Add(new Uuid(0x183A), "Insulin Delivery");
            ServiceNames.Add(new Uuid(0x1820), "Internet Protocol Support Service");
            ServiceNames.Add(new Uuid(0x1803), "Link Loss");
            ServiceNames.Add(new Uuid(0x1819), "Location and Navigation");
            ServiceNames.Add(new Uuid(0x1827), "Mesh Provisioning Service");
            ServiceNames.Add(new Uuid(0x1828), "Mesh Proxy Service");
            ServiceNames.Add(new Uuid(0x1807), "Next DST Change Service");
            ServiceNames.Add(new Uuid(0x1825), "Object Transfer Service");
            ServiceNames.Add(new Uuid(0x180E), "Phone Alert Status Service");
            ServiceNames.Add(new Uuid(0x1822), "Pulse Oximeter Service");
            ServiceNames.Add(new Uuid(0x1829), "Reconnection Configuration");
            ServiceNames.Add(new Uuid(0x1806), "Reference Time Update Service");
            ServiceNames.Add(new Uuid(0x1814), "Running Speed and Cadence");
            ServiceNames.Add(new Uuid(0x1813), "Scan Parameters");
            ServiceNames.Add(new Uuid(0x1824), "Transport Discovery");
            ServiceNames.Add(new Uuid(0x1804), "Tx Power");
            ServiceNames.Add(new Uuid(0x181C), "User Data");
            // Closes the run of 16-bit services. Every number above lies between 0x1800 and
            // 0x183C, so a service key built from any number outside that range finds no name
            // here.
            ServiceNames.Add(new Uuid(0x181D), "Weight Scale");

            // Parsed from a full 128-bit string written with upper-case hex digits. It is not
            // built from a 16-bit number, so a lookup finds it only when the caller's Uuid
            // compares equal to this whole value.
            ServiceNames.Add(new Uuid("00001530-1212-EFDE-1523-785FEABCD123"), "Nordic Basic DFU Service");
            // These two identifiers are given as four-digit strings, not as 16-bit values.
            // Whether a lookup made with the numeric form matches them depends on how the Uuid
            // string constructor reads a short string.
            ServiceNames.Add(new Uuid("FE58"), "Nordic Unsigned DFU Service");
            // FE58 and FE59 differ only in their last hex digit. They stay two separate keys as
            // long as the string constructor keeps that digit in the value it builds.
            ServiceNames.Add(new Uuid("FE59"), "Nordic Signed DFU Service");

            // These three keys are 128-bit values parsed from text. The first two differ only in
            // their first group: 0000AD00 against 0000AD80. The first and third share that first
            // group and differ in every later group. All three are distinct keys only if Uuid
            // equality takes the whole value into account.
            ServiceNames.Add(new Uuid("0000AD00-0200-8F90-E411-7E83E0DE6066"), "Talralor Template Control Service");
            ServiceNames.Add(new Uuid("0000AD80-0200-8F90-E411-7E83E0DE6066"), "Talralor Template Data Service");
            // Added last. If any earlier Add had thrown, this entry would be missing from the
            // table that the field already holds.
            ServiceNames.Add(new Uuid("0000AD00-7EAF-11E4-9725-0002A5D5C51B"), "Talralor Air Test Service");
        }

        /// <summary>
        /// Builds the characteristic-name table. It follows the same rules as the service table: a
        /// fresh dictionary on every call and Add throwing on a duplicate key.
        /// </summary>
        static void InitializeCharacteristicNames()
        {
            // Reassigning CharacteristicNames leaves ServiceNames untouched. As with the service
            // table, the field points at the new dictionary before the first entry is added.
            CharacteristicNames = new Dictionary<Uuid, String>();
            // Characteristic keys are 16-bit numbers in the 0x2Axx and 0x2Bxx blocks; 0x2A7E, for
            // example, is 10878 in decimal. Entries mostly follow the alphabetical order of their
            // names, not numeric order.
            CharacteristicNames.Add(new Uuid(0x2A7E), "Aerobic Heart Rate Lower Limit");
            CharacteristicNames.Add(new Uuid(0x2A84), "Aerobic Heart Rate Upper Limit");
            CharacteristicNames.Add(new Uuid(0x2A7F), "Aerobic Threshold");
            CharacteristicNames.Add(new Uuid(0x2A80), "Age");
            CharacteristicNames.Add(new Uuid(0x2A5A), "Aggregate");
            CharacteristicNames.Add(new Uuid(0x2A43), "Alert Category ID");
            CharacteristicNames.Add(new Uuid(0x2A42), "Alert Category ID Bit Mask");
            CharacteristicNames.Add(new Uuid(0x2A06), "Alert Level");
            CharacteristicNames.Add(new Uuid(0x2A44), "Alert Notification Control Point");
            CharacteristicNames.Add(new Uuid(0x2A3F), "Alert Status");
            CharacteristicNames.Add(new Uuid(0x2AB3), "Altitude");
            CharacteristicNames.Add(new Uuid(0x2A81), "Anaerobic Heart Rate Lower Limit");
            CharacteristicNames.Add(new Uuid(0x2A82), "Anaerobic Heart Rate Upper Limit");
            CharacteristicNames.Add(new Uuid(0x2A83), "Anaerobic Threshold");
            CharacteristicNames.Add(new Uuid(0x2A58), "Analog");
            CharacteristicNames.Add(new Uuid(0x2A59), "Analog Output");
            CharacteristicNames.Add(new Uuid(0x2A73), "Apparent Wind Direction");
            CharacteristicNames.Add(new Uuid(0x2A72), "Apparent Wind Speed");
            CharacteristicNames.Add(new Uuid(0x2A01), "Appearance");
            CharacteristicNames.Add(new Uuid(0x2AA3), "Barometric Pressure Trend");
            // 0x2A19, 0x2A1B and 0x2A1A are three unrelated keys even though their names share a
            // prefix. Listing 0x2A1B before 0x2A1A has no effect on lookups.
            CharacteristicNames.Add(new Uuid(0x2A19), "Battery Level");
            CharacteristicNames.Add(new Uuid(0x2A1B), "Battery Level State");
            CharacteristicNames.Add(new Uuid(0x2A1A), "Battery Power State");
            CharacteristicNames.Add(new Uuid(0x2A49), "Blood Pressure Feature");
            CharacteristicNames.Add(new Uuid(0x2A35), "Blood Pressure Measurement");
            CharacteristicNames.Add(new Uuid(0x2A9B), "Body Composition Feature");
            CharacteristicNames.Add(new Uuid(0x2A9C), "Body Composition Measurement");
            CharacteristicNames.Add(new Uuid(0x2A38), "Body Sensor Location");
            CharacteristicNames.Add(new Uuid(0x2AA4), "Bond Management Control Point");
            CharacteristicNames.Add(new Uuid(0x2AA5), "Bond Management Features");
            CharacteristicNames.Add(new Uuid(0x2A22), "Boot Keyboard Input Report");
            CharacteristicNames.Add(new Uuid(0x2A32), "Boot Keyboard Output Report");
            CharacteristicNames.Add(new Uuid(0x2A33), "Boot Mouse Input Report");
            // 0x2B2B and 0x2B2C come from the 0x2Bxx block. The integer constructor takes them the
            // same way as 0x2Axx values, since both blocks fit in 16 bits.
            CharacteristicNames.Add(new Uuid(0x2B2B), "BSS Control Point");
            CharacteristicNames.Add(new Uuid(0x2B2C), "BSS Response");
            CharacteristicNames.Add(new Uuid(0x2AA8), "CGM Feature");
            CharacteristicNames.Add(new Uuid(0x2AA7), "CGM Measurement");
            CharacteristicNames.Add(new Uuid(0x2AAB), "CGM Session Run Time");
            CharacteristicNames.Add(new Uuid(0x2AAA), "CGM Session Start Time");
            CharacteristicNames.Add(new Uuid(0x2AAC), "CGM Specific Ops Control Point");
            CharacteristicNames.Add(new Uuid(0x2AA9), "CGM Status");
            CharacteristicNames.Add(new Uuid(0x2B29), "Client Supported Features");
            CharacteristicNames.Add(new Uuid(0x2ACE), "Cross Trainer Data");
            CharacteristicNames.Add(new Uuid(0x2A5C), "CSC Feature");
            CharacteristicNames.Add(new Uuid(0x2A5B), "CSC Measurement");
            CharacteristicNames.Add(new Uuid(0x2A2B), "Current Time");
            CharacteristicNames.Add(new Uuid(0x2A66), "Cycling Power Control Point");
            CharacteristicNames.Add(new Uuid(0x2A65), "Cycling Power Feature");
            CharacteristicNames.Add(new Uuid(0x2A63), "Cycling Power Measurement");
            CharacteristicNames.Add(new Uuid(0x2A64), "Cycling Power Vector");
            CharacteristicNames.Add(new Uuid(0x2A99), "Database Change Increment");
            CharacteristicNames.Add(new Uuid(0x2B2A), "Database Hash");
            CharacteristicNames.Add(new Uuid(0x2A85), "Date of Birth");
            CharacteristicNames.Add(new Uuid(0x2A86), "Date of Threshold Assessment");
            CharacteristicNames.Add(new Uuid(0x2A08), "Date Time");
            // 0x2AED is the highest 0x2Axx key in this table. Every 16-bit key above it uses the
            // 0x2Bxx block.
            CharacteristicNames.Add(new Uuid(0x2AED), "Date UTC");
            CharacteristicNames.Add(new Uuid(0x2A0A), "Day Date Time");
            CharacteristicNames.Add(new Uuid(0x2A09), "Day of Week");
            CharacteristicNames.Add(new Uuid(0x2A7D), "Descriptor Value Changed");
            CharacteristicNames.Add(new Uuid(0x2A7B), "Dew Point");
            CharacteristicNames.Add(new Uuid(0x2A56), "Digital");
            CharacteristicNames.Add(new Uuid(0x2A57), "Digital Output");
            CharacteristicNames.Add(new Uuid(0x2A0D), "DST Offset");
            CharacteristicNames.Add(new Uuid(0x2A6C), "Elevation");
            CharacteristicNames.Add(new Uuid(0x2A87), "Email Address");
            CharacteristicNames.Add(new Uuid(0x2B2D), "Emergency ID");
            CharacteristicNames.Add(new Uuid(0x2B2E), "Emergency Text");
            CharacteristicNames.Add(new Uuid(0x2A0B), "Exact Time 100");
            CharacteristicNames.Add(new Uuid(0x2A0C), "Exact Time 256");
            CharacteristicNames.Add(new Uuid(0x2A88), "Fat Burn Heart Rate Lower Limit");
            CharacteristicNames.Add(new Uuid(0x2A89), "Fat Burn Heart Rate Upper Limit");
            CharacteristicNames.Add(new Uuid(0x2A26), "Firmware Revision String");
            CharacteristicNames.Add(new Uuid(0x2A8A), "First Name");
            CharacteristicNames.Add(new Uuid(0x2AD9), "Fitness Machine Control Point");
            CharacteristicNames.Add(new Uuid(0x2ACC), "Fitness Machine Feature");
            CharacteristicNames.Add(new Uuid(0x2ADA), "Fitness Machine Status");
            CharacteristicNames.Add(new Uuid(0x2A8B), "Five Zone Heart Rate Limits");
            CharacteristicNames.Add(new Uuid(0x2AB2), "Floor Number");
            // From here through Service Changed the alphabetical run breaks. 0x2AA6, 0x2A00 and
            // 0x2A02 to 0x2A05 are grouped after Floor Number, while 0x2A01 sits earlier under
            // Appearance. Grouping does not change lookups. A new entry placed by alphabet should
            // still check this block for its key, because Add throws on a repeat.
            CharacteristicNames.Add(new Uuid(0x2AA6), "Central Address Resolution");
            CharacteristicNames.Add(new Uuid(0x2A00), "Device Name");
            CharacteristicNames.Add(new Uuid(0x2A04), "Peripheral Preferred Connection Parameters");
            CharacteristicNames.Add(new Uuid(0x2A02), "Peripheral Privacy Flag");
            CharacteristicNames.Add(new Uuid(0x2A03), "Reconnection Address");
            // 0x2A05 ends this group. The entries after it return to alphabetical order starting
            // at Gender.
            CharacteristicNames.Add(new Uuid(0x2A05), "Service Changed");
            CharacteristicNames.Add(new Uuid(0x2A8C), "Gender");
            CharacteristicNames.Add(new Uuid(0x2A51), "Glucose Feature");
            CharacteristicNames.Add(new Uuid(0x2A18), "Glucose Measurement");
            CharacteristicNames.Add(new Uuid(0x2A34), "Glucose Measurement Context");
            CharacteristicNames.Add(new Uuid(0x2A74), "Gust Factor");
            CharacteristicNames.Add(new Uuid(0x2A27), "Hardware Revision String");
            CharacteristicNames.Add(new Uuid(0x2A39), "Heart Rate Control Point");
            CharacteristicNames.Add(new Uuid(0x2A8D), "Heart Rate Max");
            CharacteristicNames.Add(new Uuid(0x2A37), "Heart Rate Measurement");
            CharacteristicNames.Add(new Uuid(0x2A7A), "Heat Index");
            CharacteristicNames.Add(new Uuid(0x2A8E), "Height");
            CharacteristicNames.Add(new Uuid(0x2A4C), "HID Control Point");
            CharacteristicNames.Add(new Uuid(0x2A4A), "HID Information");
            CharacteristicNames.Add(new Uuid(0x2A8F), "Hip Circumference");
            CharacteristicNames.Add(new Uuid(0x2ABA), "HTTP Control Point");
            CharacteristicNames.Add(new Uuid(0x2AB9), "HTTP Entity Body");
            CharacteristicNames.Add(new Uuid(0x2AB7), "HTTP Headers");
            CharacteristicNames.Add(new Uuid(0x2AB8), "HTTP Status Code");
            CharacteristicNames.Add(new Uuid(0x2ABB), "HTTPS Security");
            CharacteristicNames.Add(new Uuid(0x2A6F), "Humidity");
            // The IDD entries run from 0x2B20 to 0x2B28 but are listed out of numeric order. Each
            // number has exactly one line here, and nothing treats the block as a range.
            CharacteristicNames.Add(new Uuid(0x2B22), "IDD Annunciation Status");
            CharacteristicNames.Add(new Uuid(0x2B25), "IDD Command Control Point");
            CharacteristicNames.Add(new Uuid(0x2B26), "IDD Command Data");
            CharacteristicNames.Add(new Uuid(0x2B23), "IDD Features");
            CharacteristicNames.Add(new Uuid(0x2B28), "IDD History Data");
            CharacteristicNames.Add(new Uuid(0x2B27), "IDD Record Access Control Point");
            CharacteristicNames.Add(new Uuid(0x2B21), "IDD Status");
            CharacteristicNames.Add(new Uuid(0x2B20), "IDD Status Changed");
            CharacteristicNames.Add(new Uuid(0x2B24), "IDD Status Reader Control Point");
            // The digits and hyphen are part of the stored name. The string is returned as text,
            // and nothing here reads it as a number.
            CharacteristicNames.Add(new Uuid(0x2A2A), "IEEE 11073-20601 Regulatory Certification Data List");
            CharacteristicNames.Add(new Uuid(0x2AD2), "Indoor Bike Data");
            CharacteristicNames.Add(new Uuid(0x2AAD), "Indoor Positioning Configuration");
            CharacteristicNames.Add(new Uuid(0x2A36), "Intermediate Cuff Pressure");
            CharacteristicNames.Add(new Uuid(0x2A1E), "Intermediate Temperature");
            CharacteristicNames.Add(new Uuid(0x2A77), "Irradiance");
            CharacteristicNames.Add(new Uuid(0x2AA2), "Language");
            CharacteristicNames.Add(new Uuid(0x2A90), "Last Name");
            CharacteristicNames.Add(new Uuid(0x2AAE), "Latitude");
            CharacteristicNames.Add(new Uuid(0x2A6B), "LN Control Point");
            CharacteristicNames.Add(new Uuid(0x2A6A), "LN Feature");
            CharacteristicNames.Add(new Uuid(0x2AB1), "Local East Coordinate");
            CharacteristicNames.Add(new Uuid(0x2AB0), "Local North Coordinate");
            CharacteristicNames.Add(new Uuid(0x2A0F), "Local Time Information");
            CharacteristicNames.Add(new Uuid(0x2A67), "Location and Speed Characteristic");
            CharacteristicNames.Add(new Uuid(0x2AB5), "Location Name");
            CharacteristicNames.Add(new Uuid(0x2AAF), "Longitude");
            CharacteristicNames.Add(new Uuid(0x2A2C), "Magnetic Declination");
            // This name and the next use an en dash, not an ASCII hyphen. A caller comparing
            // against the same words typed with a hyphen would not match.
            CharacteristicNames.Add(new Uuid(0x2AA0), "Magnetic Flux Density – 2D");
            CharacteristicNames.Add(new Uuid(0x2AA1), "Magnetic Flux Density – 3D");
            CharacteristicNames.Add(new Uuid(0x2A29), "Manufacturer Name String");
            CharacteristicNames.Add(new Uuid(0x2A91), "Maximum Recommended Heart Rate");
            CharacteristicNames.Add(new Uuid(0x2A21), "Measurement Interval");
            // 0x2ADB to 0x2ADE are four consecutive keys, each with its own name. Neighbouring
            // numbers are never merged or looked up as a range.
            CharacteristicNames.Add(new Uuid(0x2ADB), "Mesh Provisioning Data In");
            CharacteristicNames.Add(new Uuid(0x2ADC), "Mesh Provisioning Data Out");
            CharacteristicNames.Add(new Uuid(0x2ADD), "Mesh Proxy Data In");
            CharacteristicNames.Add(new Uuid(0x2ADE), "Mesh Proxy Data Out");
            CharacteristicNames.Add(new Uuid(0x2A24), "Model Number String");
            CharacteristicNames.Add(new Uuid(0x2A68), "Navigation");
            CharacteristicNames.Add(new Uuid(0x2A3E), "Network Availability");
            CharacteristicNames.Add(new Uuid(0x2A46), "New Alert");
            CharacteristicNames.Add(new Uuid(0x2AC5), "Object Action Control Point");
            CharacteristicNames.Add(new Uuid(0x2AC8), "Object Changed");
            CharacteristicNames.Add(new Uuid(0x2AC1), "Object First-Created");
            CharacteristicNames.Add(new Uuid(0x2AC3), "Object ID");
            CharacteristicNames.Add(new Uuid(0x2AC2), "Object Last-Modified");
            CharacteristicNames.Add(new Uuid(0x2AC6), "Object List Control Point");
            CharacteristicNames.Add(new Uuid(0x2AC7), "Object List Filter");
            CharacteristicNames.Add(new Uuid(0x2ABE), "Object Name");
            CharacteristicNames.Add(new Uuid(0x2AC4), "Object Properties");
            CharacteristicNames.Add(new Uuid(0x2AC0), "Object Size");
            CharacteristicNames.Add(new Uuid(0x2ABF), "Object Type");
            CharacteristicNames.Add(new Uuid(0x2ABD), "OTS Feature");
            // Some names end in "Characteristic", as here and in Location and Speed
            // Characteristic, and others do not. The stored text is returned as is.
            CharacteristicNames.Add(new Uuid(0x2A5F), "PLX Continuous Measurement Characteristic");
            CharacteristicNames.Add(new Uuid(0x2A60), "PLX Features");
            CharacteristicNames.Add(new Uuid(0x2A5E), "PLX Spot-Check Measurement");
            CharacteristicNames.Add(new Uuid(0x2A50), "PnP ID");
            CharacteristicNames.Add(new Uuid(0x2A75), "Pollen Concentration");
            CharacteristicNames.Add(new Uuid(0x2A2F), "Position 2D");
            CharacteristicNames.Add(new Uuid(0x2A30), "Position 3D");
            CharacteristicNames.Add(new Uuid(0x2A69), "Position Quality");
            CharacteristicNames.Add(new Uuid(0x2A6D), "Pressure");
            CharacteristicNames.Add(new Uuid(0x2A4E), "Protocol Mode");
            CharacteristicNames.Add(new Uuid(0x2A62), "Pulse Oximetry Control Point");
            CharacteristicNames.Add(new Uuid(0x2A78), "Rainfall");
            CharacteristicNames.Add(new Uuid(0x2B1D), "RC Feature");
            CharacteristicNames.Add(new Uuid(0x2B1E), "RC Settings");
            CharacteristicNames.Add(new Uuid(0x2B1F), "Reconnection Configuration Control Point");
            CharacteristicNames.Add(new Uuid(0x2A52), "Record Access Control Point");
            CharacteristicNames.Add(new Uuid(0x2A14), "Reference Time Information");
            CharacteristicNames.Add(new Uuid(0x2B37), "Registered User Characteristic");
            CharacteristicNames.Add(new Uuid(0x2A3A), "Removable");
            CharacteristicNames.Add(new Uuid(0x2A4D), "Report");
            CharacteristicNames.Add(new Uuid(0x2A4B), "Report Map");
            CharacteristicNames.Add(new Uuid(0x2AC9), "Resolvable Private Address Only");
            CharacteristicNames.Add(new Uuid(0x2A92), "Resting Heart Rate");
            // "point" has a lower-case p, while the other control point names are capitalized. A
            // case-sensitive comparison sees this difference.
            CharacteristicNames.Add(new Uuid(0x2A40), "Ringer Control point");
            CharacteristicNames.Add(new Uuid(0x2A41), "Ringer Setting");
            CharacteristicNames.Add(new Uuid(0x2AD1), "Rower Data");
            CharacteristicNames.Add(new Uuid(0x2A54), "RSC Feature");
            CharacteristicNames.Add(new Uuid(0x2A53), "RSC Measurement");
            CharacteristicNames.Add(new Uuid(0x2A55), "SC Control Point");
            CharacteristicNames.Add(new Uuid(0x2A4F), "Scan Interval Window");
            CharacteristicNames.Add(new Uuid(0x2A31), "Scan Refresh");
            CharacteristicNames.Add(new Uuid(0x2A3C), "Scientific Temperature Celsius");
            CharacteristicNames.Add(new Uuid(0x2A10), "Secondary Time Zone");
            CharacteristicNames.Add(new Uuid(0x2A5D), "Sensor Location");
            CharacteristicNames.Add(new Uuid(0x2A25), "Serial Number String");
            // 0x2B3A is the highest 16-bit characteristic key here, above 0x2B37 and the entries
            // from 0x2B1D to 0x2B2E.
            CharacteristicNames.Add(new Uuid(0x2B3A), "Server Supported Features");
            CharacteristicNames.Add(new Uuid(0x2A3B), "Service Required");
            CharacteristicNames.Add(new Uuid(0x2A28), "Software Revision String");
            CharacteristicNames.Add(new Uuid(0x2A93), "Sport Type for Aerobic and Anaerobic Thresholds");
            CharacteristicNames.Add(new Uuid(0x2AD0), "Stair Climber Data");
            CharacteristicNames.Add(new Uuid(0x2ACF), "Step Climber Data");
            CharacteristicNames.Add(new Uuid(0x2A3D), "String");
            CharacteristicNames.Add(new Uuid(0x2AD7), "Supported Heart Rate Range");
            CharacteristicNames.Add(new Uuid(0x2AD5), "Supported Inclination Range");
            CharacteristicNames.Add(new Uuid(0x2A47), "Supported New Alert Category");
            CharacteristicNames.Add(new Uuid(0x2AD8), "Supported Power Range");
            CharacteristicNames.Add(new Uuid(0x2AD6), "Supported Resistance Level Range");
            CharacteristicNames.Add(new Uuid(0x2AD4), "Supported Speed Range");
            CharacteristicNames.Add(new Uuid(0x2A48), "Supported Unread Alert Category");
            CharacteristicNames.Add(new Uuid(0x2A23), "System ID");
            CharacteristicNames.Add(new Uuid(0x2ABC), "TDS Control Point");
            CharacteristicNames.Add(new Uuid(0x2A6E), "Temperature");
            CharacteristicNames.Add(new Uuid(0x2A1F), "Temperature Celsius");
            CharacteristicNames.Add(new Uuid(0x2A20), "Temperature Fahrenheit");
            CharacteristicNames.Add(new Uuid(0x2A1C), "Temperature Measurement");
            CharacteristicNames.Add(new Uuid(0x2A1D), "Temperature Type");
            CharacteristicNames.Add(new Uuid(0x2A94), "Three Zone Heart Rate Limits");
            CharacteristicNames.Add(new Uuid(0x2A12), "Time Accuracy");
            CharacteristicNames.Add(new Uuid(0x2A15), "Time Broadcast");
            CharacteristicNames.Add(new Uuid(0x2A13), "Time Source");
            CharacteristicNames.Add(new Uuid(0x2A16), "Time Update Control Point");
            CharacteristicNames.Add(new Uuid(0x2A17), "Time Update State");
            CharacteristicNames.Add(new Uuid(0x2A11), "Time with DST");
            CharacteristicNames.Add(new Uuid(0x2A0E), "Time Zone");
            CharacteristicNames.Add(new Uuid(0x2AD3), "Training Status");
            CharacteristicNames.Add(new Uuid(0x2ACD), "Treadmill Data");
            CharacteristicNames.Add(new Uuid(0x2A71), "True Wind Direction");
            CharacteristicNames.Add(new Uuid(0x2A70), "True Wind Speed");
            CharacteristicNames.Add(new Uuid(0x2A95), "Two Zone Heart Rate Limit");
            // Tx Power Level at 0x2A07 is a characteristic key. The service with a similar name
            // uses 0x1804 in the other table, and the two never collide because they live in
            // separate dictionaries.
            CharacteristicNames.Add(new Uuid(0x2A07), "Tx Power Level");
            CharacteristicNames.Add(new Uuid(0x2AB4), "Uncertainty");
            CharacteristicNames.Add(new Uuid(0x2A45), "Unread Alert Status");
            CharacteristicNames.Add(new Uuid(0x2AB6), "URI");
            CharacteristicNames.Add(new Uuid(0x2A9F), "User Control Point");
            CharacteristicNames.Add(new Uuid(0x2A9A), "User Index");
            CharacteristicNames.Add(new Uuid(0x2A76), "UV Index");
            CharacteristicNames.Add(new Uuid(0x2A96), "VO2 Max");
            CharacteristicNames.Add(new Uuid(0x2A97), "Waist Circumference");
            CharacteristicNames.Add(new Uuid(0x2A98), "Weight");
            CharacteristicNames.Add(new Uuid(0x2A9D), "Weight Measurement");
            CharacteristicNames.Add(new Uuid(0x2A9E), "Weight Scale Feature");
            // Ends the 16-bit entries. The remaining three keys are parsed from 128-bit strings.
            CharacteristicNames.Add(new Uuid(0x2A79), "Wind Chill");

            // These three keys use lower-case hex digits, while the service key with the same
            // trailing groups in InitializeServiceNames uses upper case. Whether Uuids built from
            // the two spellings compare equal depends on how the string constructor reads hex
            // letters. The three keys differ from that service key and from each other only in the
            // first group: 00001531, 00001532 and 00001534 against 00001530.
            CharacteristicNames.Add(new Uuid("00001531-1212-efde-1523-785feabcd123"), "Nordic Basic DFU Control Point");
            CharacteristicNames.Add(new Uuid("00001532-1212-efde-1523-785feabcd123"), "Nordic Basic DFU Packet");
            // No entry is added for 00001533 with these trailing groups, so a lookup for that
            // value finds no name.
            CharacteristicNames.Add(new Uuid("00001534-1212-efde-1523-785feabcd123"), "Nordic Basic DFU Version");
        }
    }
}
