/*
 * Holds a GATT client connection setting and encodes it as the tag byte followed by the
 * write-command transmit queue size.
 */
namespace Talralor.Bluetooth.Connectivity.S132v5.Gattc
{
    public class BleGattcConnCfg : BleConnCfg
    {
        public byte WriteCmdTxQueueSize { get; set; }

        public BleGattcConnCfg(byte connCfgTag)
             : base(connCfgTag)
        {
            WriteCmdTxQueueSize = 1;
        }

        public override DataBlock Encode()
        {
            return new DataBlock() { ConnCfgTag, WriteCmdTxQueueSize  };
        }
    }
}
