using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using ComLib.DataPoint;
using Stubs.BriraVo;
using Talralor.BleLibrary.Local;
using Talralor.Bluetooth.Core;
using Xunit;
using CentralFactory = Talralor.BleLibrary.BriraVo.CentralFactory;

namespace ComLib.Tests
{
    /// <summary>
    /// The product manager over the BLE library's central: which advertising reports are products and
    /// what a product's advertising tells; the products it finds through the BriraVo back end's central
    /// over its dongle stand-in connect and update over the simulated peripheral's GATT table.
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

        /// <summary>
        /// The product the manager finds through the BriraVo central over the dongle stand-in, whose
        /// peripheral advertises the service in its scan response.
        /// </summary>
        private static (ICentral Central, BleProduct Product) FindOverDongle(BriraVoDongle dongle, Uuid service)
        {
            dongle.Peripheral.ScanResponseData = Element(0x07, service.GetData(Endianness.LittleEndian));
            var ready = new ManualResetEventSlim();
            var central = CentralFactory.GetCentral(dongle.Host, null);
            central.SystemInformationUpdated += (s, e) => ready.Set();
            Assert.True(ready.Wait(3000) || central.SystemInformation.Count > 0, "dongle not initialised");
            BleProductManagerFactory.IsUnlocked = true;
            var manager = new BleProductManager(central);
            BleProductManagerFactory.IsUnlocked = false;
            manager.StartScan();
            Assert.True(SpinWait.SpinUntil(() => manager.BleProductList.Count > 0, 3000), "product not found");
            manager.StopScan();
            return (central, (BleProduct)manager.BleProductList[0]);
        }

        [Fact]
        public void Establish_OverThePeripheralsWriteAndNotifyCharacteristicsReadsAndWritesADataPoint()
        {
            using (var dongle = new BriraVoDongle())
            using (var link = new InMemoryLink())
            {
                // The product service's two characteristics hand the frames to and from the product peer.
                var gatt = dongle.Peripheral.Gatt;
                gatt.AddService(BleProduct.ServiceUuid.ToString());
                var write = gatt.AddCharacteristic(BleProduct.WriteCharacteristicUuid.ToString(), GattProperties.WriteWithoutResponse, null);
                var notify = gatt.AddCharacteristic(BleProduct.NotifyCharacteristicUuid.ToString(), GattProperties.Notify, null);
                dongle.Peripheral.Serve(write, data => link.Host.Transmit(data));
                link.Host.DataReceived += (s, e) => dongle.Peripheral.UpdateValue(notify, e.Data);
                var name = new DataPointAddress(DpId.DP_NAME);
                using (var peer = new ProductPeer(link.Product).WithDataPoint(DpId.DP_NAME, DataPointType.String, DpBehavior.Nvm, 0, 32, Encoding.UTF8.GetBytes("Test product\0")))
                {
                    var (central, product) = FindOverDongle(dongle, BleProduct.ServiceUuid);
                    using (central)
                    {
                        product.Establish();
                        var read = Assert.IsType<DataPointString>(Assert.Single(product.Read(new[] { name })));
                        Assert.Equal("Test product", read.Value);
                        read.Value = "Kitchen";
                        product.Write(new IDataPoint[] { read });
                        Assert.Equal("Kitchen\0", Encoding.UTF8.GetString(peer.GetValue(name)));
                        product.Teardown();
                        Assert.Equal(ConnectionState.Idle, product.ConnectionState);
                        Assert.False(dongle.Peripheral.IsConnected);
                    }
                }
            }
        }

        [Fact]
        public async Task UpdateAsync_TheShippedFirmwareUpdatesAProductInRecoveryOverTheLegacyDfuService()
        {
            using (var dongle = new BriraVoDongle())
            {
                var legacyDfu = dongle.Peripheral.AddLegacyDfuService();
                var (central, product) = FindOverDongle(dongle, BleProduct.RecoveryServiceUuid);
                using (central)
                {
                    var progress = new List<OtaProgressEventArgs>();
                    OtaCompletedEventArgs completed = null;
                    product.OtaProgress += (s, e) => progress.Add(e);
                    product.OtaCompleted += (s, e) => completed = e;

                    await product.UpdateAsync(new OtaFile(OtaFirmwareImageType.DfuImage, File.ReadAllBytes(Path.Combine(AppContext.BaseDirectory, "gam_1_80.bin"))), new OtaOptions());

                    Assert.True(completed.Success);
                    Assert.Equal((16, 16), (progress.Last().Index, progress.Last().Total));
                    Assert.Equal(Enumerable.Range(0, 16).Select(i => (byte)i), legacyDfu.Application);
                    Assert.Equal(ConnectionState.Idle, product.ConnectionState);
                }
            }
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
