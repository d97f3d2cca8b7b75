/*
 * Represents one advertising data element as a type code plus its payload bytes, and turns it into
 * text, into its length-type-value wire form, or into a descriptive label for the type. The
 * constructors keep a private copy of the payload. DataText is virtual so subclasses can render
 * the payload differently while ToString keeps the same "Type: text" layout. Equality and hashing
 * both draw on the type and every payload byte, and Equals also demands the same runtime class.
 */
using System;
using System.Linq;
using Talralor.DotNETLibrary.Utility;

namespace Talralor.Bluetooth.Core.Gap
{
    public class AdvertiseInfo
    {
        private readonly AdvertiseInfoType _type;
        private readonly byte[] _data;

        public AdvertiseInfo(AdvertiseInfoType type, byte[] data)
        {
            // Copies the payload so later changes to the caller's array do not reach this
            // instance; data must not be null, since its Length is read first.
            _data = new byte[data.Length];
            Array.Copy(data, Data, data.Length);
            _type = type;
        }

        /// <summary>
        /// Casts the raw byte without checking that it names a defined member, so the resulting
        /// Type may be one that GetAdvertisementTypeText rejects and that ToString prints as a
        /// number.
        /// </summary>
        public AdvertiseInfo(byte type, byte[] data) : this((AdvertiseInfoType)type, data)
        {
        }

        public AdvertiseInfoType Type
        {
            get { return _type; }
        }

        /// <summary>
        /// Returns the stored array itself rather than a copy.
        /// </summary>
        public byte[] Data
        {
            get { return _data; }
        }

        /// <summary>
        /// Virtual so subclasses can decode the payload; the base form shows the raw bytes after
        /// "0x", or "(no value)" for an empty payload.
        /// </summary>
        public virtual string DataText
        {
            get
            {
                if(Data == null || Data.Length == 0)
                {
                    return "(no value)";
                }
                return "0x" + BinaryString.ToString(Data);
            }
        }

        public override string ToString()
        {
            return string.Format("{0}: {1}", Type, DataText);
        }

        /// <summary>
        /// Requires the exact same runtime class, so an AdvertiseInfoFlags never equals a plain
        /// AdvertiseInfo holding the same type and byte; only then are the type and the payload
        /// compared byte by byte.
        /// </summary>
        public override bool Equals(object obj)
        {
            if(obj == null || obj.GetType() != GetType())
            {
                return false;
            }

            var advertiseInfo = obj as AdvertiseInfo;
            if (advertiseInfo == null)
            {
                return false;
            }

            return
                (Type == advertiseInfo.Type) &&
                Data.SequenceEqual(advertiseInfo.Data);
        }

        /// <summary>
        /// Folds each payload byte and then the type into a running value seeded with 13,
        /// multiplying by 7 at each step. A payload {0x06} with type value t gives 13*7+6 = 97,
        /// then 97*7+t = 679+t. Long payloads wrap around in the default unchecked context. Equal
        /// instances share type and bytes, so they get equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            int hash = 13;
            
            // Calculates the score depending on the Data
            foreach (byte bin in Data)
            {
                hash = (hash*7) + bin;
            }

            // Calculates the score depending on the Type
            hash = (hash*7) + (int) Type;

            return hash;
        }

        /// <summary>
        /// Builds the length-type-value form: the first byte counts the type byte plus the payload,
        /// then comes the type, then the payload. A 3-byte payload gives 5 bytes: 0x04, type, d0,
        /// d1, d2.
        /// </summary>
        public byte[] ToByteArray()
        {
            byte[] byteArray = new byte[Data.Length + 1 + 1];

            // The cast keeps only the low 8 bits in the default unchecked context, so a payload of
            // 255 bytes gives a length byte of 0x00.
            byteArray[0] = (byte)(Data.Length + 1);
            byteArray[1] = (byte) Type;
            Array.Copy(Data, 0, byteArray, 2, Data.Length);

            return byteArray;
        }

        /// <summary>
        /// Maps each listed type to its display label.
        /// </summary>
        public static string GetAdvertisementTypeText(AdvertiseInfoType type)
        {
            switch (type)
            {
                case AdvertiseInfoType.Flags:
                    return "Flags";
                case AdvertiseInfoType.Uuid16PartialList:
                    return "Incomplete List of 16-bit Service Class UUIDs";
                case AdvertiseInfoType.Uuid16CompleteList:
                    return "Complete List of 16-bit Service Class UUIDs";
                case AdvertiseInfoType.Uuid32PartialList:
                    return "Incomplete List of 32-bit Service Class UUIDs";
                case AdvertiseInfoType.Uuid32CompleteList:
                    return "Complete List of 32-bit Service Class UUIDs";
                case AdvertiseInfoType.Uuid128PartialList:
                    return "Incomplete List of 128-bit Service Class UUIDs";
                case AdvertiseInfoType.Uuid128CompleteList:
                    return "Complete List of 128-bit Service Class UUIDs";
                case AdvertiseInfoType.ShortedLocalName:
                    return "Shortened Local Name";
                case AdvertiseInfoType.LongLocalName:
                    return "Complete Local Name";
                case AdvertiseInfoType.TxPowerLevel:
                    return "Tx Power Level";
                case AdvertiseInfoType.ClassOfDevice:
                    return "Class of Device";
                case AdvertiseInfoType.SimplePairingHash:
                    return "Simple Pairing Hash C";
                case AdvertiseInfoType.SimplePairingRandomizerR192:
                    return "Simple Pairing Randomizer R-192";
                case AdvertiseInfoType.DeviceIdOrSecurityManagerTkValue:
                    return "Device ID or Security Manager TK Value";
                case AdvertiseInfoType.SecurityManagerOutOfBandFlags:
                    return "Security Manager Out of Band Flags";
                case AdvertiseInfoType.SlaveConnectionIntervalRange:
                    return "Slave Connection Interval Range";
                case AdvertiseInfoType.ListOf16BitServiceSolicitationUuids:
                    return "List of 16-bit Service Solicitation UUIDs";
                case AdvertiseInfoType.ListOf32BitServiceSolicitationUuids:
                    return "List of 32-bit Service Solicitation UUIDs";
                case AdvertiseInfoType.ListOf128BitServiceSolicitationUuids:
                    return "List of 128-bit Service Solicitation UUIDs";
                case AdvertiseInfoType.ServiceData16BitUuid:
                    return "Service Data - 16-bit UUID";
                case AdvertiseInfoType.ServiceData32BitUuid:
                    return "Service Data - 32-bit UUID";
                case AdvertiseInfoType.ServiceData128BitUuid:
                    return "Service Data - 128-bit UUID";
                case AdvertiseInfoType.LeSecureConnectionsConfirmationValue:
                    return "LE Secure Connections Confirmation Value";
                case AdvertiseInfoType.LeSecureConnectionsRandomValue:
                    return "LE Secure Connections Random Value";
                case AdvertiseInfoType.Uri:
                    return "URI";
                case AdvertiseInfoType.IndoorPositioning:
                    return "Indoor Positioning";
                case AdvertiseInfoType.TransportDiscoveryData:
                    return "Transport Discovery Data";
                case AdvertiseInfoType.PublicTargetAddress:
                    return "Public Target Address";
                case AdvertiseInfoType.RandomTargetAddress:
                    return "Random Target Address";
                case AdvertiseInfoType.Appearance:
                    return "Appearance";
                case AdvertiseInfoType.AdvertisingInterval:
                    return "Advertising Interval";
                case AdvertiseInfoType.LeBluetoothDeviceAddress:
                    return "LE Bluetooth Device Address";
                case AdvertiseInfoType.LeRole:
                    return "LE Role";
                case AdvertiseInfoType.SimplePairingHashC256:
                    return "Simple Pairing Hash C-256";
                case AdvertiseInfoType.SimplePairingRandomizerR256:
                    return "Simple Pairing Randomizer R-256";
                case AdvertiseInfoType.InformationData3D:
                    return "3D Information Data";
                case AdvertiseInfoType.ManufacturerSpecificData:
                    return "Manufacturer Specific Data";
                case AdvertiseInfoType.LeSupportedFeatures:
                    return "LE Supported Features";
                case AdvertiseInfoType.ChannelMapUpdateIndication:
                    return "Channel Map Update Indication";
                case AdvertiseInfoType.PbAdv:
                    return "PB-ADV";
                case AdvertiseInfoType.MeshMessage:
                    return "Mesh Message";
                case AdvertiseInfoType.MeshBeacon:
                    return "Mesh Beacon";
                case AdvertiseInfoType.BigInfo:
                    return "BIGInfo";
                case AdvertiseInfoType.BroadcastCode:
                    return "Broadcast_Code";
                default:
                    // Any value without a case, such as a byte cast through the byte constructor,
                    // throws instead of returning a fallback label.
                    throw new ArgumentOutOfRangeException("type", type, null);
            }
        }
    }
}
