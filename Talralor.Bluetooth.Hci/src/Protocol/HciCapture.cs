/*
 * Writes every HCI packet that passes through a transport to a capture file. The constructor
 * creates the file, writes a 16-byte file header and fixes a timestamp base. Only then does it
 * hook the transport's received and transmitted events, and both feed Capture, which writes one
 * 24-byte record header plus the packet bytes. Dispose unhooks the events and closes the file.
 */
using System;
using System.IO;
using System.Diagnostics;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Hci.Protocol
{
    /// <summary>
    ///  Generation of HCI Captures. The output format is a subset of BTSNOOP V1 as of https://fte.com/html/ftefiles/hci_tr%20-%20btsnoop%20format.pdf.
    ///  The output can be processed with BlueZ's btmon tool ( btmon -r file.hci )
    /// </summary>
    public class HciCapture : IDisposable
    {
        private readonly ITransport mTransport;
        private BinaryWriter mWriter;
        private const long kDurationBetweenBtEpochAndUnixEpoch100Ns = 0x00E03AB44A676000;
        private long mUnixEpochToStartOfFile100Ns;
        private Stopwatch mRelativeTime;
        private byte[] mBuffer;

        private ITransport Transport
        {
            get { return mTransport; }
        }

        private BinaryWriter Writer
        {
            get { return mWriter; }
            set { mWriter = value; }
        }

        public HciCapture(ITransport transport, string file)
        {
            mTransport = transport;
            // Scratch space for each record. It holds the 24-byte header plus up to 4072 payload
            // bytes and is reused for every packet.
            mBuffer = new byte[0x1000];
            Writer = new BinaryWriter(new FileStream(file, FileMode.Create, FileAccess.Write));

            // The file header is an 8-byte identification pattern followed by two big-endian
            // 32-bit words, a version of 1 and then the datalink type, for 16 bytes in total.
            byte[] header = new byte[16];
            Array.Copy(new byte[] {0x62, 0x74, 0x73, 0x6e, 0x6f, 0x6f, 0x70, 0x00}, 0, header, 0, 8);
            BufferAccess.WriteUInt32BigEndian(1, header, 8);
            BufferAccess.WriteUInt32BigEndian(1001, header, 12); // HCI trace file format

            Writer.Write(header);

            // DateTime ticks are 100 ns, so dividing by 10 gives the microseconds elapsed since
            // 2000-01-01. These are added to the constant to form the base for every record
            // timestamp.
            mUnixEpochToStartOfFile100Ns = kDurationBetweenBtEpochAndUnixEpoch100Ns +
                                           ((DateTime.UtcNow - new DateTime(2000, 1, 1)).Ticks / 10);
            // Later timestamps are measured with this Stopwatch from construction time, so the
            // wall clock is read only once.
            mRelativeTime = new Stopwatch();
            mRelativeTime.Start();

            // The events are hooked last, so no record can be written before the header and the
            // time base exist.
            Transport.PacketReceived += PacketReceived;
            Transport.PacketTransmitted += PacketTransmitted;
        }

        private void PacketTransmitted(object sender, PacketTransmittedEventArgs e)
        {
            Capture(true, e.Packet);
        }

        private void PacketReceived(object sender, PacketReceivedEventArgs e)
        {
            Capture(false, e.Packet);
        }

        /// <summary>
        /// The lock keeps the shared buffer and stream for one record together, so received and
        /// transmitted packets never interleave.
        /// </summary>
        private void Capture(bool isTx, HciPacket packet)
        {
            lock (this)
            {
                int payloadLength = packet.PacketData.Length;

                // The original and included lengths are both the full payload length, because
                // packets are never truncated.
                BufferAccess.WriteUInt32BigEndian((uint) payloadLength, mBuffer, 0);
                BufferAccess.WriteUInt32BigEndian((uint) payloadLength, mBuffer, 4);
                // In the flags word, bit 0 marks a received packet and bit 1 marks a non-ACL
                // packet. For example, a received event gives 3 and a transmitted ACL packet gives
                // 0.
                BufferAccess.WriteUInt32BigEndian(
                    (uint) ((isTx ? 0 : 1) | (packet.PacketType == HciPacketType.AclDataPacket ? 0 : 2)), mBuffer, 8);
                BufferAccess.WriteUInt32BigEndian((uint) 0, mBuffer, 12);
                // Ticks are divided by ticks per microsecond. For example, a Frequency of
                // 10,000,000 gives a divisor of 10.
                long relativeTimeMicros = mRelativeTime.ElapsedTicks / (Stopwatch.Frequency / 1000000);
                BufferAccess.WriteUInt64BigEndian((ulong) (mUnixEpochToStartOfFile100Ns + relativeTimeMicros), mBuffer,
                    16);

                // The payload follows directly after the 24-byte record header.
                Array.Copy(packet.PacketData, 0, mBuffer, 24, payloadLength);

                Writer.Write(mBuffer, 0, 24 + payloadLength);
            }
        }

        /// <summary>
        /// The events are unhooked before the writer closes, so packets that arrive later are not
        /// written. Setting the writer to null makes a second Dispose skip closing it again.
        /// </summary>
        public void Dispose()
        {
            Transport.PacketReceived -= PacketReceived;
            Transport.PacketTransmitted -= PacketTransmitted;

            Writer?.Dispose();
            Writer = null;
        }
    }
}
