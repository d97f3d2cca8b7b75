// Stand-in: the remote BLE peripheral that the BriraVo dongle stand-in reaches over the air. Not part of
// the project. It advertises (advertising data plus a scan response), accepts one connection, serves its
// GATT table (GattTable), pairs as a display-only responder that shows its passkey (legacy pairing with
// passkey entry or just works; with SecureConnections set it also takes a yes or no, for numeric
// comparison over secure connections), distributes its LTK and its IRK with its identity address, keeps
// the bond, and can advertise under a resolvable private address made from its IRK. On request it also hosts
// the legacy and the secure DFU service of a bootloader (LegacyDfuService.cs, SecureDfuService.cs).
using System;
using System.Collections.Generic;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace Stubs.BriraVo
{
    /// <summary>What the peripheral keeps of a bond with a central.</summary>
    public sealed class PeripheralBond
    {
        /// <summary>The central's address, least significant byte first.</summary>
        public byte[] CentralAddress { get; internal set; }

        /// <summary>The LTK the peripheral distributed, least significant byte first.</summary>
        public byte[] Ltk { get; internal set; }

        public ushort Ediv { get; internal set; }

        public byte[] Rand { get; internal set; }

        public byte KeySize { get; internal set; }

        /// <summary>The authentication level granted (bond 0x01, MITM 0x04, secure connections 0x08).</summary>
        public byte Auth { get; internal set; }
    }

    public sealed class SimulatedPeripheral
    {
        public const string CustomServiceUuid = "0000A000-8D3B-4B2E-9C45-7A1E5F3C2B10";
        public const string DataCharacteristicUuid = "0000A001-8D3B-4B2E-9C45-7A1E5F3C2B10";
        public const string ControlCharacteristicUuid = "0000A002-8D3B-4B2E-9C45-7A1E5F3C2B10";
        public const string SecureCharacteristicUuid = "0000A003-8D3B-4B2E-9C45-7A1E5F3C2B10";

        private readonly object sync = new object();
        private readonly Dictionary<string, PeripheralBond> bonds = new Dictionary<string, PeripheralBond>();
        private readonly Dictionary<ushort, Action<byte[]>> writeServers = new Dictionary<ushort, Action<byte[]>>();
        private byte[] privateAddress;
        private bool usePrivateAddress;

        public SimulatedPeripheral()
        {
            Gatt = new GattTable();
            Gatt.AddService("1800");
            DeviceNameHandle = Gatt.AddCharacteristic("2A00", GattProperties.Read, Encoding.ASCII.GetBytes(Name));
            Gatt.AddService("180F");
            BatteryLevelHandle = Gatt.AddCharacteristic("2A19", GattProperties.Read | GattProperties.Notify, new byte[] { 100 });
            Gatt.AddService(CustomServiceUuid);
            DataHandle = Gatt.AddCharacteristic(DataCharacteristicUuid, GattProperties.Read | GattProperties.Write | GattProperties.WriteWithoutResponse | GattProperties.Notify, new byte[] { 0x00 });
            ControlHandle = Gatt.AddCharacteristic(ControlCharacteristicUuid, GattProperties.Write | GattProperties.Indicate, new byte[0]);
            SecureHandle = Gatt.AddCharacteristic(SecureCharacteristicUuid, GattProperties.Read | GattProperties.Write, new byte[] { 0x5A }, needsEncryption: true);

            // Flags (LE general discoverable, BR/EDR not supported), the complete list of 16-bit service
            // UUIDs and the complete local name; the scan response holds the 128-bit service UUID and the
            // TX power level.
            var advertising = new List<byte> { 0x02, 0x01, 0x06, 0x05, 0x03, 0x00, 0x18, 0x0F, 0x18 };
            advertising.Add((byte)(Name.Length + 1));
            advertising.Add(0x09);
            advertising.AddRange(Encoding.ASCII.GetBytes(Name));
            AdvertisingData = advertising.ToArray();
            var scanResponse = new List<byte> { 0x11, 0x07 };
            scanResponse.AddRange(GattTable.ParseUuid(CustomServiceUuid));
            scanResponse.AddRange(new byte[] { 0x02, 0x0A, 0x00 });
            ScanResponseData = scanResponse.ToArray();
        }

        public string Name => "Sim Peripheral";

        /// <summary>The identity address, most significant byte first (as written "C0:FF:EE:00:00:01").</summary>
        public byte[] IdentityAddress { get; set; } = { 0xC0, 0xFF, 0xEE, 0x00, 0x00, 0x01 };

        /// <summary>0 public, 1 random (the identity address above is a random static one).</summary>
        public byte IdentityAddressType { get; set; } = 1;

        /// <summary>The IRK, least significant byte first.</summary>
        public byte[] Irk { get; set; } = { 0x10, 0x32, 0x54, 0x76, 0x98, 0xBA, 0xDC, 0xFE, 0x01, 0x23, 0x45, 0x67, 0x89, 0xAB, 0xCD, 0xEF };

        /// <summary>The six-digit passkey the peripheral displays (the central has to enter it).</summary>
        public uint Passkey { get; set; } = 123456;

        /// <summary>When set, the peripheral asks for MITM protection, so a central with a keyboard enters the passkey.</summary>
        public bool RequireMitm { get; set; } = true;

        /// <summary>
        /// When set, the peripheral supports secure connections and can show a number and take a yes or
        /// no, so a central that can do the same pairs by numeric comparison; its own user confirms.
        /// </summary>
        public bool SecureConnections { get; set; }

        public byte[] AdvertisingData { get; set; }

        public byte[] ScanResponseData { get; set; }

        public bool Connectable { get; set; } = true;

        /// <summary>Advertises while not connected.</summary>
        public bool Advertising { get; set; } = true;

        /// <summary>The signal strength the dongle measures from this peripheral, in dBm.</summary>
        public sbyte Rssi { get; set; } = -52;

        public ushort MaxMtu { get; set; } = 247;

        /// <summary>The largest LL payload the peripheral sends and receives (27..251 octets).</summary>
        public ushort MaxDataLength { get; set; } = 251;

        public bool Supports2MPhy { get; set; } = true;

        public GattTable Gatt { get; }

        public ushort DeviceNameHandle { get; }

        public ushort BatteryLevelHandle { get; }

        public ushort DataHandle { get; }

        public ushort ControlHandle { get; }

        /// <summary>Readable and writable over an encrypted link only.</summary>
        public ushort SecureHandle { get; }

        /// <summary>Raised when the central writes a value (handle, value).</summary>
        public event EventHandler<KeyValuePair<ushort, byte[]>> ValueWritten = delegate { };

        /// <summary>The number of indications the central has confirmed.</summary>
        public int IndicationsConfirmed { get; internal set; }

        public bool IsConnected => Dongle != null && Dongle.LinkOf(this) != null;

        internal BriraVoDongle Dongle { get; set; }

        /// <summary>
        /// Advertise and connect under a resolvable private address made from the IRK (a new one each
        /// time this is switched on), instead of the identity address.
        /// </summary>
        public bool UsePrivateAddress
        {
            get => usePrivateAddress;
            set
            {
                lock (sync)
                {
                    usePrivateAddress = value;
                    privateAddress = value ? MakeResolvablePrivateAddress() : null;
                }
            }
        }

        /// <summary>The address on air, most significant byte first.</summary>
        public byte[] AirAddress
        {
            get { lock (sync) return usePrivateAddress ? privateAddress : IdentityAddress; }
        }

        public byte AirAddressType => usePrivateAddress ? (byte)1 : IdentityAddressType;

        public IReadOnlyList<PeripheralBond> Bonds
        {
            get { lock (sync) return bonds.Values.ToList(); }
        }

        public void ClearBonds()
        {
            lock (sync) bonds.Clear();
        }

        /// <summary>
        /// Sets a value and, on a connected link, notifies or indicates it as the central's client
        /// characteristic configuration asks; returns the number of notifications and indications sent.
        /// </summary>
        public int UpdateValue(ushort valueHandle, byte[] value)
        {
            var attribute = Gatt.Find(valueHandle) ?? throw new ArgumentOutOfRangeException(nameof(valueHandle));
            attribute.Value = value;
            return Dongle?.SendValueChanged(this, valueHandle, value) ?? 0;
        }

        /// <summary>The peripheral ends the link (reason: remote user terminated connection).</summary>
        public void Disconnect()
        {
            Dongle?.PeerDisconnect(this, 0x13);
        }

        /// <summary>
        /// The peripheral asks for other connection parameters (units of 1.25 ms and 10 ms); the
        /// returned task ends with the central's answer.
        /// </summary>
        public System.Threading.Tasks.Task<bool> RequestConnectionParameters(ushort intervalMin, ushort intervalMax, ushort latency, ushort timeout)
        {
            if (Dongle == null)
                throw new InvalidOperationException("Not connected");
            return Dongle.PeerParameterRequest(this, intervalMin, intervalMax, latency, timeout);
        }

        internal void RaiseValueWritten(KeyValuePair<ushort, byte[]> written) => ValueWritten(this, written);

        /// <summary>
        /// Hosts the legacy DFU service (control point, packet, revision) in the GATT table; add it
        /// before the central connects.
        /// </summary>
        public LegacyDfuService AddLegacyDfuService() => new LegacyDfuService(this);

        /// <summary>
        /// Hosts the secure DFU service (control point, data) in the GATT table; add it before the
        /// central connects.
        /// </summary>
        public SecureDfuService AddSecureDfuService() => new SecureDfuService(this);

        /// <summary>A service that acts on writes to its characteristic (handle, value).</summary>
        internal void Serve(ushort handle, Action<byte[]> onWrite)
        {
            lock (sync)
                writeServers[handle] = onWrite;
        }

        internal void ServeWrite(ushort handle, byte[] value)
        {
            Action<byte[]> server;
            lock (sync)
                writeServers.TryGetValue(handle, out server);
            server?.Invoke(value);
        }

        internal PeripheralBond FindBond(byte[] centralAddress)
        {
            lock (sync)
                return bonds.TryGetValue(Key(centralAddress), out var bond) ? bond : null;
        }

        internal void StoreBond(PeripheralBond bond)
        {
            lock (sync)
                bonds[Key(bond.CentralAddress)] = bond;
        }

        private static string Key(byte[] address) => BitConverter.ToString(address);

        // prand (two top bits 01, the rest random) in the upper 24 bits, hash = ah(IRK, prand) in the
        // lower 24 bits (Bluetooth Core, Vol 3, Part C, 10.8.2.2 and Vol 3, Part H, 2.2.2).
        private byte[] MakeResolvablePrivateAddress()
        {
            var prand = new byte[3];
            RandomNumberGenerator.Fill(prand);
            prand[0] = (byte)((prand[0] & 0x3F) | 0x40);
            var block = new byte[16];
            Array.Copy(prand, 0, block, 13, 3);
            using (var aes = Aes.Create())
            {
                aes.Key = Irk.Reverse().ToArray();
                var hash = aes.EncryptEcb(block, PaddingMode.None);
                return prand.Concat(hash.Skip(13)).ToArray();
            }
        }
    }
}
