namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    /// <summary>
    /// Values start at 1, so 0 has no name and a zeroed field does not match either format.
    /// </summary>
    public enum BleGattcAttrInfoFormat
    {
        Format16Bit = 0x01,
        Format128Bit = 0x02
    }
}
