namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// Advertising_Type of the HCI LE Set Advertising Parameters command. ADV_* and ConDir are the
    /// same values under the PDU names some callers use. NonConDir (non-connectable directed) has
    /// no legacy advertising type; its value lies outside the range, so a controller rejects it.
    /// </summary>
    public enum AdvertisingType
    {
        ConnectableScannableUndirected = 0x00,
        ConnectableDirectedHighDutyCycle = 0x01,
        ScannableUndirected = 0x02,
        NonConnectableNonScannableUndirected = 0x03,
        ConnectableNonScannableDirected = 0x04,
        NonConDir = 0x05,

        ADV_IND = ConnectableScannableUndirected,
        ADV_DIRECT_IND = ConnectableDirectedHighDutyCycle,
        ConDir = ConnectableDirectedHighDutyCycle,
        ADV_SCAN_IND = ScannableUndirected,
        ADV_NONCONN_IND = NonConnectableNonScannableUndirected
    }
}
