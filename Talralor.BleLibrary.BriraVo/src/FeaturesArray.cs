using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Used to carry a fixed length byte array.
    /// </summary>
    public class FeaturesArray : IEncodable
    {
        /// <summary>
        /// The number of bytes expected in the array.
        /// </summary>
        static public readonly int ArrayLength;
        /// <summary>
        /// The byte array.
        /// </summary>
        public byte[] ArrayInst { get; private set; }

        // Wire alignment
        static public int Alignment
        {
            // Byte arrays need no padding in front of them.
            get { return 1; }
        }

        /// <summary>
        /// Construct a new instance from the given data.
        /// </summary>
        /// <param name="data">Bytes to use as the value.</param>
        public FeaturesArray(byte[] data)
        {
            this.ArrayInst = data;
        }

        /// <summary>
        /// Construct a new instance from a DataBlock.
        /// </summary>
        /// <param name="data">DataBlock to read the value from.</param>
        /// <param name="offset">Offset into the Datablock</param>
        public FeaturesArray(byte[] data, ref int offset)
        {
            // With a divisor of 1 this leaves the offset unchanged.
            offset = (offset + 1 - 1) / 1;
            // Takes every byte from the offset to the end of the buffer, so this field has to come
            // last in a message.
            this.ArrayInst = new byte[(data.Length - offset) / 1];
            Array.Copy(data, offset, this.ArrayInst, 0, this.ArrayInst.Length);
            // Advances by the whole buffer length, not by the bytes copied, so the offset ends up
            // past the end of the data.
            offset += data.Length;
        }

        /// <summary>
        /// Encode the data in this object to the wire format.
        /// Note: The array will not be zero terminated.
        /// </summary>
        public DataBlock Encode()
        {
            // Writes the bytes as they are, with no length prefix and no terminator.
            return new DataBlock(){this.ArrayInst};
        }
    }
}
