using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Variable-length array of uint that takes up all remaining data. ArrayLength is never
    /// assigned, so it stays 0 and is not used.
    /// </summary>
    public class ParamArray : IEncodable
    {
        /// <summary>
        /// The length of the array.
        /// </summary>
        public static readonly int ArrayLength;

        /// <summary>
        /// The alignment of a generated instance.
        ///
        /// The alignment corresponds to the maximum alignment of the fields.
        /// </summary>
        public static int Alignment
        {
            get
            {
                int alignment = 4;
                return alignment;
            }
        }

        /// <summary>
        /// Inner array.
        /// </summary>
        private uint[] _arrayInst;

        /// <summary>
        /// Inner array.
        /// </summary>
        public uint[] ArrayInst
        {
            get
            {
                return _arrayInst;
            }
            private set
            {
                _arrayInst = value;
            }
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public ParamArray(uint[] data)
        {
            ArrayInst = data;
        }

        /// <summary>
        /// Construct a new instance and fill it with the contents of a byte array.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public ParamArray(byte[] data, ref int offset)
        {
            // Rounds offset up to a multiple of 4 before reading. For example, offset 5 becomes 8.
            offset = ((offset + 4 - 1) / 4) * 4;
            // Trailing bytes that do not fill a whole uint are ignored. For example, 10 bytes
            // remaining after offset give 2 elements, and offset then advances by 8. If offset
            // lies past the end of the data, the negative length throws.
            ArrayInst = new uint[(data.Length - offset) / 4];
            for (int i = 0; i < ArrayInst.Length; i++)
            {
                ArrayInst[i] = Utility.ReadUInt32LittleEndian(data, offset + i * 4);
            }
            offset += ArrayInst.Length * 4;
        }

        /// <summary>
        /// Encode this instance into a byte array.
        /// </summary>
        /// <return>The encoded instance.</return>
        public DataBlock Encode()
        {
            // This writes the elements with no length prefix and no padding, so the decoder works
            // out the count from the buffer length.
            DataBlock _result = new DataBlock() { ArrayInst };
            return _result;
        }
    }
}
