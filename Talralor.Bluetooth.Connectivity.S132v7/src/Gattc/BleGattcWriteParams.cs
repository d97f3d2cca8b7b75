/*
 * Holds the fields for a GATT client write. Encode writes them as operation, flags, handle,
 * offset, data length, a data presence byte and then the data itself.
 */
using System;
using Talralor.Bluetooth.Connectivity.S132v7.Gatt;
using Talralor.Bluetooth.Core;

namespace Talralor.Bluetooth.Connectivity.S132v7.Gattc
{
    public class BleGattcWriteParams
        : IEncodable
    {
        public BleGattOp WriteOperation { get; set; }
        public BleGattExecWriteFlag Flags { get; set; }
        public ushort Handle { get; set; }
        public ushort Offset { get; set; }
        public byte[] Data { get; set; }

        /// <summary>
        /// New instances start at offset 0 with the prepared-write cancel flag.
        /// </summary>
        public BleGattcWriteParams()
        {
            Offset = 0;
            Flags = BleGattExecWriteFlag.BLE_GATT_EXEC_WRITE_FLAG_PREPARED_CANCEL;
        }

        public DataBlock Encode()
        {
            DataBlock block = new DataBlock();

            block.Add((byte)WriteOperation);
            block.Add((byte)Flags);
            block.Add(Handle);
            block.Add(Offset);

            // With data, the length and a byte of 1 come before the bytes. With null, only a zero
            // length and a byte of 0 are written.
            if (Data != null)
            {
                block.Add((ushort)Data.Length);
                block.Add((byte)1);
                block.Add(Data);
            }
            else
            {
                block.Add((ushort)0);
                block.Add((byte)0);
            }

            return block;
        }
    }
}
