// Stand-in for a Bluetooth LE controller on an HCI UART (H4) link, in place of the serial port
// the host would open. It reads the H4 packets the host writes (commands, ACL data), keeps the
// state a controller keeps (event masks, scanning, advertising, connections, test mode) and
// writes back the H4 events and ACL data a controller would send, computed from that state and
// from one simulated remote peripheral (VirtualPeripheral).
using System;
using System.Buffers.Binary;
using System.Collections.Concurrent;
using System.Collections.Generic;
using Stopwatch = System.Diagnostics.Stopwatch;
using System.Threading;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;

namespace HciController
{
    /// <summary>
    /// An in-memory HCI controller reached as an <see cref="IConnection"/>. All packets are
    /// handled in order on one worker thread, which also raises <see cref="DataReceived"/>.
    /// </summary>
    public sealed partial class VirtualController : IConnection
    {
        private const byte H4Command = 0x01;
        private const byte H4Acl = 0x02;
        private const byte H4Event = 0x04;

        private const byte EventDisconnectionComplete = 0x05;
        private const byte EventCommandComplete = 0x0E;
        private const byte EventCommandStatus = 0x0F;
        private const byte EventNumberOfCompletedPackets = 0x13;
        private const byte EventLeMeta = 0x3E;

        private readonly BlockingCollection<Action> work = new BlockingCollection<Action>();
        private readonly CancellationTokenSource stop = new CancellationTokenSource();
        private readonly Thread worker;
        private readonly Timer advertisingTimer;
        private readonly Stopwatch clock = Stopwatch.StartNew();
        private readonly List<byte> input = new List<byte>();
        private readonly Dictionary<ushort, VirtualConnection> connections = new Dictionary<ushort, VirtualConnection>();
        private bool disposed;

        public VirtualController(VirtualPeripheral peripheral = null)
        {
            Peripheral = peripheral ?? new VirtualPeripheral();
            Log = LogManager.GetLogger("HciController.VirtualController");
            RegisterCommands();
            ResetState();
            worker = new Thread(Work) { IsBackground = true, Name = "VirtualController" };
            worker.Start();
            // The peripheral advertises on its own clock; each advertising event is handled on
            // the worker like any packet.
            advertisingTimer = new Timer(_ => Post(OnAdvertisingEvent), null, Peripheral.AdvertisingIntervalMs, Peripheral.AdvertisingIntervalMs);
        }

        #region IConnection

        public string InstanceName => "VirtualController";

        public bool IsOpen { get; private set; }

        public int TransmitTimeout { get; set; }

        public int PropagationDelay { get; set; }

        public ILog Log { get; }

        public event EventHandler<DataReceivedEventArgs> DataReceived;
        public event EventHandler<DataTransmittedEventArgs> DataTransmitted;
        public event EventHandler<EventArgs> Closed;

        public void Open()
        {
            IsOpen = true;
        }

        public void Close()
        {
            if (!IsOpen)
            {
                return;
            }
            IsOpen = false;
            Closed?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Bytes the host writes to the controller: H4 packets, possibly split or joined.
        /// </summary>
        public void TransmitData(byte[] buffer, int offset, int count)
        {
            if (!IsOpen)
            {
                throw new ConnectionClosedException("VirtualController is not open");
            }
            DataTransmitted?.Invoke(this, new DataTransmittedEventArgs(buffer, offset, count));
            lock (input)
            {
                for (var i = 0; i < count; i++)
                {
                    input.Add(buffer[offset + i]);
                }
                while (TakePacket(out var packet))
                {
                    Post(() => OnHostPacket(packet));
                }
            }
        }

        public void Dispose()
        {
            if (disposed)
            {
                return;
            }
            disposed = true;
            Close();
            advertisingTimer.Dispose();
            stop.Cancel();
            worker.Join();
            Log.Dispose();
        }

        #endregion

        #region Public state

        /// <summary>
        /// The remote device the controller can see and connect to.
        /// </summary>
        public VirtualPeripheral Peripheral { get; }

        /// <summary>
        /// Public device address, most significant byte first.
        /// </summary>
        public byte[] PublicAddress { get; } = { 0x00, 0x00, 0x5E, 0x00, 0x53, 0x01 };

        public byte HciVersion { get; set; } = 0x09; // 5.0

        public ushort ManufacturerCode { get; set; } = 0xFFFF; // reserved for tests

        /// <summary>
        /// LE features of this controller: Data Packet Length Extension, 2M PHY, Coded PHY and
        /// Extended Advertising.
        /// </summary>
        public byte[] LeFeatures { get; } = { 0x20, 0x19, 0, 0, 0, 0, 0, 0 };

        public ushort LeAclDataPacketLength { get; } = 251;

        public byte TotalNumLeAclDataPackets { get; } = 4;

        public ulong EventMask { get; private set; }

        public ulong LeEventMask { get; private set; }

        public bool Advertising { get; private set; }

        public byte[] AdvertisingData { get; private set; }

        public byte[] ScanResponseData { get; private set; }

        public byte AdvertisingType { get; private set; }

        public bool Scanning => scan != ScanMode.None;

        /// <summary>
        /// The open connections by handle; read them from the worker (a peer handler) or after
        /// the host has seen the event that changed them.
        /// </summary>
        public IReadOnlyDictionary<ushort, VirtualConnection> Connections => connections;

        /// <summary>
        /// The number of ACL packets the host has sent.
        /// </summary>
        public int AclPacketsReceived { get; private set; }

        #endregion

        #region Worker

        private void Post(Action action)
        {
            if (!work.IsAddingCompleted && !stop.IsCancellationRequested)
            {
                work.Add(action);
            }
        }

        private void Work()
        {
            try
            {
                foreach (var action in work.GetConsumingEnumerable(stop.Token))
                {
                    try
                    {
                        action();
                    }
                    catch (Exception e)
                    {
                        Log.Error("VirtualController failed to handle a packet", e);
                    }
                }
            }
            catch (OperationCanceledException)
            {
            }
        }

        /// <summary>
        /// Cuts one complete H4 packet off the input, skipping bytes that start no packet.
        /// </summary>
        private bool TakePacket(out byte[] packet)
        {
            packet = null;
            while (input.Count > 0 && input[0] != H4Command && input[0] != H4Acl)
            {
                input.RemoveAt(0);
            }
            int length;
            if (input.Count >= 4 && input[0] == H4Command)
            {
                length = 4 + input[3];
            }
            else if (input.Count >= 5 && input[0] == H4Acl)
            {
                length = 5 + (input[3] | (input[4] << 8));
            }
            else
            {
                return false;
            }
            if (input.Count < length)
            {
                return false;
            }
            packet = input.GetRange(0, length).ToArray();
            input.RemoveRange(0, length);
            return true;
        }

        private void OnHostPacket(byte[] packet)
        {
            if (packet[0] == H4Command)
            {
                var opCode = BinaryPrimitives.ReadUInt16LittleEndian(packet.AsSpan(1));
                var parameters = new byte[packet.Length - 4];
                Array.Copy(packet, 4, parameters, 0, parameters.Length);
                OnCommand(opCode, parameters);
            }
            else
            {
                OnAclData(packet);
            }
        }

        #endregion

        #region Output

        private void Send(byte[] h4)
        {
            if (IsOpen)
            {
                DataReceived?.Invoke(this, new DataReceivedEventArgs(h4));
            }
        }

        private void SendEvent(byte code, byte[] parameters)
        {
            var h4 = new byte[3 + parameters.Length];
            h4[0] = H4Event;
            h4[1] = code;
            h4[2] = (byte)parameters.Length;
            Array.Copy(parameters, 0, h4, 3, parameters.Length);
            Send(h4);
        }

        /// <summary>
        /// Event mask bits of the Set Event Mask command (bit 4 Disconnection Complete, bit 61 LE
        /// Meta).
        /// </summary>
        private bool EventEnabled(int bit)
        {
            return ((EventMask >> bit) & 1) != 0;
        }

        private void SendLeMeta(byte subEvent, params byte[] parameters)
        {
            // LE subevent n is enabled by bit n-1 of the LE event mask.
            if (!EventEnabled(61) || ((LeEventMask >> (subEvent - 1)) & 1) == 0)
            {
                return;
            }
            var data = new byte[1 + parameters.Length];
            data[0] = subEvent;
            Array.Copy(parameters, 0, data, 1, parameters.Length);
            SendEvent(EventLeMeta, data);
        }

        private void SendCommandComplete(ushort opCode, byte[] returnParameters)
        {
            var data = new byte[3 + returnParameters.Length];
            data[0] = 1; // Num_HCI_Command_Packets
            BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(1), opCode);
            Array.Copy(returnParameters, 0, data, 3, returnParameters.Length);
            SendEvent(EventCommandComplete, data);
        }

        private void SendCommandStatus(ushort opCode, byte status)
        {
            var data = new byte[4];
            data[0] = status;
            data[1] = 1;
            BinaryPrimitives.WriteUInt16LittleEndian(data.AsSpan(2), opCode);
            SendEvent(EventCommandStatus, data);
        }

        #endregion

        #region ACL data

        private void OnAclData(byte[] packet)
        {
            var header = BinaryPrimitives.ReadUInt16LittleEndian(packet.AsSpan(1));
            var handle = (ushort)(header & 0x0FFF);
            var boundary = (header >> 12) & 0x03;
            AclPacketsReceived++;
            if (!connections.TryGetValue(handle, out var connection))
            {
                Log.Warn($"ACL data for unknown handle 0x{handle:X4} dropped");
                return;
            }
            connection.AclFragmentsReceived++;
            // The buffer is free again once the packet is on air.
            var completed = new byte[5];
            completed[0] = 1;
            BinaryPrimitives.WriteUInt16LittleEndian(completed.AsSpan(1), handle);
            BinaryPrimitives.WriteUInt16LittleEndian(completed.AsSpan(3), 1);
            SendEvent(EventNumberOfCompletedPackets, completed);

            // Boundary 0x00/0x02 starts an L2CAP frame, 0x01 continues it.
            if (boundary != 0x01)
            {
                connection.Reassembly.Clear();
            }
            for (var i = 5; i < packet.Length; i++)
            {
                connection.Reassembly.Add(packet[i]);
            }
            if (connection.Reassembly.Count < 4)
            {
                return;
            }
            var length = connection.Reassembly[0] | (connection.Reassembly[1] << 8);
            if (connection.Reassembly.Count < 4 + length)
            {
                return;
            }
            var channelId = (ushort)(connection.Reassembly[2] | (connection.Reassembly[3] << 8));
            var payload = connection.Reassembly.GetRange(4, length).ToArray();
            connection.Reassembly.Clear();
            Peripheral.Receive(connection, channelId, payload);
        }

        /// <summary>
        /// Sends an L2CAP frame from the peripheral to the host, cut into ACL packets no longer
        /// than the connection's receive data length.
        /// </summary>
        internal void SendL2cap(VirtualConnection connection, ushort channelId, byte[] payload)
        {
            Post(() =>
            {
                if (!connections.ContainsKey(connection.Handle))
                {
                    return;
                }
                var frame = new byte[4 + payload.Length];
                BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(0), (ushort)payload.Length);
                BinaryPrimitives.WriteUInt16LittleEndian(frame.AsSpan(2), channelId);
                Array.Copy(payload, 0, frame, 4, payload.Length);
                for (var position = 0; position < frame.Length; position += connection.MaxRxOctets)
                {
                    var count = Math.Min(connection.MaxRxOctets, frame.Length - position);
                    var h4 = new byte[5 + count];
                    h4[0] = H4Acl;
                    var boundary = position == 0 ? 0x02 : 0x01;
                    BinaryPrimitives.WriteUInt16LittleEndian(h4.AsSpan(1), (ushort)(connection.Handle | (boundary << 12)));
                    BinaryPrimitives.WriteUInt16LittleEndian(h4.AsSpan(3), (ushort)count);
                    Array.Copy(frame, position, h4, 5, count);
                    Send(h4);
                }
            });
        }

        #endregion
    }
}
