namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Keys to distribute, packed into bits 0 to 3 of one byte: encryption key, identity key,
    /// signing key, link key.
    /// </summary>
    public class BleGapSecKdist : IEncodable
    {
        public bool Enc { get; set; }
        public bool Id { get; set; }
        public bool Sign { get; set; }
        public bool Link { get; set; }

        public BleGapSecKdist()
        {
        }

        public BleGapSecKdist(bool enc, bool id, bool sign, bool link)
        {
            Enc = enc;
            Id = id;
            Sign = sign;
            Link = link;
        }

        public BleGapSecKdist(byte[] data, ref int offset)
        {
            byte value = data[offset++];
            Enc = (value & 0x01) != 0;
            Id = (value & 0x02) != 0;
            Sign = (value & 0x04) != 0;
            Link = (value & 0x08) != 0;
        }

        public DataBlock Encode()
        {
            return new DataBlock { (byte)((Enc ? 0x01 : 0) | (Id ? 0x02 : 0) | (Sign ? 0x04 : 0) | (Link ? 0x08 : 0)) };
        }

        public override string ToString()
        {
            return string.Format("Enc:{0} Id:{1} Sign:{2} Link:{3}", Enc, Id, Sign, Link);
        }
    }
}
