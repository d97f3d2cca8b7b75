using System;
using System.Collections.Concurrent;
using Stubs.RfTest;
using Talralor.Bluetooth.Connectivity.Transport;
using Talralor.Bluetooth.Connectivity.Transport.Hdlc;
using Xunit;

namespace Talralor.Bluetooth.Connectivity.Tests
{
    public class TransportHdlcTests
    {
        [Fact]
        public void ResetRaisesStartupIndicationWithInfoFromTheReport()
        {
            using (var fixture = new RfTestFixture(9, 12))
            {
                fixture.Connection.Open();
                using (var transport = new TransportHdlc(fixture.Connection))
                {
                    StartupIndicationEventArgs startup = null;
                    transport.StartupIndication += (s, e) => startup = e;

                    transport.Reset();

                    Assert.NotNull(startup);
                    Assert.Equal("S140 API:7.2.0 ID:0x0100", startup.SoftdeviceInfo.ToString());
                    Assert.Equal("1.02 37 0x00A1M", startup.BootloaderInfo.ToString());
                    Assert.Equal("9.12 1 0x0000M", startup.ApplicationInfo.ToString());
                    Assert.Equal("Talralor Bluetooth Tester 1.x 1.02", startup.HardwareInfo.ToString());
                    Assert.Equal(4u, startup.ResetInfo.ResetReason);
                    Assert.Same(startup.ApplicationInfo, transport.ApplicationInfo);
                }
            }
        }

        // SAPI 0 carries softdevice frames (the fixture answers a command packet with
        // NRF_ERROR_NOT_SUPPORTED), SAPI 2 tester frames (GetRfMode answers success, BleDirect).
        [Theory]
        [InlineData(FrameType.Softdevice, new byte[] { 0, 0x60 }, new byte[] { 1, 0x60, 6, 0, 0, 0 })]
        [InlineData(FrameType.Tester, new byte[] { 0x11 }, new byte[] { 0x11, 0, 0 })]
        public void FramesTravelOnTheirSapiBothWays(FrameType type, byte[] request, byte[] expected)
        {
            using (var fixture = new RfTestFixture())
            {
                fixture.Connection.Open();
                using (var transport = new TransportHdlc(fixture.Connection))
                {
                    var received = new BlockingCollection<Frame>();
                    transport.FrameReceived += (s, e) => received.Add(e.Frame);

                    transport.TransmitFrame(new Frame(type, request));

                    Assert.True(received.TryTake(out var frame, 2000));
                    Assert.Equal(type, frame.Type);
                    Assert.Equal(expected, frame.Data);
                }
            }
        }
    }
}
