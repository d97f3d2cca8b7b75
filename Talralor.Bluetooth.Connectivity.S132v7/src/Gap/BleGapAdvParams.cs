/*
 * Holds advertising parameters, with defaults set in the constructor. Encode writes them in a
 * fixed order: properties, optional peer address, interval, duration, event limit, channel mask,
 * filter policy, primary and secondary PHY, and a final packed byte.
 */
using System;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gap
{
    public class BleGapAdvParams : IEncodable
    {
        public BleGapAdvProperties Properties { get; set; }
        public BleGapAddress PeerAddress { get; set; }
        public uint Interval { get; set; }
        public ushort Duration { get; set; }
        public byte MaxAdvEvts { get; set; }
        public BleGapChMask ChannelMask { get; set; }
        public BleGapAdvFp FilterPolicy { get; set; }
        public BleGapPhy PrimaryPhy { get; set; }
        public BleGapPhy SecondaryPhy { get; set; }
        public byte SetId { get; set; }
        public bool ScanReqNotification { get; set; }

        public BleGapAdvParams()
        {
            Properties = new BleGapAdvProperties()
            {
                Type = BleGapAdvType.BLE_GAP_ADV_TYPE_CONNECTABLE_SCANNABLE_UNDIRECTED,
                Anonymous = false,
                IncludeTxPower = false
            };

            // Null means no peer address; Encode passes it to AddConditional, not to Add.
            PeerAddress = null;

            // 160 * 625 us == 100 ms
            Interval = 160;

            // Disable timeout
            Duration = 0;

            // Unlimited connectable advertising events
            MaxAdvEvts = 0;
            // A new mask starts with all 40 channel entries false.
            ChannelMask = new BleGapChMask();
            FilterPolicy = BleGapAdvFp.BLE_GAP_ADV_FP_ANY;
            PrimaryPhy = BleGapPhy.BLE_GAP_PHY_AUTO;
            SecondaryPhy = BleGapPhy.BLE_GAP_PHY_AUTO;
            SetId = 0;
            ScanReqNotification = false;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock()
            {
                Properties
            };

            block.AddConditional(PeerAddress);
            block.Add(Interval);
            block.Add(Duration);
            block.Add(MaxAdvEvts);

            block.Add(ChannelMask);
            // The enum values are each cast to a single byte before they are added.
            block.Add((byte)FilterPolicy);

            block.Add((byte)PrimaryPhy);
            block.Add((byte)SecondaryPhy);

            // SetId keeps only its low four bits, and the scan request flag goes into bit 4. SetId
            // 3 with notification on gives 0x03 | 0x10 = 0x13, while SetId 18 is cut down to 2.
            byte setIdAndScanReq = 0x00;
            setIdAndScanReq |= (byte)(SetId & 0x0F);
            setIdAndScanReq |= (byte)((ScanReqNotification ? 1 : 0) << 4 & 0x010);
            block.Add(setIdAndScanReq);

            return block;
        }
    }
}
