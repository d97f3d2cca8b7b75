/*
 * Parses and builds HCI ACL data packets. The 4-byte little-endian header word packs a 12-bit
 * connection handle, two 2-bit flags and a 16-bit payload length, and the payload follows it. The
 * parsing constructor lets the base class copy the raw bytes first, then decodes the header into
 * readonly fields. The building constructor encodes the header with ConstructHeader before the
 * base call, so PacketData holds header plus payload.
 */
namespace Talralor.Bluetooth.Hci.Protocol
{
    using Talralor.DotNETLibrary.Utility;

    public class HciAclDataPacket : HciPacket
    {
        /// <summary>
        /// Decoded header values and a separate payload copy, each set once in a constructor.
        /// </summary>
        private readonly ushort aclDataPacketConnectionHandle;
        private readonly byte aclDataPacketPacketBoundary;
        private readonly byte aclDataPacketBroadcast;
        private readonly byte[] aclDataPacketPayload;

        public ushort ConnectionHandle
        {
            get { return this.aclDataPacketConnectionHandle; }
        }

        public byte PacketBoundary
        {
            get { return this.aclDataPacketPacketBoundary; }
        }

        public byte Broadcast
        {
            get { return this.aclDataPacketBroadcast; }
        }

        public byte[] Payload
        {
            get { return this.aclDataPacketPayload; }
        }

        public HciAclDataPacket(byte[] data)
            : this(data, 0, data.Length)
        {
        }

        public HciAclDataPacket(byte[] data, int offset, int count)
            : base(HciPacketType.AclDataPacket, data, offset, count)
        {
            // The base constructor has already copied the bytes, so this check only rejects input
            // too short to hold the header.
            if (count < 4)
            {
                throw new System.ArgumentException("ACL data packet is shorter than its header.", "data");
            }

            // Example: bytes 01 20 03 00 read as 0x00032001, which gives handle 0x001, boundary 2,
            // broadcast 0 and payload length 3.
            var iCnt32 = BufferAccess.ReadUInt32LittleEndian(data, offset);

            this.aclDataPacketConnectionHandle = (ushort)(iCnt32 & 0x00000FFF);
            this.aclDataPacketPacketBoundary = (byte)((iCnt32 >> 12) & 0x03);
            this.aclDataPacketBroadcast = (byte)((iCnt32 >> 14) & 0x03);

            // Read data length:
            var payloadLength = (int)((iCnt32 >> 16) & 0x0000FFFF);
            // Bytes past the declared length are accepted; they stay in PacketData but are left
            // out of Payload.
            if (payloadLength > count - 4)
            {
                throw new System.ArgumentException("ACL data length exceeds the packet size.", "data");
            }

            this.aclDataPacketPayload = new byte[payloadLength];
            System.Array.Copy(data, offset + 4, this.Payload, 0, this.Payload.Length);
        }

        /// <summary>
        /// ConstructHeader runs before the base constructor, which then copies its
        /// header-plus-payload buffer again; the fields keep the arguments as passed.
        /// </summary>
        public HciAclDataPacket(ushort connectionHandle, byte packetBoundary, byte broadcast, byte[] data, int offset, int count)
            : base(HciPacketType.AclDataPacket, ConstructHeader(connectionHandle, packetBoundary, broadcast, data, offset, count))
        {
            this.aclDataPacketConnectionHandle = connectionHandle;
            this.aclDataPacketPacketBoundary = packetBoundary;
            this.aclDataPacketBroadcast = broadcast;
            this.aclDataPacketPayload = new byte[count];
            System.Array.Copy(data, offset, this.aclDataPacketPayload, 0, count);
        }

        private static byte[] ConstructHeader(ushort connectionHandle, byte packetBoundary, byte broadcast, byte[] data, int offset, int count)
        {
            // The handle is masked to 12 bits and each flag is shifted and masked, so only its low
            // two bits reach bits 12–13 or 14–15; the count fills the top 16 bits. For example,
            // handle 0x001, boundary 2, broadcast 0 and count 3 give 0x00032001.
            var iCnt32 = (count << 16) | (connectionHandle & 0x00000FFF) | ((packetBoundary << 12) & 0x00003000) | ((broadcast << 14) & 0x0000C000);
            var header = new byte[4 + count];

            // Write header and payload:
            BufferAccess.WriteUInt32LittleEndian((uint)iCnt32, header, 0);
            System.Array.Copy(data, offset, header, 4, count);
            return header;
        }

        public override string ToString()
        {
            // An empty payload prints "Data:-" instead of a hex string.
            if (this.Payload.Length != 0)
            {
                return string.Format("[{0} | Handle:0x{1:X4} | PB:{2} | BC:{3} | | Data:0x{4}]", this.PacketType, this.ConnectionHandle, this.PacketBoundary, this.Broadcast, BinaryString.ToString(this.Payload));
            }

            return string.Format("[{0} | Handle:0x{1:X4} | PB:{2} | BC:{3}  | Data:-]", this.PacketType, this.ConnectionHandle, this.PacketBoundary, this.Broadcast);
        }
    }
}
