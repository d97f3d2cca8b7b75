// Stand-in: a BlueGiga BLE112-type dongle speaking BGAPI on its serial port. Not part of the project:
// it plugs in where the COM port would be (the Host end of a SerialLink is the host's IConnection),
// parses the command packets the host sends and answers them from its own state (system, GAP,
// connection, ATT client and security manager), acting towards one SimulatedPeripheral.
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using System.Linq;
using Stubs;
using Talralor.DotNETLibrary.Communication.Serial.Driver;

namespace BgApiDongle
{
    /// <summary>
    /// A bond the dongle stores: its handle, the peer address and how it was made.
    /// </summary>
    internal sealed class StoredBond
    {
        internal byte Handle;
        internal byte[] Address;
        internal bool Mitm;
        internal byte KeySize;
    }

    internal sealed class Dongle : IDisposable
    {
        // Connection status flags
        private const byte Connected = 0x01, Encrypted = 0x02, Completed = 0x04, ParametersChanged = 0x08;
        private const byte ConnectionHandle = 0x00;

        private readonly SerialLink link;
        private readonly List<byte> buffer = new List<byte>();
        private readonly object sync = new object();
        private readonly List<KeyValuePair<ushort, byte[]>> preparedWrites = new List<KeyValuePair<ushort, byte[]>>();
        private readonly BlockingCollection<Tuple<byte, byte, byte[]>> air = new BlockingCollection<Tuple<byte, byte, byte[]>>();
        private const int AirDelayMs = 2;

        // Connection state
        private bool connected;
        private byte flags;
        private ushort interval, latency, timeout;
        private byte bonding = 0xFF;

        // Security manager settings from the host
        private bool mitm;
        private byte minKeySize = 7;
        private byte ioCapabilities = 3;
        private bool bondable;
        private uint? expectedPasskey;

        internal Dongle()
        {
            link = new SerialLink("BGAPI dongle");
            link.Device.DataReceived += OnData;
            link.Device.Open();
            Peripheral = new SimulatedPeripheral();
            new Thread(AirLoop) { IsBackground = true, Name = "BGAPI dongle radio" }.Start();
        }

        /// <summary>
        /// The host's side of the serial line (what the COM port would be).
        /// </summary>
        internal IConnection Connection => link.Host;

        internal SimulatedPeripheral Peripheral { get; }

        /// <summary>
        /// Local public address, most significant byte first.
        /// </summary>
        internal byte[] Address { get; } = { 0x00, 0x07, 0x80, 0xAB, 0xCD, 0xEF };

        internal ushort Major { get; } = 1;
        internal ushort Minor { get; } = 7;
        internal ushort Patch { get; } = 0;
        internal ushort Build { get; } = 150;
        internal ushort LinkLayerVersion { get; } = 6;
        internal byte ProtocolVersion { get; } = 1;
        internal byte Hardware { get; } = 3;

        internal List<StoredBond> Bonds { get; } = new List<StoredBond>();

        internal bool IsConnected => connected;

        internal bool IsEncrypted => (flags & Encrypted) != 0;

        /// <summary>
        /// Commands received, as class and command id.
        /// </summary>
        internal List<Tuple<byte, byte>> Commands { get; } = new List<Tuple<byte, byte>>();

        /// <summary>
        /// Starts the dongle as after a reset: sends the boot event.
        /// </summary>
        internal void Boot()
        {
            Send(true, 0, 0, U16(Major).Concat(U16(Minor)).Concat(U16(Patch)).Concat(U16(Build)).Concat(U16(LinkLayerVersion)).Concat(new[] { ProtocolVersion, Hardware }).ToArray());
        }

        /// <summary>
        /// The peripheral notifies (or indicates) a new value of a characteristic; it goes out only
        /// when the central enabled it in the CCCD.
        /// </summary>
        internal bool Notify(string characteristicUuid, byte[] value, bool indicate = false)
        {
            lock (sync)
            {
                GattAttribute a = Peripheral.FindCharacteristic(characteristicUuid);
                a.Value = value;
                byte bit = (byte)(indicate ? 2 : 1);
                if (!connected || a.Cccd == null || (a.Cccd.Value[0] & bit) == 0)
                {
                    return false;
                }
                SendAttributeValue(a.Handle, bit, value);
                return true;
            }
        }

        /// <summary>
        /// The peripheral ends the connection.
        /// </summary>
        internal void PeripheralDisconnect()
        {
            lock (sync)
            {
                if (connected)
                {
                    Disconnected(0x0213);
                }
            }
        }

        private void OnData(object sender, DataReceivedEventArgs e)
        {
            lock (sync)
            {
                buffer.AddRange(e.Data);
                while (buffer.Count >= 4)
                {
                    int length = 4 + (buffer[0] & 7) * 256 + buffer[1];
                    if (buffer.Count < length)
                    {
                        return;
                    }
                    byte[] packet = buffer.Take(length).ToArray();
                    buffer.RemoveRange(0, length);
                    Handle(packet[2], packet[3], packet.Skip(4).ToArray());
                }
            }
        }

        private void Handle(byte cls, byte cmd, byte[] p)
        {
            Commands.Add(Tuple.Create(cls, cmd));
            switch ((cls << 8) | cmd)
            {
                case 0x0000: // system reset: the dongle boots again
                    connected = false;
                    Boot();
                    break;
                case 0x0001: // hello
                    Respond(cls, cmd);
                    break;
                case 0x0002: // address get
                    Respond(cls, cmd, Address.Reverse().ToArray());
                    break;
                case 0x0008: // get info
                    Respond(cls, cmd, U16(Major).Concat(U16(Minor)).Concat(U16(Patch)).Concat(U16(Build)).Concat(U16(LinkLayerVersion)).Concat(new[] { ProtocolVersion, Hardware }).ToArray());
                    break;

                case 0x0300: // disconnect
                    if (!connected || p[0] != ConnectionHandle)
                    {
                        Respond(cls, cmd, new[] { p[0] }.Concat(U16(0x0186)).ToArray()); // not connected
                        break;
                    }
                    Respond(cls, cmd, new[] { p[0] }.Concat(U16(0)).ToArray());
                    Disconnected(0x0216);
                    break;
                case 0x0301: // get rssi
                    Respond(cls, cmd, p[0], connected ? (byte)Peripheral.Rssi : (byte)0);
                    break;
                case 0x0302: // update: interval min, max, latency, timeout
                    Respond(cls, cmd, new[] { p[0] }.Concat(U16(connected ? 0 : 0x0186)).ToArray());
                    if (connected)
                    {
                        interval = Read16(p, 1);
                        latency = Read16(p, 5);
                        timeout = Read16(p, 7);
                        SendStatus((byte)(flags | ParametersChanged));
                    }
                    break;

                case 0x0401: // read by group type: connection, start, end, uuid
                    AttProcedure(cls, cmd, p, () =>
                    {
                        foreach (GattAttribute a in Range(p).Where(a => a.Type.SequenceEqual(p.Skip(6).Take(p[5]))))
                        {
                            ushort end = EndOfGroup(a);
                            Event(4, 2, new[] { ConnectionHandle }.Concat(U16(a.Handle)).Concat(U16(end)).Concat(new[] { (byte)a.Value.Length }).Concat(a.Value).ToArray());
                        }
                        return 0;
                    });
                    break;
                case 0x0402: // read by type
                    AttProcedure(cls, cmd, p, () =>
                    {
                        GattAttribute[] found = Range(p).Where(a => a.Type.SequenceEqual(p.Skip(6).Take(p[5]))).ToArray();
                        foreach (GattAttribute a in found)
                        {
                            SendAttributeValue(a.Handle, 3, a.Value);
                        }
                        return found.Length == 0 ? (ushort)0x040A : (ushort)0;
                    });
                    break;
                case 0x0403: // find information
                    AttProcedure(cls, cmd, p, () =>
                    {
                        foreach (GattAttribute a in Range(p))
                        {
                            Event(4, 4, new[] { ConnectionHandle }.Concat(U16(a.Handle)).Concat(new[] { (byte)a.Type.Length }).Concat(a.Type).ToArray());
                        }
                        return 0;
                    });
                    break;
                case 0x0404: // read by handle: one packet of the value
                    {
                        GattAttribute a = Peripheral.Find(Read16(p, 1));
                        RespondResult(cls, cmd, p[0], connected ? 0 : 0x0186);
                        if (!connected)
                        {
                            break;
                        }
                        if (a == null)
                        {
                            ProcedureCompleted(0x0401, Read16(p, 1));
                            break;
                        }
                        SendAttributeValue(a.Handle, 0, a.Value.Take(22).ToArray());
                    }
                    break;
                case 0x0408: // read long: the value in blobs
                    {
                        ushort handle = Read16(p, 1);
                        GattAttribute a = Peripheral.Find(handle);
                        RespondResult(cls, cmd, p[0], connected ? 0 : 0x0186);
                        if (!connected)
                        {
                            break;
                        }
                        if (a != null)
                        {
                            for (int offset = 0; offset == 0 || offset < a.Value.Length; offset += 22)
                            {
                                SendAttributeValue(handle, (byte)(offset == 0 ? 0 : 4), a.Value.Skip(offset).Take(22).ToArray());
                            }
                        }
                        ProcedureCompleted(a == null ? (ushort)0x0401 : (ushort)0, handle);
                    }
                    break;
                case 0x0405: // attribute write (write request)
                    {
                        ushort handle = Read16(p, 1);
                        RespondResult(cls, cmd, p[0], connected ? 0 : 0x0186);
                        if (connected)
                        {
                            ProcedureCompleted(WriteValue(handle, p.Skip(4).Take(p[3]).ToArray()), handle);
                        }
                    }
                    break;
                case 0x0406: // write command
                    RespondResult(cls, cmd, p[0], connected ? 0 : 0x0186);
                    if (connected)
                    {
                        WriteValue(Read16(p, 1), p.Skip(4).Take(p[3]).ToArray());
                    }
                    break;
                case 0x0407: // indicate confirm
                    Respond(cls, cmd, U16(0));
                    break;
                case 0x0409: // prepare write: connection, handle, offset, data
                    {
                        ushort handle = Read16(p, 1);
                        RespondResult(cls, cmd, p[0], connected ? 0 : 0x0186);
                        if (connected)
                        {
                            preparedWrites.Add(new KeyValuePair<ushort, byte[]>(handle, p.Skip(6).Take(p[5]).ToArray()));
                            ProcedureCompleted(0, handle);
                        }
                    }
                    break;
                case 0x040A: // execute write: connection, commit
                    {
                        RespondResult(cls, cmd, p[0], connected ? 0 : 0x0186);
                        if (!connected)
                        {
                            break;
                        }
                        ushort handle = preparedWrites.Count > 0 ? preparedWrites[0].Key : (ushort)0;
                        if (p[1] != 0 && preparedWrites.Count > 0)
                        {
                            WriteValue(handle, preparedWrites.SelectMany(w => w.Value).ToArray());
                        }
                        preparedWrites.Clear();
                        ProcedureCompleted(0, handle);
                    }
                    break;

                case 0x0500: // encrypt start: handle, bonding
                    RespondResult(cls, cmd, p[0], connected ? 0 : 0x0186);
                    if (connected)
                    {
                        StartSecurity();
                    }
                    break;
                case 0x0501: // set bondable mode
                    bondable = p[0] != 0;
                    Respond(cls, cmd);
                    break;
                case 0x0502: // delete bonding: handle (0xFF for all)
                    {
                        int removed = Bonds.RemoveAll(b => p[0] == 0xFF || b.Handle == p[0]);
                        Respond(cls, cmd, U16(removed > 0 ? 0 : 0x0180));
                    }
                    break;
                case 0x0503: // set parameters: mitm, min key size, io capabilities
                    mitm = p[0] != 0;
                    minKeySize = p[1];
                    ioCapabilities = p[2];
                    Respond(cls, cmd);
                    break;
                case 0x0504: // passkey entry: handle, passkey
                    Respond(cls, cmd, U16(0));
                    if (expectedPasskey.HasValue)
                    {
                        bool match = BitConverter.ToUInt32(p, 1) == expectedPasskey.Value;
                        expectedPasskey = null;
                        if (match)
                        {
                            Paired(true);
                        }
                        else
                        {
                            Event(5, 1, new[] { ConnectionHandle }.Concat(U16(0x0304)).ToArray()); // confirm value failed
                        }
                    }
                    break;
                case 0x0505: // get bonds: count, then one bond status per bond
                    Respond(cls, cmd, (byte)Bonds.Count);
                    foreach (StoredBond b in Bonds)
                    {
                        Event(5, 4, b.Handle, b.KeySize, (byte)(b.Mitm ? 1 : 0), 0x3F);
                    }
                    break;

                case 0x0602: // discover: one advertisement and its scan response
                    Respond(cls, cmd, U16(0));
                    byte[] sender = Peripheral.Address.Reverse().ToArray();
                    Event(6, 0, new[] { (byte)Peripheral.Rssi, (byte)0 }.Concat(sender).Concat(new[] { Peripheral.AddressType, (byte)0xFF, (byte)Peripheral.AdvertisingData().Length }).Concat(Peripheral.AdvertisingData()).ToArray());
                    break;
                case 0x0603: // connect direct: address, type, interval min, max, timeout, latency
                    if (connected)
                    {
                        Respond(cls, cmd, U16(0x0181).Concat(new byte[] { 0xFF }).ToArray()); // wrong state
                        break;
                    }
                    Respond(cls, cmd, U16(0).Concat(new[] { ConnectionHandle }).ToArray());
                    if (p.Take(6).SequenceEqual(Peripheral.Address.Reverse()) && p[6] == Peripheral.AddressType)
                    {
                        connected = true;
                        interval = Read16(p, 9);
                        timeout = Read16(p, 11);
                        latency = Read16(p, 13);
                        StoredBond bond = Bonds.FirstOrDefault(b => b.Address.SequenceEqual(Peripheral.Address));
                        bonding = bond != null ? bond.Handle : (byte)0xFF;
                        SendStatus(Connected | Completed);
                    }
                    break;
                default: // set mode, scan parameters, end procedure and the other settings
                    Respond(cls, cmd, U16(0));
                    break;
            }
        }

        /// <summary>
        /// Encryption with the stored bond of the peer, or pairing (passkey entry when MITM is asked
        /// for and the central has a keyboard while the peripheral displays; passkey display when the
        /// peripheral has the keyboard; otherwise just works).
        /// </summary>
        private void StartSecurity()
        {
            StoredBond bond = Bonds.FirstOrDefault(b => b.Address.SequenceEqual(Peripheral.Address));
            if (bond != null)
            {
                bonding = bond.Handle;
                SendStatus((byte)(flags | Encrypted));
                return;
            }
            bool centralKeyboard = ioCapabilities == 2 || ioCapabilities == 4;
            bool centralDisplay = ioCapabilities == 0 || ioCapabilities == 1 || ioCapabilities == 4;
            if (mitm && centralKeyboard && Peripheral.IoCapabilities == 0)
            {
                expectedPasskey = Peripheral.Passkey;
                Event(5, 3, ConnectionHandle); // passkey request
            }
            else if (mitm && centralDisplay && Peripheral.IoCapabilities == 2)
            {
                // The user types the displayed passkey on the peripheral.
                Event(5, 2, new[] { ConnectionHandle }.Concat(BitConverter.GetBytes(Peripheral.Passkey)).ToArray());
                Paired(true);
            }
            else
            {
                Paired(false);
            }
        }

        private void Paired(bool withMitm)
        {
            if (bondable)
            {
                byte handle = (byte)Enumerable.Range(0, 16).First(h => Bonds.All(b => b.Handle != h));
                StoredBond bond = new StoredBond { Handle = handle, Address = Peripheral.Address.ToArray(), Mitm = withMitm, KeySize = 16 };
                Bonds.Add(bond);
                bonding = handle;
                Event(5, 4, handle, bond.KeySize, (byte)(withMitm ? 1 : 0), 0x3F);
            }
            SendStatus((byte)(flags | Encrypted));
        }

        private ushort WriteValue(ushort handle, byte[] value)
        {
            GattAttribute a = Peripheral.Find(handle);
            if (a == null)
            {
                return 0x0401; // invalid handle
            }
            a.Value = value;
            Peripheral.Writes.Add(new KeyValuePair<ushort, byte[]>(handle, value));
            return 0;
        }

        // Runs an ATT procedure on the connection: response, the found items, then completion.
        private void AttProcedure(byte cls, byte cmd, byte[] p, Func<ushort> run)
        {
            RespondResult(cls, cmd, p[0], connected ? 0 : 0x0186);
            if (connected)
            {
                ProcedureCompleted(run(), 0);
            }
        }

        private IEnumerable<GattAttribute> Range(byte[] p)
        {
            ushort start = Read16(p, 1), end = Read16(p, 3);
            return Peripheral.Attributes.Where(a => a.Handle >= start && a.Handle <= end).ToList();
        }

        private ushort EndOfGroup(GattAttribute service)
        {
            GattAttribute next = Peripheral.Attributes.FirstOrDefault(a => a.Handle > service.Handle && a.IsType(0x2800));
            return next != null ? (ushort)(next.Handle - 1) : (ushort)0xFFFF;
        }

        private void Disconnected(ushort reason)
        {
            connected = false;
            flags = 0;
            bonding = 0xFF;
            Event(3, 4, new[] { ConnectionHandle }.Concat(U16(reason)).ToArray());
        }

        private void SendStatus(byte newFlags)
        {
            flags = (byte)(newFlags & ~ParametersChanged);
            byte[] address = Peripheral.Address.Reverse().ToArray();
            Event(3, 0, new[] { ConnectionHandle, newFlags }.Concat(address).Concat(new[] { Peripheral.AddressType }).Concat(U16(interval)).Concat(U16(timeout)).Concat(U16(latency)).Concat(new[] { bonding }).ToArray());
        }

        private void SendAttributeValue(ushort handle, byte type, byte[] value)
        {
            Event(4, 5, new[] { ConnectionHandle }.Concat(U16(handle)).Concat(new[] { type, (byte)value.Length }).Concat(value).ToArray());
        }

        private void ProcedureCompleted(ushort result, ushort handle)
        {
            Event(4, 1, new[] { ConnectionHandle }.Concat(U16(result)).Concat(U16(handle)).ToArray());
        }

        private void RespondResult(byte cls, byte cmd, byte connection, int result)
        {
            Respond(cls, cmd, new[] { connection }.Concat(U16((ushort)result)).ToArray());
        }

        private void Respond(byte cls, byte cmd, params byte[] payload)
        {
            Send(false, cls, cmd, payload);
        }

        private void Event(byte cls, byte cmd, params byte[] payload)
        {
            Send(true, cls, cmd, payload);
        }

        // Events that follow an exchange over the air (all but the system class) reach the host
        // a little after the command's response, as on the radio; their order is kept.
        private void Send(bool isEvent, byte cls, byte cmd, byte[] payload)
        {
            if (isEvent && cls != 0)
            {
                air.Add(Tuple.Create(cls, cmd, payload));
                return;
            }
            Transmit(isEvent, cls, cmd, payload);
        }

        private void AirLoop()
        {
            foreach (Tuple<byte, byte, byte[]> e in air.GetConsumingEnumerable())
            {
                Thread.Sleep(AirDelayMs);
                Transmit(true, e.Item1, e.Item2, e.Item3);
            }
        }

        private void Transmit(bool isEvent, byte cls, byte cmd, byte[] payload)
        {
            byte[] packet = new byte[4 + payload.Length];
            packet[0] = (byte)((isEvent ? 0x80 : 0x00) | (payload.Length >> 8 & 7));
            packet[1] = (byte)payload.Length;
            packet[2] = cls;
            packet[3] = cmd;
            Array.Copy(payload, 0, packet, 4, payload.Length);
            link.Device.TransmitData(packet, 0, packet.Length);
        }

        private static byte[] U16(int value)
        {
            return new[] { (byte)value, (byte)(value >> 8) };
        }

        private static ushort Read16(byte[] p, int offset)
        {
            return (ushort)(p[offset] | p[offset + 1] << 8);
        }

        public void Dispose()
        {
            air.CompleteAdding();
            link.Dispose();
        }
    }
}
