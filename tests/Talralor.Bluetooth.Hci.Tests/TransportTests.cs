using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using Talralor.Bluetooth.Hci.Protocol;
using Talralor.Bluetooth.Hci.Uart;
using Talralor.Bluetooth.Hci.Usb;
using Talralor.DotNETLibrary.Communication.Serial.Driver;
using Talralor.DotNETLibrary.Log;
using Talralor.DotNETLibrary.Utility;
using Xunit;

namespace Talralor.Bluetooth.Hci.Tests
{
    public class TransportTests
    {
        [Fact]
        public void HciCapture_WritesTheTrafficAsBtsnoop()
        {
            var file = Path.GetTempFileName();
            using (var b = new Bench(initialize: false))
            using (new HciCapture(b.Transport, file))
            {
                b.Host.Reset();
            }

            var bytes = File.ReadAllBytes(file);
            File.Delete(file);
            Assert.Equal("btsnoop\0", Encoding.ASCII.GetString(bytes, 0, 8));
            Assert.Equal(1u, BufferAccess.ReadUInt32BigEndian(bytes, 8));
            Assert.Equal(1001u, BufferAccess.ReadUInt32BigEndian(bytes, 12));
            // Sent command (flags 2), then received event (flags 3).
            Assert.Equal(2u, BufferAccess.ReadUInt32BigEndian(bytes, 16 + 8));
            Assert.Equal(new byte[] { 0x03, 0x0C, 0x00 }, bytes.Skip(16 + 24).Take(3));
            Assert.Equal(3u, BufferAccess.ReadUInt32BigEndian(bytes, 43 + 8));
            Assert.Equal(new byte[] { 0x0E, 0x04, 0x01, 0x03, 0x0C, 0x00 }, bytes.Skip(43 + 24));
        }

        [Theory]
        // An event without parameters and an ACL packet without data end at their length fields.
        [InlineData(1000, 2, "04FF00", "040E0401030C00")]
        [InlineData(1000, 2, "0240000000", "040E0401030C00")]
        // A reception timeout of 0 means none: a packet may arrive in parts, however far apart.
        [InlineData(0, 1, "040E04", "01030C00")]
        public void TransportUart_FramesEachPacketOfTheLine(int receptionTimeout, int packets, string first, string second)
        {
            var line = new FedLine();
            var received = new List<HciPacket>();
            using var transport = new TransportUart(line, "test", receptionTimeout: receptionTimeout);
            transport.PacketReceived += (s, e) => { lock (received) received.Add(e.Packet); };

            line.Feed(first);
            Thread.Sleep(100);
            line.Feed(second);

            Assert.True(Bench.Until(() => { lock (received) return received.Count >= packets; }));
            Thread.Sleep(50);
            lock (received)
            {
                Assert.Equal(packets, received.Count);
                var last = Assert.IsType<HciEventPacket>(received.Last());
                Assert.Equal(new byte[] { 0x01, 0x03, 0x0C, 0x00 }, last.Payload);
            }
        }

        /// <summary>A serial line whose received bytes the test feeds by hand.</summary>
        private sealed class FedLine : IConnection
        {
            public string InstanceName => "FedLine";
            public bool IsOpen { get; private set; }
            public int TransmitTimeout { get; set; }
            public int PropagationDelay { get; set; }
            public ILog Log { get; } = LogManager.GetLogger("FedLine");
            public event EventHandler<DataReceivedEventArgs> DataReceived;
            public event EventHandler<DataTransmittedEventArgs> DataTransmitted { add { } remove { } }
            public event EventHandler<EventArgs> Closed { add { } remove { } }
            public void Open() => IsOpen = true;
            public void Close() => IsOpen = false;
            public void TransmitData(byte[] buffer, int offset, int count) { }
            public void Dispose() { }
            public void Feed(string hex) => DataReceived?.Invoke(this, new DataReceivedEventArgs(BinaryString.GetBytes(hex)));
        }

        [Fact]
        public void InterfaceUsb_GetList_FindsNoDeviceHere()
        {
            Assert.Empty(InterfaceUsb.GetList());
            Assert.Empty(InterfaceUsb.GetList(0x1915, 0xAD83));
        }

        [Theory]
        [InlineData("00112233445566778899AABBCCDDEEFF")]
        [InlineData("0")]
        public void KeyManager_Unlock_RefusesTheKey(string key)
        {
            Assert.Throws<KeyInvalidException>(() => KeyManager.Unlock(key));
        }
    }
}
