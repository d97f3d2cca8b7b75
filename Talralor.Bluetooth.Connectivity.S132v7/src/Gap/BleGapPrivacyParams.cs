namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    /// <summary>
    /// Privacy settings: mode, private address type, address cycle in seconds, then the device
    /// IRK behind a presence byte (absent: the softdevice uses its own).
    /// </summary>
    public class BleGapPrivacyParams : IEncodable
    {
        public BleGapPrivacyModes PrivacyMode { get; set; }
        public byte PrivateAddrType { get; set; }
        public ushort PrivateAddrCycleS { get; set; }
        public BleGapIrk DeviceIrk { get; set; }

        public BleGapPrivacyParams()
        {
        }

        public BleGapPrivacyParams(byte[] data, ref int offset)
        {
            PrivacyMode = (BleGapPrivacyModes)data[offset++];
            PrivateAddrType = data[offset++];
            PrivateAddrCycleS = Talralor.DotNETLibrary.Utility.BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;
            if (data[offset++] == 1)
            {
                DeviceIrk = new BleGapIrk(data, ref offset);
            }
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock { (byte)PrivacyMode, PrivateAddrType, PrivateAddrCycleS };
            block.AddConditional(DeviceIrk);
            return block;
        }
    }
}
