/*
 * Holds a packet type and its own copy of the raw packet bytes. The ACL and event packet classes
 * derive from it and pass their raw input here before decoding.
 */
namespace Talralor.Bluetooth.Hci.Protocol
{
    using Talralor.DotNETLibrary.Utility;

    public class HciPacket
    {
        private readonly HciPacketType packetType;
        private readonly byte[] packetData;

        public HciPacketType PacketType
        {
            get { return this.packetType; }
        }

        public byte[] PacketData
        {
            get { return this.packetData; }
        }

        public HciPacket(HciPacketType type, byte[] data)
            : this(type, data, 0, data.Length)
        {
        }

        public HciPacket(HciPacketType type, byte[] data, int offset, int count)
        {
            this.packetType = type;
            // The copy detaches the packet from the caller's buffer, but PacketData returns this
            // array itself, so callers can still change it.
            this.packetData = new byte[count];
            System.Array.Copy(data, offset, this.PacketData, 0, count);
        }

        public override string ToString()
        {
            // Empty data prints "-" rather than hex.
            if (this.PacketData.Length != 0)
            {
                return string.Format("[{0} | Data:0x{1}]", this.PacketType, BinaryString.ToString(this.PacketData));
            }
            else                
            {
                return string.Format("[{0} | Data:-]", this.PacketType);
            }
        }
    }
}
