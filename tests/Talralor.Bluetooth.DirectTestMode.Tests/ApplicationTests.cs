using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Threading;
using Applications.Shared.Model.DirectTestMode;
using HciController;
using SensitivityTest.Model;
using Stubs.RfTest;
using Talralor.Bluetooth.Hci;
using Talralor.DotNETLibrary.Communication.Serial.Driver.Comport;
using Xunit;

namespace Talralor.Bluetooth.DirectTestMode.Tests
{
    /// <summary>
    /// The models of the DirectTestMode (029) and SensitivityTest (040) applications over the devices DeviceFactory
    /// builds on the stand-ins.
    /// </summary>
    public class ApplicationTests
    {
        [Fact]
        public void DirectTestModeInit_EndsAtTheLicenceRefusal()
        {
            Assert.Throws<KeyInvalidException>(() => global::DirectTestMode.Model.Service.Init());
        }

        [Fact]
        public void SensitivityTestInit_EndsAtTheLicenceRefusal()
        {
            Assert.Throws<KeyInvalidException>(() => SensitivityTest.Model.Service.Init());
        }

        [Fact]
        public void DirectTestModeSettings_AnEmptyFileGivesTheDefaults()
        {
            LoadEmptySettings(typeof(global::DirectTestMode.Model.Service), global::DirectTestMode.Model.Service.UserDataFolderPath);

            Assert.Equal(new InterfaceComport("COM1").Identifier, global::DirectTestMode.Model.Service.Configuration.InterfaceIdentifier);
        }

        [Fact]
        public void SensitivityTestSettings_AnEmptyFileGivesTheDefaults()
        {
            LoadEmptySettings(typeof(SensitivityTest.Model.Service), SensitivityTest.Model.Service.UserDataFolderPath);

            Assert.Equal(new InterfaceComport("COM1").Identifier, SensitivityTest.Model.Service.Configuration.DutInterfaceIdentifier);
        }

        /// <summary>
        /// What Init does after the key is accepted; Init itself ends at the refusal.
        /// </summary>
        private static void LoadEmptySettings(Type service, string folder)
        {
            var file = Path.Combine(folder, "settings.json");
            File.WriteAllText(file, "");
            try
            {
                service.GetMethod("LoadConfiguration", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
            }
            finally
            {
                File.Delete(file);
            }
        }

        [Fact]
        public void SingleControl_StartRx_ReportsEachIntervalWithItsPacketErrorRate_UntilStopped()
        {
            var controller = new VirtualController();
            controller.Peripheral.TestChannel = 19;
            using var device = DeviceFactory.Create(Protocol.Hci, controller, Specification.Bluetooth40);
            var control = new SingleControl(device);
            var results = new List<TestResultEventArgs>();
            control.TestResult += (s, e) => { lock (results) results.Add(e); };

            control.StartRx(19, 37, BitPattern.Prbs9, Phy.Phy1M, 200);
            Assert.True(Until(() => Count(results) >= 2, 3000));
            control.Stop();
            Thread.Sleep(300);
            var afterStop = Count(results);
            Thread.Sleep(400);
            control.Dispose();

            Assert.Equal(afterStop, Count(results));
            Assert.All(results.Take(2), e =>
            {
                Assert.Equal(200, e.Duration);
                Assert.InRange(e.Count, 200, 2000);
                Assert.Equal(PacketErrorRate.Calculate(200, 37, e.Count, Phy.Phy1M), e.Per);
            });
        }

        [Fact]
        public void SingleControl_StartTxWithPower_Attenuation_Stop_ReachTheTester()
        {
            var fixture = new RfTestFixture();
            using var device = new RecordingDevice(DeviceFactory.Create(Protocol.ChCd, fixture.Connection, Specification.Bluetooth40));
            var control = new SingleControl(device);

            control.StartTx(19, 37, BitPattern.Prbs9, Phy.Phy1M, 4);
            Assert.True(Until(() => device.Snapshot().Any(c => c.StartsWith("TransmitterTest")), 2000));
            control.Attenuation = 30.1m;
            Assert.True(Until(() => device.Snapshot().Contains("SetAttenuation(30.1)"), 2000));
            control.Stop();
            Assert.True(Until(() => device.Snapshot().Contains("TestEnd"), 2000));
            control.Dispose();

            var calls = device.Snapshot();
            Assert.DoesNotContain(calls, c => c.Contains("failed"));
            Assert.True(Array.IndexOf(calls, "SetTxPower(4)") < Array.IndexOf(calls, "TransmitterTest(19,37,Prbs9,Phy1M)"));
            // 2 dB insertion loss, then steps of 0.25 dB
            Assert.Equal("measured 30", calls[Array.IndexOf(calls, "SetAttenuation(30.1)") + 1]);
        }

        [Fact]
        public void TestControl_SweepOfTwoChannelsByTwoAttenuations_InBothDirections()
        {
            var fixture = new RfTestFixture();
            var controller = new VirtualController();
            // a transmitter in the room on channel 0 reaches the device under test
            controller.Peripheral.TestChannel = 0;
            using var tester = DeviceFactory.Create(Protocol.Three, fixture.Connection, Specification.V2);
            using var dut = DeviceFactory.Create(Protocol.H4, controller, Specification.Specification21);
            var control = new TestControl(tester, dut);
            var updates = new List<TestUpdateEventArgs>();
            var complete = new ManualResetEventSlim();
            control.TestUpdate += (s, e) => { lock (updates) updates.Add(e); };
            control.TestComplete += (s, e) => complete.Set();

            control.Start(0, 1, 37, BitPattern.Prbs9, Phy.Phy1M, 10, 20, 10, Direction.Both, 100);
            Assert.True(complete.Wait(5000));
            control.Dispose();

            // the Tx tests first, by channel, then attenuation
            Assert.Equal(new[] { "Tx 0 10", "Tx 0 20", "Tx 1 10", "Tx 1 20", "Rx 0 10", "Rx 0 20", "Rx 1 10", "Rx 1 20" },
                updates.Select(u => $"{u.Setup.Direction} {u.Setup.Channel} {u.Setup.Attenuation}"));
            // the tester hears no device here; the device under test hears the transmitter on channel 0 only
            Assert.All(updates.Where(u => u.Setup.Direction == Direction.Tx || u.Setup.Channel == 1), u => Assert.Equal(100.0, u.Per));
            Assert.All(updates.Where(u => u.Setup.Direction == Direction.Rx && u.Setup.Channel == 0), u => Assert.True(u.Count > 0 && u.Per < 100.0));
        }

        [Fact]
        public void TestControl_ATesterWithoutAttenuationStillCompletesTheRun()
        {
            using var tester = DeviceFactory.Create(Protocol.H4, new VirtualController(), Specification.Specification21);
            using var dut = DeviceFactory.Create(Protocol.H4, new VirtualController(), Specification.Specification21);
            var control = new TestControl(tester, dut);
            var complete = new ManualResetEventSlim();
            control.TestComplete += (s, e) => complete.Set();

            control.Start(0, 0, 37, BitPattern.Prbs9, Phy.Phy1M, 10, 10, 10, Direction.Tx, 100);

            Assert.True(complete.Wait(3000));
            control.Dispose();
        }

        private static int Count<T>(List<T> list)
        {
            lock (list) return list.Count;
        }

        private static bool Until(Func<bool> condition, int timeoutMs)
        {
            var end = Environment.TickCount64 + timeoutMs;
            while (!condition())
            {
                if (Environment.TickCount64 > end) return false;
                Thread.Sleep(10);
            }
            return true;
        }
    }
}
