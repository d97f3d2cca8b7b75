/*
 * Parses HCI event packets, which are a one-byte event code, a one-byte parameter length and that
 * many parameter bytes. The base class keeps a copy of every byte, and this class checks the
 * length and copies out the parameters.
 */
namespace Talralor.Bluetooth.Hci.Protocol
{
    using Talralor.Bluetooth.Core.Hci;
    using Talralor.DotNETLibrary.Utility;

    public class HciEventPacket : HciPacket
    {
        private readonly HciEvent hciEventCode;
        private readonly byte[] hciEventPayload;

        public HciEvent Event
        {
            get { return this.hciEventCode; }
        }

        public byte[] Payload
        {
            get { return this.hciEventPayload; }
        }

        public HciEventPacket(byte[] data)
            : this(data, 0, data.Length)
        {
        }

        public HciEventPacket(byte[] data, int offset, int count)
            : base(HciPacketType.Event, data, offset, count)
        {
            if (count < 2)
            {
                throw new System.ArgumentException("Event packet is shorter than its header.", "data");
            }

            // Example: bytes 0E 04 01 03 0C 00 give event code 0x0E, length 4 and payload 01 03 0C
            // 00.
            this.hciEventCode = (HciEvent)data[offset];
            var iPayload = data[offset + 1];
            // The one-byte length is checked against the bytes after the 2-byte header; any extra
            // trailing bytes are ignored.
            if (iPayload > count - 2)
            {
                throw new System.ArgumentException("Event parameter length exceeds the packet size.", "data");
            }
            this.hciEventPayload = new byte[iPayload];
            // A zero length leaves an empty, non-null payload.
            if (iPayload > 0)
            {
                System.Array.Copy(data, offset + 2, this.Payload, 0, iPayload);
            }
        }

        public override string ToString()
        {
            if (this.Payload.Length != 0)
            {
                return string.Format("[{0} | {1} | Data:0x{2}]", this.PacketType, this.Event, BinaryString.ToString(this.Payload));
            }
            else
            {
                return string.Format("[{0} | {1} | Data:-]", this.PacketType, this.Event);
            }
        }
    }
}
