/*
 * Names the advertising data type codes, the one-byte type field of each advertising data
 * structure. A raw type byte becomes a name with a cast.
 */
namespace Talralor.Bluetooth.Core.Gap
{

    // https://developer.bluetooth.org/gatt/characteristics/Pages/CharacteristicsHome.aspx
    // https://www.bluetooth.com/specifications/assigned-numbers/generic-access-profile
    public enum AdvertiseInfoType
    {
        /// <summary>
        /// Codes 0x0B, 0x0C, 0x13, 0x2E–0x3C and 0x3E–0xFE have no member. Casting such a byte
        /// gives an unnamed value, and Enum.IsDefined tells whether a raw byte is known.
        /// </summary>
        Flags = 0x01, // MANDATORY

        Uuid16PartialList = 0x02,
        Uuid16CompleteList = 0x03,
        Uuid32PartialList = 0x04,
        Uuid32CompleteList = 0x05,
        Uuid128PartialList = 0x06,
        Uuid128CompleteList = 0x07,
        ShortedLocalName = 0x08,
        LongLocalName = 0x09, // MANDATORY
        TxPowerLevel = 0x0A,
        ClassOfDevice = 0x0D,
        SimplePairingHash = 0x0E,
        SimplePairingRandomizerR192 = 0x0F,
        DeviceIdOrSecurityManagerTkValue = 0x10,
        SecurityManagerOutOfBandFlags = 0x11,
        SlaveConnectionIntervalRange = 0x12,
        ListOf16BitServiceSolicitationUuids = 0x14,
        ListOf32BitServiceSolicitationUuids = 0x1F,
        ListOf128BitServiceSolicitationUuids = 0x15,
        ServiceData16BitUuid = 0x16,
        ServiceData32BitUuid = 0x20,
        ServiceData128BitUuid = 0x21,
        LeSecureConnectionsConfirmationValue = 0x22,
        LeSecureConnectionsRandomValue = 0x23,
        Uri = 0x24,
        IndoorPositioning = 0x25,
        TransportDiscoveryData = 0x26,
        PublicTargetAddress = 0x17,
        RandomTargetAddress = 0x18,
        Appearance = 0x19, // MANDATORY
        AdvertisingInterval = 0x1A,
        LeBluetoothDeviceAddress = 0x1B,
        LeRole = 0x1C,
        SimplePairingHashC256 = 0x1D,
        SimplePairingRandomizerR256 = 0x1E,
        InformationData3D = 0x3D,
        ManufacturerSpecificData = 0xFF, // MANDATORY

        // Baed on Android' values
        LeSupportedFeatures = 0x27,
        ChannelMapUpdateIndication = 0x28,
        PbAdv = 0x29,
        MeshMessage = 0x2A,
        MeshBeacon = 0x2B,
        BigInfo = 0x2C,
        BroadcastCode = 0x2D
    }
}
