// Test helper: the product at the other end of the link. It runs the device side of the session on the
// project's own COBS and HDLC layers (which answer SABM with UA) and answers the frames FrameHandler
// sends from its own data points, notification list, lock state and event storages.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using ComLib.DataPoint;
using ComLib.EventStorage;
using ComLib.Frame;
using ComLib.Protocol;
using Talralor.DotNETLibrary.Utility;

namespace ComLib.Tests
{
    internal sealed class ProductPeer : IDisposable
    {
        private sealed class Definition
        {
            public DpId Id;
            public int Instances;
            public DataPointType Type;
            public int Min;
            public int Max;
            public DpBehavior Behavior;
        }

        private sealed class Storage
        {
            public EsId Id;
            public byte EventSize;
            public List<byte[]> Events;
        }

        private readonly CobsFraming cobs;
        private readonly HdlcFlowControl hdlc;
        private readonly BlockingCollection<byte[]> inbox = new BlockingCollection<byte[]>();
        private readonly List<Definition> definitions = new List<Definition>();
        private readonly Dictionary<DataPointAddress, byte[]> values = new Dictionary<DataPointAddress, byte[]>();
        private readonly HashSet<DataPointAddress> notifying = new HashSet<DataPointAddress>();
        private readonly List<Storage> storages = new List<Storage>();

        public bool IsUnlocked { get; private set; }

        public ProductPeer(IDataExchange productEnd)
        {
            cobs = new CobsFraming(productEnd, new Crc16Provider(Crc16Algorithm.CcittFalse, ByteOrder.LittleEndian));
            hdlc = new HdlcFlowControl(cobs, new HdlcConfiguration());
            hdlc.DataReceived += (s, e) => inbox.Add(e.Data);
            new Thread(Run) { IsBackground = true }.Start();
        }

        public ProductPeer WithDataPoint(DpId id, DataPointType type, DpBehavior behavior, int min, int max, byte[] value, int instances = 1)
        {
            definitions.Add(new Definition { Id = id, Instances = instances, Type = type, Min = min, Max = max, Behavior = behavior });
            if (instances == 1)
                values[new DataPointAddress(id)] = value;
            else
                for (var i = 0; i < instances; i++)
                    values[new DataPointAddress(id, (byte)i)] = value;
            return this;
        }

        public ProductPeer WithEventStorage(EsId id, byte eventSize, params byte[][] events)
        {
            storages.Add(new Storage { Id = id, EventSize = eventSize, Events = events.ToList() });
            return this;
        }

        public byte[] GetValue(DataPointAddress address)
        {
            lock (values)
                return values[address];
        }

        public bool IsNotifying(DataPointAddress address)
        {
            lock (notifying)
                return notifying.Contains(address);
        }

        /// <summary>
        /// The product changes a value itself; it notifies the change if notifications are on.
        /// </summary>
        public void SetValue(DataPointAddress address, byte[] value)
        {
            lock (values)
                values[address] = value;
            if (IsNotifying(address))
                Send(CommandId.NotifyData, address.GetRaw(), value);
        }

        private void Run()
        {
            foreach (var frame in inbox.GetConsumingEnumerable())
            {
                try
                {
                    Handle(frame);
                }
                catch (ObjectDisposedException)
                {
                    return;
                }
            }
        }

        private void Handle(byte[] frame)
        {
            var command = (CommandId)frame[0];
            switch (command)
            {
                case CommandId.InventoryStart:
                    Send(CommandId.InventoryCount, UInt16(definitions.Count));
                    foreach (var d in definitions)
                    {
                        var address = d.Instances == 1 ? new DataPointAddress(d.Id) : new DataPointAddress(d.Id, (byte)d.Instances);
                        var data = new byte[11];
                        data[1] = (byte)d.Type;
                        BufferAccess.WriteInt32LittleEndian(d.Min, data, 2);
                        BufferAccess.WriteInt32LittleEndian(d.Max, data, 6);
                        data[10] = (byte)d.Behavior;
                        Send(CommandId.InventoryData, address.GetRaw(), data);
                    }
                    break;
                case CommandId.Read:
                case CommandId.Write:
                case CommandId.Notify:
                case CommandId.NotifyAll:
                    HandleDataPoint(command, frame);
                    break;
                case CommandId.UnlockCmd:
                    IsUnlocked = true;
                    Send(CommandId.UnlockAck);
                    break;
                case CommandId.EventStorageInventoryStart:
                    Send(CommandId.EventStorageInventoryCount, UInt16(storages.Count));
                    foreach (var s in storages)
                    {
                        var data = new byte[5];
                        BufferAccess.WriteUInt16LittleEndian((ushort)s.Id, data, 0);
                        data[2] = s.EventSize;
                        BufferAccess.WriteUInt16LittleEndian((ushort)s.Events.Count, data, 3);
                        Send(CommandId.EventStorageInventoryData, data);
                    }
                    break;
                case CommandId.ReadEventStorage:
                    HandleReadEventStorage(frame);
                    break;
                case CommandId.LinkTestWrite:
                    Send(CommandId.LinkTestNotify, frame.Skip(1).ToArray());
                    break;
            }
        }

        private void HandleDataPoint(CommandId command, byte[] frame)
        {
            var address = new DataPointAddress(frame, 1);
            var raw = address.GetRaw();
            var payload = frame.Skip(1 + raw.Length).ToArray();
            var definition = definitions.FirstOrDefault(d => d.Id == address.Id);
            var error = command == CommandId.Read ? CommandId.ReadError : command == CommandId.Write ? CommandId.WriteError : CommandId.NotifyError;
            if (definition == null)
            {
                Send(error, raw, new[] { (byte)TransmissionStatus.InvalidId });
                return;
            }
            lock (values)
            {
                if (!values.ContainsKey(address))
                {
                    Send(error, raw, new[] { (byte)TransmissionStatus.InvalidInstance });
                    return;
                }
            }
            switch (command)
            {
                case CommandId.Read:
                    Send(CommandId.ReadAns, raw, GetValue(address));
                    break;
                case CommandId.Write:
                    var locked = definition.Behavior == DpBehavior.Protected || definition.Behavior == DpBehavior.CommandLocked;
                    if (definition.Behavior == DpBehavior.Info || definition.Behavior == DpBehavior.Status)
                        Send(error, raw, new[] { (byte)TransmissionStatus.InvalidBehavior });
                    else if (locked && !IsUnlocked)
                        Send(error, raw, new[] { (byte)TransmissionStatus.Locked });
                    else
                    {
                        lock (values)
                            values[address] = payload;
                        Send(CommandId.WriteAck, raw);
                    }
                    break;
                case CommandId.Notify:
                    if (definition.Behavior != DpBehavior.Status)
                    {
                        Send(error, raw, new[] { (byte)TransmissionStatus.NotNotifiable });
                        return;
                    }
                    lock (notifying)
                        notifying.Add(address);
                    Send(CommandId.NotifyAck, raw);
                    break;
                case CommandId.NotifyAll:
                    lock (notifying)
                        notifying.Remove(address);
                    Send(CommandId.NotifyAck, raw);
                    break;
            }
        }

        /// <summary>
        /// Sends the count, then the events from the requested index, two to a frame, each frame
        /// headed by the index of its first event.
        /// </summary>
        private void HandleReadEventStorage(byte[] frame)
        {
            var id = (EsId)BufferAccess.ReadUInt16LittleEndian(frame, 1);
            var from = BufferAccess.ReadUInt16LittleEndian(frame, 3);
            var count = BufferAccess.ReadUInt16LittleEndian(frame, 5);
            var storage = storages.FirstOrDefault(s => s.Id == id);
            if (storage == null)
            {
                var error = new byte[4];
                BufferAccess.WriteUInt16LittleEndian((ushort)id, error, 0);
                error[3] = (byte)TransmissionStatus.InvalidId;
                Send(CommandId.ReadEventStorageError, error);
                return;
            }
            var events = storage.Events.Skip(from).Take(count).ToList();
            Send(CommandId.ReadEventStorageCount, UInt16(events.Count));
            for (var i = 0; i < events.Count; i += 2)
                Send(CommandId.ReadEventStorageData, UInt16(from + i), events.Skip(i).Take(2).SelectMany(e => e).ToArray());
        }

        private static byte[] UInt16(int value)
        {
            var data = new byte[2];
            BufferAccess.WriteUInt16LittleEndian((ushort)value, data, 0);
            return data;
        }

        private void Send(CommandId command, params byte[][] parts)
        {
            hdlc.Transmit(new[] { (byte)command }.Concat(parts.SelectMany(p => p)).ToArray());
        }

        public void Dispose()
        {
            inbox.CompleteAdding();
            hdlc.Dispose();
            cobs.Dispose();
        }
    }
}
