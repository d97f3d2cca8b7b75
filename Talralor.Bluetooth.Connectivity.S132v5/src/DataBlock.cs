namespace Talralor.Bluetooth.Connectivity.S132v5
{
    using System.Collections.Generic;
    using Talralor.DotNETLibrary.Utility;

    /// <summary>
    /// Byte buffer whose Add overloads write multi-byte values little-endian.
    /// </summary>
    public class DataBlock : List<byte>
    {
        private const byte TRUE = (byte)1;
        private const byte FALSE = (byte)0;

        /// <summary>
        /// Adds the specified block.
        /// </summary>
        /// <param name="block">The block.</param>
        public void Add(DataBlock block)
        {
            AddRange(block);
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">if set to <c>true</c> [value].</param>
        public void Add(bool value)
        {
            // A bool always takes exactly one byte, 1 or 0.
            Add(value ? TRUE : FALSE);
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Add(byte value)
        {
            base.Add(value);
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Add(ushort value)
        {
            var array = new byte[2];
            // 0x1234 is written as 0x34 0x12.
            BufferAccess.WriteUInt16LittleEndian(value, array, 0);
            AddRange(array);
        }

        /// <summary>
        /// Adds the specified value.
        /// </summary>
        /// <param name="value">The value.</param>
        public void Add(uint value)
        {
            var array = new byte[4];
            // 0x12345678 is written as 0x78 0x56 0x34 0x12.
            BufferAccess.WriteUInt32LittleEndian(value, array, 0);
            AddRange(array);
        }

        /// <summary>
        /// Adds the specified array.
        /// </summary>
        /// <param name="array">The array.</param>
        public void Add(byte[] array)
        {
            AddRange(array);
        }

        /// <summary>
        /// Adds the specified encodable.
        /// </summary>
        /// <param name="encodable">The encodable.</param>
        public void Add(IEncodable encodable)
        {
            AddRange(encodable.Encode());
        }

        /// <summary>
        /// Adds the conditional.
        /// </summary>
        /// <param name="encodable">The encodable.</param>
        public void AddConditional(IEncodable encodable)
        {
            // A presence byte goes first, so a null entry takes one byte (0) and a present one
            // takes 1 followed by its encoding.
            Add(encodable == null ? FALSE : TRUE);
            if (encodable == null)
            {
                return;
            }
            Add(encodable.Encode());
        }
    }
}
