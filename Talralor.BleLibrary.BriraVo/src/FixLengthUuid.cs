using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Used to carry a fixed length byte array.
    /// </summary>
    public class FixLengthUuid : IEncodable
    {
        /// <summary>
        /// The number of bytes expected in the array.
        /// </summary>
        static public readonly int ArrayLength = 16;
        /// <summary>
        /// The byte array.
        /// </summary>
        public byte[] ArrayInst { get; private set; }

        // Wire alignment
        static public int Alignment
        {
            // UUID bytes can start at any offset.
            get { return 1; }
        }

        /// <summary>
        /// Construct a new instance from the given data.
        /// </summary>
        /// <param name="data">Bytes to use as the value.</param>
        public FixLengthUuid(byte[] data)
        {
            this.ArrayInst = data;
        }

        /// <summary>
        /// Construct a new instance from a DataBlock.
        /// </summary>
        /// <param name="data">DataBlock to read the value from.</param>
        /// <param name="offset">Offset into the Datablock</param>
        public FixLengthUuid(byte[] data, ref int offset)
        {
            // Divides by 1, so the offset is not changed.
            offset = (offset + 1 - 1) / 1;
            // Throws when fewer than 16 bytes remain, so a short buffer never yields a partial
            // UUID.
            if (data.Length - offset < ArrayLength) {
                throw new System.ArgumentOutOfRangeException();
            }
            this.ArrayInst = new byte[ArrayLength];
            Array.Copy(data, offset, this.ArrayInst, 0, ArrayLength);
            // Always consumes exactly 16 bytes.
            offset += ArrayLength;
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// Note: The array will be padded with zeros.
        /// </summary>
        public DataBlock Encode()
        {
            var data = new DataBlock();
            // Arrays longer than 16 bytes are rejected instead of being truncated.
            if (this.ArrayInst.Length > ArrayLength) {
                throw new System.ArgumentOutOfRangeException();
            }
            data.Add(this.ArrayInst);
            // Pads a shorter array with trailing zeros so the output is always 16 bytes; a 2-byte
            // input gets 14 zeros.
            for (int i = this.ArrayInst.Length; i < ArrayLength; i++) {
                data.Add((byte)0);
            }
            return data;
        }
    }
}
