using System;
using System.Linq;

namespace Talralor.BleLibrary.Utility
{
    /// <summary>
    /// Results are staged in per-thread static fields, so calls running at the same time do not mix
    /// each other's values.
    /// </summary>
    public static class BeaconDecoder
    {
        const ushort appleCompanyId = 0x004C;  // Apple
        const byte iBeaconDataType = 0x02;     // Identifier for iBeacon (applies only if CompanyID = 0x004C)
        const byte iBeaconDataLength = 0x15;   // data length 21 bytes for iBeacon
        const byte altBeaconFirstByte = 0xbe;  // Identifier for AltBeacon (applies only if CompanyID is not Apple)
        const byte altBeaconSecondByte = 0xac; // Identifier for AltBeacon (applies only if CompanyID is not Apple)

        [ThreadStatic]
        static Guid Uuid;
        [ThreadStatic]
        static ushort Major, Minor;
        [ThreadStatic]
        static sbyte TxPower, DataField; // dataField is a specific data field for AltBeacon

        public static bool TryDecodeBeaconData(byte[] data, ushort identifier, out string beaconinfo)
        {
            beaconinfo = ParsePayload(data, identifier);
            return beaconinfo != null;
        }

        public static string ParsePayload(byte[] data, ushort identifier)
        {
            // Both layouts need bytes 0 to 22; 23 bytes is the shortest iBeacon payload.
            if (data == null || data.Length < 23)
                return null;

            // AltBeacon needs a 24th byte for its data field, so it needs more than 23 bytes where
            // iBeacon needs exactly 23.
            if ((identifier == appleCompanyId && data[0] == iBeaconDataType && data[1] == iBeaconDataLength) // This is an iBeacon
                || (data.Length > 23 && data[0] == altBeaconFirstByte && data[1] == altBeaconSecondByte)) // This is an AltBeacon
            {
                // UUID 
                byte[] uuidstrArr = new byte[16];
                // Guid(byte[]) reads its first 4, then 2, then 2 bytes as little endian, so those
                // groups are reversed to keep the on-air big endian order in the text.
                if (BitConverter.IsLittleEndian)
                {
                    // If the bytes are in little endian order convert them to big endian order.
                    Array.ConstrainedCopy(data, 2, uuidstrArr, 0, 16);
                    Array.Reverse(uuidstrArr, 0, 4);
                    Array.Reverse(uuidstrArr, 4, 2);
                    Array.Reverse(uuidstrArr, 6, 2);
                }
                Uuid = new Guid(uuidstrArr);

                // Major
                byte[] majorArr = new byte[2];
                Array.ConstrainedCopy(data, 18, majorArr, 0, 2);
                if (BitConverter.IsLittleEndian)
                {
                    // If the bytes are in little endian order convert them to big endian order.
                    Array.Reverse(majorArr);
                }
                // Bytes 0x01 0x02 give Major 258 once reversed on a little endian host.
                Major = BitConverter.ToUInt16(majorArr, 0);

                // Minor
                byte[] minorArr = new byte[2];
                Array.ConstrainedCopy(data, 20, minorArr, 0, 2);
                if (BitConverter.IsLittleEndian)
                {
                    // If the bytes are in little endian order convert them to big endian order.
                    Array.Reverse(minorArr);
                }
                Minor = BitConverter.ToUInt16(minorArr, 0);

                // TxPower
                TxPower = (sbyte)data[22];

                // Any other company id was matched by the AltBeacon prefix check.
                if (identifier == appleCompanyId) // IBeacon
                {
                    return $"Beacon: iBeacon, UUID: {Uuid.ToString()}, Major: {Major.ToString()}, Minor: {Minor.ToString()}, TxPower: {TxPower.ToString()}";
                }
                else // AltBeacon
                {
                    // Data Field
                    DataField = (sbyte)data[23];
                    // AltBeacon has no Major or Minor, so the same fields are shown as ID2 and
                    // ID3.
                    return $"Beacon: AltBeacon, ID1: {Uuid.ToString()}, ID2: {Major.ToString()}, ID3: {Minor.ToString()}, TxPower: {TxPower.ToString()}, Data Field: {DataField.ToString()}";
                }
            }
            return null;
        }

    }
}
