/*
 * Decodes one advertising report from an event buffer into an immutable event holding the report
 * type, peer address, optional payload and signal strength, and formats it for display. Decode is
 * the only way to build one because the constructor is private. It reads the fields in wire order
 * and moves the caller's offset past the whole report, even when the peer filter rejects it and
 * null is returned. A caller can therefore decode several reports back to back.
 */
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.Bluetooth.Core.Hci;
using Talralor.DotNETLibrary.Utility;
using System;
using System.Text;

namespace Talralor.Bluetooth.Hci.Common
{
    public class AdvertisingReportEvent : BleEvent
    {
        private readonly BluetoothAddress peerAddress;
        private readonly sbyte rssi;
        private readonly AdvertisingReportEventType type;
        private readonly byte[] data;

        public BluetoothAddress PeerAddress { get { return peerAddress; } }
        public sbyte Rssi { get { return rssi; } }
        public bool ScanResponse { get { return Type == AdvertisingReportEventType.ScanResponse; } }
        public AdvertisingReportEventType Type { get { return type; } }
        public byte[] Data { get { return data; } }

        private AdvertisingReportEvent(AdvertisingReportEventType type, BluetoothAddress peerAddress, byte[] data, sbyte rssi)
            : base(BleEventId.AdvertisingReport)
        {
            this.type = type;
            this.peerAddress = peerAddress;
            this.data = data;
            this.rssi = rssi;
        }

        protected override string GetEventInfo()
        {
            StringBuilder result = new StringBuilder();
            result.AppendFormat("Peer:{0}", PeerAddress);
            // Each separator check passes because text was just appended, so the fields are always
            // joined by a comma and a space.
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Rssi:{0}", Rssi);
            if (result.Length > 0) { result.Append(", "); }
            result.AppendFormat("Type:{0}", Type);
            if (result.Length > 0) { result.Append(", "); }
            if ((Data != null) && (Data.Length > 0))
            {
                result.AppendFormat("Data:{0}", BinaryString.ToString(Data));
            }
            else
            {
                result.AppendFormat("Data:-");
            }
            return result.ToString();
        }

        /// <summary>
        /// Layout from offset: a type byte, seven address bytes read by BluetoothAddressCodec, a
        /// length byte, the payload, then one rssi byte. With offset 0 and length 3, the payload is
        /// bytes 9 to 11, rssi is byte 12 and offset ends at 13.
        /// </summary>
        internal static AdvertisingReportEvent Decode(byte[] data, ref int offset, Func<BluetoothAddress, bool> peerFilter)
        {
            AdvertisingReportEventType type = (AdvertisingReportEventType)data[offset++];
            BluetoothAddress peerAddress = BluetoothAddressCodec.Decode(data, ref offset);
            byte length = data[offset++];
            // A rejected report still moves offset past its payload and rssi, so the next report
            // is read from its own first byte.
            if ((peerFilter != null) && (!peerFilter(peerAddress)))
            {
                //Skip this advertising report (which means that we must not handle the post-condition)
                offset += length;
                offset += 1;    //Skip rssi
                return null;
            }
            byte[] eventData = null;
            // A zero length leaves Data null, which GetEventInfo prints as Data:-.
            if (length != 0)
            {
                eventData = new byte[length];
                Array.Copy(data, offset, eventData, 0, length);
                offset += length;
            }
            // The byte is reinterpreted as signed, so 0xC4 gives -60.
            sbyte rssi = (sbyte)data[offset++];
            return new AdvertisingReportEvent(type, peerAddress, eventData, rssi);
        }
    }
}
