using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Fixed-size array of 5 bytes. When decoding, exactly 5 bytes are required. When encoding, a
    /// shorter array is padded with zeros up to 5, and a longer one is rejected.
    /// </summary>
    public class LeChnlMap : IEncodable
    {
        /// <summary>
        /// The length of the array.
        /// </summary>
        public static readonly int ArrayLength = 5;

        /// <summary>
        /// The alignment of a generated instance.
        ///
        /// The alignment corresponds to the maximum alignment of the fields.
        /// </summary>
        public static int Alignment
        {
            get
            {
                int alignment = 1;
                return alignment;
            }
        }

        /// <summary>
        /// Inner array.
        /// </summary>
        private byte[] _arrayInst;

        /// <summary>
        /// Inner array.
        /// </summary>
        public byte[] ArrayInst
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
        public LeChnlMap(byte[] data)
        {
            // This stores the caller's array reference without checking it; its length is only
            // checked in Encode.
            ArrayInst = data;
        }

        /// <summary>
        /// Construct a new instance and fill it with the contents of a byte array.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public LeChnlMap(byte[] data, ref int offset)
        {
            // With an alignment of 1 this rounding leaves offset unchanged.
            offset = ((offset + 1 - 1) / 1) * 1;
            // This rejects input with fewer than 5 bytes left before any byte is copied, so offset
            // is not advanced on failure.
            if (data.Length - offset < ArrayLength)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            ArrayInst = new byte[ArrayLength];
            Array.Copy(data, offset, ArrayInst, 0, ArrayLength);
            offset += ArrayLength;
        }

        /// <summary>
        /// Encode this instance into a byte array.
        ///
        /// The array is padded to a multiple of the alignment with bytes of value zero.
        /// </summary>
        /// <return>The encoded instance.</return>
        public DataBlock Encode()
        {
            DataBlock _result = new DataBlock();
            // An array of more than 5 bytes throws. An empty array encodes as 5 zeros.
            if (ArrayInst.Length > ArrayLength)
            {
                throw new System.ArgumentOutOfRangeException();
            }
            _result.Add(ArrayInst);
            for (int i = ArrayInst.Length; (i) < (ArrayLength); (i)++)
            {
                _result.Add((byte)0x00);
            }
            return _result;
        }
    }
}
