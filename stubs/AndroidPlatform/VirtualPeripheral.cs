// The simulated remote peripheral of the Android platform stand-in (not an Android type): its
// address, advertising data and a small GATT table. A connected BluetoothGatt reads and writes its
// characteristics and enables their notifications and indications through the Client
// Characteristic Configuration descriptor; SetValue changes a value and sends it to every
// connection that enabled it.
using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using Android.Bluetooth;
using Android.Bluetooth.LE;
using Java.Util;

namespace AndroidPlatform
{
    public sealed class VirtualPeripheral
    {
        internal static readonly UUID ClientCharacteristicConfiguration = UUID.FromString("00002902-0000-1000-8000-00805f9b34fb");

        private readonly object sync = new object();
        private readonly Dictionary<BluetoothGatt, Dictionary<Characteristic, int>> configurations = new Dictionary<BluetoothGatt, Dictionary<Characteristic, int>>();

        /// <summary>The one peripheral in reach of the stand-in's radio.</summary>
        public static VirtualPeripheral Default { get; } = new VirtualPeripheral();

        private VirtualPeripheral()
        {
            Services = new List<Service>
            {
                // Battery service: battery level, readable and notifying.
                new Service("0000180f-0000-1000-8000-00805f9b34fb",
                    new Characteristic("00002a19-0000-1000-8000-00805f9b34fb", GattProperty.Read | GattProperty.Notify, 1, new byte[] { 0x64 })),
                // A data service: a value to read and write (20 bytes at most) and one that indicates.
                new Service("0000fff0-0000-1000-8000-00805f9b34fb",
                    new Characteristic("0000fff1-0000-1000-8000-00805f9b34fb", GattProperty.Read | GattProperty.Write | GattProperty.WriteNoResponse, 20, new byte[0]),
                    new Characteristic("0000fff2-0000-1000-8000-00805f9b34fb", GattProperty.Read | GattProperty.Indicate, 20, new byte[] { 0x00 }))
            };
        }

        public string Address => "C0:FF:EE:00:00:01";

        public string Name => "Stand-in";

        public int Rssi => -58;

        public bool IsConnectable => true;

        /// <summary>The largest ATT MTU the peripheral receives.</summary>
        public int MaxMtu => 247;

        public IReadOnlyList<Service> Services { get; }

        /// <summary>Flags (LE general discoverable, no BR/EDR), the 16-bit service UUIDs and the complete name.</summary>
        public byte[] AdvertisingData
        {
            get
            {
                var data = new List<byte> { 0x02, 0x01, 0x06 };
                var uuids = Services.Select(s => s.Uuid.ToString()).Where(u => u.StartsWith("0000") && u.EndsWith("-0000-1000-8000-00805f9b34fb")).ToList();
                data.Add((byte)(1 + 2 * uuids.Count));
                data.Add(0x03);
                foreach (var uuid in uuids)
                {
                    var value = Convert.ToUInt16(uuid.Substring(4, 4), 16);
                    data.Add((byte)value);
                    data.Add((byte)(value >> 8));
                }
                var name = Encoding.UTF8.GetBytes(Name);
                data.Add((byte)(1 + name.Length));
                data.Add(0x09);
                data.AddRange(name);
                return data.ToArray();
            }
        }

        public Characteristic Find(string uuid)
        {
            var key = UUID.FromString(uuid);
            return Services.SelectMany(s => s.Characteristics).First(c => c.Uuid.Equals(key));
        }

        /// <summary>
        /// Changes a characteristic's value and sends it as a notification or indication to every
        /// connection that enabled one in the configuration descriptor.
        /// </summary>
        public void SetValue(string uuid, byte[] value)
        {
            var characteristic = Find(uuid);
            List<BluetoothGatt> targets;
            lock (sync)
            {
                characteristic.Value = (byte[])value.Clone();
                targets = configurations.Where(c => c.Value.TryGetValue(characteristic, out var bits) && bits != 0).Select(c => c.Key).ToList();
            }
            foreach (var gatt in targets)
                gatt.Deliver(characteristic, (byte[])value.Clone());
        }

        /// <summary>The configuration bits a connection wrote for a characteristic (1: notify, 2: indicate).</summary>
        public int ConfigurationOf(string uuid)
        {
            var characteristic = Find(uuid);
            lock (sync)
                return configurations.Values.Select(c => c.TryGetValue(characteristic, out var bits) ? bits : 0).DefaultIfEmpty(0).Max();
        }

        internal void Attach(BluetoothGatt gatt)
        {
            lock (sync)
                configurations[gatt] = new Dictionary<Characteristic, int>();
        }

        internal void Detach(BluetoothGatt gatt)
        {
            lock (sync)
                configurations.Remove(gatt);
        }

        internal ScanSettingsPhy Choose(int mask)
        {
            // LE 2M is supported, LE Coded is not.
            return (mask & 0x02) != 0 ? ScanSettingsPhy.Le2m : ScanSettingsPhy.Le1m;
        }

        internal GattStatus Read(Characteristic characteristic, out byte[] value)
        {
            lock (sync)
            {
                value = (byte[])characteristic.Value.Clone();
                return (characteristic.Properties & GattProperty.Read) != 0 ? GattStatus.Success : GattStatus.ReadNotPermitted;
            }
        }

        internal GattStatus Write(Characteristic characteristic, byte[] value)
        {
            lock (sync)
            {
                if ((characteristic.Properties & (GattProperty.Write | GattProperty.WriteNoResponse)) == 0)
                    return GattStatus.WriteNotPermitted;
                if (value.Length > characteristic.MaxLength)
                    return GattStatus.InvalidAttributeLength;
                characteristic.Value = value;
                return GattStatus.Success;
            }
        }

        internal GattStatus WriteDescriptor(BluetoothGatt gatt, Characteristic characteristic, UUID uuid, byte[] value)
        {
            lock (sync)
            {
                if (!uuid.Equals(ClientCharacteristicConfiguration))
                    return GattStatus.WriteNotPermitted;
                if (value.Length != 2)
                    return GattStatus.InvalidAttributeLength;
                if (!configurations.TryGetValue(gatt, out var configuration))
                    return GattStatus.Failure;
                configuration[characteristic] = value[0] | (value[1] << 8);
                return GattStatus.Success;
            }
        }

        public sealed class Service
        {
            internal Service(string uuid, params Characteristic[] characteristics)
            {
                Uuid = UUID.FromString(uuid);
                Characteristics = characteristics;
            }

            public UUID Uuid { get; }

            public IReadOnlyList<Characteristic> Characteristics { get; }
        }

        public sealed class Characteristic
        {
            internal Characteristic(string uuid, GattProperty properties, int maxLength, byte[] value)
            {
                Uuid = UUID.FromString(uuid);
                Properties = properties;
                MaxLength = maxLength;
                Value = value;
            }

            public UUID Uuid { get; }

            public GattProperty Properties { get; }

            public int MaxLength { get; }

            public byte[] Value { get; internal set; }
        }
    }
}
