/*
 * Encodes advertising properties as two bytes: the advertising type, then a flag byte with
 * Anonymous in bit 0 and IncludeTxPower in bit 1.
 */
using System;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    public class BleGapAdvProperties
        : IEncodable
    {
        public BleGapAdvType Type { get; set; }
        public bool Anonymous { get; set; }
        public bool IncludeTxPower { get; set; }

        public BleGapAdvProperties()
        {
            Type = BleGapAdvType.BLE_GAP_ADV_TYPE_CONNECTABLE_SCANNABLE_UNDIRECTED;
            Anonymous = false;
            IncludeTxPower = false;
        }

        public DataBlock Encode()
        {
            // Both flags set gives 0x03; neither set gives 0x00.
            byte mask = 0x00;

            if (Anonymous)
                mask |= 0x01;

            if (IncludeTxPower)
                mask |= 0x02;

            return new DataBlock()
            {
                (byte)Type,
                mask
            };

        }
    }
}
