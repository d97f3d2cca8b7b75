namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Scan parameters. Interval and window count 625 us units, the timeout 10 ms units (0 scans
    /// until stopped).
    /// </summary>
    public class BleGapScanParams : IEncodable
    {
        public bool Extended { get; set; }
        public bool ReportIncompleteEvts { get; set; }
        public bool Active { get; set; }
        public byte FilterPolicy { get; set; }
        public BleGapPhy ScanPhys { get; set; }
        public ushort Interval { get; set; }
        public ushort Window { get; set; }
        public ushort Timeout { get; set; }
        public BleGapChMask ChannelMask { get; set; }

        public BleGapScanParams()
        {
            // 160 * 625 us == 100 ms interval, 80 * 625 us == 50 ms window
            Interval = 160;
            Window = 80;
            Timeout = 0;
            ScanPhys = BleGapPhy.BLE_GAP_PHY_1MBPS;
            ChannelMask = new BleGapChMask();
        }

        public DataBlock Encode()
        {
            // Extended in bit 0, incomplete reports in bit 1, active in bit 2 and the filter
            // policy in bits 3 and 4; example: active with policy 0 gives 0x04.
            byte flags = 0x00;
            flags |= (byte)(Extended ? 0x01 : 0);
            flags |= (byte)(ReportIncompleteEvts ? 0x02 : 0);
            flags |= (byte)(Active ? 0x04 : 0);
            flags |= (byte)((FilterPolicy & 0x03) << 3);

            DataBlock block = new DataBlock()
            {
                flags,
                (byte)ScanPhys,
                Interval,
                Window,
                Timeout
            };
            block.Add(ChannelMask);
            return block;
        }

        public override string ToString()
        {
            return string.Format("Active:{0} Interval:{1}ms Window:{2}ms Timeout:{3}ms", Active, 0.625 * Interval, 0.625 * Window, 10 * Timeout);
        }
    }
}
