namespace Talralor.Bluetooth.Hci.Protocol
{
    /// <summary>
    /// Subevent codes carried in the first parameter byte of an LE Meta event (Bluetooth Core
    /// Specification, Vol 4, Part E, 7.7.65).
    /// </summary>
    public enum LeMetaSubEvent : byte
    {
        LEConnectionComplete = 0x01,
        LEAdvertisingReport = 0x02,
        LEConnectionUpdateComplete = 0x03,
        LEReadRemoteFeaturesComplete = 0x04,
        LELongTermKeyRequest = 0x05,
        LERemoteConnectionParameterRequest = 0x06,
        LEDataLengthChange = 0x07,
        LEReadLocalP256PublicKeyComplete = 0x08,
        LEGenerateDHKeyComplete = 0x09,
        LEEnhancedConnectionComplete = 0x0A,
        LEPhyUpdateComplete = 0x0C,
        LEExtendedAdvertisingReport = 0x0D,
        LEChannelSelectionAlgorithm = 0x14
    }
}
