/*
 * Parses a GATT client write response event and renders it as text. After the base class reads the
 * shared status fields, the constructor reads the attribute handle, a one-byte write operation, a
 * 16-bit offset, a 16-bit data length and then that many data bytes, all little-endian.
 * GetEventInfo joins the values into one comma-separated line.
 */
using System;
using System.Text;
using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    public class BleGattcEvtWriteRsp : BleGattcEvtStatus
    {
        public ushort Handle { get; private set; }
        public BleGattOp WriteOperation { get; set; }
        public ushort Offset { get; private set; }
        public byte[] Data { get; private set; }

        /// <summary>
        /// offset arrives by value, so advancing it here never moves the caller's position. This
        /// includes the advance made through the base constructor's ref parameter.
        /// </summary>
        public BleGattcEvtWriteRsp(BleEventId eventId, byte[] data, int offset)
            : base(eventId, data, ref offset)
        {
            Handle = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            WriteOperation = (BleGattOp)data[offset++];
            Offset = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            ushort length = BufferAccess.ReadUInt16LittleEndian(data, offset);
            offset += 2;

            Data = new byte[length];
            Array.Copy(data, offset, Data, 0, length);
            offset += length;
        }

        protected override string GetEventInfo()
        {
            StringBuilder info = new StringBuilder();

            info.AppendFormat("Connection Handle:{0}", ConnectionHandle);

            if (info.Length > 0)
                info.Append(", ");

            info.AppendFormat("GATT Status:{0}", GattStatus);

            if (info.Length > 0)
                info.Append(", ");

            info.AppendFormat("Error Handle:{0}", ErrorHandle);

            if (info.Length > 0)
                info.Append(", ");

            info.AppendFormat("Attribute Handle:{0}", Handle);

            if (info.Length > 0)
                info.Append(", ");

            info.AppendFormat("Operation:{0}", WriteOperation);

            if (info.Length > 0)
                info.Append(", ");

            info.AppendFormat("Offset:{0}", Offset);

            // Data is listed only when it is non-empty, and it is shown after a 0x prefix.
            if ((Data != null) && (Data.Length > 0))
            {
                if (info.Length > 0)
                    info.Append(", ");

                info.AppendFormat("Data:0x{0}", BinaryString.ToString(Data));
            }

            return info.ToString();
        }
    }
}
