/*
 * Builds a lookup table from characteristic identifiers to readable names.
 * InitializeCharacteristicNames creates a new Dictionary keyed by Uuid, stores it in the static
 * CharacteristicNames member of the partial AssignedNumbers class, and then adds one entry per
 * identifier. Most keys come from a 16-bit integer passed to one Uuid constructor, and the last
 * three come from 128-bit text passed to another. CharacteristicNames is assigned only inside that
 * method here, so the method must run before any lookup. Running it again swaps in a freshly built
 * dictionary and leaves the old object untouched.
 */
using System;
using System.Collections.Generic;


namespace Talralor.BleLibrary.Utility
{   
    public static partial class AssignedNumbers
    {
        /// <summary>
        /// Takes no input and returns nothing. Its only effect is to replace CharacteristicNames
        /// with a new dictionary and fill it one Add at a time. A caller that kept a reference to
        /// the previous dictionary keeps reading that object unchanged. A caller that reads the
        /// member again gets the new object. Nothing here locks, so two threads running this method
        /// at once each build their own dictionary, and whichever assignment happens last is the
        /// one left in the member.
        /// </summary>
        private static void InitializeCharacteristicNames()
        {
            // Characteristics declarations

            CharacteristicNames = new Dictionary<Uuid, string>();

            // The dictionary is assigned to the shared field before any entry is added. Code that
            // reads CharacteristicNames while this method runs, or after an exception part way
            // through, sees a partial table. Dictionary.Add throws ArgumentException when a key
            // equal to one already present is added, so adding an identifier twice stops
            // population at that line. Every entry below it is then missing. Which keys count as
            // equal depends on how Uuid defines equality.
            CharacteristicNames.Add(new Uuid(0x2A00), "Device Name");
            // The 16-bit keys begin at 0x2A00 (10752 decimal) and are listed in rising order. A
            // lookup with new Uuid(0x2A01) returns "Appearance" only if Uuid's Equals and
            // GetHashCode treat two instances built from the same number as equal. A Dictionary
            // created without a capacity grows by resizing as these hundreds of entries arrive.
            CharacteristicNames.Add(new Uuid(0x2A01), "Appearance");
            CharacteristicNames.Add(new Uuid(0x2A02), "Peripheral Privacy Flag");
            CharacteristicNames.Add(new Uuid(0x2A03), "Reconnection Address");
            CharacteristicNames.Add(new Uuid(0x2A04), "Peripheral Preferred Connection Parameters");
            CharacteristicNames.Add(new Uuid(0x2A05), "Service Changed");
            CharacteristicNames.Add(new Uuid(0x2A06), "Alert Level");
            CharacteristicNames.Add(new Uuid(0x2A07), "Tx Power Level");
            CharacteristicNames.Add(new Uuid(0x2A08), "Date Time");
            CharacteristicNames.Add(new Uuid(0x2A09), "Day of Week");
            CharacteristicNames.Add(new Uuid(0x2A0A), "Day Date Time");
            // No entry exists for 0x2A0B, so the keys jump from 0x2A0A to 0x2A0C. Any number not
            // listed in this method has no name. A caller must handle that miss: TryGetValue
            // returns false, and the indexer throws KeyNotFoundException.
            CharacteristicNames.Add(new Uuid(0x2A0C), "Exact Time 256");
            CharacteristicNames.Add(new Uuid(0x2A0D), "DST Offset");
            CharacteristicNames.Add(new Uuid(0x2A0E), "Time Zone");
            CharacteristicNames.Add(new Uuid(0x2A0F), "Local Time Information");
            // The keys jump again from 0x2A0F to 0x2A11, so 0x2A10 is one more number that finds
            // no name. A gap in the sequence is not an error for Dictionary, because it stores
            // only the keys it is given.
            CharacteristicNames.Add(new Uuid(0x2A11), "Time with DST");
            CharacteristicNames.Add(new Uuid(0x2A12), "Time Accuracy");
            CharacteristicNames.Add(new Uuid(0x2A13), "Time Source");
            CharacteristicNames.Add(new Uuid(0x2A14), "Reference Time Information");
            CharacteristicNames.Add(new Uuid(0x2A16), "Time Update Control Point");
            CharacteristicNames.Add(new Uuid(0x2A17), "Time Update State");
            CharacteristicNames.Add(new Uuid(0x2A18), "Glucose Measurement");
            // Worked lookup: 0x2A19 is 10777 decimal, which is 0x2A00 (10752) plus 0x19 (25). It
            // maps to "Battery Level", and any key built from 0x2A19 or from 10777 resolves to
            // that same entry.
            CharacteristicNames.Add(new Uuid(0x2A19), "Battery Level");
            CharacteristicNames.Add(new Uuid(0x2A1C), "Temperature Measurement");
            CharacteristicNames.Add(new Uuid(0x2A1D), "Temperature Type");
            CharacteristicNames.Add(new Uuid(0x2A1E), "Intermediate Temperature");
            CharacteristicNames.Add(new Uuid(0x2A21), "Measurement Interval");
            CharacteristicNames.Add(new Uuid(0x2A22), "Boot Keyboard Input Report");
            CharacteristicNames.Add(new Uuid(0x2A23), "System ID");
            CharacteristicNames.Add(new Uuid(0x2A24), "Model Number String");
            CharacteristicNames.Add(new Uuid(0x2A25), "Serial Number String");
            CharacteristicNames.Add(new Uuid(0x2A26), "Firmware Revision String");
            CharacteristicNames.Add(new Uuid(0x2A27), "Hardware Revision String");
            CharacteristicNames.Add(new Uuid(0x2A28), "Software Revision String");
            CharacteristicNames.Add(new Uuid(0x2A29), "Manufacturer Name String");
            // Names are stored exactly as written, including digits, hyphens and spaces. Display
            // code gets this whole string back, and nothing here shortens or normalises it.
            CharacteristicNames.Add(new Uuid(0x2A2A), "IEEE 11073-20601 Regulatory Certification Data List");
            CharacteristicNames.Add(new Uuid(0x2A2B), "Current Time");
            // Five numbers, 0x2A2C through 0x2A30, are skipped between "Current Time" and this
            // entry. A lookup for any of them fails in the same way as a lookup for a number
            // outside the listed range.
            CharacteristicNames.Add(new Uuid(0x2A31), "Scan Refresh");
            CharacteristicNames.Add(new Uuid(0x2A32), "Boot Keyboard Output Report");
            CharacteristicNames.Add(new Uuid(0x2A33), "Boot Mouse Input Report");
            CharacteristicNames.Add(new Uuid(0x2A34), "Glucose Measurement Context");
            CharacteristicNames.Add(new Uuid(0x2A35), "Blood Pressure Measurement");
            CharacteristicNames.Add(new Uuid(0x2A36), "Intermediate Cuff Pressure");
            // Values need not be distinct in a Dictionary, and several names here share words. For
            // example, "Body Sensor Location" here and "Sensor Location" at 0x2A5D are both
            // present. Finding an identifier from a name means scanning the values. A substring
            // match such as "Sensor Location" would hit both entries, so the scan must choose how
            // to break the tie.
            CharacteristicNames.Add(new Uuid(0x2A37), "Heart Rate Measurement");
            CharacteristicNames.Add(new Uuid(0x2A38), "Body Sensor Location");
            CharacteristicNames.Add(new Uuid(0x2A39), "Heart Rate Control Point");
            // The keys jump from 0x2A39 to 0x2A3F, leaving 0x2A3A to 0x2A3E (five numbers) without
            // names.
            CharacteristicNames.Add(new Uuid(0x2A3F), "Alert Status");
            CharacteristicNames.Add(new Uuid(0x2A40), "Ringer Control Point");
            CharacteristicNames.Add(new Uuid(0x2A41), "Ringer Setting");
            CharacteristicNames.Add(new Uuid(0x2A42), "Alert Category ID Bit Mask");
            CharacteristicNames.Add(new Uuid(0x2A43), "Alert Category ID");
            CharacteristicNames.Add(new Uuid(0x2A44), "Alert Notification Control Point");
            CharacteristicNames.Add(new Uuid(0x2A45), "Unread Alert Status");
            CharacteristicNames.Add(new Uuid(0x2A46), "New Alert");
            CharacteristicNames.Add(new Uuid(0x2A47), "Supported New Alert Category");
            CharacteristicNames.Add(new Uuid(0x2A48), "Supported Unread Alert Category");
            CharacteristicNames.Add(new Uuid(0x2A49), "Blood Pressure Feature");
            CharacteristicNames.Add(new Uuid(0x2A4A), "HID Information");
            CharacteristicNames.Add(new Uuid(0x2A4B), "Report Map");
            CharacteristicNames.Add(new Uuid(0x2A4C), "HID Control Point");
            CharacteristicNames.Add(new Uuid(0x2A4D), "Report");
            CharacteristicNames.Add(new Uuid(0x2A4E), "Protocol Mode");
            CharacteristicNames.Add(new Uuid(0x2A4F), "Scan Interval Window");
            CharacteristicNames.Add(new Uuid(0x2A50), "PnP ID");
            CharacteristicNames.Add(new Uuid(0x2A51), "Glucose Feature");
            CharacteristicNames.Add(new Uuid(0x2A52), "Record Access Control Point");
            CharacteristicNames.Add(new Uuid(0x2A53), "RSC Measurement");
            CharacteristicNames.Add(new Uuid(0x2A54), "RSC Feature");
            CharacteristicNames.Add(new Uuid(0x2A55), "SC Control Point");
            // The keys jump from 0x2A55 to 0x2A5A, so 0x2A56 to 0x2A59 have no entries. The name
            // "Aggregate" is stored like any other value, and a caller cannot tell from the string
            // alone that it came from this table.
            CharacteristicNames.Add(new Uuid(0x2A5A), "Aggregate");
            CharacteristicNames.Add(new Uuid(0x2A5B), "CSC Measurement");
            CharacteristicNames.Add(new Uuid(0x2A5C), "CSC Feature");
            CharacteristicNames.Add(new Uuid(0x2A5D), "Sensor Location");
            CharacteristicNames.Add(new Uuid(0x2A5E), "PLX Spot-Check Measurement");
            CharacteristicNames.Add(new Uuid(0x2A5F), "PLX Continuous Measurement");
            CharacteristicNames.Add(new Uuid(0x2A60), "PLX Features");
            CharacteristicNames.Add(new Uuid(0x2A63), "Cycling Power Measurement");
            CharacteristicNames.Add(new Uuid(0x2A64), "Cycling Power Vector");
            CharacteristicNames.Add(new Uuid(0x2A65), "Cycling Power Feature");
            CharacteristicNames.Add(new Uuid(0x2A66), "Cycling Power Control Point");
            CharacteristicNames.Add(new Uuid(0x2A67), "Location and Speed");
            CharacteristicNames.Add(new Uuid(0x2A68), "Navigation");
            CharacteristicNames.Add(new Uuid(0x2A69), "Position Quality");
            CharacteristicNames.Add(new Uuid(0x2A6A), "LN Feature");
            CharacteristicNames.Add(new Uuid(0x2A6B), "LN Control Point");
            CharacteristicNames.Add(new Uuid(0x2A6C), "Elevation");
            // Names are plain text with no units or format attached. "Pressure", "Temperature" and
            // "Humidity" here are only labels, and any parsing of characteristic values has to be
            // done outside this table.
            CharacteristicNames.Add(new Uuid(0x2A6D), "Pressure");
            CharacteristicNames.Add(new Uuid(0x2A6E), "Temperature");
            // Several keys carry names that begin with "Temperature": 0x2A1C, 0x2A1D, 0x2A6E,
            // 0x2B0D to 0x2B11, and others. A prefix search over the values returns all of them.
            // The order in which they come back follows Dictionary enumeration, which is not
            // guaranteed to match insertion order.
            CharacteristicNames.Add(new Uuid(0x2A6F), "Humidity");
            CharacteristicNames.Add(new Uuid(0x2A70), "True Wind Speed");
            CharacteristicNames.Add(new Uuid(0x2A71), "True Wind Direction");
            CharacteristicNames.Add(new Uuid(0x2A72), "Apparent Wind Speed");
            CharacteristicNames.Add(new Uuid(0x2A73), "Apparent Wind Direction");
            CharacteristicNames.Add(new Uuid(0x2A74), "Gust Factor");
            CharacteristicNames.Add(new Uuid(0x2A75), "Pollen Concentration");
            CharacteristicNames.Add(new Uuid(0x2A76), "UV Index");
            CharacteristicNames.Add(new Uuid(0x2A77), "Irradiance");
            CharacteristicNames.Add(new Uuid(0x2A78), "Rainfall");
            CharacteristicNames.Add(new Uuid(0x2A79), "Wind Chill");
            CharacteristicNames.Add(new Uuid(0x2A7A), "Heat Index");
            CharacteristicNames.Add(new Uuid(0x2A7B), "Dew Point");
            // The keys jump from 0x2A7B to 0x2A7D, so 0x2A7C has no entry.
            CharacteristicNames.Add(new Uuid(0x2A7D), "Descriptor Value Changed");
            CharacteristicNames.Add(new Uuid(0x2A7E), "Aerobic Heart Rate Lower Limit");
            CharacteristicNames.Add(new Uuid(0x2A7F), "Aerobic Threshold");
            CharacteristicNames.Add(new Uuid(0x2A80), "Age");
            CharacteristicNames.Add(new Uuid(0x2A81), "Anaerobic Heart Rate Lower Limit");
            CharacteristicNames.Add(new Uuid(0x2A82), "Anaerobic Heart Rate Upper Limit");
            CharacteristicNames.Add(new Uuid(0x2A83), "Anaerobic Threshold");
            CharacteristicNames.Add(new Uuid(0x2A84), "Aerobic Heart Rate Upper Limit");
            CharacteristicNames.Add(new Uuid(0x2A85), "Date of Birth");
            CharacteristicNames.Add(new Uuid(0x2A86), "Date of Threshold Assessment");
            // The entries are added in ascending key order, but Dictionary does not promise to
            // enumerate in that order. A listing sorted by identifier therefore has to sort the
            // keys explicitly and not rely on enumeration order.
            CharacteristicNames.Add(new Uuid(0x2A87), "Email Address");
            CharacteristicNames.Add(new Uuid(0x2A88), "Fat Burn Heart Rate Lower Limit");
            CharacteristicNames.Add(new Uuid(0x2A89), "Fat Burn Heart Rate Upper Limit");
            CharacteristicNames.Add(new Uuid(0x2A8A), "First Name");
            CharacteristicNames.Add(new Uuid(0x2A8B), "Five Zone Heart Rate Limits");
            CharacteristicNames.Add(new Uuid(0x2A8C), "Gender");
            CharacteristicNames.Add(new Uuid(0x2A8D), "Heart Rate Max");
            CharacteristicNames.Add(new Uuid(0x2A8E), "Height");
            CharacteristicNames.Add(new Uuid(0x2A8F), "Hip Circumference");
            CharacteristicNames.Add(new Uuid(0x2A90), "Last Name");
            CharacteristicNames.Add(new Uuid(0x2A91), "Maximum Recommended Heart Rate");
            CharacteristicNames.Add(new Uuid(0x2A92), "Resting Heart Rate");
            CharacteristicNames.Add(new Uuid(0x2A93), "Sport Type for Aerobic and Anaerobic Thresholds");
            CharacteristicNames.Add(new Uuid(0x2A94), "Three Zone Heart Rate Limits");
            CharacteristicNames.Add(new Uuid(0x2A95), "Two Zone Heart Rate Limits");
            CharacteristicNames.Add(new Uuid(0x2A96), "VO2 Max");
            CharacteristicNames.Add(new Uuid(0x2A97), "Waist Circumference");
            CharacteristicNames.Add(new Uuid(0x2A98), "Weight");
            CharacteristicNames.Add(new Uuid(0x2A99), "Database Change Increment");
            CharacteristicNames.Add(new Uuid(0x2A9A), "User Index");
            CharacteristicNames.Add(new Uuid(0x2A9B), "Body Composition Feature");
            CharacteristicNames.Add(new Uuid(0x2A9C), "Body Composition Measurement");
            CharacteristicNames.Add(new Uuid(0x2A9D), "Weight Measurement");
            CharacteristicNames.Add(new Uuid(0x2A9E), "Weight Scale Feature");
            CharacteristicNames.Add(new Uuid(0x2A9F), "User Control Point");
            // Some names contain " - " or other punctuation, and code that splits names on a
            // hyphen would cut this one in two. The two entries at 0x2AA0 and 0x2AA1 differ only
            // in their last two characters.
            CharacteristicNames.Add(new Uuid(0x2AA0), "Magnetic Flux Density - 2D");
            CharacteristicNames.Add(new Uuid(0x2AA1), "Magnetic Flux Density - 3D");
            CharacteristicNames.Add(new Uuid(0x2AA2), "Language");
            CharacteristicNames.Add(new Uuid(0x2AA3), "Barometric Pressure Trend");
            CharacteristicNames.Add(new Uuid(0x2AA4), "Bond Management Control Point");
            CharacteristicNames.Add(new Uuid(0x2AA5), "Bond Management Feature");
            CharacteristicNames.Add(new Uuid(0x2AA6), "Central Address Resolution");
            CharacteristicNames.Add(new Uuid(0x2AA7), "CGM Measurement");
            CharacteristicNames.Add(new Uuid(0x2AA8), "CGM Feature");
            CharacteristicNames.Add(new Uuid(0x2AA9), "CGM Status");
            CharacteristicNames.Add(new Uuid(0x2AAA), "CGM Session Start Time");
            CharacteristicNames.Add(new Uuid(0x2AAB), "CGM Session Run Time");
            CharacteristicNames.Add(new Uuid(0x2AAC), "CGM Specific Ops Control Point");
            CharacteristicNames.Add(new Uuid(0x2AAD), "Indoor Positioning Configuration");
            CharacteristicNames.Add(new Uuid(0x2AAE), "Latitude");
            CharacteristicNames.Add(new Uuid(0x2AAF), "Longitude");
            CharacteristicNames.Add(new Uuid(0x2AB0), "Local North Coordinate");
            CharacteristicNames.Add(new Uuid(0x2AB1), "Local East Coordinate");
            CharacteristicNames.Add(new Uuid(0x2AB2), "Floor Number");
            CharacteristicNames.Add(new Uuid(0x2AB3), "Altitude");
            CharacteristicNames.Add(new Uuid(0x2AB4), "Uncertainty");
            CharacteristicNames.Add(new Uuid(0x2AB5), "Location Name");
            // The values for 0x2AB6 to 0x2ABB are short uppercase words and abbreviations, stored
            // in that case. A case-sensitive comparison of the returned name against lowercase
            // text will not match.
            CharacteristicNames.Add(new Uuid(0x2AB6), "URI");
            CharacteristicNames.Add(new Uuid(0x2AB7), "HTTP Headers");
            CharacteristicNames.Add(new Uuid(0x2AB8), "HTTP Status Code");
            CharacteristicNames.Add(new Uuid(0x2AB9), "HTTP Entity Body");
            CharacteristicNames.Add(new Uuid(0x2ABA), "HTTP Control Point");
            CharacteristicNames.Add(new Uuid(0x2ABB), "HTTPS Security");
            CharacteristicNames.Add(new Uuid(0x2ABC), "TDS Control Point");
            CharacteristicNames.Add(new Uuid(0x2ABD), "OTS Feature");
            CharacteristicNames.Add(new Uuid(0x2ABE), "Object Name");
            CharacteristicNames.Add(new Uuid(0x2ABF), "Object Type");
            CharacteristicNames.Add(new Uuid(0x2AC0), "Object Size");
            CharacteristicNames.Add(new Uuid(0x2AC1), "Object First-Created");
            CharacteristicNames.Add(new Uuid(0x2AC2), "Object Last-Modified");
            CharacteristicNames.Add(new Uuid(0x2AC3), "Object ID");
            CharacteristicNames.Add(new Uuid(0x2AC4), "Object Properties");
            CharacteristicNames.Add(new Uuid(0x2AC5), "Object Action Control Point");
            CharacteristicNames.Add(new Uuid(0x2AC6), "Object List Control Point");
            CharacteristicNames.Add(new Uuid(0x2AC7), "Object List Filter");
            CharacteristicNames.Add(new Uuid(0x2AC8), "Object Changed");
            CharacteristicNames.Add(new Uuid(0x2AC9), "Resolvable Private Address Only");
            // "Unspecified" is the real name stored for 0x2ACA. A lookup that returns this string
            // has found an entry, so callers must not use that text to signal a missing key. A
            // miss shows up only as TryGetValue returning false or the indexer throwing.
            CharacteristicNames.Add(new Uuid(0x2ACA), "Unspecified");
            CharacteristicNames.Add(new Uuid(0x2ACB), "Directory Listing");
            CharacteristicNames.Add(new Uuid(0x2ACC), "Fitness Machine Feature");
            CharacteristicNames.Add(new Uuid(0x2ACD), "Treadmill Data");
            CharacteristicNames.Add(new Uuid(0x2ACE), "Cross Trainer Data");
            CharacteristicNames.Add(new Uuid(0x2ACF), "Step Climber Data");
            CharacteristicNames.Add(new Uuid(0x2AD0), "Stair Climber Data");
            CharacteristicNames.Add(new Uuid(0x2AD1), "Rower Data");
            CharacteristicNames.Add(new Uuid(0x2AD2), "Indoor Bike Data");
            CharacteristicNames.Add(new Uuid(0x2AD3), "Training Status");
            CharacteristicNames.Add(new Uuid(0x2AD4), "Supported Speed Range");
            CharacteristicNames.Add(new Uuid(0x2AD5), "Supported Inclination Range");
            CharacteristicNames.Add(new Uuid(0x2AD6), "Supported Resistance Level Range");
            CharacteristicNames.Add(new Uuid(0x2AD7), "Supported Heart Rate Range");
            CharacteristicNames.Add(new Uuid(0x2AD8), "Supported Power Range");
            CharacteristicNames.Add(new Uuid(0x2AD9), "Fitness Machine Control Point");
            CharacteristicNames.Add(new Uuid(0x2ADA), "Fitness Machine Status");
            CharacteristicNames.Add(new Uuid(0x2ADB), "Mesh Provisioning Data In");
            CharacteristicNames.Add(new Uuid(0x2ADC), "Mesh Provisioning Data Out");
            CharacteristicNames.Add(new Uuid(0x2ADD), "Mesh Proxy Data In");
            CharacteristicNames.Add(new Uuid(0x2ADE), "Mesh Proxy Data Out");
            // The keys jump from 0x2ADE to 0x2AE0, leaving 0x2ADF without a name.
            CharacteristicNames.Add(new Uuid(0x2AE0), "Average Current");
            CharacteristicNames.Add(new Uuid(0x2AE1), "Average Voltage");
            CharacteristicNames.Add(new Uuid(0x2AE2), "Boolean");
            CharacteristicNames.Add(new Uuid(0x2AE3), "Chromatic Distance From Planckian");
            CharacteristicNames.Add(new Uuid(0x2AE4), "Chromaticity Coordinates");
            CharacteristicNames.Add(new Uuid(0x2AE5), "Chromaticity In CCT And Duv Values");
            CharacteristicNames.Add(new Uuid(0x2AE6), "Chromaticity Tolerance");
            // This value contains a period and digits as part of the text. It is stored and
            // returned verbatim, like every other value.
            CharacteristicNames.Add(new Uuid(0x2AE7), "CIE 13.3-1995 Color Rendering Index");
            CharacteristicNames.Add(new Uuid(0x2AE8), "Coefficient");
            CharacteristicNames.Add(new Uuid(0x2AE9), "Correlated Color Temperature");
            CharacteristicNames.Add(new Uuid(0x2AEA), "Count 16");
            CharacteristicNames.Add(new Uuid(0x2AEB), "Count 24");
            CharacteristicNames.Add(new Uuid(0x2AEC), "Country Code");
            CharacteristicNames.Add(new Uuid(0x2AED), "Date UTC");
            CharacteristicNames.Add(new Uuid(0x2AEE), "Electric Current");
            CharacteristicNames.Add(new Uuid(0x2AEF), "Electric Current Range");
            CharacteristicNames.Add(new Uuid(0x2AF0), "Electric Current Specification");
            CharacteristicNames.Add(new Uuid(0x2AF1), "Electric Current Statistics");
            CharacteristicNames.Add(new Uuid(0x2AF2), "Energy");
            CharacteristicNames.Add(new Uuid(0x2AF3), "Energy In A Period Of Day");
            CharacteristicNames.Add(new Uuid(0x2AF4), "Event Statistics");
            // Key order and name order disagree here. 0x2AF5 to 0x2AF8 hold "Fixed String 16",
            // "24", "36" and "8". An ordinal sort by name places "Fixed String 16" before "Fixed
            // String 8", because the character '1' (0x31) sorts before '8' (0x38). Sorting by key
            // keeps the order shown here.
            CharacteristicNames.Add(new Uuid(0x2AF5), "Fixed String 16");
            CharacteristicNames.Add(new Uuid(0x2AF6), "Fixed String 24");
            CharacteristicNames.Add(new Uuid(0x2AF7), "Fixed String 36");
            CharacteristicNames.Add(new Uuid(0x2AF8), "Fixed String 8");
            CharacteristicNames.Add(new Uuid(0x2AF9), "Generic Level");
            CharacteristicNames.Add(new Uuid(0x2AFA), "Global Trade Item Number");
            CharacteristicNames.Add(new Uuid(0x2AFB), "Illuminance");
            CharacteristicNames.Add(new Uuid(0x2AFC), "Luminous Efficacy");
            CharacteristicNames.Add(new Uuid(0x2AFD), "Luminous Energy");
            CharacteristicNames.Add(new Uuid(0x2AFE), "Luminous Exposure");
            CharacteristicNames.Add(new Uuid(0x2AFF), "Luminous Flux");
            // Keys pass from 0x2AFF to 0x2B00 without any special handling. They are plain
            // integers given to the Uuid constructor, so the change in the high byte has no effect
            // on the table.
            CharacteristicNames.Add(new Uuid(0x2B00), "Luminous Flux Range");
            CharacteristicNames.Add(new Uuid(0x2B01), "Luminous Intensity");
            CharacteristicNames.Add(new Uuid(0x2B02), "Mass Flow");
            CharacteristicNames.Add(new Uuid(0x2B03), "Perceived Lightness");
            CharacteristicNames.Add(new Uuid(0x2B04), "Percentage 8");
            CharacteristicNames.Add(new Uuid(0x2B05), "Power");
            CharacteristicNames.Add(new Uuid(0x2B06), "Power Specification");
            CharacteristicNames.Add(new Uuid(0x2B07), "Relative Runtime In A Current Range");
            CharacteristicNames.Add(new Uuid(0x2B08), "Relative Runtime In A Generic Level Range");
            CharacteristicNames.Add(new Uuid(0x2B09), "Relative Value In A Voltage Range");
            CharacteristicNames.Add(new Uuid(0x2B0A), "Relative Value In An Illuminance Range");
            CharacteristicNames.Add(new Uuid(0x2B0B), "Relative Value In A Period Of Day");
            CharacteristicNames.Add(new Uuid(0x2B0C), "Relative Value In A Temperature Range");
            CharacteristicNames.Add(new Uuid(0x2B0D), "Temperature 8");
            CharacteristicNames.Add(new Uuid(0x2B0E), "Temperature 8 In A Period Of Day");
            CharacteristicNames.Add(new Uuid(0x2B0F), "Temperature 8 Statistics");
            CharacteristicNames.Add(new Uuid(0x2B10), "Temperature Range");
            CharacteristicNames.Add(new Uuid(0x2B11), "Temperature Statistics");
            CharacteristicNames.Add(new Uuid(0x2B12), "Time Decihour 8");
            CharacteristicNames.Add(new Uuid(0x2B13), "Time Exponential 8");
            CharacteristicNames.Add(new Uuid(0x2B14), "Time Hour 24");
            CharacteristicNames.Add(new Uuid(0x2B15), "Time Millisecond 24");
            CharacteristicNames.Add(new Uuid(0x2B16), "Time Second 16");
            CharacteristicNames.Add(new Uuid(0x2B17), "Time Second 8");
            // Names such as "Voltage", "Voltage Specification" and "Voltage Statistics" sit next
            // to each other by key. Dictionary keeps no link between them, so grouping related
            // names is left to any code that reads the table.
            CharacteristicNames.Add(new Uuid(0x2B18), "Voltage");
            CharacteristicNames.Add(new Uuid(0x2B19), "Voltage Specification");
            CharacteristicNames.Add(new Uuid(0x2B1A), "Voltage Statistics");
            CharacteristicNames.Add(new Uuid(0x2B1B), "Volume Flow");
            CharacteristicNames.Add(new Uuid(0x2B1C), "Chromaticity Coordinate");
            CharacteristicNames.Add(new Uuid(0x2B1D), "RC Feature");
            CharacteristicNames.Add(new Uuid(0x2B1E), "RC Settings");
            CharacteristicNames.Add(new Uuid(0x2B1F), "Reconnection Configuration Control Point");
            CharacteristicNames.Add(new Uuid(0x2B20), "IDD Status Changed");
            CharacteristicNames.Add(new Uuid(0x2B21), "IDD Status");
            CharacteristicNames.Add(new Uuid(0x2B22), "IDD Annunciation Status");
            CharacteristicNames.Add(new Uuid(0x2B23), "IDD Features");
            CharacteristicNames.Add(new Uuid(0x2B24), "IDD Status Reader Control Point");
            CharacteristicNames.Add(new Uuid(0x2B25), "IDD Command Control Point");
            CharacteristicNames.Add(new Uuid(0x2B26), "IDD Command Data");
            CharacteristicNames.Add(new Uuid(0x2B27), "IDD Record Access Control Point");
            CharacteristicNames.Add(new Uuid(0x2B28), "IDD History Data");
            CharacteristicNames.Add(new Uuid(0x2B29), "Client Supported Features");
            CharacteristicNames.Add(new Uuid(0x2B2A), "Database Hash");
            CharacteristicNames.Add(new Uuid(0x2B2B), "BSS Control Point");
            CharacteristicNames.Add(new Uuid(0x2B2C), "BSS Response");
            CharacteristicNames.Add(new Uuid(0x2B2D), "Emergency ID");
            CharacteristicNames.Add(new Uuid(0x2B2E), "Emergency Text");
            // The keys jump from 0x2B2E to 0x2B34, so 0x2B2F to 0x2B33 have no names.
            CharacteristicNames.Add(new Uuid(0x2B34), "Enhanced Blood Pressure Measurement");
            CharacteristicNames.Add(new Uuid(0x2B35), "Enhanced Intermediate Cuff Pressure");
            CharacteristicNames.Add(new Uuid(0x2B36), "Blood Pressure Record");
            // 0x2B37 is absent, so the keys run from 0x2B36 straight to 0x2B38.
            CharacteristicNames.Add(new Uuid(0x2B38), "BR-EDR Handover Data");
            CharacteristicNames.Add(new Uuid(0x2B39), "Bluetooth SIG Data");
            CharacteristicNames.Add(new Uuid(0x2B3A), "Server Supported Features");
            CharacteristicNames.Add(new Uuid(0x2B3B), "Physical Activity Monitor Features");
            CharacteristicNames.Add(new Uuid(0x2B3C), "General Activity Instantaneous Data");
            CharacteristicNames.Add(new Uuid(0x2B3D), "General Activity Summary Data");
            CharacteristicNames.Add(new Uuid(0x2B3E), "CardioRespiratory Activity Instantaneous Data");
            CharacteristicNames.Add(new Uuid(0x2B3F), "CardioRespiratory Activity Summary Data");
            CharacteristicNames.Add(new Uuid(0x2B40), "Step Counter Activity Summary Data");
            CharacteristicNames.Add(new Uuid(0x2B41), "Sleep Activity Instantaneous Data");
            CharacteristicNames.Add(new Uuid(0x2B42), "Sleep Activity Summary Data");
            CharacteristicNames.Add(new Uuid(0x2B43), "Physical Activity Monitor Control Point");
            CharacteristicNames.Add(new Uuid(0x2B44), "Activity Current Session");
            CharacteristicNames.Add(new Uuid(0x2B45), "Physical Activity Session Descriptor");
            CharacteristicNames.Add(new Uuid(0x2B46), "Preferred Units");
            CharacteristicNames.Add(new Uuid(0x2B47), "High Resolution Height");
            CharacteristicNames.Add(new Uuid(0x2B48), "Middle Name");
            CharacteristicNames.Add(new Uuid(0x2B49), "Stride Length");
            CharacteristicNames.Add(new Uuid(0x2B4A), "Handedness");
            CharacteristicNames.Add(new Uuid(0x2B4B), "Device Wearing Position");
            CharacteristicNames.Add(new Uuid(0x2B4C), "Four Zone Heart Rate Limits");
            CharacteristicNames.Add(new Uuid(0x2B4D), "High Intensity Exercise Threshold");
            CharacteristicNames.Add(new Uuid(0x2B4E), "Activity Goal");
            CharacteristicNames.Add(new Uuid(0x2B4F), "Sedentary Interval Notification");
            CharacteristicNames.Add(new Uuid(0x2B50), "Caloric Intake");
            CharacteristicNames.Add(new Uuid(0x2B51), "TMAP Role");
            // This is the largest jump in the 16-bit keys, from 0x2B51 to 0x2B77. The 37 numbers
            // 0x2B52 to 0x2B76 (0x76 − 0x52 + 1 = 0x25 = 37) all fail to resolve.
            CharacteristicNames.Add(new Uuid(0x2B77), "Audio Input State");
            CharacteristicNames.Add(new Uuid(0x2B78), "Gain Settings Attribute");
            CharacteristicNames.Add(new Uuid(0x2B79), "Audio Input Type");
            CharacteristicNames.Add(new Uuid(0x2B7A), "Audio Input Status");
            CharacteristicNames.Add(new Uuid(0x2B7B), "Audio Input Control Point");
            CharacteristicNames.Add(new Uuid(0x2B7C), "Audio Input Description");
            CharacteristicNames.Add(new Uuid(0x2B7D), "Volume State");
            CharacteristicNames.Add(new Uuid(0x2B7E), "Volume Control Point");
            CharacteristicNames.Add(new Uuid(0x2B7F), "Volume Flags");
            CharacteristicNames.Add(new Uuid(0x2B80), "Volume Offset State");
            CharacteristicNames.Add(new Uuid(0x2B81), "Audio Location");
            CharacteristicNames.Add(new Uuid(0x2B82), "Volume Offset Control Point");
            CharacteristicNames.Add(new Uuid(0x2B83), "Audio Output Description");
            CharacteristicNames.Add(new Uuid(0x2B84), "Set Identity Resolving Key");
            CharacteristicNames.Add(new Uuid(0x2B85), "Coordinated Set Size");
            CharacteristicNames.Add(new Uuid(0x2B86), "Set Member Lock");
            CharacteristicNames.Add(new Uuid(0x2B87), "Set Member Rank");
            // The keys jump from 0x2B87 to 0x2B8E, leaving 0x2B88 to 0x2B8D without entries.
            CharacteristicNames.Add(new Uuid(0x2B8E), "Device Time Feature");
            CharacteristicNames.Add(new Uuid(0x2B8F), "Device Time Parameters");
            CharacteristicNames.Add(new Uuid(0x2B90), "Device Time");
            CharacteristicNames.Add(new Uuid(0x2B91), "Device Time Control Point");
            CharacteristicNames.Add(new Uuid(0x2B92), "Time Change Log Data");
            CharacteristicNames.Add(new Uuid(0x2B93), "Media Player Name");
            CharacteristicNames.Add(new Uuid(0x2B94), "Media Player Icon Object ID");
            CharacteristicNames.Add(new Uuid(0x2B95), "Media Player Icon URL");
            CharacteristicNames.Add(new Uuid(0x2B96), "Track Changed");
            CharacteristicNames.Add(new Uuid(0x2B97), "Track Title");
            CharacteristicNames.Add(new Uuid(0x2B98), "Track Duration");
            CharacteristicNames.Add(new Uuid(0x2B99), "Track Position");
            CharacteristicNames.Add(new Uuid(0x2B9A), "Playback Speed");
            CharacteristicNames.Add(new Uuid(0x2B9B), "Seeking Speed");
            CharacteristicNames.Add(new Uuid(0x2B9C), "Current Track Segments Object ID");
            CharacteristicNames.Add(new Uuid(0x2B9D), "Current Track Object ID");
            CharacteristicNames.Add(new Uuid(0x2B9E), "Next Track Object ID");
            CharacteristicNames.Add(new Uuid(0x2B9F), "Parent Group Object ID");
            CharacteristicNames.Add(new Uuid(0x2BA0), "Current Group Object ID");
            CharacteristicNames.Add(new Uuid(0x2BA1), "Playing Order");
            CharacteristicNames.Add(new Uuid(0x2BA2), "Playing Orders Supported");
            CharacteristicNames.Add(new Uuid(0x2BA3), "Media State");
            CharacteristicNames.Add(new Uuid(0x2BA4), "Media Control Point");
            CharacteristicNames.Add(new Uuid(0x2BA5), "Media Control Point Opcodes Supported");
            CharacteristicNames.Add(new Uuid(0x2BA6), "Search Results Object ID");
            CharacteristicNames.Add(new Uuid(0x2BA7), "Search Control Point");
            // 0x2BA8 is absent, so the keys run from "Search Control Point" at 0x2BA7 straight to
            // 0x2BA9.
            CharacteristicNames.Add(new Uuid(0x2BA9), "Media Player Icon Object Type");
            CharacteristicNames.Add(new Uuid(0x2BAA), "Track Segments Object Type");
            CharacteristicNames.Add(new Uuid(0x2BAB), "Track Object Type");
            CharacteristicNames.Add(new Uuid(0x2BAC), "Group Object Type");
            CharacteristicNames.Add(new Uuid(0x2BAD), "Constant Tone Extension Enable");
            CharacteristicNames.Add(new Uuid(0x2BAE), "Advertising Constant Tone Extension Minimum Length");
            CharacteristicNames.Add(new Uuid(0x2BAF), "Advertising Constant Tone Extension Minimum Transmit Count");
            CharacteristicNames.Add(new Uuid(0x2BB0), "Advertising Constant Tone Extension Transmit Duration");
            CharacteristicNames.Add(new Uuid(0x2BB1), "Advertising Constant Tone Extension Interval");
            CharacteristicNames.Add(new Uuid(0x2BB2), "Advertising Constant Tone Extension PHY");
            CharacteristicNames.Add(new Uuid(0x2BB3), "Bearer Provider Name");
            CharacteristicNames.Add(new Uuid(0x2BB4), "Bearer UCI");
            CharacteristicNames.Add(new Uuid(0x2BB5), "Bearer Technology");
            CharacteristicNames.Add(new Uuid(0x2BB6), "Bearer URI Schemes Supported List");
            CharacteristicNames.Add(new Uuid(0x2BB7), "Bearer Signal Strength");
            CharacteristicNames.Add(new Uuid(0x2BB8), "Bearer Signal Strength Reporting Interval");
            CharacteristicNames.Add(new Uuid(0x2BB9), "Bearer List Current Calls");
            CharacteristicNames.Add(new Uuid(0x2BBA), "Content Control ID");
            CharacteristicNames.Add(new Uuid(0x2BBB), "Status Flags");
            CharacteristicNames.Add(new Uuid(0x2BBC), "Incoming Call Target Bearer URI");
            CharacteristicNames.Add(new Uuid(0x2BBD), "Call State");
            CharacteristicNames.Add(new Uuid(0x2BBE), "Call Control Point");
            CharacteristicNames.Add(new Uuid(0x2BBF), "Call Control Point Optional Opcodes");
            CharacteristicNames.Add(new Uuid(0x2BC0), "Termination Reason");
            CharacteristicNames.Add(new Uuid(0x2BC1), "Incoming Call");
            CharacteristicNames.Add(new Uuid(0x2BC2), "Call Friendly Name");
            CharacteristicNames.Add(new Uuid(0x2BC3), "Mute");
            // Short forms such as "ASE" and "PAC" are kept as given in the names. Nothing here
            // expands them, so a display that shows the value shows the abbreviation.
            CharacteristicNames.Add(new Uuid(0x2BC4), "Sink ASE");
            CharacteristicNames.Add(new Uuid(0x2BC5), "Source ASE");
            CharacteristicNames.Add(new Uuid(0x2BC6), "ASE Control Point");
            CharacteristicNames.Add(new Uuid(0x2BC7), "Broadcast Audio Scan Control Point");
            CharacteristicNames.Add(new Uuid(0x2BC8), "Broadcast Receive State");
            CharacteristicNames.Add(new Uuid(0x2BC9), "Sink PAC");
            CharacteristicNames.Add(new Uuid(0x2BCA), "Sink Audio Locations");
            CharacteristicNames.Add(new Uuid(0x2BCB), "Source PAC");
            CharacteristicNames.Add(new Uuid(0x2BCC), "Source Audio Locations");
            CharacteristicNames.Add(new Uuid(0x2BCD), "Available Audio Contexts");
            CharacteristicNames.Add(new Uuid(0x2BCE), "Supported Audio Contexts");
            CharacteristicNames.Add(new Uuid(0x2BCF), "Ammonia Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD0), "Carbon Monoxide Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD1), "Methane Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD2), "Nitrogen Dioxide Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD3), "Non-Methane Volatile Organic Compounds Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD4), "Ozone Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD5), "Particulate Matter - PM1 Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD6), "Particulate Matter - PM2.5 Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD7), "Particulate Matter - PM10 Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD8), "Sulfur Dioxide Concentration");
            CharacteristicNames.Add(new Uuid(0x2BD9), "Sulfur Hexafluoride Concentration");
            CharacteristicNames.Add(new Uuid(0x2BDA), "Hearing Aid Features");
            CharacteristicNames.Add(new Uuid(0x2BDB), "Hearing Aid Preset Control Point");
            // This is the last 16-bit key: 0x2BDC is 11228 decimal, which is 0x2B00 (11008) plus
            // 0xDC (220). The 16-bit keys therefore span 10752 to 11228. Only the numbers written
            // above resolve inside that span, and none resolve outside it.
            CharacteristicNames.Add(new Uuid(0x2BDC), "Active Preset Index");
         
            // Assigned numbers defined by Nordic Semiconductor
            CharacteristicNames.Add(new Uuid("00001531-1212-efde-1523-785feabcd123"), "Nordic Basic DFU Control Point");
            // The three text keys differ only in their first group of digits. A change to any
            // other group still produces a distinct key that Add accepts without error, because
            // only a key equal to one already present throws.
            CharacteristicNames.Add(new Uuid("00001532-1212-efde-1523-785feabcd123"), "Nordic Basic DFU Packet");
            // This is the last entry. After it the method returns with the whole table in place.
            // The member's type exposes Add, so other code that holds CharacteristicNames can
            // still add entries later, and the same duplicate-key rule applies then.
            CharacteristicNames.Add(new Uuid("00001534-1212-efde-1523-785feabcd123"), "Nordic Basic DFU Version");

        }
    }
}
