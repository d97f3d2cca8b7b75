/*
 * Pairs a device name with the security mode required to write it, and encodes both for
 * transmission.
 */
using System.Text;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapDeviceName : IEncodable
    {
        public BleGapConnSecMode WritePerm { get; set; }
        public string Name { get; set; }

        public BleGapDeviceName(string name, BleGapConnSecMode writePerm)
        {
            Name = name;
            WritePerm = writePerm;
        }

        public DataBlock Encode()
        {
            // Layout: packed permission byte, a zero byte, a one-byte name length, then the ASCII
            // name bytes.
            return new DataBlock { (IEncodable) WritePerm, (byte) 0, (byte) Name.Length, Encoding.ASCII.GetBytes(Name) };
        }
    }
}
