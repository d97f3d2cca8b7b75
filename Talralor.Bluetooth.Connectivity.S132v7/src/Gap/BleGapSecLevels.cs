namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Security levels 1 to 4 of a security mode, packed into bits 0 to 3 of one byte.
    /// </summary>
    public class BleGapSecLevels : IEncodable
    {
        public bool Lv1 { get; set; }
        public bool Lv2 { get; set; }
        public bool Lv3 { get; set; }
        public bool Lv4 { get; set; }

        public BleGapSecLevels()
        {
        }

        public BleGapSecLevels(byte[] data, ref int offset)
        {
            byte value = data[offset++];
            Lv1 = (value & 0x01) != 0;
            Lv2 = (value & 0x02) != 0;
            Lv3 = (value & 0x04) != 0;
            Lv4 = (value & 0x08) != 0;
        }

        public DataBlock Encode()
        {
            return new DataBlock { (byte)((Lv1 ? 0x01 : 0) | (Lv2 ? 0x02 : 0) | (Lv3 ? 0x04 : 0) | (Lv4 ? 0x08 : 0)) };
        }

        public override string ToString()
        {
            return string.Format("Lv1:{0} Lv2:{1} Lv3:{2} Lv4:{3}", Lv1, Lv2, Lv3, Lv4);
        }
    }
}
