using System;
using System.Collections.Concurrent;
using System.IO;
using System.Linq;
using System.Threading;
using LinkTest.Model;
using LinkTest.ViewModel;
using Stubs.BriraVo;
using Talralor.BleLibrary.Extension;
using Talralor.BleLibrary.Local;
using Xunit;

namespace LinkTest.Tests
{
    /// <summary>
    /// The link test: MyPeripheralManager, TestControl and the main window's view model over a central
    /// on the BriraVo dongle stand-in.
    /// </summary>
    public sealed class TestControlTests : IDisposable
    {
        private const int Wait = 5000;
        private readonly string bondFolder = Path.Combine(Path.GetTempPath(), "linktestbonds_" + Guid.NewGuid().ToString("N"));
        private readonly BriraVoDongle dongle = new BriraVoDongle();
        private readonly ICentral central;
        private readonly MyPeripheralManager manager;

        public TestControlTests()
        {
            Directory.CreateDirectory(bondFolder);
            central = Talralor.BleLibrary.BriraVo.CentralFactory.GetCentral(dongle.Host, bondFolder);
            Assert.True(SpinWait.SpinUntil(() => central.BluetoothState == BluetoothState.Enabled, Wait), "dongle not initialised");
            manager = new MyPeripheralManager(central);
        }

        public void Dispose()
        {
            manager.Dispose();
            central.Dispose();
            dongle.Dispose();
            Directory.Delete(bondFolder, true);
        }

        private MyEnhancedPeripheral Find()
        {
            var added = new BlockingCollection<MyEnhancedPeripheral>();
            manager.PeripheralAdded += (s, e) => added.Add(e.Peripheral);
            manager.StartScan();
            added.TryTake(out MyEnhancedPeripheral peripheral, Wait);
            manager.StopScan();
            return peripheral;
        }

        [Fact]
        public void TestControlConnectsAndDisconnectsTheFoundPeripheralOnItsWorker()
        {
            MyEnhancedPeripheral peripheral = Find();
            Assert.NotNull(peripheral);
            Assert.Equal("Sim Peripheral", peripheral.Name);
            Assert.Same(peripheral, manager.Peripherals.Single());

            var control = new TestControl(peripheral);
            control.Start();
            Assert.True(SpinWait.SpinUntil(() => peripheral.State == PeripheralState.Ready, Wait), $"state {peripheral.State}");
            Assert.Equal(PeripheralMode.Active, peripheral.Mode);
            Assert.True(peripheral.Peripheral.IsConnected);

            control.Stop();
            Assert.True(SpinWait.SpinUntil(() => peripheral.State == PeripheralState.Idle, Wait), $"state {peripheral.State}");
            Assert.Equal(PeripheralMode.Inactive, peripheral.Mode);
            Assert.False(peripheral.Peripheral.IsConnected);

            // Disposed, the worker is gone: a later Start changes nothing.
            control.Dispose();
            Thread.Sleep(100);
            control.Start();
            Assert.False(SpinWait.SpinUntil(() => peripheral.Mode != PeripheralMode.Inactive, 300));
        }

        [Fact]
        public void MainWindowListsTheFoundPeripheralAndStartsAndStopsItsLink()
        {
            using (var viewModel = new MainWindowViewModel(manager))
            {
                Assert.True(SpinWait.SpinUntil(() => viewModel.PeripheralList.Count == 1, Wait), "nothing listed");
                PeripheralItem item = viewModel.PeripheralList.Single();
                Assert.Equal("Sim Peripheral - Inactive, Idle", item.Description);
                string changed = null;
                item.PropertyChanged += (s, e) => changed = e.PropertyName;

                viewModel.Peripheral = item;
                viewModel.CommandStart.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => item.Description == "Sim Peripheral - Active, Ready", Wait), item.Description);
                Assert.True(item.Peripheral.Peripheral.IsConnected);

                viewModel.CommandStop.Execute(null);
                Assert.True(SpinWait.SpinUntil(() => item.Description == "Sim Peripheral - Inactive, Idle", Wait), item.Description);
                Assert.Equal(nameof(PeripheralItem.Description), changed);
            }
        }
    }
}
