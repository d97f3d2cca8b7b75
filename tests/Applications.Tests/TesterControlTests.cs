using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Threading;
using Stubs.RfTest;
using Talralor.Bluetooth.Connectivity.Testing;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.Bluetooth.Connectivity.Transport.Hdlc;
using Talralor.DotNETLibrary.Utility;
using Xunit;

namespace Applications.Tests
{
    /// <summary>
    /// Each app's Service.Activate chain (connection, TransportHdlc, Tester, TesterControl), with the
    /// RF fixture's serial link in place of the HID connection.
    /// </summary>
    public class TesterControlTests
    {
        [Fact]
        public void Attenuator_AppliesOnlyTheLastOfRepeatedRequests()
        {
            using var fixture = new RfTestFixture();
            fixture.Connection.Open();
            using var transport = new TransportHdlc(fixture.Connection);
            using var tester = new Tester(transport, true);
            var sent = new List<int>();
            transport.FrameTransmitted += (s, e) =>
            {
                if (e.Frame.Type == FrameType.Tester && e.Frame.Data[0] == 0x22)
                    lock (sent) sent.Add(BufferAccess.ReadUInt16LittleEndian(e.Frame.Data, 1));
            };

            var control = new Applications.Shared.Model.Attenuator.TesterControl(tester);
            // Holding the control's lock keeps its worker from taking a value until all are in.
            lock (control)
            {
                for (decimal dB = 1; dB < 12; dB += 0.5m)
                    control.SetAttenuation(dB);
                control.SetAttenuation(12.3456m);
            }
            Assert.True(SpinWait.SpinUntil(() => { lock (sent) return sent.Count > 0; }, 5000));
            control.Dispose();

            Assert.InRange(sent.Count, 1, 2);
            Assert.All(sent, value => Assert.Equal(12345, value));
            tester.GetRfAttenuation(out int requested, out _);
            Assert.Equal(12345, requested);
        }

        [Fact]
        public void PowerMeter_ReportsTheRfPowerInDbmEveryInterval()
        {
            using var fixture = new RfTestFixture();
            fixture.Connection.Open();
            using var transport = new TransportHdlc(fixture.Connection);
            using var tester = new Tester(transport, true);
            // The device under test on the fixture's DTM cable sends a carrier at -8 dBm on channel 19.
            tester.SetDtmPower(-8);
            tester.DtmCommand(0x8000 | 19 << 8 | 37 << 2);
            var levels = new BlockingCollection<decimal>();

            using (var control = new Applications.Shared.Model.PowerMeter.TesterControl(tester))
            {
                control.PowerMeterUpdate += (s, e) => levels.Add(e.Level);
                Assert.True(levels.TryTake(out decimal first, 2000));
                Assert.True(levels.TryTake(out decimal second, 2000));
                Assert.Equal(-8m, first);
                Assert.Equal(-8m, second);
            }
        }
    }
}
