// Stand-in: the GATT server of the simulated remote peripheral behind the BriraVo dongle stand-in. Not
// part of the project. An attribute table with handles counted up from 1: AddService adds a primary
// service declaration (0x2800), AddCharacteristic adds a characteristic declaration (0x2803), its value
// and, for notify or indicate, a client characteristic configuration descriptor (0x2902). The table
// answers the discovery, read and write requests the dongle stand-in relays, from the values it holds.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

namespace Stubs.BriraVo
{
    /// <summary>Characteristic properties (the declaration's property byte).</summary>
    [Flags]
    public enum GattProperties : byte
    {
        None = 0x00,
        Broadcast = 0x01,
        Read = 0x02,
        WriteWithoutResponse = 0x04,
        Write = 0x08,
        Notify = 0x10,
        Indicate = 0x20,
    }

    public sealed class GattAttribute
    {
        public ushort Handle { get; internal set; }

        /// <summary>The attribute type, least significant byte first (2 or 16 bytes), as on air.</summary>
        public byte[] Type { get; internal set; }

        public byte[] Value { get; set; }

        public bool Readable { get; internal set; }

        public bool Writable { get; internal set; }

        /// <summary>Reading or writing needs an encrypted link.</summary>
        public bool NeedsEncryption { get; internal set; }

        /// <summary>For a characteristic value: its properties; otherwise None.</summary>
        public GattProperties Properties { get; internal set; }

        /// <summary>The service declaration's handle this attribute belongs to.</summary>
        public ushort ServiceHandle { get; internal set; }

        public bool IsType(ushort uuid16) => Type.Length == 2 && (Type[0] | Type[1] << 8) == uuid16;
    }

    public sealed class GattTable
    {
        public const ushort PrimaryService = 0x2800;
        public const ushort CharacteristicDeclaration = 0x2803;
        public const ushort ClientCharacteristicConfiguration = 0x2902;

        private readonly List<GattAttribute> attributes = new List<GattAttribute>();
        private ushort currentService;

        public IReadOnlyList<GattAttribute> Attributes => attributes;

        /// <summary>Adds a primary service; returns its declaration handle.</summary>
        public ushort AddService(string uuid)
        {
            lock (attributes)
            {
                var attribute = Add(Uuid16(PrimaryService), ParseUuid(uuid), true, false, false, GattProperties.None);
                currentService = attribute.Handle;
                attribute.ServiceHandle = attribute.Handle;
                return attribute.Handle;
            }
        }

        /// <summary>
        /// Adds a characteristic to the last added service; returns its value handle. A characteristic
        /// that notifies or indicates gets a client characteristic configuration descriptor right after
        /// its value (value handle + 1).
        /// </summary>
        public ushort AddCharacteristic(string uuid, GattProperties properties, byte[] value, bool needsEncryption = false)
        {
            lock (attributes)
            {
                if (currentService == 0)
                    throw new InvalidOperationException("Add a service first");
                var type = ParseUuid(uuid);
                var valueHandle = (ushort)(attributes.Count + 2);
                var declaration = new List<byte> { (byte)properties, (byte)valueHandle, (byte)(valueHandle >> 8) };
                declaration.AddRange(type);
                Add(Uuid16(CharacteristicDeclaration), declaration.ToArray(), true, false, false, GattProperties.None);
                var valueAttribute = Add(type, value ?? new byte[0], (properties & GattProperties.Read) != 0,
                    (properties & (GattProperties.Write | GattProperties.WriteWithoutResponse)) != 0, needsEncryption, properties);
                if ((properties & (GattProperties.Notify | GattProperties.Indicate)) != 0)
                    Add(Uuid16(ClientCharacteristicConfiguration), new byte[2], true, true, false, GattProperties.None);
                return valueAttribute.Handle;
            }
        }

        /// <summary>Adds a descriptor after the last added attribute; returns its handle.</summary>
        public ushort AddDescriptor(string uuid, byte[] value, bool writable = false)
        {
            lock (attributes)
            {
                if (currentService == 0)
                    throw new InvalidOperationException("Add a service first");
                return Add(ParseUuid(uuid), value ?? new byte[0], true, writable, false, GattProperties.None).Handle;
            }
        }

        public GattAttribute Find(ushort handle)
        {
            lock (attributes)
                return handle >= 1 && handle <= attributes.Count ? attributes[handle - 1] : null;
        }

        /// <summary>The attributes with handles in [start, end].</summary>
        public List<GattAttribute> Range(ushort start, ushort end)
        {
            lock (attributes)
                return attributes.Where(a => a.Handle >= start && a.Handle <= end).ToList();
        }

        /// <summary>The last handle of the service whose declaration is at serviceHandle.</summary>
        public ushort ServiceEnd(ushort serviceHandle)
        {
            lock (attributes)
            {
                var next = attributes.FirstOrDefault(a => a.Handle > serviceHandle && a.IsType(PrimaryService));
                return next != null ? (ushort)(next.Handle - 1) : (ushort)attributes.Count;
            }
        }

        /// <summary>
        /// "180F" gives a 16-bit UUID, "0000xxxx-..." style text a 128-bit one; the result is least
        /// significant byte first.
        /// </summary>
        public static byte[] ParseUuid(string uuid)
        {
            var hex = uuid.Replace("-", "");
            if (hex.Length != 4 && hex.Length != 32)
                throw new ArgumentException("A UUID has 4 or 32 hex digits", nameof(uuid));
            var bytes = new byte[hex.Length / 2];
            for (var i = 0; i < bytes.Length; i++)
                bytes[bytes.Length - 1 - i] = byte.Parse(hex.Substring(2 * i, 2), NumberStyles.HexNumber);
            return bytes;
        }

        private static byte[] Uuid16(ushort uuid) => new[] { (byte)uuid, (byte)(uuid >> 8) };

        private GattAttribute Add(byte[] type, byte[] value, bool readable, bool writable, bool needsEncryption, GattProperties properties)
        {
            var attribute = new GattAttribute
            {
                Handle = (ushort)(attributes.Count + 1),
                Type = type,
                Value = value,
                Readable = readable,
                Writable = writable,
                NeedsEncryption = needsEncryption,
                Properties = properties,
                ServiceHandle = currentService,
            };
            attributes.Add(attribute);
            return attribute;
        }
    }
}
