/*
 * Represents an outgoing HCI command as an opcode plus parameter bytes. The constructor gives the
 * base class a 3-byte-header form built by getPacketData, while Data builds a 4-byte-header form
 * with the packet type in front, from the current Payload. ToString names the command by its
 * OGF/OCF split.
 */
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Protocol
{
    public class HciCommandPacket : HciPacket
    {
        private readonly ushort mOpCode;
        private byte[] mPayload;

        /// <summary>
        /// OpCode
        /// </summary>
        public ushort OpCode
        {
            get { return mOpCode; }
        }

        /// <summary>
        /// Parameter
        /// </summary>
        public byte[] Payload
        {
            get { return mPayload; }
            set { mPayload = value; }
        }


        /// <summary>
        /// Built anew on each read as: type byte, opcode little-endian, one length byte, then the
        /// payload. For example, opcode 0x0C03 with no payload gives the type byte followed by 0x03
        /// 0x0C 0x00.
        /// </summary>
        public byte[] Data
        {
            get
            {
                var buffer = new byte[4 + Payload.Length];
                buffer[0] = (byte) PacketType;
                BufferAccess.WriteUInt16LittleEndian((ushort) (OpCode), buffer, 1);
                buffer[3] = (byte) Payload.Length;

                if (Payload.Length > 0)
                {
                    System.Array.Copy(Payload, 0, buffer, 4, Payload.Length);
                }

                return buffer;
            }
        }

        /// <summary>
        /// A null payload becomes an empty array, so Data and ToString can always read
        /// Payload.Length. The bytes handed to the base are built once from this payload and do not
        /// follow later Payload assignments.
        /// </summary>
        public HciCommandPacket(ushort opCode, byte[] payload = null)
            : base(HciPacketType.Command, getPacketData(opCode, payload))
        {
            mOpCode = opCode;
            Payload = null == payload ? new byte[0] : payload;
        }

        /// <summary>
        /// Gives opcode little-endian at offsets 0 and 1, the length at 2 and the payload from 3. A
        /// null or empty payload both give 3 bytes with a length of 0.
        /// </summary>
        private static byte[] getPacketData(ushort opCode, byte[] payload = null)
        {
            byte[] data = new byte[3 + (payload != null ? payload.Length : 0)];
            BufferAccess.WriteUInt16LittleEndian(opCode, data, 0);

            if (payload != null && payload.Length > 0)
            {
                data[2] = (byte) payload.Length;
                System.Array.Copy(payload, 0, data, 3, payload.Length);
            }
            else
            {
                data[2] = 0;
            }
            return data;
        }

        public override string ToString()
        {
            // An empty payload prints as "Data:-" instead of an empty hex string.
            if (Payload.Length > 0)
            {
                return string.Format("[{0} | {1} | Data:0x{2}]", PacketType, OpCodes.GetText(OpCode),
                    BinaryString.ToString(Payload));
            }

            return string.Format("[{0} | {1} | Data:-]", PacketType, OpCodes.GetText(OpCode));
        }
    }
}
