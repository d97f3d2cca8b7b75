/*
 * Parses one report out of an extended advertising report event buffer and wraps it as an
 * immutable event object. Read walks a shared byte array with a by-reference offset, so each call
 * leaves the offset at the start of the next report. It decodes the event type through
 * ReadEventType and the peer address through BluetoothAddressCodec, skips the fields it does not
 * keep, and copies the payload. Reports rejected by the caller's address filter, or carrying an
 * unrecognized type, yield null but still consume their bytes.
 */
using System;
using System.Text;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gap;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Common
{
    public class ExtendedAdvertisingReportEvent : BleEvent
    {
        readonly BluetoothAddress mPeerAddress;
        readonly sbyte mRssi;
        readonly AdvertisingReportEventType mType;
        readonly byte[] mData;

        public BluetoothAddress PeerAddress
        {
            get { return this.mPeerAddress; }
        }

        public sbyte Rssi
        {
            get { return this.mRssi; }
        }

        public bool ScanResponse
        {
            get { return Type == AdvertisingReportEventType.ScanResponse; }
        }

        public AdvertisingReportEventType Type
        {
            get { return this.mType; }
        }

        public byte[] Data
        {
            get { return this.mData; }
        }

        /// <summary>
        /// Private, so instances come only from Read; data is null when the report carried no
        /// payload.
        /// </summary>
        private ExtendedAdvertisingReportEvent(AdvertisingReportEventType type,
            BluetoothAddress peerAddress, byte[] data, sbyte rssi)
            : base(BleEventId.ExtendedAdvertisingReport)
        {
            mType = type;
            mPeerAddress = peerAddress;
            mData = data;
            mRssi = rssi;
        }

        /// <summary>
        /// Every separator check sees a non-empty builder, so fields are always joined by ", "; a
        /// null or empty payload prints as "Data:-".
        /// </summary>
        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();
            sb.AppendFormat("Peer:{0}", PeerAddress);
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Rssi:{0}", Rssi);
            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Type:{0}", Type);
            if (sb.Length > 0) sb.Append(", ");
            if (Data != null && Data.Length > 0)
            {
                sb.AppendFormat("Data:{0}", BinaryString.ToString(Data));
            }
            else
            {
                sb.AppendFormat("Data:-");
            }
            return sb.ToString();
        }

        /// <summary>
        /// Reads the 16-bit little-endian type field and advances offset by 2 whatever the outcome.
        /// Bits are tested in priority order: 0x8 wins over 0x4, which wins over the low two bits.
        /// For example 0x0013 has neither 0x8 nor 0x4 set and low bits 3, giving
        /// ConnectableUndirectedAdvertising. A value like 0x0001 falls to the last branch, which
        /// returns false with a placeholder type.
        /// </summary>
        private static bool ReadEventType(byte[] data, ref int offset, out AdvertisingReportEventType type)
        {
            var eventType = BufferAccess.ReadUInt16LittleEndian(data, offset); offset += 2;

            if ((eventType & 0x8) != 0)
            {
                type = AdvertisingReportEventType.ScanResponse;
                return true;
            }
            if ((eventType & 0x4) != 0)
            {
                type = AdvertisingReportEventType.ConnectableDirectedAdvertising;
                return true;
            }

            if ((eventType & 0x3) == 0x3)
            {
                type = AdvertisingReportEventType.ConnectableUndirectedAdvertising;
                return true;
            }
            else if ((eventType & 0x3) == 0x2)
            {
                type = AdvertisingReportEventType.ScannableUndirectedAdvertising;
                return true;
            }
            else if ((eventType & 0x3) == 0x0)
            {
                type = AdvertisingReportEventType.NonConnectableUndirectedAdvertising;
                return true;
            }
            else
            {
                type = AdvertisingReportEventType.ConnectableUndirectedAdvertising;
                return false;
            }
        }

        internal static ExtendedAdvertisingReportEvent Read(byte[] data, ref int offset, Func<BluetoothAddress,bool> filter)
        {
            AdvertisingReportEventType type;
            var valid = ReadEventType(data, ref offset, out type);
            // The codec advances offset past the address itself, so the fixed skips below start
            // right after it.
            var address = BluetoothAddressCodec.Decode(data, ref offset);
            offset++; // primary phy
            offset++; // secondary phy
            offset++; // advertising set identifier
            offset++; // tx power
            var rssi = (sbyte)data[offset++];
            offset += 2; // periodic advertising interval
            offset += 7; // direct address
            var dataLength = data[offset++];
            // A rejected address still skips its payload so the offset stays aligned for the next
            // report.
            if (filter != null && !filter(address))
            {
                offset += dataLength;
                return null;
            }
            byte[] reportData = null;
            // With a zero length no array is allocated and Data stays null.
            if (dataLength != 0)
            {
                reportData = new byte[dataLength];
                Array.Copy(data, offset, reportData, 0, dataLength);
                offset += dataLength;
            }

            // An invalid type is rejected only after the payload has been consumed, for the same
            // alignment reason.
            if (!valid)
            {
                return null;
            }

            return new ExtendedAdvertisingReportEvent(type, address, reportData, rssi);
        }
    }
}
