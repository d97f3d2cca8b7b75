/*
 * Decodes an advertising report event. The base constructor consumes the leading bytes. Next come
 * two 7-byte address slots, peer then direct, then a signed RSSI byte and a flags byte holding the
 * scan-response bit and the advertising type. A data length byte and a marker byte follow. The
 * payload is copied only when the marker equals 1 and the length is nonzero.
 */
using System;
using System.Text;
using Talralor.Bluetooth.Core;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Connectivity.S132v5.Gap
{
    public class BleGapEvtAdvReport : BleGapEvt
    {
        public BleGapAddress PeerAddress { get; private set; }
        public BleGapAddress DirectAddress { get; private set; }
        public sbyte Rssi { get; private set; }
        public bool ScanResponse { get; private set; }
        public BleGapAdvType Type { get; private set; }
        public byte[] Data { get; private set; }

        /// <summary>
        /// offset arrives by value, so the base constructor and the reads below advance only this
        /// local copy.
        /// </summary>
        public BleGapEvtAdvReport(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            BleGapAddress peerAddress;
            if (BleGapAddress.HasValidBleGapAddress(data, ref offset, out peerAddress))
                PeerAddress = peerAddress;
            else
            {
                // When no valid address is found, an anonymous all-zero address is used and the
                // code skips the 7-byte slot itself.
                PeerAddress = new BleGapAddress(BluetoothAddressType.Anonymous, new byte[6], Endianness.LittleEndian);
                offset += 7;
            }

            BleGapAddress directAddress;
            if (BleGapAddress.HasValidBleGapAddress(data, ref offset, out directAddress))
                DirectAddress = directAddress;
            else
            {
                DirectAddress = new BleGapAddress(BluetoothAddressType.Anonymous, new byte[6], Endianness.LittleEndian);
                offset += 7;
            }

            Rssi = (sbyte)data[offset++];
            // Flags byte: bit 0 is the scan-response flag, and bits 1–2 give the type; 0x05 yields
            // ScanResponse true and type 2.
            ScanResponse = ((data[offset] & 0x01) != 0x00);
            Type = (BleGapAdvType)((data[offset] & 0x06) >> 1);
            offset++;

            var dataLength = data[offset++];
            // Data stays null unless the byte after the length equals 1 and the length is nonzero.
            if (data[offset++] == 1 &&
                dataLength > 0)
            {
                Data = new byte[dataLength];
                Array.Copy(data, offset, Data, 0, dataLength);
            }
            else
                Data = null;
            // The length is skipped even when no data was copied.
            offset = offset + dataLength;
        }

        protected override string GetEventInfo()
        {
            var sb = new StringBuilder();

            sb.AppendFormat("Peer:{0}", PeerAddress);

            // A direct address is shown only when it exists and reports itself valid.
            if (DirectAddress != null && DirectAddress.Valid)
            {
                if (sb.Length > 0) sb.Append(", ");
                sb.AppendFormat("Direct:{0}", DirectAddress);
            }

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Rssi:{0}", Rssi);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("ScanResponse:{0}", ScanResponse);

            if (sb.Length > 0) sb.Append(", ");
            sb.AppendFormat("Type:{0}", Type);

            if (sb.Length > 0) sb.Append(", ");
            if (Data != null)
                sb.AppendFormat("Data:{0}", BinaryString.ToString(Data));
            else
                sb.AppendFormat("Data:-");

            return sb.ToString();
        }
    }
}
