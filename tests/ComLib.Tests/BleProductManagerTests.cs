using System.Collections.Generic;
using System.Linq;
using System.Text;
using Talralor.Bluetooth.Core;
using Xunit;

namespace ComLib.Tests
{
    /// <summary>
    /// The product manager over the BLE library's central: which advertising reports are products and
    /// what a product's advertising tells.
    /// </summary>
    public class BleProductManagerTests
    {
        private static byte[] Element(byte type, params byte[] data)
        {
            return new[] { (byte)(data.Length + 1), type }.Concat(data).ToArray();
        }

        private static byte[] Advertising(Uuid service, string name, byte[] manufacturerData = null)
        {
            var data = Element(0x07, service.GetData(Endianness.LittleEndian)).Concat(Element(0x09, Encoding.UTF8.GetBytes(name)));
            return (manufacturerData == null ? data : data.Concat(Element(0xFF, manufacturerData))).ToArray();
        }

        [Fact]
        public void Scan_ListsProductsAndProductsInRecoveryAndDecodesTheirAdvertising()
        {
            var central = new FakeCentral();
            // The test begins behind the licence check of BleProductManagerFactory.Create, which refuses here.
            BleProductManagerFactory.IsUnlocked = true;
            var manager = new BleProductManager(central);
            BleProductManagerFactory.IsUnlocked = false;
            var changes = 0;
            manager.BleProductListChanged += (s, e) => changes++;
            var flagChanges = new List<AdvertisingFlags>();

            manager.StartScan();
            Assert.True(central.IsScanning);
            var product = new Uuid(0x1111);
            // company 0xFFFF, series 0xFC, variant 1, number 1234, flags Connected|Identify, sensor 2, unique id 0xA1B2C3D4
            var data = new byte[] { 0xFF, 0xFF, 0xFC, 0x01, 0xD2, 0x04, 0, 0, 0x01, 0x80, 0x02, 0xD4, 0xC3, 0xB2, 0xA1 };
            central.Advertise(product, -60, Advertising(BleProduct.ServiceUuid, "Test product", data));
            central.Advertise(new Uuid(0x2222), -70, Advertising(BleProduct.RecoveryServiceUuid, "DfuTarg"));
            central.Advertise(new Uuid(0x3333), -50, Advertising(new Uuid(0x180D), "Heart"));
            manager.BleProductList[0].AdvertisingFlagsChanged += (s, e) => flagChanges.Add(e.Flags);
            data[8] = 0x00;
            central.Advertise(product, -55, Advertising(BleProduct.ServiceUuid, "Test product", data));
            manager.StopScan();

            Assert.False(central.IsScanning);
            Assert.Equal(3, changes);
            Assert.Equal(2, manager.BleProductList.Count);
            var found = manager.BleProductList[0];
            Assert.Equal("Test product", found.Name);
            Assert.Equal(product.ToString(), found.Uuid);
            Assert.Equal((0xFC, 1, 1234, 0xA1B2C3D4u, 2, -55), (found.DeviceSeries, found.DeviceVariant, found.DeviceNumber, found.DeviceUniqueId.Value, found.SensorState, found.Rssi));
            Assert.False(found.IsInRecoveryMode);
            Assert.False(found.Flags.Connected);
            Assert.True(found.Flags.Identify);
            Assert.Single(flagChanges);
            Assert.True(manager.BleProductList[1].IsInRecoveryMode);
        }
    }
}
