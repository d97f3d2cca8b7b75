/*
 * Connection configuration keyed by a tag from the base class. It is encoded as the tag, the
 * connection count and the event length, in that order; the defaults are one connection and an
 * event length of 3.
 */
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    public class BleGapConnCfg
    : BleConnCfg
    {
        public byte ConnCount;
        public ushort EventLength;

        public BleGapConnCfg(byte connCfgTag)
            : base(connCfgTag)
        {
            ConnCount = 1;
            EventLength = 3;
        }

        public override DataBlock Encode()
        {
            return new DataBlock()
            {
                ConnCfgTag,
                ConnCount,
                EventLength
            };
        }
    }
}
