using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using ComLib.Configuration;
using ComLib.DataPoint;
using ComLib.Mock;
using Newtonsoft.Json.Linq;
using Talralor.BleLibrary;
using Xunit;

namespace ComLib.Tests
{
    /// <summary>
    /// The simulated products (demo mode and simulation), the settings export and import over them and
    /// the factory that hands them out.
    /// </summary>
    public class MockTests
    {
        [Fact]
        public async Task MockBleProductManager_ScanConnectReadWriteUnlockAndUpdate()
        {
            var manager = new MockBleProductManager(1, 1, 1);
            var listed = new SemaphoreSlim(0);
            manager.BleProductListChanged += (s, e) => listed.Release();

            manager.StartScan();
            for (var i = 0; i < 3; i++)
                Assert.True(await listed.WaitAsync(2000));
            manager.StopScan();
            Assert.Equal(new[] { "Duofresh_0", "NURS_0", "BOB_0" }, manager.BleProductList.Select(p => p.Name));

            var product = manager.BleProductList[0];
            await product.EstablishAsync();
            Assert.Equal(ConnectionState.Ready, product.ConnectionState);

            var fan = (await product.ReadAsync(new[] { new DataPointAddress(DpId.DP_ODOUR_EXTRACTION_FAN) })).Single();
            Assert.Equal(50u, ((DataPointPercent)fan).Value);

            var code = (DataPointString)(await product.ReadAsync(new[] { new DataPointAddress(DpId.DP_ACCESS_CODE) })).Single().Clone();
            code.Value = "2468";
            await product.WriteAsync(new IDataPoint[] { code });
            Assert.Equal("2468", ((DataPointString)(await product.ReadAsync(new[] { code.Address })).Single()).Value);

            var number = (DataPointNumber)(await product.ReadAsync(new[] { new DataPointAddress(DpId.DP_DEVICE_NUMBER) })).Single().Clone();
            number.Value = 4711;
            var refused = await Assert.ThrowsAsync<ParameterException>(() => product.WriteAsync(new IDataPoint[] { number }));
            Assert.Equal(TransmissionStatus.Locked, refused.TransmissionStatus);
            await product.UnlockAsync();
            await product.WriteAsync(new IDataPoint[] { number });

            var progress = new List<int>();
            OtaCompletedEventArgs completed = null;
            product.OtaProgress += (s, e) => progress.Add(e.Index * 100 / e.Total);
            product.OtaCompleted += (s, e) => completed = e;
            await product.UpdateAsync(new OtaFile(OtaFirmwareImageType.DfuImage, new byte[16]), new OtaOptions(), CancellationToken.None);

            Assert.Equal(new[] { 25, 50, 75, 100 }, progress);
            Assert.True(completed.Success);
            Assert.Equal(ConnectionState.Idle, product.ConnectionState);
        }

        [Fact]
        public async Task MockBleProduct_UpdateEndsWithoutSubscribers()
        {
            var product = ProductNURSMockFactory.CreateMock("NURS", "1", 1);
            await product.EstablishAsync();

            await product.UpdateAsync(new OtaFile(OtaFirmwareImageType.DfuImage, new byte[16]), new OtaOptions(), new CancellationToken(true));

            Assert.Equal(ConnectionState.Idle, product.ConnectionState);
        }

        public static IEnumerable<object[]> Factories()
        {
            yield return new object[] { (Func<IBleProduct>)(() => ProductGAMMockFactory.CreateAutoGAMMock("GAM", "1", 1)), DpId.DP_ODOUR_EXTRACTION_MODE };
            yield return new object[] { (Func<IBleProduct>)(() => ProductNURSMockFactory.CreateMock("NURS", "1", 1)), DpId.DP_ACCESS_CODE };
            yield return new object[] { (Func<IBleProduct>)(() => ProductBOBMockFactory.CreateMock("BOB", "1", 1)), DpId.DP_ACCESS_REVOCATION };
        }

        [Theory]
        [MemberData(nameof(Factories))]
        public async Task Configuration_UserSettingsExportedFromOneProductImportIntoAnother(Func<IBleProduct> create, DpId changed)
        {
            var source = create();
            var target = create();
            var address = new DataPointAddress(changed);
            var dataPoint = (await source.ReadAsync(new[] { address })).Single().Clone();
            Change(dataPoint);
            await source.WriteAsync(new[] { dataPoint });
            var manager = new ConfigurationManager();
            var exported = 0;
            var imported = 0;
            manager.ConfigurationExportSuccess += (s, e) => exported = e.Count;
            manager.ConfigurationImportSuccess += (s, e) => imported = e.Count;

            var json = await manager.ExportAsync(source, SettingsSelection.User);
            await manager.ImportAsync(target, json, SettingsSelection.User);

            Assert.Equal("1", (string)JObject.Parse(json)["Version"]);
            Assert.Equal(exported, ((JArray)JObject.Parse(json)["DpList"]).Count);
            Assert.InRange(imported, 1, exported);
            Assert.Equal(dataPoint.Data, (await target.ReadAsync(new[] { address })).Single().Data);
        }

        private static void Change(IDataPoint dataPoint)
        {
            if (dataPoint is DataPointString text)
                text.Value = "2468";
            else if (dataPoint is DataPointNumber number)
                number.Value = number.Value + 7;
            else
                ((DataPointOnOffAuto)dataPoint).Value = OnOffAuto.On;
        }

        [Fact]
        public async Task Configuration_AnotherVersionIsRefused()
        {
            var product = ProductGAMMockFactory.CreateManualGAMMock("GAM", "1", 1);

            var error = await Assert.ThrowsAsync<ComLibException>(() => new ConfigurationManager().ImportAsync(product, "{\"Version\":\"2\",\"DpList\":[]}", SettingsSelection.User));

            Assert.Equal("Configuration version not compatible", error.Message);
        }

        [Fact]
        public void BleProductManagerFactory_RefusesTheSecretOutsideSimulationAndSimulatesInside()
        {
            try
            {
                BleProductManagerFactory.IsSimulation = false;
                Assert.Throws<KeyExpiredException>(() => BleProductManagerFactory.Create(new byte[32]));
                // Home.Core's menu builds the manager itself when demo mode is turned off: the same check holds.
                Assert.Throws<KeyExpiredException>(() => new BleProductManager(new FakeCentral()));

                BleProductManagerFactory.IsSimulation = true;
                var manager = BleProductManagerFactory.Create(new byte[32]);
                Assert.IsType<MockBleProductManager>(manager);
            }
            finally
            {
                BleProductManagerFactory.IsSimulation = false;
            }
        }
    }
}
