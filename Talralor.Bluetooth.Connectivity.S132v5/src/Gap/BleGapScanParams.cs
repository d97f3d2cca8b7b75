namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    /// <summary>
    /// Scan parameters. Interval and window count 625 us units, the timeout seconds (0 scans
    /// until stopped).
    /// </summary>
    public class BleGapScanParams : IEncodable
    {
        public bool Active { get; set; }
        public bool UseWhitelist { get; set; }
        public bool AdvDirReport { get; set; }
        public ushort Interval { get; set; }
        public ushort Window { get; set; }
        public ushort Timeout { get; set; }

        public BleGapScanParams()
        {
            // 160 * 625 us == 100 ms interval, 80 * 625 us == 50 ms window
            Interval = 160;
            Window = 80;
            Timeout = 0;
        }

        public DataBlock Encode()
        {
            // Active in bit 0, whitelist in bit 1, directed advertising reports in bit 2.
            byte flags = (byte)((Active ? 0x01 : 0) | (UseWhitelist ? 0x02 : 0) | (AdvDirReport ? 0x04 : 0));
            return new DataBlock()
            {
                flags,
                Interval,
                Window,
                Timeout
            };
        }

        public override string ToString()
        {
            return string.Format("Active:{0} Interval:{1}ms Window:{2}ms Timeout:{3}s", Active, 0.625 * Interval, 0.625 * Window, Timeout);
        }
    }
}
