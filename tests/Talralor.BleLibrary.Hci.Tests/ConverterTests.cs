using Talralor.BleLibrary.Remote;
using Talralor.Bluetooth.Core;
using Talralor.Bluetooth.Core.Gatt;
using Xunit;
using BleAddress = Talralor.BleLibrary.Remote.BluetoothAddress;
using BleAddressType = Talralor.BleLibrary.Remote.BluetoothAddressType;
using CoreAddress = Talralor.Bluetooth.Core.BluetoothAddress;
using CoreAddressType = Talralor.Bluetooth.Core.BluetoothAddressType;

namespace Talralor.BleLibrary.Hci.Tests
{
    /// <summary>
    /// The conversions between the HCI stack's types and the library's, which connect, scan and the
    /// GATT tasks rest on.
    /// </summary>
    public class ConverterTests
    {
        [Theory]
        [InlineData(CoreAddressType.Public, BleAddressType.Public, new byte[] { 0x00, 0x00, 0x5E, 0x00, 0x53, 0x01 })]
        [InlineData(CoreAddressType.RandomStatic, BleAddressType.RandomStatic, new byte[] { 0xC6, 0x5E, 0x00, 0x53, 0x00, 0x02 })]
        [InlineData(CoreAddressType.RandomPrivateResolvable, BleAddressType.RandomResolvable, new byte[] { 0x46, 0x5E, 0x00, 0x53, 0x00, 0x03 })]
        [InlineData(CoreAddressType.RandomPrivateNonResolvable, BleAddressType.RandomNonResolvable, new byte[] { 0x06, 0x5E, 0x00, 0x53, 0x00, 0x04 })]
        public void Address_KeepsTypeAndByteOrderBothWays(CoreAddressType coreType, BleAddressType bleType, byte[] bigEndian)
        {
            var core = new CoreAddress(coreType, bigEndian, Endianness.BigEndian);

            BleAddress ble = AddressConverter.Convert(core);

            Assert.Equal(bleType, ble.Type);
            Assert.Equal(bigEndian, ble.Address);
            Assert.Equal(core, AddressConverter.Convert(ble));
        }

        [Theory]
        [InlineData(AttErrorCode.InvalidHandle, BleResult.AttErrorInvalidHandle)]
        [InlineData(AttErrorCode.ReadNotPermitted, BleResult.AttErrorReadNotPermitted)]
        [InlineData(AttErrorCode.InsufficientEncryption, BleResult.AttErrorInsufficientEncryption)]
        public void AttError_MapsToTheLibrarysAttResult(AttErrorCode error, BleResult expected)
        {
            Assert.Equal(expected, AddressConverter.Convert(error));
        }
    }
}
