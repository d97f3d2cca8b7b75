namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    /// <summary>
    /// Preferred transmit and receive PHYs, each a BleGapPhy bit mask of one byte, tx first.
    /// </summary>
    public class BleGapPhys : IEncodable
    {
        public BleGapPhy TxPhys { get; set; }
        public BleGapPhy RxPhys { get; set; }

        public BleGapPhys()
        {
        }

        public BleGapPhys(BleGapPhy txPhys, BleGapPhy rxPhys)
        {
            TxPhys = txPhys;
            RxPhys = rxPhys;
        }

        public BleGapPhys(byte[] data, ref int offset)
        {
            TxPhys = (BleGapPhy)data[offset++];
            RxPhys = (BleGapPhy)data[offset++];
        }

        public DataBlock Encode()
        {
            return new DataBlock { (byte)TxPhys, (byte)RxPhys };
        }

        public override string ToString()
        {
            return string.Format("Tx:{0} Rx:{1}", TxPhys, RxPhys);
        }
    }
}
