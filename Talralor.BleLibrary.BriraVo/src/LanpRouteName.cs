using System;

namespace Talralor.BleLibrary.BriraVo.Driver.Ceva
{
    /// <summary>
    /// Layout of a route name: a one-byte Length, then Name starting at the next multiple of
    /// ByteArray.Alignment, then zero padding up to Alignment when encoded.
    /// </summary>
    public class LanpRouteName : IEncodable
    {
        /// <summary>
        /// The alignment of a generated instance.
        ///
        /// The alignment corresponds to the maximum alignment of the fields.
        /// </summary>
        public static int Alignment
        {
            get
            {
                // The inner Max(1, 1) is the Length field's alignment; the result is never below
                // 1, so the modulo and rounding steps that use it cannot divide by zero.
                int alignment = System.Math.Max(System.Math.Max(1, 1), ByteArray.Alignment);
                return alignment;
            }
        }

        /// <summary>
        /// Length (Alignment 1)
        /// </summary>
        private byte _length;

        /// <summary>
        /// Name (Alignment ByteArray.Alignment)
        /// </summary>
        private ByteArray _name;

        /// <summary>
        /// Length (Alignment 1)
        /// </summary>
        public byte Length
        {
            get
            {
                return _length;
            }
            private set
            {
                _length = value;
            }
        }
        /// <summary>
        /// Name (Alignment ByteArray.Alignment)
        /// </summary>
        public ByteArray Name
        {
            get
            {
                return _name;
            }
            private set
            {
                _name = value;
            }
        }

        /// <summary>
        /// Construct a new instance.
        /// </summary>
        public LanpRouteName(byte length, ByteArray name)
        {
            Length = length;
            Name = name;
        }

        /// <summary>
        /// Construct a new instance and fill it with the contents of a byte array.
        ///
        /// The offset is relative inside the array and should normally be zero.
        /// </summary>
        /// <param name="data">The byte array containing the data.</param>
        /// <param name="offset">The offset where to start reading the data.</param>
        public LanpRouteName(byte[] data, ref int offset)
        {
            Length = Utility.ReadUInt8(data, offset);
            offset += 1;
            // Rounds offset up to the next multiple of ByteArray.Alignment, the same padding
            // Encode inserts. For example, with an alignment of 4, offset 1 becomes 4; with an
            // alignment of 1 it stays 1.
            offset = ((offset + ByteArray.Alignment - 1) / ByteArray.Alignment) * ByteArray.Alignment;
            // ByteArray advances offset itself, so afterwards the caller's offset points past the
            // name.
            Name = new ByteArray(data, ref offset);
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
            // align Length
            while (_result.Count % 1 != 0)
            {
                _result.Add((byte)0x00);
            }
            _result.Add(Length);
            // align Name
            while (_result.Count % ByteArray.Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            // Name must be set; a null Name throws here.
            _result.Add(Name.Encode());
            // add padding at end
            while (_result.Count % Alignment != 0)
            {
                _result.Add((byte)0x00);
            }
            return _result;
        }
    }
}
