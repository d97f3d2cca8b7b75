using Talralor.Bluetooth.Core;
using AttErrorCode = Talralor.Bluetooth.Core.Gatt.AttErrorCode;
using CoreAddress = Talralor.Bluetooth.Core.BluetoothAddress;
using CoreAddressType = Talralor.Bluetooth.Core.BluetoothAddressType;
using CoreProperties = Talralor.Bluetooth.Core.Gatt.CharacteristicProperties;
using BleAddress = Talralor.BleLibrary.Remote.BluetoothAddress;
using BleAddressType = Talralor.BleLibrary.Remote.BluetoothAddressType;

namespace Talralor.BleLibrary.Nordic.S132v7
{
    /// <summary>
    /// Maps the BLE library's types (001) to the adapter's core types (018). The library's
    /// address holds its bytes most significant first.
    /// </summary>
    internal static class BleTypeMapper
    {
        internal static CoreAddress ToCoreAddress(BleAddress address)
        {
            if (address == null)
                return null;
            switch (address.Type)
            {
                case BleAddressType.Public: return new CoreAddress(CoreAddressType.Public, address.Address, Endianness.BigEndian);
                case BleAddressType.RandomStatic: return new CoreAddress(CoreAddressType.RandomStatic, address.Address, Endianness.BigEndian);
                case BleAddressType.RandomResolvable: return new CoreAddress(CoreAddressType.RandomPrivateResolvable, address.Address, Endianness.BigEndian);
                case BleAddressType.RandomNonResolvable: return new CoreAddress(CoreAddressType.RandomPrivateNonResolvable, address.Address, Endianness.BigEndian);
                default: return new CoreAddress(address.IsPublic, address.Address, Endianness.BigEndian);
            }
        }

        /// <summary>
        /// Both layers use 018's Uuid, so the value is handed on as it is.
        /// </summary>
        internal static Uuid ToCoreUuid(Uuid uuid)
        {
            return uuid;
        }

        /// <summary>
        /// Both enums carry the values of the Security Manager's IO capability field.
        /// </summary>
        internal static Talralor.Bluetooth.Core.IoCapabilities ToCoreIoCapabilities(Talralor.BleLibrary.Local.IoCapabilities ioCapabilities)
        {
            return (Talralor.Bluetooth.Core.IoCapabilities)(int)ioCapabilities;
        }

        /// <summary>
        /// The property bits are the same in both layers (Bluetooth Core, Vol 3, Part G, 3.3.1.1).
        /// </summary>
        internal static Talralor.BleLibrary.Service.CharacteristicProperties ToServiceCharacteristicProperties(CoreProperties properties)
        {
            return (Talralor.BleLibrary.Service.CharacteristicProperties)(int)properties;
        }

        /// <summary>
        /// The library's ATT results start at 0x400 plus the ATT error code (AttErrorInvalidHandle = 0x401).
        /// </summary>
        internal static BleResult ToBleResult(AttErrorCode error)
        {
            return (BleResult)(0x400 + (int)error);
        }
    }

    /// <summary>
    /// Converts the adapter's core types (018) to the BLE library's types (001).
    /// </summary>
    internal static class BleConverter
    {
        internal static BleAddress Convert(CoreAddress address)
        {
            if (address == null)
                return null;
            BleAddressType type;
            switch (address.Type)
            {
                case CoreAddressType.Public: type = BleAddressType.Public; break;
                case CoreAddressType.RandomStatic: type = BleAddressType.RandomStatic; break;
                case CoreAddressType.RandomPrivateResolvable: type = BleAddressType.RandomResolvable; break;
                case CoreAddressType.RandomPrivateNonResolvable: type = BleAddressType.RandomNonResolvable; break;
                default: type = BleAddressType.Unknown; break;
            }
            return new BleAddress(address.GetAddress(Endianness.BigEndian), type);
        }

        internal static BleAddress ToBluetoothAddress(CoreAddress address)
        {
            return Convert(address);
        }

        /// <summary>
        /// The library's address back to the core address (the reverse of Convert).
        /// </summary>
        internal static CoreAddress ToCoreAddress(BleAddress address)
        {
            return BleTypeMapper.ToCoreAddress(address);
        }

        /// <summary>
        /// Both layers use 018's Uuid, so the value is handed on as it is.
        /// </summary>
        internal static Uuid Convert(Uuid uuid)
        {
            return uuid;
        }
    }
}
