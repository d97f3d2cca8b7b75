namespace Talralor.Bluetooth.Connectivity.S132v5
{
    using System;
    using Talralor.DotNETLibrary.Utility;

    /// <summary>
    /// Class representing a UUID.
    /// </summary>
    public class BleUuid : IEncodable
    {
        private ushort m_uuid;
        private byte m_type;

        /// <summary>
        /// Gets the <see cref="m_uuid"/>.
        /// </summary>
        /// <value>The uuid.</value>
        public ushort Uuid
        {
            get { return m_uuid; }
            private set { m_uuid = value; }
        }

        /// <summary>
        /// Gets the <see cref="m_type"/>.
        /// </summary>
        /// <value>The type.</value>
        public byte Type
        {
            get { return m_type; }
            private set { m_type = value; }
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleUuid"/> class.
        /// </summary>
        /// <param name="type">The type. Use 2 or a higher number for a 128 bit UUID.</param>
        /// <param name="uuid">The uuid.</param>
        /// <exception cref="System.ArgumentException">Uuid type must be 2 or higher for 128bit UUID's</exception>
        public BleUuid(byte type, ushort uuid)
        {
            // Types 0 and 1 are rejected here; type 1 is set only by the 16-bit constructor.
            if (type <= 1)
            {
                throw new ArgumentException("Uuid type must be 2 or higher for 128bit UUID's");
            }
            Uuid = uuid;
            Type = type;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleUuid"/> class.
        /// </summary>
        /// <param name="uuid">The uuid.</param>
        public BleUuid(ushort uuid)
        {
            // Type 1 marks a 16-bit UUID with no vendor-specific base.
            Uuid = uuid;
            Type = 1;
        }

        /// <summary>
        /// Initializes a new instance of the <see cref="BleUuid" /> class.
        /// </summary>
        /// <param name="buffer">The buffer.</param>
        /// <param name="offset">The offset.</param>
        public BleUuid(byte[] buffer, ref int offset)
        {
            // Layout is a two-byte little-endian UUID followed by one type byte, three bytes in
            // all, and offset moves past them.
            Uuid = BufferAccess.ReadUInt16LittleEndian(buffer, offset); offset += 2;
            Type = buffer[offset++];
        }

        /// <summary>
        /// Writes the same three-byte layout the buffer constructor reads, so a UUID of 0x180D with
        /// type 1 encodes as 0x0D 0x18 0x01.
        /// </summary>
        public DataBlock Encode()
        {
            var block = new DataBlock();
            block.Add(Uuid);
            block.Add(Type);
            return block;
        }

        /// <summary>
        /// Returns a <see cref="System.String" /> that represents this instance.
        /// </summary>
        /// <returns>A <see cref="System.String" /> that represents this instance.</returns>
        public override string ToString()
        {
            return string.Format("Type:{0} Uuid:0x{1:X4}", Type, Uuid);
        }
    }
}
