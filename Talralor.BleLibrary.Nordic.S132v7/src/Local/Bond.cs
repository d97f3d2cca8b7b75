/*
 * Stores one pairing record (peer address, display name, local and peer encryption keys, peer
 * identity key) and converts it to and from JSON for saving. Only Name and the four byte-array
 * Json* properties are written, because they carry JsonProperty and the public key properties are
 * JsonIgnore. Each key is packed into a fixed-size byte array, and an absent key becomes an empty
 * array. When reading, an array of the wrong length turns back into a null key.
 */
using System;
using Talralor.BleLibrary.Local;
using Talralor.BleLibrary.Nordic.S132v7.Local;
using Talralor.Bluetooth.Adapter;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Smp;
using Talralor.DotNETLibrary;
using Talralor.DotNETLibrary.Log;
using Newtonsoft.Json;

namespace Talralor.BleLibrary.Nordic.S132v7.Local
{
    public class Bond : IBond, IDeviceRecord
    {
        /// <summary>
        /// Mitm, Lesc and KeySize are all read from the local key only, so with no local key they
        /// report false, false and 0.
        /// </summary>
        [JsonIgnore] public bool Mitm { get { return LocalEncKey != null && LocalEncKey.EncInfo.Auth; } }
        [JsonIgnore] public bool Lesc { get { return LocalEncKey != null && LocalEncKey.EncInfo.Lesc; } }
        [JsonIgnore] public int KeySize { get { return LocalEncKey != null ? LocalEncKey.EncInfo.LongTermKey.Length : 0; } }

        [JsonIgnore]
        internal string Filename { get; set; }

        [JsonIgnore]
        public string Title
        {
            get
            {
                if (!string.IsNullOrEmpty(Name))
                    return Name;
                return "(no name)";
            }
        }

        [JsonIgnore]
        public string Details
        {
            get
            {
                return string.Format("Mitm:{0} Lesc:{1} Keysize:{2}",
                                    Mitm,
                                    Lesc,
                                    KeySize);
            }
        }

        [JsonIgnore]
        public BluetoothAddress Address { get; internal set; }

        [JsonIgnore]
        public EncKey LocalEncKey { get; private set; }

        [JsonIgnore]
        public EncKey PeerEncKey { get; private set; }

        [JsonIgnore]
        public IdKey PeerIdKey { get; private set; }

        [JsonProperty(PropertyName = "Name")]
        internal string Name { get; set; }

        [JsonProperty(PropertyName = "Address")]
        internal byte[] JsonAddress
        {
            get
            {
                // The stored address is 7 bytes: the address type in byte 0, then the 6 address
                // bytes in little-endian order.
                var data = new byte[7];
                data[0] = (byte)Address.Type;
                Array.Copy(Address.GetAddress(Endianness.LittleEndian), 0, data, 1, 6);
                return data;
            }
            set
            {
                // Newtonsoft calls this setter only when the JSON has an "Address" entry, so a
                // file without one leaves Address null; BondManager.Deserialize then fills it from
                // the peer identity key.
                if (value == null || value.Length != 7)
                    throw new Exception("Invalid data for JsonAddress");
                var type = (BluetoothAddressType)value[0];
                var buffer = new byte[6];
                Array.Copy(value, 1, buffer, 0, 6);
                Address = new BluetoothAddress(type, buffer);
            }
        }

        [JsonProperty(PropertyName = "OwnEncKey")]
        internal byte[] JsonOwnEncKey
        {
            get { return SerializeEncKey(LocalEncKey); }
            // A null key serializes as an empty array, and DeserializeEncKey maps any array that
            // is not 27 bytes long back to null, so a missing key survives a save and load.
            set { LocalEncKey = DeserializeEncKey(value); }
        }


        [JsonProperty(PropertyName = "PeerEncKey")]
        internal byte[] JsonPeerEncKey
        {
            get { return SerializeEncKey(PeerEncKey); }
            set { PeerEncKey = DeserializeEncKey(value); }
        }

        [JsonProperty(PropertyName = "PeerIdKey")]
        internal byte[] JsonPeerIdKey
        {
            get { return SerializeIdKey(PeerIdKey); }
            set { PeerIdKey = DeserializeIdKey(value); }
        }

        public Bond() { }

        public Bond(BluetoothAddress address, string name, EncKey localEncKey, EncKey peerEncKey, IdKey peerIdKey)
        {
            Address = address;
            Name = name;
            PeerIdKey = peerIdKey;
            PeerEncKey = peerEncKey;
            LocalEncKey = localEncKey;
        }

        private static byte[] SerializeEncKey(EncKey encKey)
        {
            if (encKey == null)
                return new byte[] { };
            // The 27-byte layout is: LTK from offset 0 (16 bytes reserved), a flags byte at 16,
            // EDIV at 17–18 and Rand at 19–26.
            var data = new byte[27];
            Array.Copy(encKey.EncInfo.LongTermKey, 0, data, 0, encKey.EncInfo.LongTermKey.Length);
            var flags = (byte)0;
            if (encKey.EncInfo.Lesc)
                flags |= 1;
            if (encKey.EncInfo.Auth)
                flags |= 2;
            // Bit 0 is LESC, bit 1 is authenticated (MITM) and bits 2–7 hold the LTK length. For a
            // 16-byte LTK with both flags set: 1 | 2 | (16 << 2 = 64) = 67.
            flags |= (byte)((encKey.EncInfo.LongTermKey.Length & 0x3f) << 2);
            data[16] = flags;
            Array.Copy(encKey.MasterIdentification.Ediv, 0, data, 17, 2);
            Array.Copy(encKey.MasterIdentification.Rand, 0, data, 19, 8);
            return data;
        }

        private static EncKey DeserializeEncKey(byte[] data)
        {
            if (data == null || data.Length != 27)
                return null;
            var lesc = (data[16] & 1) != 0;
            var auth = (data[16] & 2) != 0;
            // The length is recovered from the flags byte, so a shorter LTK is restored at its own
            // size. For example, 67 >> 2 = 16, and 16 & 0x3f = 16.
            var len = (data[16] >> 2) & 0x3f;
            var ltk = new byte[len];
            Array.Copy(data, 0, ltk, 0, len);
            var ediv = new byte[2];
            Array.Copy(data, 17, ediv, 0, 2);
            var rand = new byte[8];
            Array.Copy(data, 19, rand, 0, 8);
            return new EncKey(new EncryptionInformation(ltk, auth, lesc), new MasterIdentification(ediv, rand));
        }

        private static byte[] SerializeIdKey(IdKey idKey)
        {
            if (idKey == null)
                return new byte[] { };
            // The 23-byte layout is: identity resolving key at 0–15, the identity address type at
            // 16 and the 6 little-endian identity address bytes at 17–22.
            var data = new byte[23];
            Array.Copy(idKey.IdInfo.Data, 0, data, 0, idKey.IdInfo.Data.Length);
            data[16] = (byte)idKey.IdAddrInfo.Type;
            Array.Copy(idKey.IdAddrInfo.GetAddress(Endianness.LittleEndian), 0, data, 17, 6);
            return data;
        }

        private static IdKey DeserializeIdKey(byte[] data)
        {
            if (data == null || data.Length != 23)
                return null;
            var irk = new byte[16];
            Array.Copy(data, 0, irk, 0, 16);
            var type = data[16];
            var addr = new byte[6];
            Array.Copy(data, 17, addr, 0, 6);
            return new IdKey(new BluetoothAddress((BluetoothAddressType)type, addr), new Irk(irk));
        }
    }
}
