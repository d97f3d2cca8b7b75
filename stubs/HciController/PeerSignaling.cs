// Stand-in for the L2CAP layer of the simulated remote peripheral (see VirtualPeripheral.Peer.cs):
// LE signalling (channel 0x0005) and the LE credit-based channels the host opens to it. On its
// one LE_PSM the peripheral runs an echo service: every K-frame the host sends on a channel is
// kept and sent back on that channel as far as the host's credits allow, and the credit it used
// is given back.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;

namespace HciController
{
    /// <summary>
    /// One LE credit-based channel between the host and the peripheral.
    /// </summary>
    public sealed class PeerChannel
    {
        public ushort Psm { get; internal set; }

        /// <summary>
        /// The peripheral's end (the host sends to it).
        /// </summary>
        public ushort PeerCid { get; internal set; }

        /// <summary>
        /// The host's end (the peripheral sends to it).
        /// </summary>
        public ushort HostCid { get; internal set; }

        public ushort HostMtu { get; internal set; }

        public ushort HostMps { get; internal set; }

        /// <summary>
        /// K-frames the peripheral may still send to the host.
        /// </summary>
        public int CreditsToHost { get; internal set; }

        /// <summary>
        /// The K-frame payloads the host has sent, in order.
        /// </summary>
        public List<byte[]> Received { get; } = new List<byte[]>();

        internal Queue<byte[]> Pending { get; } = new Queue<byte[]>();
    }

    public sealed class PeerSignaling
    {
        public const ushort Channel = 0x0005;

        private const byte CommandReject = 0x01;
        private const byte DisconnectionRequest = 0x06;
        private const byte DisconnectionResponse = 0x07;
        private const byte LeCreditBasedConnectionRequest = 0x14;
        private const byte LeCreditBasedConnectionResponse = 0x15;
        private const byte FlowControlCredit = 0x16;

        private const ushort Successful = 0x0000;
        private const ushort PsmNotSupported = 0x0002;
        private const ushort InvalidSourceCid = 0x0009;
        private const ushort SourceCidAlreadyAllocated = 0x000A;

        private readonly VirtualPeripheral peripheral;
        private readonly List<PeerChannel> channels = new List<PeerChannel>();
        private VirtualConnection link;
        private byte identifier;

        internal PeerSignaling(VirtualPeripheral peripheral)
        {
            this.peripheral = peripheral;
        }

        /// <summary>
        /// The LE_PSM of the echo service.
        /// </summary>
        public ushort Psm { get; set; } = 0x0080;

        /// <summary>
        /// What the peripheral announces for its end of a new channel.
        /// </summary>
        public ushort Mtu { get; set; } = 247;

        public ushort Mps { get; set; } = 247;

        public ushort InitialCredits { get; set; } = 8;

        /// <summary>
        /// The open channels; read them from a peer handler or after the host has seen the answer
        /// that changed them.
        /// </summary>
        public IReadOnlyList<PeerChannel> Channels
        {
            get { lock (channels) return channels.ToArray(); }
        }

        internal void Receive(VirtualConnection connection, byte[] pdu)
        {
            if (!ReferenceEquals(connection, link))
            {
                // The channels of an earlier link are gone with it.
                link = connection;
                lock (channels)
                {
                    foreach (var old in channels)
                    {
                        peripheral.Channels.Remove(old.PeerCid);
                    }
                    channels.Clear();
                }
            }
            if (pdu.Length < 4)
            {
                return;
            }
            var code = pdu[0];
            var id = pdu[1];
            var data = pdu.Skip(4).Take(BinaryPrimitives.ReadUInt16LittleEndian(pdu.AsSpan(2))).ToArray();
            switch (code)
            {
                case LeCreditBasedConnectionRequest when data.Length >= 10:
                    Open(connection, id, data);
                    break;
                case DisconnectionRequest when data.Length >= 4:
                {
                    var peerCid = BinaryPrimitives.ReadUInt16LittleEndian(data);
                    var hostCid = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(2));
                    PeerChannel channel;
                    lock (channels)
                    {
                        channel = channels.FirstOrDefault(c => c.PeerCid == peerCid && c.HostCid == hostCid);
                        channels.Remove(channel);
                    }
                    if (channel == null)
                    {
                        // Invalid CID in request, with the CIDs as the host named them.
                        connection.Send(Channel, Command(CommandReject, id, U16(0x0002), U16(peerCid), U16(hostCid)));
                        break;
                    }
                    peripheral.Channels.Remove(peerCid);
                    connection.Send(Channel, Command(DisconnectionResponse, id, U16(peerCid), U16(hostCid)));
                    break;
                }
                case FlowControlCredit when data.Length >= 4:
                {
                    var hostCid = BinaryPrimitives.ReadUInt16LittleEndian(data);
                    var channel = Channels.FirstOrDefault(c => c.HostCid == hostCid);
                    if (channel != null)
                    {
                        channel.CreditsToHost += BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(2));
                        Flush(connection, channel);
                    }
                    break;
                }
                case CommandReject:
                case DisconnectionResponse:
                case LeCreditBasedConnectionResponse:
                    break;
                default:
                    // Command not understood.
                    connection.Send(Channel, Command(CommandReject, id, U16(0x0000)));
                    break;
            }
        }

        private void Open(VirtualConnection connection, byte id, byte[] data)
        {
            var psm = BinaryPrimitives.ReadUInt16LittleEndian(data);
            var hostCid = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(2));
            ushort result;
            PeerChannel channel = null;
            lock (channels)
            {
                if (psm != Psm)
                {
                    result = PsmNotSupported;
                }
                else if (hostCid < 0x0040 || hostCid > 0x007F)
                {
                    result = InvalidSourceCid;
                }
                else if (channels.Any(c => c.HostCid == hostCid))
                {
                    result = SourceCidAlreadyAllocated;
                }
                else
                {
                    result = Successful;
                    ushort peerCid = 0x0040;
                    while (channels.Any(c => c.PeerCid == peerCid))
                    {
                        peerCid++;
                    }
                    channel = new PeerChannel
                    {
                        Psm = psm,
                        PeerCid = peerCid,
                        HostCid = hostCid,
                        HostMtu = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(4)),
                        HostMps = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(6)),
                        CreditsToHost = BinaryPrimitives.ReadUInt16LittleEndian(data.AsSpan(8))
                    };
                    channels.Add(channel);
                }
            }
            if (channel != null)
            {
                peripheral.Channels[channel.PeerCid] = (c, frame) => OnFrame(c, channel, frame);
                connection.Send(Channel, Command(LeCreditBasedConnectionResponse, id, U16(channel.PeerCid), U16(Mtu), U16(Mps), U16(InitialCredits), U16(result)));
            }
            else
            {
                connection.Send(Channel, Command(LeCreditBasedConnectionResponse, id, U16(0), U16(0), U16(0), U16(0), U16(result)));
            }
        }

        /// <summary>
        /// A K-frame from the host: kept, echoed in frames the host's MPS allows, and its credit
        /// given back.
        /// </summary>
        private void OnFrame(VirtualConnection connection, PeerChannel channel, byte[] frame)
        {
            lock (channels)
            {
                channel.Received.Add(frame);
                for (var position = 0; position < frame.Length; position += channel.HostMps)
                {
                    channel.Pending.Enqueue(frame.Skip(position).Take(channel.HostMps).ToArray());
                }
            }
            Flush(connection, channel);
            connection.Send(Channel, Command(FlowControlCredit, ++identifier, U16(channel.PeerCid), U16(1)));
        }

        private void Flush(VirtualConnection connection, PeerChannel channel)
        {
            while (true)
            {
                byte[] frame;
                lock (channels)
                {
                    if (channel.CreditsToHost == 0 || channel.Pending.Count == 0)
                    {
                        return;
                    }
                    channel.CreditsToHost--;
                    frame = channel.Pending.Dequeue();
                }
                connection.Send(channel.HostCid, frame);
            }
        }

        private static byte[] Command(byte code, byte id, params byte[][] parts)
        {
            var data = parts.SelectMany(p => p).ToArray();
            var result = new byte[4 + data.Length];
            result[0] = code;
            result[1] = id;
            BinaryPrimitives.WriteUInt16LittleEndian(result.AsSpan(2), (ushort)data.Length);
            Array.Copy(data, 0, result, 4, data.Length);
            return result;
        }

        private static byte[] U16(ushort value)
        {
            return new[] { (byte)value, (byte)(value >> 8) };
        }
    }
}
