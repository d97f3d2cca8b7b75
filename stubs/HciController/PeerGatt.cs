// Stand-in for the GATT layer of the simulated remote peripheral (see VirtualPeripheral.Peer.cs):
// the ATT bearer (L2CAP channel 0x0004). As server it answers the host's ATT requests from a
// small GATT table (MTU exchange, discovery by group type, by type and by information, read,
// read blob, write request and command, queued writes) and sends notifications and indications
// as the host's client configuration allows. As client it discovers, writes and subscribes to
// the host's own GATT server and keeps what the host notifies or indicates.
using System;
using System.Buffers.Binary;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Threading;

namespace HciController
{
    /// <summary>
    /// One attribute of the peripheral's GATT table.
    /// </summary>
    public sealed class PeerAttribute
    {
        public ushort Handle { get; internal set; }

        /// <summary>
        /// Attribute type, a 16-bit or 128-bit UUID, little-endian.
        /// </summary>
        public byte[] Type { get; internal set; }

        public byte[] Value { get; internal set; }

        /// <summary>
        /// What the client may do, as characteristic property bits: 0x02 read, 0x04 write without
        /// response, 0x08 write.
        /// </summary>
        public byte Access { get; internal set; }

        /// <summary>
        /// Last handle of the service a service declaration opens.
        /// </summary>
        public ushort EndGroup { get; internal set; }
    }

    /// <summary>
    /// A notification or indication the host sent to the peripheral's client.
    /// </summary>
    public sealed class PeerHandleValue
    {
        public ushort Handle { get; internal set; }

        public byte[] Value { get; internal set; }

        public bool Indication { get; internal set; }
    }

    public sealed class PeerGatt
    {
        public const ushort Channel = 0x0004;

        public const byte Read = 0x02;
        public const byte WriteWithoutResponse = 0x04;
        public const byte Write = 0x08;
        public const byte Notify = 0x10;
        public const byte Indicate = 0x20;

        private const byte ErrorResponse = 0x01;
        private const byte ExchangeMtuRequest = 0x02;
        private const byte FindInformationRequest = 0x04;
        private const byte ReadByTypeRequest = 0x08;
        private const byte ReadRequest = 0x0A;
        private const byte ReadBlobRequest = 0x0C;
        private const byte ReadByGroupTypeRequest = 0x10;
        private const byte WriteRequest = 0x12;
        private const byte PrepareWriteRequest = 0x16;
        private const byte ExecuteWriteRequest = 0x18;
        private const byte HandleValueNotification = 0x1B;
        private const byte HandleValueIndication = 0x1D;
        private const byte HandleValueConfirmation = 0x1E;
        private const byte WriteCommand = 0x52;

        private const byte InvalidHandle = 0x01;
        private const byte ReadNotPermitted = 0x02;
        private const byte WriteNotPermitted = 0x03;
        private const byte RequestNotSupported = 0x06;
        private const byte InvalidOffset = 0x07;
        private const byte AttributeNotFound = 0x0A;
        private const byte InvalidAttributeValueLength = 0x0D;
        private const byte UnsupportedGroupType = 0x10;

        private static readonly byte[] PrimaryService = { 0x00, 0x28 };
        private static readonly byte[] CharacteristicDeclaration = { 0x03, 0x28 };
        private static readonly byte[] ClientConfiguration = { 0x02, 0x29 };

        private readonly VirtualPeripheral peripheral;
        private readonly List<PeerAttribute> table = new List<PeerAttribute>();
        private readonly List<KeyValuePair<PeerAttribute, byte[]>> prepared = new List<KeyValuePair<PeerAttribute, byte[]>>();
        private readonly List<PeerHandleValue> received = new List<PeerHandleValue>();
        private readonly object sync = new object();
        private readonly object clientLock = new object();
        private readonly AutoResetEvent responded = new AutoResetEvent(false);
        private VirtualConnection link;
        private byte[] response;
        private int confirmations;

        internal PeerGatt(VirtualPeripheral peripheral)
        {
            this.peripheral = peripheral;
            AddService("1800");
            AddCharacteristic("2A00", Read, Encoding.UTF8.GetBytes("Peripheral"));
            AddService("180F");
            AddCharacteristic("2A19", Read | Notify, new byte[] { 0x5A });
            AddService(DataService);
            AddCharacteristic(DataCharacteristic, Read | Write | WriteWithoutResponse | Indicate, Enumerable.Range(0, 40).Select(i => (byte)i).ToArray());
        }

        /// <summary>
        /// A service of the peripheral's own, with one characteristic that can be read, written
        /// (with and without response) and indicated.
        /// </summary>
        public const string DataService = "3A1C0000-6B1D-4E8F-9C2A-5D7E0B4F2C10";

        public const string DataCharacteristic = "3A1C0001-6B1D-4E8F-9C2A-5D7E0B4F2C10";

        /// <summary>
        /// The largest ATT PDU the peripheral takes (its receive MTU).
        /// </summary>
        public ushort RxMtu { get; set; } = 185;

        /// <summary>
        /// The ATT MTU of the current link: 23 until the client exchanges it.
        /// </summary>
        public int Mtu { get; private set; } = 23;

        public IReadOnlyList<PeerAttribute> Attributes
        {
            get { lock (sync) return table.ToArray(); }
        }

        /// <summary>
        /// Indications the host has confirmed.
        /// </summary>
        public int Confirmations => Volatile.Read(ref confirmations);

        #region Table

        public ushort AddService(string uuid)
        {
            lock (sync)
            {
                var service = Append(PrimaryService, UuidBytes(uuid), Read);
                service.EndGroup = service.Handle;
                return service.Handle;
            }
        }

        /// <summary>
        /// Adds a characteristic to the last service: declaration, value and, for notify or
        /// indicate, a client configuration descriptor. Returns the value handle.
        /// </summary>
        public ushort AddCharacteristic(string uuid, byte properties, byte[] value)
        {
            lock (sync)
            {
                var type = UuidBytes(uuid);
                var declaration = Append(CharacteristicDeclaration, new byte[3 + type.Length], Read);
                var attribute = Append(type, value, (byte)(properties & (Read | Write | WriteWithoutResponse)));
                declaration.Value[0] = properties;
                BinaryPrimitives.WriteUInt16LittleEndian(declaration.Value.AsSpan(1), attribute.Handle);
                Array.Copy(type, 0, declaration.Value, 3, type.Length);
                if ((properties & (Notify | Indicate)) != 0)
                {
                    Append(ClientConfiguration, new byte[2], Read | Write);
                }
                table.Last(a => a.Type.SequenceEqual(PrimaryService)).EndGroup = table[table.Count - 1].Handle;
                return attribute.Handle;
            }
        }

        /// <summary>
        /// The value handle of a characteristic of this table.
        /// </summary>
        public ushort ValueHandleOf(string uuid)
        {
            var type = UuidBytes(uuid);
            lock (sync)
            {
                return table.First(a => a.Type.SequenceEqual(type)).Handle;
            }
        }

        public byte[] GetValue(ushort handle)
        {
            lock (sync)
            {
                return Find(handle).Value;
            }
        }

        /// <summary>
        /// Stores a new characteristic value and, where the host's client configuration asks for
        /// it, notifies or indicates it on the current link.
        /// </summary>
        public void SetValue(ushort handle, byte[] value)
        {
            byte[] notification = null;
            byte[] indication = null;
            lock (sync)
            {
                var attribute = Find(handle);
                attribute.Value = value;
                var next = table.FirstOrDefault(a => a.Handle == handle + 1);
                var configuration = next != null && next.Type.SequenceEqual(ClientConfiguration) ? next.Value[0] : 0;
                var pdu = new byte[3 + Math.Min(value.Length, Mtu - 3)];
                BinaryPrimitives.WriteUInt16LittleEndian(pdu.AsSpan(1), handle);
                Array.Copy(value, 0, pdu, 3, pdu.Length - 3);
                if ((configuration & 0x01) != 0)
                {
                    notification = (byte[])pdu.Clone();
                    notification[0] = HandleValueNotification;
                }
                if ((configuration & 0x02) != 0)
                {
                    indication = pdu;
                    indication[0] = HandleValueIndication;
                }
            }
            var connection = peripheral.Connection;
            if (connection == null)
            {
                return;
            }
            if (notification != null)
            {
                connection.Send(Channel, notification);
            }
            if (indication != null)
            {
                connection.Send(Channel, indication);
            }
        }

        private PeerAttribute Append(byte[] type, byte[] value, byte access)
        {
            var attribute = new PeerAttribute
            {
                Handle = (ushort)(table.Count + 1),
                Type = type,
                Value = value,
                Access = access
            };
            table.Add(attribute);
            return attribute;
        }

        private PeerAttribute Find(ushort handle)
        {
            return table.FirstOrDefault(a => a.Handle == handle);
        }

        /// <summary>
        /// A UUID as ATT carries it, little-endian: "180F" gives 2 bytes, the 36-character form 16.
        /// </summary>
        public static byte[] UuidBytes(string uuid)
        {
            var hex = uuid.Replace("-", "");
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
            {
                bytes[bytes.Length - 1 - i] = Convert.ToByte(hex.Substring(i * 2, 2), 16);
            }
            return bytes;
        }

        #endregion

        #region Bearer

        internal void Receive(VirtualConnection connection, byte[] pdu)
        {
            if (pdu.Length == 0)
            {
                return;
            }
            lock (sync)
            {
                if (!ReferenceEquals(connection, link))
                {
                    // A new link starts with the default MTU and no subscriptions.
                    link = connection;
                    Mtu = 23;
                    prepared.Clear();
                    foreach (var attribute in table.Where(a => a.Type.SequenceEqual(ClientConfiguration)))
                    {
                        attribute.Value = new byte[2];
                    }
                }
            }
            var opCode = pdu[0];
            switch (opCode)
            {
                case ErrorResponse:
                case ExchangeMtuRequest + 1:
                case FindInformationRequest + 1:
                case ReadByTypeRequest + 1:
                case ReadRequest + 1:
                case ReadBlobRequest + 1:
                case ReadByGroupTypeRequest + 1:
                case WriteRequest + 1:
                    // The answer to the peripheral's own request.
                    response = pdu;
                    responded.Set();
                    return;
                case HandleValueNotification:
                case HandleValueIndication:
                    lock (received)
                    {
                        received.Add(new PeerHandleValue
                        {
                            Handle = BinaryPrimitives.ReadUInt16LittleEndian(pdu.AsSpan(1)),
                            Value = pdu.Skip(3).ToArray(),
                            Indication = opCode == HandleValueIndication
                        });
                    }
                    if (opCode == HandleValueIndication)
                    {
                        connection.Send(Channel, new[] { HandleValueConfirmation });
                    }
                    return;
                case HandleValueConfirmation:
                    Interlocked.Increment(ref confirmations);
                    return;
            }
            byte[] answer;
            lock (sync)
            {
                answer = Serve(pdu);
            }
            if (answer != null)
            {
                connection.Send(Channel, answer);
            }
        }

        /// <summary>
        /// The server's answer to one request, or null for a command.
        /// </summary>
        private byte[] Serve(byte[] pdu)
        {
            var opCode = pdu[0];
            try
            {
                switch (opCode)
                {
                    case ExchangeMtuRequest:
                        Mtu = Math.Max(23, Math.Min(BinaryPrimitives.ReadUInt16LittleEndian(pdu.AsSpan(1)), (int)RxMtu));
                        return Pdu(ExchangeMtuRequest + 1, U16(RxMtu));
                    case FindInformationRequest:
                        return FindInformation(pdu);
                    case ReadByTypeRequest:
                        return ReadByType(pdu);
                    case ReadRequest:
                    case ReadBlobRequest:
                        return ReadValue(pdu);
                    case ReadByGroupTypeRequest:
                        return ReadByGroupType(pdu);
                    case WriteRequest:
                    case WriteCommand:
                    {
                        var handle = BinaryPrimitives.ReadUInt16LittleEndian(pdu.AsSpan(1));
                        var attribute = Find(handle);
                        var permitted = opCode == WriteRequest ? Write : WriteWithoutResponse;
                        byte error = attribute == null ? InvalidHandle : (attribute.Access & permitted) == 0 ? WriteNotPermitted : pdu.Length - 3 > 512 ? InvalidAttributeValueLength : (byte)0;
                        if (error != 0)
                        {
                            return opCode == WriteRequest ? Error(opCode, handle, error) : null;
                        }
                        attribute.Value = pdu.Skip(3).ToArray();
                        return opCode == WriteRequest ? new[] { (byte)(WriteRequest + 1) } : null;
                    }
                    case PrepareWriteRequest:
                    {
                        var handle = BinaryPrimitives.ReadUInt16LittleEndian(pdu.AsSpan(1));
                        var attribute = Find(handle);
                        if (attribute == null || (attribute.Access & Write) == 0)
                        {
                            return Error(opCode, handle, attribute == null ? InvalidHandle : WriteNotPermitted);
                        }
                        prepared.Add(new KeyValuePair<PeerAttribute, byte[]>(attribute, pdu.Skip(3).ToArray()));
                        var echo = (byte[])pdu.Clone();
                        echo[0] = PrepareWriteRequest + 1;
                        return echo;
                    }
                    case ExecuteWriteRequest:
                    {
                        // Each prepared part is offset (2 bytes) and value, applied in order.
                        if (pdu[1] == 0x01)
                        {
                            foreach (var part in prepared)
                            {
                                var offset = BinaryPrimitives.ReadUInt16LittleEndian(part.Value);
                                var value = part.Key.Value.Take(offset).ToList();
                                if (value.Count < offset)
                                {
                                    prepared.Clear();
                                    return Error(opCode, part.Key.Handle, InvalidOffset);
                                }
                                value.AddRange(part.Value.Skip(2));
                                part.Key.Value = value.ToArray();
                            }
                        }
                        prepared.Clear();
                        return new[] { (byte)(ExecuteWriteRequest + 1) };
                    }
                    default:
                        // Commands (bit 6 set) get no answer.
                        return (opCode & 0x40) != 0 ? null : Error(opCode, 0, RequestNotSupported);
                }
            }
            catch (ArgumentOutOfRangeException)
            {
                return (opCode & 0x40) != 0 ? null : Error(opCode, 0, InvalidAttributeValueLength);
            }
        }

        private bool Range(byte[] pdu, out ushort start, out ushort end, out byte[] error)
        {
            start = BinaryPrimitives.ReadUInt16LittleEndian(pdu.AsSpan(1));
            end = BinaryPrimitives.ReadUInt16LittleEndian(pdu.AsSpan(3));
            error = start == 0 || start > end ? Error(pdu[0], start, InvalidHandle) : null;
            return error == null;
        }

        private byte[] FindInformation(byte[] pdu)
        {
            if (!Range(pdu, out var start, out var end, out var error))
            {
                return error;
            }
            var found = table.Where(a => a.Handle >= start && a.Handle <= end).ToList();
            if (found.Count == 0)
            {
                return Error(pdu[0], start, AttributeNotFound);
            }
            var size = found[0].Type.Length;
            var answer = new List<byte> { FindInformationRequest + 1, (byte)(size == 2 ? 0x01 : 0x02) };
            foreach (var attribute in found.TakeWhile(a => a.Type.Length == size))
            {
                if (answer.Count + 2 + size > Mtu)
                {
                    break;
                }
                answer.AddRange(U16(attribute.Handle));
                answer.AddRange(attribute.Type);
            }
            return answer.ToArray();
        }

        private byte[] ReadByType(byte[] pdu)
        {
            if (!Range(pdu, out var start, out var end, out var error))
            {
                return error;
            }
            var type = pdu.Skip(5).ToArray();
            var found = table.Where(a => a.Handle >= start && a.Handle <= end && a.Type.SequenceEqual(type)).ToList();
            if (found.Count == 0)
            {
                return Error(pdu[0], start, AttributeNotFound);
            }
            if ((found[0].Access & Read) == 0)
            {
                return Error(pdu[0], found[0].Handle, ReadNotPermitted);
            }
            var length = Math.Min(found[0].Value.Length, Math.Min(Mtu - 4, 253));
            var answer = new List<byte> { ReadByTypeRequest + 1, (byte)(2 + length) };
            foreach (var attribute in found.TakeWhile(a => (a.Access & Read) != 0 && a.Value.Length == found[0].Value.Length))
            {
                if (answer.Count + 2 + length > Mtu)
                {
                    break;
                }
                answer.AddRange(U16(attribute.Handle));
                answer.AddRange(attribute.Value.Take(length));
            }
            return answer.ToArray();
        }

        private byte[] ReadByGroupType(byte[] pdu)
        {
            if (!Range(pdu, out var start, out var end, out var error))
            {
                return error;
            }
            if (!pdu.Skip(5).SequenceEqual(PrimaryService))
            {
                return Error(pdu[0], start, UnsupportedGroupType);
            }
            var found = table.Where(a => a.Handle >= start && a.Handle <= end && a.Type.SequenceEqual(PrimaryService)).ToList();
            if (found.Count == 0)
            {
                return Error(pdu[0], start, AttributeNotFound);
            }
            var length = Math.Min(found[0].Value.Length, Mtu - 6);
            var answer = new List<byte> { ReadByGroupTypeRequest + 1, (byte)(4 + length) };
            foreach (var service in found.TakeWhile(a => a.Value.Length == found[0].Value.Length))
            {
                if (answer.Count + 4 + length > Mtu)
                {
                    break;
                }
                answer.AddRange(U16(service.Handle));
                answer.AddRange(U16(service.EndGroup));
                answer.AddRange(service.Value.Take(length));
            }
            return answer.ToArray();
        }

        private byte[] ReadValue(byte[] pdu)
        {
            var handle = BinaryPrimitives.ReadUInt16LittleEndian(pdu.AsSpan(1));
            var offset = pdu[0] == ReadBlobRequest ? BinaryPrimitives.ReadUInt16LittleEndian(pdu.AsSpan(3)) : 0;
            var attribute = Find(handle);
            if (attribute == null)
            {
                return Error(pdu[0], handle, InvalidHandle);
            }
            if ((attribute.Access & Read) == 0)
            {
                return Error(pdu[0], handle, ReadNotPermitted);
            }
            if (offset > attribute.Value.Length)
            {
                return Error(pdu[0], handle, InvalidOffset);
            }
            return Pdu((byte)(pdu[0] + 1), attribute.Value.Skip(offset).Take(Mtu - 1).ToArray());
        }

        #endregion

        #region Client

        /// <summary>
        /// What the host has notified or indicated so far.
        /// </summary>
        public IReadOnlyList<PeerHandleValue> Received
        {
            get { lock (received) return received.ToArray(); }
        }

        /// <summary>
        /// Discovers the host's GATT server up to the characteristic of this UUID and returns
        /// its value handle and that of its client configuration descriptor (0 if it has none).
        /// Blocks; call it off the controller's worker.
        /// </summary>
        public ushort Discover(string uuid, out ushort configurationHandle)
        {
            var type = UuidBytes(uuid);
            configurationHandle = 0;
            var services = new List<ushort[]>();
            for (ushort start = 1; ;)
            {
                var answer = Request(Pdu(ReadByGroupTypeRequest, U16(start), U16(0xFFFF), PrimaryService));
                if (answer[0] == ErrorResponse)
                {
                    break;
                }
                ushort end = 0;
                for (var i = 2; i + answer[1] <= answer.Length; i += answer[1])
                {
                    end = BinaryPrimitives.ReadUInt16LittleEndian(answer.AsSpan(i + 2));
                    services.Add(new[] { BinaryPrimitives.ReadUInt16LittleEndian(answer.AsSpan(i)), end });
                }
                if (end == 0xFFFF)
                {
                    break;
                }
                start = (ushort)(end + 1);
            }
            foreach (var service in services)
            {
                // Declarations of the service: handle, properties, value handle, UUID.
                var declarations = new List<Tuple<ushort, ushort, byte[]>>();
                for (var start = service[0]; start <= service[1];)
                {
                    var answer = Request(Pdu(ReadByTypeRequest, U16(start), U16(service[1]), CharacteristicDeclaration));
                    if (answer[0] == ErrorResponse)
                    {
                        break;
                    }
                    for (var i = 2; i + answer[1] <= answer.Length; i += answer[1])
                    {
                        declarations.Add(Tuple.Create(BinaryPrimitives.ReadUInt16LittleEndian(answer.AsSpan(i)), BinaryPrimitives.ReadUInt16LittleEndian(answer.AsSpan(i + 3)), answer.Skip(i + 5).Take(answer[1] - 5).ToArray()));
                    }
                    start = (ushort)(declarations[declarations.Count - 1].Item1 + 1);
                }
                for (var d = 0; d < declarations.Count; d++)
                {
                    if (!declarations[d].Item3.SequenceEqual(type))
                    {
                        continue;
                    }
                    var valueHandle = declarations[d].Item2;
                    var last = d + 1 < declarations.Count ? (ushort)(declarations[d + 1].Item1 - 1) : service[1];
                    if (valueHandle < last)
                    {
                        var answer = Request(Pdu(FindInformationRequest, U16((ushort)(valueHandle + 1)), U16(last)));
                        for (var i = 2; answer[0] != ErrorResponse && answer[1] == 0x01 && i + 4 <= answer.Length; i += 4)
                        {
                            if (answer[i + 2] == ClientConfiguration[0] && answer[i + 3] == ClientConfiguration[1])
                            {
                                configurationHandle = BinaryPrimitives.ReadUInt16LittleEndian(answer.AsSpan(i));
                            }
                        }
                    }
                    return valueHandle;
                }
            }
            throw new InvalidOperationException($"The host serves no characteristic {uuid}");
        }

        /// <summary>
        /// Writes an attribute of the host's GATT server, with a write request (waiting for the
        /// response) or a write command. Returns the ATT error code, 0 on success.
        /// </summary>
        public byte WriteAttribute(ushort handle, byte[] value, bool withResponse = true)
        {
            if (!withResponse)
            {
                peripheral.Connection.Send(Channel, Pdu(WriteCommand, U16(handle), value));
                return 0;
            }
            var answer = Request(Pdu(WriteRequest, U16(handle), value));
            return answer[0] == ErrorResponse ? answer[4] : (byte)0;
        }

        private byte[] Request(byte[] pdu)
        {
            lock (clientLock)
            {
                var connection = peripheral.Connection ?? throw new InvalidOperationException("Not connected");
                responded.Reset();
                connection.Send(Channel, pdu);
                if (!responded.WaitOne(2000))
                {
                    throw new TimeoutException($"No answer to ATT request 0x{pdu[0]:X2}");
                }
                return response;
            }
        }

        #endregion

        private static byte[] Error(byte opCode, ushort handle, byte code)
        {
            return Pdu(ErrorResponse, new[] { opCode }, U16(handle), new[] { code });
        }

        private static byte[] Pdu(int opCode, params byte[][] parts)
        {
            var result = new List<byte> { (byte)opCode };
            foreach (var part in parts)
            {
                result.AddRange(part);
            }
            return result.ToArray();
        }

        private static byte[] U16(ushort value)
        {
            return new[] { (byte)value, (byte)(value >> 8) };
        }
    }
}
