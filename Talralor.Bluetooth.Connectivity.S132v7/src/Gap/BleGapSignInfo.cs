using System;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Connection signature resolving key (CSRK), 16 bytes.
    /// </summary>
    public class BleGapSignInfo : IEncodable
    {
        public byte[] Csrk { get; private set; }

        public BleGapSignInfo()
        {
            Csrk = new byte[16];
        }

        public BleGapSignInfo(byte[] csrk)
        {
            if (csrk == null)
            {
                throw new ArgumentNullException("csrk");
            }
            Csrk = csrk;
        }

        public BleGapSignInfo(byte[] data, ref int offset)
        {
            Csrk = new byte[16];
            Array.Copy(data, offset, Csrk, 0, 16);
            offset += 16;
        }

        public DataBlock Encode()
        {
            return new DataBlock { Csrk };
        }

        public override string ToString()
        {
            return BitConverter.ToString(Csrk);
        }
    }
}
