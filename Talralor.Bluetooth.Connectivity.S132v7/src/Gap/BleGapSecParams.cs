namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Pairing parameters: one flag byte (bit 0 bond, bit 1 MITM, bit 2 LESC, bit 3 keypress,
    /// bits 4 to 6 IO capabilities, bit 7 OOB), minimum and maximum key size, then the own and the
    /// peer key distribution, 5 bytes in all.
    /// </summary>
    public class BleGapSecParams : IEncodable
    {
        public bool Bond { get; set; }
        public bool Mitm { get; set; }
        public bool Lesc { get; set; }
        public bool Keypress { get; set; }
        public BleGapIoCaps IoCaps { get; set; }
        public bool Oob { get; set; }
        public byte MinKeySize { get; set; }
        public byte MaxKeySize { get; set; }
        public BleGapSecKdist KdistOwn { get; set; }
        public BleGapSecKdist KdistPeer { get; set; }

        public BleGapSecParams()
        {
            IoCaps = BleGapIoCaps.BLE_GAP_IO_CAPS_NONE;
            MinKeySize = 7;
            MaxKeySize = 16;
            KdistOwn = new BleGapSecKdist();
            KdistPeer = new BleGapSecKdist();
        }

        public BleGapSecParams(byte[] data, ref int offset)
        {
            byte flags = data[offset++];
            Bond = (flags & 0x01) != 0;
            Mitm = (flags & 0x02) != 0;
            Lesc = (flags & 0x04) != 0;
            Keypress = (flags & 0x08) != 0;
            IoCaps = (BleGapIoCaps)((flags >> 4) & 0x07);
            Oob = (flags & 0x80) != 0;
            MinKeySize = data[offset++];
            MaxKeySize = data[offset++];
            KdistOwn = new BleGapSecKdist(data, ref offset);
            KdistPeer = new BleGapSecKdist(data, ref offset);
        }

        public DataBlock Encode()
        {
            byte flags = (byte)((Bond ? 0x01 : 0) | (Mitm ? 0x02 : 0) | (Lesc ? 0x04 : 0) | (Keypress ? 0x08 : 0)
                | (((byte)IoCaps & 0x07) << 4) | (Oob ? 0x80 : 0));
            return new DataBlock { flags, MinKeySize, MaxKeySize, KdistOwn, KdistPeer };
        }

        public override string ToString()
        {
            return string.Format("Bond:{0} Mitm:{1} Lesc:{2} Keypress:{3} IoCaps:{4} Oob:{5} KeySize:{6}-{7} Own:[{8}] Peer:[{9}]",
                Bond, Mitm, Lesc, Keypress, IoCaps, Oob, MinKeySize, MaxKeySize, KdistOwn, KdistPeer);
        }
    }
}
