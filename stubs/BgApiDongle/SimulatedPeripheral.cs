// Stand-in: the remote BLE peripheral the BlueGiga dongle stand-in talks to over the air. Not part of
// the project: an address, advertising data, a GATT table built from services added with AddService
// (so further services, e.g. a DFU service, can be added by a caller), a passkey and IO capabilities
// for pairing, and the client configuration the central writes.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using System.Text;

namespace BgApiDongle
{
    /// <summary>
    /// One attribute of the peripheral's GATT table. Type and UUIDs are kept little-endian, as they
    /// go over the air.
    /// </summary>
    internal sealed class GattAttribute
    {
        internal ushort Handle;
        internal byte[] Type;
        internal byte[] Value;
        internal byte Properties;
        internal GattAttribute Cccd;

        internal bool IsType(ushort uuid16)
        {
            return Type.Length == 2 && (Type[0] | Type[1] << 8) == uuid16;
        }
    }

    /// <summary>
    /// A characteristic to add to the simulated peripheral: UUID (4 or 36 characters), GATT
    /// properties (0x02 read, 0x04 write without response, 0x08 write, 0x10 notify, 0x20 indicate)
    /// and initial value.
    /// </summary>
    internal sealed class GattCharacteristic
    {
        internal GattCharacteristic(string uuid, byte properties, byte[] value)
        {
            Uuid = uuid;
            Properties = properties;
            Value = value;
        }

        internal string Uuid { get; }
        internal byte Properties { get; }
        internal byte[] Value { get; }
    }

    internal sealed class SimulatedPeripheral
    {
        internal const byte Read = 0x02, WriteWithoutResponse = 0x04, Write = 0x08, Notify = 0x10, Indicate = 0x20;

        private readonly List<GattAttribute> attributes = new List<GattAttribute>();

        /// <summary>
        /// Address, most significant byte first (as written, 00:11:22:33:44:55).
        /// </summary>
        internal byte[] Address { get; set; } = { 0x00, 0x11, 0x22, 0x33, 0x44, 0x55 };

        internal byte AddressType { get; set; }

        internal string Name { get; set; } = "BGAPI Peripheral";

        internal sbyte Rssi { get; set; } = -58;

        /// <summary>
        /// Passkey shown on the peripheral's display; the central must enter it.
        /// </summary>
        internal uint Passkey { get; set; } = 123456;

        /// <summary>
        /// SMP IO capabilities of the peripheral (0 display only, 2 keyboard only, 3 none).
        /// </summary>
        internal byte IoCapabilities { get; set; }

        internal IReadOnlyList<GattAttribute> Attributes => attributes;

        /// <summary>
        /// Values the central wrote, in order (handle, value).
        /// </summary>
        internal List<KeyValuePair<ushort, byte[]>> Writes { get; } = new List<KeyValuePair<ushort, byte[]>>();

        internal SimulatedPeripheral()
        {
            AddService("1800", new GattCharacteristic("2A00", Read, Encoding.UTF8.GetBytes(Name)));
            AddService("180F", new GattCharacteristic("2A19", (byte)(Read | Notify), new byte[] { 87 }));
            AddService("6E400001-B5A3-F393-E0A9-E50E24DCCA9E",
                new GattCharacteristic("6E400002-B5A3-F393-E0A9-E50E24DCCA9E", (byte)(Write | WriteWithoutResponse), new byte[0]),
                new GattCharacteristic("6E400003-B5A3-F393-E0A9-E50E24DCCA9E", (byte)(Read | Indicate), Enumerable.Range(0, 60).Select(i => (byte)i).ToArray()));
        }

        /// <summary>
        /// Appends a primary service with its characteristics (declaration, value and, for notify
        /// or indicate, a CCCD) at the end of the handle range.
        /// </summary>
        internal void AddService(string uuid, params GattCharacteristic[] characteristics)
        {
            Add(0x2800, ParseUuid(uuid), 0);
            foreach (GattCharacteristic c in characteristics)
            {
                byte[] type = ParseUuid(c.Uuid);
                GattAttribute declaration = Add(0x2803, null, 0);
                GattAttribute value = Add(0, c.Value, c.Properties);
                value.Type = type;
                ushort h = value.Handle;
                declaration.Value = new byte[] { c.Properties, (byte)h, (byte)(h >> 8) }.Concat(type).ToArray();
                if ((c.Properties & (Notify | Indicate)) != 0)
                {
                    value.Cccd = Add(0x2902, new byte[] { 0, 0 }, 0);
                }
            }
        }

        private GattAttribute Add(ushort type, byte[] value, byte properties)
        {
            GattAttribute a = new GattAttribute { Handle = (ushort)(attributes.Count + 1), Type = new[] { (byte)type, (byte)(type >> 8) }, Value = value, Properties = properties };
            attributes.Add(a);
            return a;
        }

        internal GattAttribute Find(ushort handle)
        {
            return attributes.FirstOrDefault(a => a.Handle == handle);
        }

        /// <summary>
        /// The value attribute of a characteristic, by its UUID.
        /// </summary>
        internal GattAttribute FindCharacteristic(string uuid)
        {
            byte[] type = ParseUuid(uuid);
            return attributes.FirstOrDefault(a => a.Properties != 0 && a.Type.SequenceEqual(type));
        }

        /// <summary>
        /// Advertising data: flags, complete local name and the 16-bit service list.
        /// </summary>
        internal byte[] AdvertisingData()
        {
            byte[] name = Encoding.UTF8.GetBytes(Name);
            List<byte> data = new List<byte> { 2, 0x01, 0x06, (byte)(name.Length + 1), 0x09 };
            data.AddRange(name);
            data.AddRange(new byte[] { 3, 0x03, 0x0F, 0x18 });
            return data.ToArray();
        }

        /// <summary>
        /// "180F" or "6E400001-B5A3-..." into little-endian bytes.
        /// </summary>
        internal static byte[] ParseUuid(string uuid)
        {
            string hex = uuid.Replace("-", "");
            byte[] bytes = new byte[hex.Length / 2];
            for (int i = 0; i < bytes.Length; i++)
            {
                bytes[bytes.Length - 1 - i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
            }
            return bytes;
        }
    }
}
