using Talralor.DotNETLibrary.Utility;
using Talralor.Bluetooth.Core;
using System;
using System.Collections.Generic;

namespace Talralor.Bluetooth.Hci.Common
{
    /// <summary>
    /// Represents a sequence of bytes used for parameters, advertising data, scan response data and events.
    /// </summary>
    public class DataBlock : List<byte>
    {
        /// <summary>
        /// Add a block to the end of the sequence.
        /// </summary>
        public void Add(DataBlock block)
        {
            this.AddRange(block);
        }

        /// <summary>
        /// Add a boolean value to the end of the sequence.
        /// </summary>
        public void Add(bool value)
        {
            Add(value ? (Byte)0x01 : (Byte)0x00);
        }

        /// <summary>
        /// Add a byte value to the end of the sequence.
        /// </summary>
        public void Add(Byte value)
        {
            base.Add(value);
        }

        /// <summary>
        /// Add a short value to the end of the sequence.
        /// </summary>
        public void Add(Int16 value)
        {
            // A signed value is written in two's complement, so -2 adds FE FF.
            Byte[] data = new Byte[2];
            BufferAccess.WriteInt16LittleEndian(value, data, 0);
            AddRange(data);
        }

        /// <summary>
        /// Add a ushort value to the end of the sequence.
        /// </summary>
        public void Add(UInt16 value)
        {
            // 0x1234 is appended as 34 12.
            Byte[] data = new Byte[2];
            BufferAccess.WriteUInt16LittleEndian(value, data, 0);
            AddRange(data);
        }

        /// <summary>
        /// Add a int value to the end of the sequence.
        /// </summary>
        public void Add(Int32 value)
        {
            // 0x01020304 is appended as 04 03 02 01.
            Byte[] data = new Byte[4];
            BufferAccess.WriteInt32LittleEndian(value, data, 0);
            AddRange(data);
        }

        /// <summary>
        /// Add a 32-bit unsigned integer value to the end of the sequence.
        /// </summary>
        public void Add(UInt32 value)
        {
            Byte[] data = new Byte[4];
            BufferAccess.WriteUInt32LittleEndian(value, data, 0);
            AddRange(data);
        }

        /// <summary>
        /// Add a byte array to the end of the sequence.
        /// </summary>
        public void Add(Byte[] value)
        {
            AddRange(value);
        }

        /// <summary>
        /// Add an ushort array to the end of the sequence.
        /// </summary>
        public void Add(UInt16[] value)
        {
            // Each element is appended in order as two little-endian bytes, so an array of n
            // values adds 2n bytes.
            foreach (UInt16 element in value)
            {
                Add(element);
            }
        }

        /// <summary>
        /// Add an unint array to the end of the sequence.
        /// </summary>
        public void Add(UInt32[] value)
        {
            foreach (UInt32 element in value)
            {
                Add(element);
            }
        }

        /// <summary>
        /// Add a list of bytes to the end of the sequence.
        /// </summary>
        public void Add(List<Byte> value)
        {
            foreach (Byte element in value)
            {
                Add(element);
            }
        }

        /// <summary>
        /// Add an encodable element to the end of the sequence.
        /// </summary>
        public void Add(IEncodable value)
        {
            // The result of value.Encode() is appended exactly as returned, without reordering.
            AddRange(value.Encode());
        }
    }
}
