namespace Talralor.Bluetooth.DirectTestMode
{
    /// <summary>
    /// USB identifiers of the Bluegiga adapters listed as HID interfaces.
    /// </summary>
    public static class BluegigaUsbDevice
    {
        public const int VID = 0x2458;
        public const int PID = 0x0001;
    }
}
