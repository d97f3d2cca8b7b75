namespace Talralor.Bluetooth.Core.Gap
{
    /// <summary>
    /// Event_Type of the HCI LE Advertising Report event. The shorter names are the same values
    /// under the spellings some callers use.
    /// </summary>
    public enum AdvertisingReportEventType
    {
        ConnectableUndirectedAdvertising = 0x00,
        ConnectableDirectedAdvertising = 0x01,
        ScannableUndirectedAdvertising = 0x02,
        NonConnectableUndirectedAdvertising = 0x03,
        ScanResponse = 0x04,

        ConScanableUndirected = ConnectableUndirectedAdvertising,
        ScanableUndirected = ScannableUndirectedAdvertising,
        NonConnectableUndirected = NonConnectableUndirectedAdvertising
    }
}
