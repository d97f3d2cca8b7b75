using System.Collections.Generic;
using Talralor.BleLibrary.BlueGiga.BGAPI;
using Talralor.BleLibrary.BlueGiga.BGAPI.BLE.Events.Connection;
using Talralor.BleLibrary.BlueGiga.Local;
using Xunit;

namespace Talralor.BleLibrary.BlueGiga.Tests
{
    /// <summary>
    /// The rules the back end's operations rest on: the dongle's error codes and the hub's packet parser.
    /// </summary>
    public sealed class RuleTests
    {
        [Theory]
        [InlineData(0x0000, BleResult.Success)]
        [InlineData(0x0206, BleResult.NotConnected)]
        [InlineData(0x0304, BleResult.SmpErrorConfirmValueFailed)]
        [InlineData(0x040A, BleResult.AttErrorAttributeNotFound)]
        [InlineData(0x0207, BleResult.Timeout)]
        public void ErrorCodesMapToBleResults(int code, BleResult expected)
        {
            Assert.Equal(expected, Central.ToBleResult((ushort)code));
        }

        [Fact]
        public void ReceiveByteRaisesAnEventOnlyWhenItsPacketIsComplete()
        {
            var hub = new BgApiEventHub();
            var events = new List<ConnectionUpdateEvent>();
            hub.Disconnected += (s, e) => events.Add(e);
            // Two disconnected events (connection 1, reason 0x0213; connection 2, reason 0x0216) back to back.
            byte[] bytes = { 0x80, 0x03, 0x03, 0x04, 0x01, 0x13, 0x02, 0x80, 0x03, 0x03, 0x04, 0x02, 0x16, 0x02 };
            for (int i = 0; i < bytes.Length; i++)
            {
                hub.ReceiveByte(bytes[i]);
                Assert.Equal(i < 6 ? 0 : i < 13 ? 1 : 2, events.Count);
            }
            Assert.Equal(0x0213, events[0].Reason);
            Assert.Equal(2, events[1].Connection);
        }
    }
}
