using System;
using Talralor.BleLibrary.Nordic.S132v7;
using Talralor.Bluetooth.Core;
using Xunit;
using CorePhy = Talralor.Bluetooth.Core.Gap.Phy;
using V5Phy = Talralor.Bluetooth.Connectivity.S132v5.Gap.BleGapPhy;
using V7Phy = Talralor.Bluetooth.Connectivity.S132v7.Gap.BleGapPhy;
using BleAddressType = Talralor.BleLibrary.Remote.BluetoothAddressType;

namespace Talralor.BleLibrary.Nordic.Tests
{
    /// <summary>
    /// The type mappers between the BLE library, the core types and each softdevice version.
    /// </summary>
    public class TypeMapperTests
    {
        [Theory]
        [InlineData(CorePhy.Phy1Mbps, V7Phy.BLE_GAP_PHY_1MBPS, V5Phy.BLE_GAP_PHY_1MBPS)]
        [InlineData(CorePhy.Phy2Mbps, V7Phy.BLE_GAP_PHY_2MBPS, V5Phy.BLE_GAP_PHY_2MBPS)]
        [InlineData(CorePhy.PhyCoded, V7Phy.BLE_GAP_PHY_CODED, V5Phy.BLE_GAP_PHY_CODED)]
        public void PhysMapBothWays(CorePhy core, V7Phy v7, V5Phy v5)
        {
            Assert.Equal(v7, Talralor.Bluetooth.Connectivity.Adapter.S132v7.GapTypeMapper.ToBleGapPhy(core));
            Assert.Equal(core, Talralor.Bluetooth.Connectivity.Adapter.S132v7.GapTypeMapper.ToCorePhy(v7));
            Assert.Equal(v5, Talralor.Bluetooth.Connectivity.Adapter.S132v5.GapTypeConverter.ToBleGapPhy(core));
            Assert.Equal(core, Talralor.Bluetooth.Connectivity.Adapter.S132v5.GapTypeConverter.FromBleGapPhy(v5));
        }

        [Fact]
        public void APhyWithoutCounterpartIsRejected()
        {
            Assert.Throws<ArgumentOutOfRangeException>(() => Talralor.Bluetooth.Connectivity.Adapter.S132v7.GapTypeMapper.ToBleGapPhy(CorePhy.None));
            Assert.Throws<ArgumentOutOfRangeException>(() => Talralor.Bluetooth.Connectivity.Adapter.S132v7.GapTypeMapper.ToCorePhy(V7Phy.BLE_GAP_PHY_AUTO));
            Assert.Throws<ArgumentOutOfRangeException>(() => Talralor.Bluetooth.Connectivity.Adapter.S132v5.GapTypeConverter.FromBleGapPhy(V5Phy.BLE_GAP_PHY_AUTO));
        }

        [Fact]
        public void AdvertisingTypesMapToEachVersionsValues()
        {
            Assert.Equal(0x01, (int)Talralor.Bluetooth.Connectivity.Adapter.S132v7.GapTypeMapper.ToBleGapAdvType(Talralor.Bluetooth.Core.Gap.AdvertisingType.ConnectableScannableUndirected));
            Assert.Equal(0x05, (int)Talralor.Bluetooth.Connectivity.Adapter.S132v7.GapTypeMapper.ToBleGapAdvType(Talralor.Bluetooth.Core.Gap.AdvertisingType.NonConnectableNonScannableUndirected));
            Assert.Equal(0x00, (int)Talralor.Bluetooth.Connectivity.Adapter.S132v5.GapTypeConverter.ToBleGapAdvType(Talralor.Bluetooth.Core.Gap.AdvertisingType.ADV_IND));
            Assert.Equal(0x03, (int)Talralor.Bluetooth.Connectivity.Adapter.S132v5.GapTypeConverter.ToBleGapAdvType(Talralor.Bluetooth.Core.Gap.AdvertisingType.ADV_NONCONN_IND));
        }

        [Theory]
        [InlineData(BluetoothAddressType.Public, BleAddressType.Public, 0x11)]
        [InlineData(BluetoothAddressType.RandomStatic, BleAddressType.RandomStatic, 0xC1)]
        [InlineData(BluetoothAddressType.RandomPrivateResolvable, BleAddressType.RandomResolvable, 0x41)]
        [InlineData(BluetoothAddressType.RandomPrivateNonResolvable, BleAddressType.RandomNonResolvable, 0x01)]
        public void AddressesMapBothWays(BluetoothAddressType coreType, BleAddressType bleType, byte msb)
        {
            byte[] bigEndian = { msb, 0x22, 0x33, 0x44, 0x55, 0x66 };
            var core = new BluetoothAddress(coreType, bigEndian, Endianness.BigEndian);

            var ble = BleConverter.Convert(core);
            Assert.Equal(bleType, ble.Type);
            Assert.Equal(bigEndian, ble.Address);

            var back = BleTypeMapper.ToCoreAddress(ble);
            Assert.Equal(core, back);
            Assert.Equal(core, BleConverter.ToCoreAddress(ble));
        }

        [Theory]
        [InlineData(Talralor.Bluetooth.Core.Gatt.AttErrorCode.ReadNotPermitted, BleResult.AttErrorReadNotPermitted)]
        [InlineData(Talralor.Bluetooth.Core.Gatt.AttErrorCode.InsufficientAuthentication, BleResult.AttErrorInsufficientAuthentication)]
        public void AttErrorsMapToTheirResult(Talralor.Bluetooth.Core.Gatt.AttErrorCode error, BleResult result)
        {
            Assert.Equal(result, BleTypeMapper.ToBleResult(error));
        }
    }
}
